/*
 * Moves a napalm blob under gravity and slows its bullet until something stops it, then fades it
 * out and destroys it. Each frame it runs the level's four wall checks against the gravity
 * movement and ORs the gravity's collision flags. The first collision zeroes the bullet's speed,
 * turns gravity off and drops alpha below 1. From then on the slow fade branch runs until alpha
 * reaches 0. A 200-frame lifespan, exposed as BulletLifeSpan, triggers an extra 0.1 alpha drop at
 * the exact tick it hits 0.
 */
using System.Linq;

using GamedevUtility;

using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


using static Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class NapalmParticleMovement : SpriteAnimator
    {
        private readonly Gravity gravity;
        private readonly TextureSpriteAnimator anims;
        private readonly BulletMovement bullet;

        /// <summary>
        /// Starts at 0 and is decremented every active frame, so each frame gives the parent a
        /// lower z-order than the frame before.
        /// </summary>
        private int zOrder;
        private int timer;

        public NapalmParticleMovement(Level level, TextureSprite self, TextureSpriteAnimator anims, BulletMovement bullet) : base(level, self)
        {
            this.anims = anims;
            this.bullet = bullet;
            gravity = MovementCreator.CreateGravityMovement(self, level);
            self.AddAnimator(gravity);
            // Default lifespan in frames. Callers can override it through BulletLifeSpan.
            timer = 200;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                parent.zOrder = zOrder--;
                timer--;
                // These checks fill the gravity movement's collision flags, which Collided then
                // reads in the same frame.
                level.col.CheckBottom(self, gravity);
                level.col.CheckTop(self, gravity);
                level.col.CheckRight(self, gravity);
                level.col.CheckLeft(self, gravity);

                var collided = Collided();
                if (collided)
                {
                    bullet.Speed = 0f;
                    bullet.speedUpBullet = false;
                    // Taking 0.01 off an alpha of 1 moves the blob into the fade branch below.
                    // Alpha only decreases in this class, so the blob never returns to the
                    // full-alpha branch.
                    parent.Alpha -= 0.01f;
                    gravity.active = false;
                }
                // The exact comparison means this branch only holds for a blob that has not yet
                // collided or started fading.
                if (parent.Alpha == 1f)
                {
                    parent.Visible = true;
                    // Matches only on the frame the countdown reaches exactly 0, since the timer
                    // keeps decreasing past it.
                    if (timer == 0f)
                    {
                        parent.Alpha -= 0.1f;
                    }

                    // While airborne, the bullet loses a random amount of speed from 0 up to 0.04
                    // each frame.
                    bullet.Speed -= 0.04f * (float)_spriteHandler.RandomGenerator.NextDouble();
                }
                else
                {
                    // At 0.001 per frame, a blob starting at 0.99 alpha needs about 990 frames to
                    // vanish, less if later frames add further collision drops.
                    parent.Alpha -= 0.001f;
                    if (bullet.Speed != 0f)
                    {
                        bullet.Speed -= 0.6f * (float)_spriteHandler.RandomGenerator.NextDouble();
                    }
                    if (parent.Alpha <= 0f)
                    {
                        parent.destroy();
                    }
                }
            }
        }

        private bool Collided()
        {
            // True if any of the gravity movement's collision flags is set.
            return gravity.collision.AsParallel<bool>().Aggregate<bool, bool>(false, (current, col) => current | col);
        }

        public int BulletLifeSpan
        {
            get => timer;
            set => timer = value;
        }
    }
}
