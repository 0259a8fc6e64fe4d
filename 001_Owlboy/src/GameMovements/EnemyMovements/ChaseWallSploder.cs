/*
 * Spawns falling debris from a pool of 50 reusable Fragment particles. Explode scatters two
 * batches of 25 from a rectangle, one on the sprite's own layer and one on "aboveLayer", and
 * stores that rectangle. MoreDebris reuses the stored rectangle to throw two more batches into
 * "lavalayer". Each placement callback sets the starting velocity, and from then on Fragment
 * applies spin, gravity and drag on every update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    // Class to explode chasewall when in a room.
    public class ChaseWallSploder : SpriteAnimator
    {
        /// <summary>
        /// Each fragment gets its own random spin at construction and keeps it for its whole life.
        /// </summary>
        class Fragment : BaseParticle
        {
            private readonly float rotateSpeed;

            public Fragment(Level level, TextureSprite self) : base(level, self)
            {
                rotateSpeed = (float)Rad.Between(-0.2f, 0.2f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                self.angle += rotateSpeed;
                // Gravity of 0.06 per update plus 1% drag on both axes, so horizontal speed decays
                // while falling speed builds.
                velocity.Y += 0.06f;
                velocity *= 0.99f;
                UpdatePos();

                // Once the updated sprite's top edge drops below the camera's bottom edge, it is
                // off screen and gets destroyed.
                if (parent.RealDestRect.Top > level.cam.Bottom())
                {
                    self.destroy();
                }
            }
        }

        readonly SpriteList aboveLayer;
        readonly Pool<ReuseSprite> particles;
        Rectangle spawnRect;

        public ChaseWallSploder(Level level, TextureSprite self) : base(level, self)
        {
            aboveLayer = level.layerDictionary["aboveLayer"];
            particles = Pool.Populate<Fragment>(level, 50, Sprites.IceFrags);
        }

        public void Explode(Rectangle insideRect)
        {
            // The stored rectangle is what MoreDebris offsets from, so MoreDebris must be called
            // after Explode or it uses a default Rectangle.
            particles.PlaceSeveral(insideRect, 25, self.Layer, AdjustTrajectory);
            particles.PlaceSeveral(insideRect, 25, aboveLayer, AdjustTrajectory);
            spawnRect = insideRect;
        }

        public void MoreDebris()
        {
            // Shifted 45 left and 30 up: a rectangle at (100, 200) becomes (55, 170).
            var debrisRect = spawnRect.WithOffset(-45, -30);
            particles.PlaceSeveral(debrisRect, 25, level.layerDictionary["lavalayer"], PlaceInBackground);
            particles.PlaceSeveral(debrisRect, 25, level.layerDictionary["lavalayer"], PlaceInForeground);
        }

        public void AdjustTrajectory(ReuseSprite sprite)
        {
            var animator = sprite.MustGetAnimator<BaseParticle>();
            Vector2 vel = Geometry.ToVector(5 + Utility.Randomize(5),
                Rad.Random);
            // The direction is fully random, but forcing X positive makes every fragment fly
            // rightward.
            vel.X = Utility.Abs(vel.X);
            animator.Velocity = vel;
        }

        void PlaceInBackground(ReuseSprite sprite)
        {
            var animator = sprite.MustGetAnimator<BaseParticle>();
            Vector2 vel = Geometry.ToVector(3 + Utility.Randomize(3),
                Rad.Between(Rad.FromDeg(-45), Rad.FromDeg(0)));
            animator.Velocity = vel;
            sprite.Tint = Color.Gray;
        }

        void PlaceInForeground(ReuseSprite sprite)
        {
            var animator = sprite.MustGetAnimator<BaseParticle>();
            Vector2 vel = Geometry.ToVector(3 + Utility.Randomize(3),
                Rad.Between(Rad.FromDeg(-45), Rad.FromDeg(0)));
            animator.Velocity = vel;
            sprite.Tint = Color.White;
        }
    }
}
