/*
 * The carried and thrown form of a gawk: a throwable, pullable pickup that passes wall hits and
 * web pulls on to its EnemyGawkMovement. Wall impacts raise dust on the struck side and call
 * HitWall. A gawk left at zero health or below stops dead with a strong camera shake in place of
 * the normal collision handling.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkPickup : PickUpItem
    {
        private EnemyGawkMovement gawkMove;

        /// <summary>
        /// Starts inactive, throwable and pullable, with a top speed of 9.
        /// </summary>
        public GawkPickup(Level level, TextureSprite self, EnemyGawkMovement gawkMove, Gravity grav) : base(level, self, grav, -3, -22, 0, true, 4)
        {
            this.gawkMove = gawkMove;
            IsThrowable = true;
            SpeedMax = 9;
            active = false;
            canPull = true;
            collisionSound = "hitWall2";
        }

        protected override void CollisionEffect(int direction)
        {
            // Direction 0 puts dust on the right edge at 270 degrees, 2 on the left edge at 90, 1
            // on the top at 180 and 3 on the bottom at 0.
            switch (direction)
            {
                case 0:
                    CreateLandingDust(self.collisionRect.Right, self.CenterY, 270.ToRadians());
                    break;
                case 2:
                    CreateLandingDust(self.collisionRect.Left, self.CenterY, 90.ToRadians());
                    break;
                case 1:
                    CreateLandingDust(self.CenterX, self.collisionRect.Top, 180.ToRadians());
                    break;
                case 3:
                    CreateLandingDust(self.CenterX, self.collisionRect.Bottom, 0);
                    break;
            };
            AudioManager.PlaySound("GawkPickupCollisionEffect", this.collisionSound, volume: -3f);
            gawkMove.HitWall();
            // Health is read after HitWall, so the impact that brings it to zero takes the
            // breaking branch.
            if (gawkMove.health <= 0)
            {
                grav.active = false;
                gawkMove.SetVelocity(Vector2.Zero);
                //Breaking so shake the screen
                level.cam.SetWildShake(12, 0.5f, 3);
                AudioManager.PlaySound("GawkPickupCollisionEffect2", this.collisionSound, volume: 0f);
            }
            else
                base.CollisionEffect(direction);
        }

        public override void WebPull(TwigWebAnchor web)
        {
            base.WebPull(web);
            // Being pulled by a web also traps the gawk this pickup carries.
            gawkMove.Trap(this);
        }


        public override Option<Vector2> GrapplePoint => self.CenterPos;
        public override bool CanPull
        {
            get
            {
                return canPull;
            }
            set
            {
                canPull = value;
            }
        }
    }
}
