/*
 * Hangs a chandelier from the ceiling above it on a chain and lets it act as a platform that
 * swings sideways. The constructor finds the ceiling, creates a back piece, a hook and a tiled
 * chain sprite, and adds a camera focus point. Each update reads left or right input while the
 * hero, or a statue the hero pilots, stands on it. It adds a pull back toward the start and damps
 * both terms. It then moves the chandelier along a shallow arc and re-aims and resizes the chain
 * to reach the hook.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class Chandelier : SpriteAnimator
    {
        /// <summary>
        /// Added to the acceleration on each update while Left or Right is held; the slow argument
        /// lowers it to 0.02.
        /// </summary>
        public float Accel = 0.08f;
        /// <summary>
        /// Larger values weaken the pull back to the center, which is the offset in pixels divided
        /// by this value.
        /// </summary>
        public float ReverseAccelFactor = 400f;
        readonly TextureSprite chainHook;
        readonly TextureSprite chain;
        readonly TextureSprite chandelier;
        readonly TextureSprite backChandelier;
        readonly FocusPointMovement focusPoint;
        int? lastXPos;

        float reverseAcceleration;
        float horizontalAcceleration;
        float horizontalVelocity;
        float offsetX;
        int centerX;
        int origY;

        public Chandelier(Level level, TextureSprite chandelier, Arguments args) : base(level, chandelier)
        {
            bool slow = args.GetMaybe<bool>("slow").OrElse(false);

            this.chandelier = chandelier;
            var chainTop = self.Y - self.Height - 1;
            centerX = self.X;
            origY = self.Y;
            // Moves up in 16-pixel steps until it finds solid ground above. It then steps back
            // down one tile and scans up one pixel at a time to find the exact ceiling edge. Both
            // scans stop once chainTop passes the top edge.
            for (; !level.col.IsObstacleTile(self.X, chainTop) && chainTop >= 0;)
                chainTop -= 16;
            chainTop += 16;
            for (; !level.col.IsObstacleTile(self.X, chainTop) && chainTop >= 0; chainTop--)
                ;

            backChandelier = new TextureSprite(_spriteHandler, 73, 22, "Levels\\Dungeon3\\chandelierSmall");
            backChandelier.SpriteRenderer.loadTexture();
            backChandelier.X = self.X;
            backChandelier.Y = self.Y - 30;
            backChandelier.setOriginMiddle();
            level.layerDictionary["wallLayer"].AddSprite(backChandelier);
            chandelier.addLinkedSprite(backChandelier);
            chandelier.SendToFront = true;
            chainHook = new TextureSprite(_spriteHandler, 21, 8, "Levels\\Dungeon3\\chainTop");
            chainHook.SpriteRenderer.loadTexture();
            chainHook.X = self.X - 1;
            chainHook.Y = chainTop;
            chainHook.setOriginBottom();
            level.spriteLayer.AddSprite(chainHook);
            chain = new TextureSprite(_spriteHandler, 16, 16, "Levels\\Dungeon3\\chain_16x16");
            chain.SpriteRenderer.loadTexture();
            chain.X = self.X;
            // The chain starts 4 pixels above the hook's position, and its origin is its top
            // middle, so it extends from there toward the chandelier.
            chain.Y = chainHook.Y - 4;
            chain.origin = new Vector2(chain.Width / 2, 0);
            ((TextureSpriteRenderer)chain.SpriteRenderer).Repeat = true;
            level.spriteLayer.AddSprite(chain);

            focusPoint = new FocusPointMovement(level.sprites, self, 64, false, 75, -1f, true);
            self.AddAnimator(focusPoint);
            // Sizes the chain once before the first update so it already reaches the chandelier.
            AdjustChainLengthAndAngle();
            self.IsPlatform = true;
            if (slow)
                Accel = 0.02f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) { return; }

            // Either the hero or a piloted statue standing on the chandelier counts as riding it.
            var hasHeroOnChandelier = Collisions.StandingOn(level.hero, level.heroMove.PlayerGravity, chandelier) ||
                                      (level.heroMove.PilotedStatue.HasValue && Collisions.StandingOn(level.heroMove.PilotedStatue.Value, level.heroMove.PilotedStatueGravity, chandelier));

            // Input is read only while the chandelier is in the camera's current room and no game
            // event is queued; the swing below runs regardless.
            if (level.cam.IsInCurrentRoom(self.X, self.Y) && level.gameEvents.isEmpty())
            {
                if (hasHeroOnChandelier)
                {
                    focusPoint.ActivateAndFocus();

                    var input = Input.State;

                    if (input.Left)
                    {
                        horizontalAcceleration -= Accel;
                    }
                    else if (input.Right)
                    {
                        horizontalAcceleration += Accel;
                    }
                }
                else
                {
                    focusPoint.FocusOnHero();
                }
            }
            // Restoring pull: each update adds -(offset) / ReverseAccelFactor. At 40 pixels right
            // of center with a factor of 400, -0.1 is added; at the center nothing is.
            if (self.X > centerX)
            {
                reverseAcceleration += (centerX - self.X) / ReverseAccelFactor;
            }
            if (self.X < centerX)
            {
                reverseAcceleration += (centerX - self.X) / ReverseAccelFactor;
            }

            // Both terms decay by 1 percent per update, so the swing dies out once input stops.
            horizontalAcceleration *= .99f;
            reverseAcceleration *= .99f;
            offsetX += reverseAcceleration + horizontalAcceleration;

            horizontalVelocity = Math.Max(Math.Min(1f, horizontalVelocity), -1f);
            offsetX += horizontalVelocity;

            self.X = (int)(centerX + offsetX);
            // Rising as the square of the offset traces an arc: offsetX = 20 lifts it 400 / 200 =
            // 2 pixels, and 40 lifts it 8.
            self.Y = origY - (int)((offsetX * offsetX) / 200f);
            backChandelier.X = self.X;
            backChandelier.Y = self.Y - 28;

            AdjustChainLengthAndAngle();
        }

        /// <summary>
        /// Aims the chain from the hook to a point 16 pixels above the chandelier. The angle is
        /// reduced by a quarter turn so the chain, with its top-middle origin, hangs along that
        /// line. Its drawn height is the straight distance between the two points.
        /// </summary>
        private void AdjustChainLengthAndAngle()
        {
            var chainTopX = chainHook.X;
            var chainTopY = chainHook.Y;

            var chandelierX = self.X;
            var chandelierY = self.Y - 16;

            float angle = Geometry.PointDirection(chainTopX, chainTopY, chandelierX, chandelierY) - MathHelper.PiOver2;
            chain.angle = angle;
            chain.SetDestinationRectHeight((int)Math.Sqrt(Math.Pow(chandelierX - chainTopX, 2) + Math.Pow(chandelierY - chainTopY, 2)));

            // The source height matches the drawn height, so the repeating texture covers the
            // whole length at its own scale.
            var sprCasted = (TextureSpriteRenderer)chain.SpriteRenderer;
            sprCasted.SetSourceRectHeight(chain.DestinationRect.Height);
        }
    }
}
