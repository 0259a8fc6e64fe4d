/*
 * Drives a pirate cannon that lobs proximity bombs at the hero after an alert. Alert starts a
 * 30-frame flash; when it ends bombIndex is reset, and the pending one-frame shot places a bomb
 * from the shared pool, aims it near the hero and tilts the cannon along the bomb's velocity.
 * Further bombs follow every 15 frames until bombIndex reaches maxBombs, after which another Alert
 * is needed to fire again. launchedBombs holds bombs in flight so BlowLaunchedBombs can explode
 * them, and Update drops at most one deleted bomb from it per frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{

    public class CannonProxBombChopper : PirateCannonBase
    {
        private int flashDelay;
        private int shootDelay;
        private int bombIndex;
        private int maxBombs;

        private Pool<ReuseSprite> bombPool;
        private List<ProxBomb> launchedBombs;

        public CannonProxBombChopper(Level level, TextureSprite self)
            : base(level, self)
        {
            maxBombs = 1;

            launchedBombs = new List<ProxBomb>();
            // Up to 15 bombs are shared under the "proxybomb" key.
            bombPool = Pool.SharedSprites<ProxBomb>("proxybomb", level, 15,
                @"Levels\Hazards\sprPirateSmallBomb_43x55", 43, 55);
        }

        public override void Alert()
        {
          this.flashDelay = 30;
          this.shootDelay = 1;
          this.self.Animator.setAnimation("flash", false, 0);
          this.self.Animator.setAnimLoops(1, -1);
          this.self.UpdateOffscreen = true;
        }

        public void BlowLaunchedBombs()
        {
            if(launchedBombs.Count > 0)
            {
                // Every tracked bomb is exploded, but the list is not cleared here. Entries leave
                // it only once Update sees them marked for deletion.
                foreach (ProxBomb pBomb in launchedBombs)
                {
                    pBomb.Explode();
                }
            }
        }

        public void SetMaxBombs(int bombsMax)
        {
            maxBombs = bombsMax;
        }

        public override void Update(Sprite parent)
        {
            if (launchedBombs.Count > 0)
            {
                foreach (ProxBomb pBomb in launchedBombs)
                {
                    if (pBomb.self.ShouldDelete())
                    {
                        // The break leaves the foreach right after the removal, since enumerating
                        // the modified list again would throw. It also limits removal to one bomb
                        // per frame.
                        launchedBombs.Remove(pBomb);

                        break;
                    }
                }
            }

            if (flashDelay > 0)
            {
                flashDelay--;
                if (flashDelay <= 0)
                {
                    // Resetting here makes each flash start a fresh volley counted from zero.
                    bombIndex = 0;
                    self.Animator.setAnimation("idle", false, 0);
                }

            }
            else //shooting
            {
                if (shootDelay > 0)
                {
                    shootDelay--;
                    if (shootDelay <= 0)
                    {
                        Option<ReuseSprite> bM = bombPool.PlaceParticle(self.X, self.Y, self.Layer);
                        if(bM.HasValue)
                        {
                            ProxBomb bomb = bM.Value.MustGetAnimator<ProxBomb>();
                            int xPos = level.hero.X;
                            // The target is the hero's X, kept within 300 of the cannon and then
                            // shifted by 32 minus Utility.Randomize(64). For example, a cannon at
                            // 1000 and a hero at 1500 give 1300 before the random shift.
                            xPos = Utility.Clamp(xPos, self.X - 300, self.X + 300);
                            xPos += 32 - Utility.Randomize(64);
                            float yPos = -9.0f;
                            bomb.ShootTowardsTarget(xPos, yPos);
                            // Passes 20 * 16 = 320 as the bomb's maximum blow delay.
                            bomb.SetBlowDelayMax(20 * 16);
                            self.angle = Geometry.GetAngle(bomb.GetVelocity());
                            level.cam.SetWildShake(6, 0.5f, 3);
                            AudioManager.PlaySound("cannonProxBombChopperShoot", "sndHeavyShot2", 10f);
                            shakeMove.SetShake(6.0f, 6.0f);
                            Vector2 posSmokeCorrection = self.Pos + 24.0f.ToVector(self.angle);
                            level.effects.CreateSmallExplosion(posSmokeCorrection, self.Layer, 0.0f, -1f);
                            launchedBombs.Add(bomb);
                        }

                        // Counted even when the pool had no bomb. With the default maxBombs of 1,
                        // no follow-up shot is queued.
                        bombIndex++;
                        if (bombIndex < maxBombs)
                        {
                            // respawn next bomb on cannon
                            shootDelay = 1 * 15;
                        }
                    }

                }


            }

            base.Update(parent);
        }

    }
}
