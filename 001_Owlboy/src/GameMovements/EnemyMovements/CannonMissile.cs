/*
 * Drives a pirate cannon that fires homing missiles in cycles of flash, shot and reload, all timed
 * in Update frames. Alert or an expiring reload timer starts a 30-frame flash. When the flash
 * ends, the pending one-frame shot places a missile from the shared pool, and if fewer than
 * maxMissiles have been fired another reload is queued 180 frames later. launchedMissiles and
 * currentMissiles track missiles in flight; when one of them is due for deletion its slot is freed
 * and a 120-frame reload follows. BlowLaunchedMissiles explodes every active pool missile and sets
 * dead, which stops further shots.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CannonMissile : PirateCannonBase
    {
        /// <summary>
        /// Frames until the next flash-and-shoot cycle. Zero means no reload is pending, and only
        /// then are finished missiles checked and freed.
        /// </summary>
        private int readyMissileDelay;
        private int flashDelay;
        private int shootDelay;
        /// <summary>
        /// Shots fired and not yet freed. It is incremented on every shot, even when the pool had
        /// no missile to place, and decremented only when a tracked missile is deleted.
        /// </summary>
        private int currentMissiles;
        private int maxMissiles;

        private Pool<ReuseSprite> missilePool;
        private List<PirateHomingMissile> launchedMissiles;

        private bool dead;

        public CannonMissile(Level level, TextureSprite self, TextureSprite parent)
            : base(level, self)
        {
            maxMissiles = 2;

            launchedMissiles = new List<PirateHomingMissile>();
            missilePool = Pool.SharedSprites<PirateHomingMissile>("missile", level, 2, @"Bullets\sprMissile_42x22_strip12", 42, 22);
            // Every pooled missile is given the parent sprite as its ParentChopper before any is
            // fired.
            foreach (ReuseSprite sprite in missilePool)
            {
                sprite.MustGetAnimator<PirateHomingMissile>().ParentChopper = parent;
            }

            self.Animator.setAnimLoops(1, -1);
        }

        public override void Alert()
        {
            flashDelay = 30;
            shootDelay = 1;
            self.Animator.setAnimation("flash", false);
            self.UpdateOffscreen = true;
        }

        public void BlowLaunchedMissiles()
        {
            // Iterates a snapshot of the active missiles, so the loop does not depend on the
            // pool's active collection staying unchanged while missiles explode.
            List<ReuseSprite> missileList = missilePool.ActiveParticles.ToList<ReuseSprite>();
            foreach (ReuseSprite sprite in missileList)
            {
                sprite.MustGetAnimator<PirateHomingMissile>().Explode();
            }
            // dead only blocks the shooting branch; the flash and reload timers keep counting
            // down.
            dead = true;
        }

        public void SetMaxMissiles(int missilesMax)
        {
            maxMissiles = missilesMax;
        }

        public override void Update(Sprite parent)
        {
            // missile ready placement
            if (readyMissileDelay > 0)
            {
                readyMissileDelay--;
                if (readyMissileDelay <= 0)
                {
                    flashDelay = 30;
                    shootDelay = 1;
                    self.Animator.setAnimation("flash", false);
                }
            }
            else // reset idle missile for re-placement
            {
                if (launchedMissiles.Count > 0)
                {
                    foreach (PirateHomingMissile hMissile in launchedMissiles)
                    {
                        // Only one finished missile is freed per frame. The break also leaves the
                        // foreach before the modified list would be enumerated again, which would
                        // throw.
                        if (hMissile.self.ShouldDelete())
                        {
                            launchedMissiles.Remove(hMissile);
                            currentMissiles--;

                            // The freed slot is refilled after 120 frames, then a new 30-frame
                            // flash and a shot follow.
                            readyMissileDelay = 120;

                            break;
                        }
                    }
                }
            }

            // muzzle flare
            if (flashDelay > 0)
            {
                flashDelay--;
                if (flashDelay <= 0)
                {
                    self.Animator.setAnimation("idle", false);
                }
            }
            else if (!dead)
            {
                // shooting
                if (shootDelay > 0)
                {
                    shootDelay--;
                    if (shootDelay <= 0)
                    {
                        // The missile appears 64 units out along the barrel angle, and the smoke
                        // puff appears 24 units out.
                        Vector2 posTranslation = self.Pos + 64.0f.ToVector(self.angle);

                        Option<ReuseSprite> option = missilePool.PlaceParticle(posTranslation, self.Layer);
                        if (option.HasValue)
                        {
                            PirateHomingMissile m = option.Value.MustGetAnimator<PirateHomingMissile>();
                            m.StartSound();
                            m.self.angle = self.angle;
                            level.cam.SetWildShake(6, 0.5f, 3);
                            AudioManager.PlaySound("cannonFightChopperShoot", "impact");
                            AudioManager.PlaySound("cannonFightChopperShoot", "break");
                            AudioManager.PlaySound("cannonFightChopperShoot", "sndHeavyShot2", 10f);
                            shakeMove.SetShake(6.0f, 6.0f);

                            Vector2 posTranslation2 = self.Pos + 24.0f.ToVector(self.angle);
                            level.effects.CreateSmallExplosion(posTranslation2, self.Layer, 0.0f, -1f);

                            launchedMissiles.Add(m);
                        }

                        // Counted outside HasValue, so a shot with an empty pool still uses up one
                        // of maxMissiles.
                        currentMissiles++;

                        // With the default maxMissiles of 2, the first shot makes currentMissiles
                        // 1 and queues a reload. The second shot makes it 2, so no reload is
                        // queued until a launched missile is deleted.
                        if (currentMissiles < maxMissiles)
                        {
                            // respawn missile on cannon
                            readyMissileDelay = 180;
                        }
                    }
                }

            }

            base.Update(parent);
        }

    }
}
