/*
 * Moves one leaf thrown out by BushMovement. It first flies with the velocity it was given and
 * slows by a random deceleration. When it is close to a drift speed, it switches to a steady drift
 * of 0.5 to 0.8 on X and 0.5 on Y, starts its 12-frame animation and fades out. When it fades out
 * or leaves the view, it destroys itself and lowers BushMovement's shared leaf count.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BushLeaf : SpriteAnimator
    {
        TextureSpriteAnimator anims;
        /// <summary>
        /// Position is kept in floats so small velocities add up; the sprite gets the truncated
        /// pixel values each frame.
        /// </summary>
        Vector2 pos;
        Vector2 velocity;
        float deaccel;
        bool shootingOut = true;

        public BushLeaf(SpriteHandler spriteHandler, TextureSprite self, Vector2 velocity)
            : base(spriteHandler, self)
        {
            this.pos.X = self.X;
            this.pos.Y = self.Y;
            this.velocity = velocity;
            anims = new TextureSpriteAnimator(spriteHandler, 1);
            anims.setAnimationDetails(0, 12, -1, 0, 0.05f, -1, "", 0, null);
            anims.CurrentFrame = GameInfo.random.Next(12);
            anims.active = false;

            self.AddAnimator(anims);

            // A deceleration between 0.03 and 0.05 per frame, so leaves from one burst settle at
            // different times.
            deaccel = 0.03f + ((float)GameInfo.random.NextDouble() * 0.02f);
        }

        public override void Update(Sprite parent)
        {


            base.Update(parent);





            if (shootingOut)
            {
                // X is eased toward 0.5 rather than 0, so the leaf is already drifting in positive
                // X when the shoot-out ends.
                if (velocity.X > 0.5f)
                {
                    velocity.X -= deaccel;
                }
                if (velocity.X < 0.5f)
                {
                    velocity.X += deaccel;
                }

                if (velocity.Y > 0)
                {
                    velocity.Y -= deaccel;
                }
                if (velocity.Y < 0)
                {
                    velocity.Y += deaccel;
                }

                // The test also passes whenever |X| is below 0.5, because deltaX is then negative.
                // For example, with deaccel 0.04, X 0.52 and Y 0.01 give 0.02 and 0.01, both under
                // 0.04, so the drift starts.
                float deltaX = System.Math.Abs(velocity.X) - 0.5f;
                if (deltaX < deaccel && System.Math.Abs(velocity.Y) < deaccel)
                {
                    velocity.X = 0.5f + ((float)GameInfo.random.NextDouble() * 0.3f);
                    velocity.Y = 0.5f;

                    shootingOut = false;
                    anims.active = true;
                }
            }
            else
            {
                // At 0.01 per frame, a fully opaque leaf fades away in about 100 frames.
                self.Alpha -= 0.01f;
                if (self.Alpha <= 0)
                {
                    self.destroy();
                    BushMovement.NumberOfLeavesOnScreen--;
                }
            }


            if (!self.IsInsideView(level))
            {
                self.destroy();
                BushMovement.NumberOfLeavesOnScreen--;
            }

            // The float position takes the velocity and is cut down to whole pixels on the sprite.
            this.pos = pos + velocity;
            self.X = (int)pos.X;
            self.Y = (int)pos.Y;
        }
    }
}
