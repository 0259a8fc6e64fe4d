/*
 * A simple cannon that fires on a global schedule. Whenever the level's tick count is a multiple
 * of shootDelayMax, it fires a ball at speed 3 along its angle with a configurable lifetime.
 * Cannons sharing a period therefore fire in step, and a shot is skipped on any scheduled tick
 * where UpdateCannon is not called. Arguments in order: shootDelay, shootDelayMax (defaults to
 * shootDelay), and ball lifetime (default 180).
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateAutoCannonBasic : PirateCannonBase
    {
        private int shootDelay;
        private int shootDelayMax;
        private int cannonballDeathDelay;

        private Pool<ReuseSprite> bulletPool;

        public PirateAutoCannonBasic(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            bulletPool = Pool.SharedSprites<CannonBall>("CannonBalls", level, 50, "Bullets\\cannonball_29x29_strip6", 29, 29);
            shootDelay = 80;
            // shootDelay is used only as the default for shootDelayMax.
            if (args.Count > 0) shootDelay = Parse.AsInt(args[0]);
            shootDelayMax = shootDelay;
            if (args.Count > 1) shootDelayMax = Parse.AsInt(args[1]);
            cannonballDeathDelay = 180;
            if (args.Count > 2) cannonballDeathDelay = Parse.AsInt(args[2]);
            self.Animator.setAnimationSpeed(1, 0);
            self.Animator.setAnimLoops(1, -1);
        }

        public void UpdateCannon()
        {
            if (!active || !level.enemyMovementEnabled) return;
            // The wind-up animation starts 30 frames before each shot.
            if ((level.ticks + 30) % shootDelayMax == 0)
            {
                self.Animator.setAnimation(1);
            }
            if (level.ticks % shootDelayMax == 0)
            {
                self.Animator.setAnimation(0);
                Shoot();
            }
        }

        private void Shoot()
        {
            shakeMove.SetShake(4, 4);

            var pos = self.Pos + ToVector(25, self.angle);
            Option<ReuseSprite> mayBeBullet = bulletPool.PlaceParticle(pos, level.spriteLayer);
            if (mayBeBullet.HasValue)
            {
                var bullet = mayBeBullet.Value.MustGetAnimator<CannonBall>();
                // The ball's velocity and lifetime are set after placement, overriding the
                // defaults from its reset.
                bullet.SetVelocity(self.angle, 3);
                bullet.SetDeathDelay(cannonballDeathDelay);
                bullet.self.UpdateOffscreen = self.UpdateOffscreen;
                bullet.self.IsFlipped = self.angle > Geometry.Rad(90);

                // Camera shake and sound only happen when the cannon is visible.
                if (self.IsInsideView(level))
                {
                    level.cam.SetWildShake(6, .5f, 1);
                    AudioManager.PlaySound("PirateAutoCannonBasicShoot", "sndHeavyShot2", 6);
                }
            }

            var explodePos = self.Pos + ToVector(40, self.angle);
            level.effects.CreateSmallExplosion(explodePos, level.spriteLayer);
        }
    }
}
