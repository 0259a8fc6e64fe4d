/*
 * Extends the chase bomb cannon for a managed fight in which ManagerChaseBombFight, looked up in
 * LoadAdditionalContent, receives every bomb this cannon fires. SetAimAngle starts a 40-tick eased
 * turn. Update plays that turn with a jittering offset and grinding sounds before running the base
 * cannon logic. Shoot fires a single bomb at a given angle and speed outside the base volley, and
 * SetFlashDelay restarts only the flash.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseBombCannonFight : ChaseBombCannon
    {
        ManagerChaseBombFight manager;

        /// <summary>
        /// Holds turn progress from 0 to 1. It starts at 1, so no turn runs until SetAimAngle
        /// resets it.
        /// </summary>
        float moveFactor;
        float origAngle;
        float targetAngle;
        
        public ChaseBombCannonFight(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            moveFactor = 1;
        }

        public override void LoadAdditionalContent()
        {
            manager = level.npcList["ManagerChaseBombFight"].MustGetAnimator<ManagerChaseBombFight>();
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (moveFactor < 1)
            {
                // Steps of 0.025 take 40 ticks to go from 0 to 1.
                moveFactor = Utility.StepTowards(moveFactor, 0.025f, 1f);
                if(moveFactor >= 1){
                    shakeMove.SetShakeAmount(2, 2, true);
                    AudioManager.PlaySound("chaseBombCannonFightEndTurn", "crush");
                }
                else{
                    const int shakeAmount = 1;
                    // A random 1 px offset each tick shakes the sprite while it turns.
                    self.Offset = Geometry.ToVector(shakeAmount, Geometry.Rad(Utility.Randomize(360)));
                    // A crush sound plays every 7th level tick, pitched by the turn's progress.
                    if (level.ticks % 7 == 0)
                    {
                        AudioManager.PlaySoundPitched("chaseBombCannonFightTurn", "crushSmall", moveFactor, -3, true);
                    }
                }
                // Uses ease-out sine between the angle held when SetAimAngle was called and the
                // target, so the turn is fast at first and slows near the end.
                self.angle = Tween.ByFunction(origAngle, targetAngle, moveFactor, Tween.EaseOutSine);
            }
            base.Update(parent);
        }

        /// <summary>
        /// Resets only the flash. bombDelay and currentBomb keep their values, so a pending shot
        /// resumes after the flash.
        /// </summary>
        public void SetFlashDelay(int f)
        {
            flashDelay = f;
            self.Animator.setAnimation("flash", false, 0);
            self.Animator.setAnimLoops(1, -1);
        }

        /// <summary>
        /// Takes degrees. The start angle is the current angle, so calling it again mid-turn begins
        /// from wherever the barrel is.
        /// </summary>
        public void SetAimAngle(float a)
        {
            moveFactor = 0;
            targetAngle = Geometry.Rad(a);
            origAngle = self.angle;
        }

        /// <summary>
        /// Works like the base shot but also registers the bomb with the fight manager.
        /// </summary>
        public override void ShootBomb()
        {
            var bOpt = bombPool.PlaceParticle(self.X, self.Y, self.Layer);
            if (bOpt.HasValue)
            {
                var b = bOpt.Value.MustGetAnimator<ChaseBomb>();
                var targetX = self.definedRectangles[currentBomb].X;
                var target = self.definedRectangles[currentBomb];
                var heightDistance = (float)(self.definedRectangles[0].Y - self.Y);
                var heightDifference = target.Y - self.Y;
                var heightAdjust = heightDifference / heightDistance;
                b.ShootTowardsTarget(targetX, bombSpeedY * heightAdjust);
                b.SetIgnoreManager(ignoreManager);
                self.angle = Geometry.PointDirection(self.X, self.Y, target.X, target.Y);
                level.cam.SetWildShake(6, 0.5f, 3);
                AudioManager.PlaySound("chaseBombCannonFightShootBomb", "sndHeavyShot2", 10);
                shakeMove.SetShake(6f, 6f);
                Vector2 firePos = self.Pos + Geometry.ToVector(24, self.angle);
                level.effects.CreateSmallExplosion(firePos, self.Layer);
                chaseBombList.Add(b);
                manager.AddBomb(b);
                level.CutsceneEnabledEnemies.Add(b.self);
            }
        }

        /// <summary>
        /// The angle is given in degrees and applied to the barrel directly, and unfoldDelay is
        /// forwarded to the bomb. Neither currentBomb nor bombDelay is touched.
        /// </summary>
        public void Shoot(float angle, float speed, int unfoldDelay)
        {
            var bOpt = bombPool.PlaceParticle(self.X, self.Y, self.Layer);
            if (bOpt.HasValue)
            {
                var b = bOpt.Value.MustGetAnimator<ChaseBomb>();
                float newAngle = angle.ToRadians();
                b.Shoot(newAngle, speed);
                b.SetUnfoldDelay(unfoldDelay);
                self.angle = newAngle;
                level.cam.SetWildShake(6, 0.5f, 3);
                AudioManager.PlaySound("chaseBombCannonFightShoot", "sndHeavyShot2", 10);
                shakeMove.SetShake(6f, 6f);
                Vector2 firePos = self.Pos + Geometry.ToVector(24, self.angle);
                level.effects.CreateSmallExplosion(firePos, self.Layer);
                chaseBombList.Add(b);
                manager.AddBomb(b);
                level.CutsceneEnabledEnemies.Add(b.self);
            }
        }
    }
}
