/*
 * Moves a web projectile in toward a guardian head. Its position is kept as an offset from the
 * head, so it follows the head as the head moves. Shoot sets the start point and a speed-20
 * velocity aimed from the offset back to the head. Update shrinks the offset each frame and, on
 * contact, destroys the bullet and drives the head's webbed animation.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GuardianWebBullet : SpriteAnimator
    {
        private readonly TextureSprite guardianHead;
        private Vector2 pos;
        private Vector2 offset;
        private Vector2 velocity;

        public GuardianWebBullet(Level level, TextureSprite self, TextureSprite guardianHead, int offsetX, int offsetY)
            : base(level, self)
        {
            this.guardianHead = guardianHead;
            offset = new Vector2(offsetX, offsetY);
        }

        public void Shoot()
        {
            pos = guardianHead.Pos + offset;

            // The direction runs from the offset toward zero, that is, toward the head. For
            // (-1000, -1000), the speed of 20 splits into about 14.1 per axis.
            var dir = offset.PointDirection(Vector2.Zero);
            velocity = Geometry.ToVector(20, dir);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            offset.X = Utility.StepTowards(offset.X, velocity.X, 0);
            offset.Y = Utility.StepTowards(offset.Y, velocity.Y, 0);

            pos = offset + guardianHead.Pos;

            self.SetPosition(pos);

            if (self.CollidesWith(guardianHead))
            {
                self.destroy();

                // The first hit switches the head to the webbed animation, frozen at frame 0; each
                // later hit advances that animation one frame.
                if (guardianHead.Animator.AnimationPlaying != "webbed")
                {
                    guardianHead.Animator.setAnimation("webbed");
                    guardianHead.Animator.CurrentFrame = 0;
                    guardianHead.Animator.active = false;

                    return;
                }
                else
                {
                    guardianHead.Animator.CurrentFrame++;
                }
            }
        }
    }
}
