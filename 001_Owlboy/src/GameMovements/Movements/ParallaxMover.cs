/*
 * Runs one Mover per layer name given as arguments, and ParaMove sprites join the Mover for their
 * own layer. On each update, every Mover stretches its sprites' drawn height on a cosine wave.
 * Each sprite has its own random phase that keeps drifting by random steps, so the sprites on a
 * layer sway out of step. AddSprite re-centres the origin without moving the sprite on screen.
 * Layer names must be unique, because Dictionary.Add throws on a duplicate.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ParallaxMover : SpriteAnimator
    {
        private class Mover
        {
            /// <summary>
            /// Base phase shared by the Mover's sprites; Update advances it by one degree per
            /// frame.
            /// </summary>
            private float angle;

            private List<TextureSprite> spriteList;
            /// <summary>
            /// Per-sprite phase added to angle, kept parallel to spriteList by index.
            /// </summary>
            private List<float> angleOffsets;

            private float length;

            public Mover()
            {
                // A random starting phase keeps separate layers from swaying in sync.
                angle = Geometry.Rad(Utility.Randomize(360));
                spriteList = new List<TextureSprite>();
                angleOffsets = new List<float>();
                length = 0.1f;
            }
            public void UpdateSlitherWaltz()
            {
                float animation = 0;
                for (int i = 0; i < spriteList.Count; i++)
                {
                    float currentAngle = angle + angleOffsets[i];
                    var sprite = spriteList[i];
                    float yOffset = (1 + Geometry.Sin(currentAngle)) / 2;
                    float xOffset = (1 + Geometry.Cos(currentAngle)) / 2;

                    animation = Geometry.Cos(currentAngle * 2);
                    animation = (animation + 1) / 2;
                    angleOffsets[i] += animation * 0.1f;

                    yOffset /= 4;
                    float move = 8 * Geometry.Sin(currentAngle);
                    sprite.Offset = new Vector2(move, 0);

                    var rect = sprite.TexRenderer.SourceRect;
                    int width = (int)(rect.Width + rect.Width * (0.05 * animation));
                    int height = (int)(rect.Height - rect.Height * (0.05f * animation));

                    sprite.SetDestinationRectWidth(width);
                    sprite.SetDestinationRectHeight(height);
                }
                angle += Geometry.Rad(0.5f);
            }
            public void Update()
            {
                for (int i = 0; i < spriteList.Count; i++)
                {
                    float currentAngle = angle + angleOffsets[i];
                    var sprite = spriteList[i];
                    // Each sprite's phase also advances by 0.5 degrees plus a random
                    // Randomize(0.5f) amount, so its wave slowly drifts away from its neighbours.
                    angleOffsets[i] += Geometry.Rad(0.5f + Utility.Randomize(0.5f));

                    var rect = sprite.TexRenderer.SourceRect;

                    // heightMove runs from 0 to 1 and is then divided by 16, so a 64 px source is
                    // drawn between 64 and 68 px tall.
                    float heightMove = (1 + Geometry.Cos(currentAngle)) / 2;
                    heightMove /= 16;
                    int height = (int)(rect.Height * (1 + heightMove));

                    sprite.SetDestinationRectHeight(height);
                }
                angle += Geometry.Rad(1);
            }


            /// <summary>
            /// setOriginMiddle changes the point that Position refers to, so the position is
            /// shifted by the origin to keep the sprite drawn in the same place; a flipped sprite
            /// shifts X the other way.
            /// </summary>
            public void AddSprite(TextureSprite sprite)
            {
                Point pos = sprite.Position;
                if (!sprite.IsFlipped)
                {
                    sprite.setOriginMiddle();
                    sprite.SetPosition((int)(pos.X + sprite.origin.X), (int)(pos.Y + sprite.origin.Y));
                }
                else
                {
                    sprite.setOriginMiddle();
                    sprite.SetPosition((int)(pos.X - sprite.origin.X), (int)(pos.Y + sprite.origin.Y));
                }
                spriteList.Add(sprite);
                // Each new sprite gets a random phase of 0 to 360 degrees.
                angleOffsets.Add(Geometry.Rad(Utility.Randomize(360)));

            }
        }
        private Dictionary<string, Mover> moverList;

        public ParallaxMover(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.UpdateOffscreen = true;
            this.moverList = new Dictionary<string, Mover>();
            foreach (string arg in args)
            {
                var mover = new Mover();
                // A duplicate layer argument makes Add throw ArgumentException during
                // construction.
                this.moverList.Add(arg, mover);
            }
        }

        public void AddSprite(string layer, TextureSprite sprite)
        {
            if (this.moverList.ContainsKey(layer))
            {
                var mover = this.moverList[layer];
                mover.AddSprite(sprite);
            }
            else
            {
                // Thrown from ParaMove.LoadAdditionalContent when a sprite's layer was not listed
                // in this mover's arguments.
                throw new ArgumentException("ParallaxMover does not contain layer. Add layer name in MapEditor to " + this.self.spriteID);
            }
        }

        public override void Update(Sprite parent)
        {
            foreach (KeyValuePair<string, Mover> pair in this.moverList)
            {
                var mover = pair.Value;
                mover.Update();
            }
            base.Update(parent);
        }
    }
}
