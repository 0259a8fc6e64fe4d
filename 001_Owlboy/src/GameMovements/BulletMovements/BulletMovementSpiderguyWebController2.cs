/*
 * Animates a web centre that springs toward the midpoint between two fixed anchor points, and
 * keeps two strand sprites stretched from it to each anchor. The constructor stores the anchors,
 * computes their midpoint once and gives the web a starting velocity aimed at that midpoint.
 * Update then accelerates the web toward the midpoint and damps it on each crossing until it
 * settles. It writes the truncated position back to the sprite, then re-aims and resizes both
 * strands. The anchor points and midpoint are only set in the constructor, so the rest position
 * never moves afterwards.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System;

namespace Owlboy.GameMovements.BulletMovements
{
    public class BulletMovementSpiderguyWebController2 : SpriteAnimator
    {
        /// <summary>
        /// Sub-pixel position of the web centre; self.X and self.Y only receive its truncated
        /// integer copy, so small velocities still build up here between frames.
        /// </summary>
        private Vector2 pos;
        private Vector2 velocity;
        private Vector2 anchorPoint1;
        private Vector2 anchorPoint2;
        private Vector2 midPoint;
        private TextureSprite sprWeb1;
        private TextureSprite sprWeb2;

        public BulletMovementSpiderguyWebController2(Level level, TextureSprite self, Vector2 anchorPoint1, Vector2 anchorPoint2, TextureSprite sprWeb1, TextureSprite sprWeb2) : base(level, self)
        {
            this.anchorPoint1 = anchorPoint1;
            this.anchorPoint2 = anchorPoint2;
            midPoint.X = (anchorPoint1.X + anchorPoint2.X) / 2;
            midPoint.Y = (anchorPoint1.Y + anchorPoint2.Y) / 2;

            pos = new Vector2(self.X, self.Y);

            this.sprWeb1 = sprWeb1;
            this.sprWeb2 = sprWeb2;

            // Starting speed is one twenty-fifth of the distance to the midpoint on each axis,
            // capped at 16. A midpoint 200 px to the right gives 8; one 600 px away gives 24,
            // which is clamped to 16.
            velocity.X = (midPoint.X - pos.X) / 25;
            if (velocity.X > 16)
                velocity.X = 16;
            if (velocity.X < -16)
                velocity.X = -16;
            velocity.Y = (midPoint.Y - pos.Y) / 25;
            if (velocity.Y > 16)
                velocity.Y = 16;
            if (velocity.Y < -16)
                velocity.Y = -16;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Position before this step, used below to tell whether the move crossed the midpoint.
            Vector2 tempPosition = pos;

            // Constant 0.5 acceleration toward the midpoint on each axis; an axis exactly on the
            // midpoint gets none.
            if (pos.X > midPoint.X)
                velocity.X -= 0.5f;

            if (pos.X < midPoint.X)
                velocity.X += 0.5f;

            if (pos.Y > midPoint.Y)
                velocity.Y -= 0.5f;

            if (pos.Y < midPoint.Y)
                velocity.Y += 0.5f;

            // Cap again after accelerating so neither axis can exceed 16 px per update in either
            // direction.
            if (velocity.X > 16)
                velocity.X = 16;
            if (velocity.X < -16)
                velocity.X = -16;

            if (velocity.Y > 16)
                velocity.Y = 16;
            if (velocity.Y < -16)
                velocity.Y = -16;

            pos += velocity;

            // On crossing the midpoint, X keeps half its speed and Y three quarters, so the web
            // overshoots a few times. Once the damped speed is 2 or less, it is zeroed and the
            // position is snapped onto the midpoint. For example, X speed 6 becomes 3 and swings
            // back; a later crossing at -3.5 becomes -1.75 and stops.
            if (velocity.X > 0 && tempPosition.X < midPoint.X && pos.X >= midPoint.X)
            {
                velocity.X = (float)(velocity.X * 0.5);

                if (Math.Abs(velocity.X) <= 2)
                {
                    velocity.X = 0;
                    pos.X = midPoint.X;
                }
            }

            if (velocity.X < 0 && tempPosition.X > midPoint.X && pos.X <= midPoint.X)
            {
                velocity.X = (float)(velocity.X * 0.5);

                if (Math.Abs(velocity.X) <= 2)
                {
                    velocity.X = 0;
                    pos.X = midPoint.X;
                }
            }

            if (velocity.Y > 0 && tempPosition.Y < midPoint.Y && pos.Y >= midPoint.Y)
            {
                velocity.Y = (float)(velocity.Y * 0.75);

                if (Math.Abs(velocity.Y) <= 2)
                {
                    velocity.Y = 0;
                    pos.Y = midPoint.Y;
                }
            }

            if (velocity.Y < 0 && tempPosition.Y > midPoint.Y && pos.Y <= midPoint.Y)
            {
                velocity.Y = (float)(velocity.Y * 0.75);

                if (Math.Abs(velocity.Y) <= 2)
                {
                    velocity.Y = 0;
                    pos.Y = midPoint.Y;
                }
            }

            self.X = (int)pos.X;
            self.Y = (int)pos.Y;

            sprWeb1.X = self.X;
            sprWeb1.Y = self.Y;
            sprWeb2.X = self.X;
            sprWeb2.Y = self.Y;

            // Each strand sits at the web centre, is rotated by the atan2 angle toward its anchor
            // and is widened to the distance to that anchor. The renderer's source width is set to
            // the same value so the texture is not scaled along the strand.
            float h = (float)(anchorPoint1.X - self.X);
            float v = (float)(anchorPoint1.Y - self.Y);

            float angle = (float)(Math.Atan2(v, h));
            sprWeb1.angle = angle;
            sprWeb1.SetDestinationRectWidth((int)(Math.Sqrt(Math.Pow(self.X - anchorPoint1.X, 2) + Math.Pow(self.Y - anchorPoint1.Y, 2))));

            TextureSpriteRenderer spriteRenderer = sprWeb1.SpriteRenderer as TextureSpriteRenderer;
            spriteRenderer.SetSourceRectWidth(sprWeb1.DestinationRect.Width);

            h = (float)(anchorPoint2.X - self.X);
            v = (float)(anchorPoint2.Y - self.Y);

            angle = (float)(Math.Atan2(v, h));
            sprWeb2.angle = angle;
            sprWeb2.SetDestinationRectWidth((int)(Math.Sqrt(Math.Pow(self.X - anchorPoint2.X, 2) + Math.Pow(self.Y - anchorPoint2.Y, 2))));

            spriteRenderer = sprWeb2.SpriteRenderer as TextureSpriteRenderer;
            spriteRenderer.SetSourceRectWidth(sprWeb2.DestinationRect.Width);
        }
    }
}
