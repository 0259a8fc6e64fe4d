/*
 * Holds two level helpers. Synchronizer gathers named stored sprites, plus any extra sprites their
 * animators expose. It pulls them out of their own layers and re-adds them to itself, ordered by
 * their former layer positions. ThrowArcRenderer precomputes up to 40 dot positions for a
 * gravity-affected throw or a straight line, stops at the first obstacle tile, and later draws
 * every few dots as an aim line. One of its Update methods must run before Draw, since Draw only
 * reads the dot array, lastIndex and indexIncrement they leave behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements
{
    public class Synchronizer : SpriteManager
    {
        /// <summary>
        /// Names looked up in level.storedSprites when content loads. An empty list is accepted and
        /// leads to no sprites being gathered.
        /// </summary>
        private readonly List<string> spriteNames;

        public Synchronizer(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // An explicit sprites list wins, and the name range is consulted only when there is
            // none. The constructor throws if neither yields a list.
            spriteNames = args.GetMaybe<List<string>>("sprites").OrElse(null);
            spriteNames = spriteNames == null ? args.GetMaybeNameRange().OrElse(null) : spriteNames;
            if(spriteNames == null)
                throw new ArgumentException("No sprite names specified. Either give sprites:<semi-colon separated list of sprites>, or specify a range.");
        }

        public override void LoadAdditionalContent()
        {
            var withIndex = new List<SortableSpriteWrapper>(spriteNames.Count);

            foreach(var n in spriteNames)
                foreach(var s in GetSpritesToAdd(n))
                {
                    s.SpriteRenderer.loadTexture();
                    var layer = s.Layer;
                    // This is checked in the first pass, so a single sprite on the synchronizer's
                    // own layer aborts loading before any sprite has been moved.
                    if(layer == self.Layer)
                        throw new Exception("The synchronizer should not be on the same layer as the sprites it synchronizes, because that would cause concurrent modification of its own layer. Move the synchronizer or its sprites to a new layer and try again.");
                    // All indices are read before any removal. Removing inside this loop would
                    // shift the positions of later sprites on the same layer and scramble the
                    // order.
                    var index = layer.IndexOf(s);
                    var wrapper = new SortableSpriteWrapper(s, index);
                    withIndex.Add(wrapper);
                }
                

            foreach(var i in withIndex)
            {
                var spr = i.sprite;
                var ind = i.index;
                // Each sprite leaves its layer and keeps its former index as zOrder. Sprites taken
                // from different layers can share an index.
                spr.Layer.RemoveSprite(spr);
                spr.zOrder = ind;
            }

            // Sorts by original layer index: sprites at indices 5, 2 and 9 are re-added as 2, 5,
            // 9. The base content load runs only after all of them are added.
            withIndex.TimSort((a, b) => CompareFunction(a).CompareTo(CompareFunction(b)), true);

            foreach(var i in withIndex)
                AddSprite(i.sprite);
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Lazily yields the stored sprite first. If its animator implements IHasAdditionalSprites,
        /// it then yields each of that animator's additional sprites, so a sprite and its extras
        /// are gathered together.
        /// </summary>
        private IEnumerable<Sprite> GetSpritesToAdd(string name)
        {
            var spr = level.storedSprites[name];
            //The sprites should be manageable by their owners while in the synchronizer.
            //We added them here to have them be managed together, but they should not be removed here.
            yield return spr;
            var animator = spr.TryGetAnimator<IHasAdditionalSprites>();
            if(animator.HasValue)
                foreach(var a in animator.Value.AdditionalSprites)
                    yield return a;
        }

        private int CompareFunction(SortableSpriteWrapper p)
        {
            return p.index;
        }

        private struct SortableSpriteWrapper
        {
            public Sprite sprite;
            public int index;

            public SortableSpriteWrapper(Sprite sprite, int index)
            {
                this.sprite = sprite;
                this.index = index;
            }
        }
    }

    public class ThrowArcRenderer : TextureSpriteRenderer
    {
        /// <summary>
        /// Last dot position reached by the latest Update call, or the obstacle hit point if one
        /// was found. It is (-1000, -1000) before any update.
        /// </summary>
        Vector2 finalPos;
        bool visible;

        int lastIndex; //remember how long the throwing arc actually is
        /// <summary>
        /// Stride between drawn dots: 3 for curved arcs, 1 for the straight line. Draw visits i =
        /// 0, s, 2s while i &lt; lastIndex - s, so lastIndex 40 with stride 3 draws dots 0, 3, ...,
        /// 36.
        /// </summary>
        int indexIncrement;

        Level level;

        TextureSprite sprDot;
        Rectangle dotDestRect;
        Rectangle sourceRect;
        Vector2 origin;

        /// <summary>
        /// X and Y hold dot positions, and Z is passed to the sprite batch as rotation. Dots beyond
        /// the end of a line are parked at (-1000, -1000).
        /// </summary>
        Vector3[] dotList;
        Color drawColor;

        public ThrowArcRenderer(Level level) : base(level.sprites)
        {
            this.level = level;

            dotList = new Vector3[40];

            sprDot = new TextureSprite(level.sprites, @"Misc\Aim\aimDot1_6x6", 6, 6);
            sprDot.LoadTexture();
            sprDot.setOriginMiddle();

            dotDestRect = new Rectangle(0, 0, sprDot.Width, sprDot.Height);
            sourceRect = new Rectangle(0, 0, sprDot.Width, sprDot.Height);
            origin = sprDot.origin;

            finalPos = new Vector2(-1000, -1000);

            drawColor = new Color(255, 255, 255, 200);

            indexIncrement = 3;
        }

        public bool IsVisible()
        {
            return visible;
        }

        public void SetVisible(bool show)
        {
            visible = show;
        }

        public Vector2 GetFinalPos()
        {
            return finalPos;
        }

        /// <summary>
        /// Steps a projectile from (x, y) with its initial velocity taken from speed and ang. Each
        /// step adds a growing gravity term, grav / 1.08 per step, to the vertical speed, capped at
        /// maxFallSpeed.
        /// </summary>
        public void Update (int x, int y, float speed, float ang, float grav, float maxFallSpeed)
        {
            indexIncrement = 3;
            Vector2 position = new Vector2(x, y);

            Vector2 speedVec = GamedevUtility.Geometry.ToVector(speed, ang);

            int p = 0;
            float yCheck = 0f;
            float addX = 0f;
            float addY = 0f;

            lastIndex = dotList.Length;
            while (p < dotList.Length - 1) {
                p++;

                float dirX = speedVec.X;
                float dirY = speedVec.Y;
                // With grav 1.08 and an initial vertical speed of -5, the vertical moves are -4,
                // -3, -2 and so on until the cap.
                yCheck += grav / 1.08f;
                dirY += yCheck;

                //enforce specified max fall speed, else barely noticeable inconsistency occurs
                if (dirY > maxFallSpeed)
                    dirY = maxFallSpeed;

                // Sub-pixel carry: only the whole part of the accumulated motion moves the
                // position, and the fraction waits for the next step. A horizontal speed of 2.5
                // therefore moves 2, 3, 2, 3 pixels.
                addX += dirX;
                addY += dirY;

                int newX = (int)addX;
                int newY = (int)addY;

                position.X += newX;
                position.Y += newY;

                addX -= newX;
                addY -= newY;

                //put the position into the arc's data
                dotList[p].X = position.X;
                dotList[p].Y = position.Y;

                //the arc's direction is set, so we only look at its position
                Vector3 dotAt = dotList[p];
                finalPos.X = dotAt.X;
                finalPos.Y = dotAt.Y;

                // At the first obstacle tile, lastIndex becomes this step and this dot and all
                // later ones are parked offscreen. finalPos keeps the hit point set above. With no
                // hit, lastIndex stays 40.
                if (level.col.HasObstacleTile((int)dotAt.X, (int)dotAt.Y))
                {
                    //mark the end of the arc
                    lastIndex = p;
                    for (int clean = p; clean < dotList.Length; clean++)
                    {
                        dotList[clean].X = -1000;
                        dotList[clean].Y = -1000;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Same stepping as Update, but it starts from the center of the gunner's collision box,
        /// aims at the adjusted mouse position and uses the gunner's gravity values.
        /// </summary>
        public void UpdateGunnerThrowArc(NPCMovements.PickUpNPC gunner)
        {
            indexIncrement = 3;
            TextureSprite self = gunner.self;

            Movements.Gravity gravity = gunner.Gravity;

            Vector2 position = self.collisionRect.Center.AsVector2();

            //find throw position args
            float direction = Geometry.PointDirection(position, Input.adjustedMousePos);
            float dirX = (float)(6 * System.Math.Cos(direction));
            float dirY = (float)(5 * System.Math.Sin(direction));

            float maxUp = Rad.PiOverTwo;
            //0 is up, -1.57 is down
            float yOffset = Geometry.AngleDistance(Rad.PiOverTwo, direction);
            // The angular distance from PiOverTwo, as a fraction of a quarter turn clamped to
            // 0..1, picks an extra 0 to 3 subtracted from the vertical speed. A distance of half a
            // quarter turn subtracts 1.5.
            float normalized = yOffset / maxUp;

            normalized = GamedevUtility.Utility.Clamp(normalized, 0f, 1f);

            float realDims = MathHelper.Lerp(0f, 3f, normalized);

            dirY -= realDims;

            Vector2 speedVec = new Vector2(dirX, dirY);

            int p = 0;
            float yCheck = 0f;
            float addX = 0f;
            float addY = 0f;

            lastIndex = dotList.Length;
            while (p < dotList.Length - 1)
            {
                p++;

                float dirMoveX = speedVec.X;
                float dirMoveY = speedVec.Y;
                yCheck += gravity.MaxPull / 1.08f;
                dirMoveY += yCheck;

                //enforce max fall speed, else barely noticeable inconsistency occurs
                if (dirMoveY > gravity.MaxFallSpeed)
                    dirMoveY = gravity.MaxFallSpeed;

                // Horizontal speed moves 0.05 toward zero after being read for this step, so a
                // start of 6 gives moves of 6, 5.95, 5.9 and so on.
                speedVec.X = GamedevUtility.Utility.StepTowards(speedVec.X, 0.05f, 0f);

                addX += dirMoveX;
                addY += dirMoveY;

                int newX = (int) addX;
                int newY = (int) addY;

                position.X += newX;
                position.Y += newY;

                addX -= newX;
                addY -= newY;

                //put the position into the arc's data
                dotList[p].X = position.X;
                dotList[p].Y = position.Y;

                //the arc's direction is set, so we only look at its position
                Vector3 dotAt = dotList[p];
                finalPos.X = dotAt.X;
                finalPos.Y = dotAt.Y;

                if (level.col.HasObstacleTile((int) dotAt.X, (int)dotAt.Y)) {
                    //mark the end of the arc
                    lastIndex = p;
                    for (int clean = p; clean < dotList.Length; clean++)
                    {
                        dotList[clean].X = -1000;
                        dotList[clean].Y = -1000;
                    }
                    break;
                }
            }
        }
        
        /// <summary>
        /// Lays dots 16 pixels apart along ang, starting at dotList[0], and Draw shows every dot.
        /// </summary>
        public void UpdateStraight (int x, int y, float maxLength, float ang)
        {
            Vector2 position = new Vector2(x, y); //Vector2 is a struct - ergo, this is a copy, not a reference to the position vector (not vital to know)

            int i = 0;
            lastIndex = 0; //the lastIndex of the array that has a sort of true value, so others aren't rendered
            indexIncrement = 1;
            // Stops after covering maxLength or writing 39 dots. With maxLength 64 there are four
            // dots and lastIndex 4, of which Draw shows dots 0 to 2.
            while (i < maxLength && lastIndex < dotList.Length - 1) {
                position += Geometry.ToVector(16, ang);
                i += 16;

                dotList[lastIndex].X = position.X;
                dotList[lastIndex].Y = position.Y;

                //only the position of the tip of the arc is relevant here
                Vector3 posAt = dotList[lastIndex];
                finalPos.X = posAt.X;
                finalPos.Y = posAt.Y;

                // A dot inside an obstacle is parked offscreen with all later ones, and lastIndex
                // is not advanced. The hit point is therefore left out of drawing but stays in
                // finalPos.
                if (level.col.HasObstacleTile((int)posAt.X, (int)posAt.Y))
                {
                    //end the line here
                    for (int k = lastIndex; k < dotList.Length; k++)
                    {
                        dotList[k].X = -1000;
                        dotList[k].Y = -1000;
                    }
                    break;
                }
                else
                {
                    lastIndex++;
                }
            }
        }
        
        /// <summary>
        /// Expects a batch that is already begun. It ends it, begins one with non-premultiplied
        /// blending and point sampling for the dots, then ends and begins again so that later
        /// drawing continues in an open batch.
        /// </summary>
        public override void Draw (ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            if (visible)
            {
                spriteBatch.End();
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null);
                for (int i = 0; i < lastIndex - indexIncrement; i += indexIncrement)
                {
                    Vector3 dotAt = dotList[i];
                    dotDestRect.X = (int)dotAt.X;
                    dotDestRect.Y = (int)dotAt.Y;
                    spriteBatch.Draw(sprDot.TexRenderer._texture[0], dotDestRect, sourceRect, drawColor, dotAt.Z, origin, SpriteEffects.None, 0);
                }
                spriteBatch.End();
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            }
        }
        
        public override void DrawTinted (ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
        {
            if (visible)
            {
                spriteBatch.End();
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null);
                for (int i = 0; i < lastIndex - indexIncrement; i += indexIncrement)
                {
                    Vector3 dotAt = dotList[i];
                    dotDestRect.X = (int)dotAt.X;
                    dotDestRect.Y = (int)dotAt.Y;
                    spriteBatch.Draw(sprDot.TexRenderer._texture[0], dotDestRect, sourceRect, drawColor, dotAt.Z, origin, SpriteEffects.None, 0);
                }
                spriteBatch.End();
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            }
        }
    }
}
