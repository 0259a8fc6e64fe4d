/*
 * Drives a pirate cannon that, once Alert is called, flashes for 30 ticks and then fires one
 * pooled chase bomb at each rectangle defined on its sprite, 10 ticks apart. Constructor arguments
 * give a search light id, an optional vertical launch speed, an optional defeat event and the ids
 * of bombs already placed in the level. LoadAdditionalContent resolves those ids to animators, so
 * it must run before Update. Fired and connected bombs share chaseBombList, and when that list
 * drains the tension music fades out and the defeat event starts. ChaseBombCannonFight builds on
 * the protected fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseBombCannon : PirateCannonBase
    {
        readonly string searchLightId;
        protected int flashDelay;
        protected int bombDelay;
        protected int searchDelay;
        protected int currentBomb;
        protected float bombSpeedY;
        
        SearchLightProxCannon searchLight;
        protected Pool<ReuseSprite> bombPool;
        
        protected ChaseBombIgnoreArea ignoreManager;
        protected LevelManagerPirateAttack pirateAttackManager;
        bool hasSpawned;
        readonly string eventOnDefeat;

        /// <summary>
        /// Holds live bombs from this cannon plus connected ones; HasBombs and the defeat check
        /// both read it.
        /// </summary>
        protected List<ChaseBomb> chaseBombList;
        readonly List<string> connectedBombIds;
        
        public ChaseBombCannon(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            bombPool = Pool.SharedSprites<ChaseBomb>("chasebomb", level, 10, @"Enemies\Chasebomb\spr_ChaseBomb_58x56", 58, 56);
            searchLightId = args[0];
            bombSpeedY = -9;
            // args[1] replaces the default speed of -9, which ShootBomb then scales for each
            // target.
            if (args.Count > 1)
            {
                bombSpeedY = args[1].AsFloat();
            }
            if (args.Count > 2)
            {
                eventOnDefeat = args[2];
                AddEvent(eventOnDefeat);
            }

            chaseBombList = new List<ChaseBomb>();
            
            // Every argument from index 3 on names an enemy in level.enemyList. Without such
            // arguments connectedBombIds stays null and LoadAdditionalContent skips the lookup.
            if (args.Count > 3)
            {
                connectedBombIds = new List<string>();
                for (int i = 3; i < args.Count; i++)
                {
                    connectedBombIds.Add(args[i]);
                }
            }

            
            self.Animator.setAnimationSpeed(1, 0);
        }

        public override void LoadAdditionalContent()
        {
            // The literal text "null" as the id means no search light, and searchLight is left
            // unset.
            if (searchLightId != "null")
            {
                searchLight = level.npcList[searchLightId].MustGetAnimator<SearchLightProxCannon>();
                searchLight.AddCannon(this);
            }

            // Both lookups are optional. When they are absent, ignoreManager is handed to bombs as
            // null and the tension track calls are skipped.
            if (level.npcList.ContainsKey("ChaseBombIgnoreArea"))
            {
                ignoreManager = level.npcList["ChaseBombIgnoreArea"].MustGetAnimator<ChaseBombIgnoreArea>();
            }

            if (connectedBombIds != null)
            {
                foreach (var bombId in connectedBombIds)
                {
                    var bomb = level.enemyList[bombId].MustGetAnimator<ChaseBomb>();
                    chaseBombList.Add(bomb);
                }
            }

            if (level.npcList.ContainsKey("LevelManager"))
            {
                var manager = level.npcList["LevelManager"].TryGetAnimator<LevelManagerPirateAttack>();
                if (manager.HasValue)
                {
                    pirateAttackManager = manager.Value;
                }
            }
            
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Also true while a shot is still pending, so the cannon does not count as empty between
        /// Alert and its first shot.
        /// </summary>
        public bool HasBombs => chaseBombList.Count > 0 || bombDelay > 0;

        /// <summary>
        /// Restarts a volley. With bombDelay at 1, the first bomb fires on the tick after the flash
        /// ends: ticks 1–30 flash, tick 31 fires the first bomb and tick 41 the second.
        /// UpdateOffscreen keeps it firing while off camera.
        /// </summary>
        public override void Alert()
        {
            flashDelay = 30;
            bombDelay = 1;
            currentBomb = 0;
            self.Animator.setAnimation("flash", false, 0);
            self.Animator.setAnimLoops(1, -1);
            self.UpdateOffscreen = true;
            if (pirateAttackManager != null)
            {
                pirateAttackManager.FadeInTensionTrack(240);
            }
        }

        public override void Update(Sprite parent)
        {
            if(!active) { return; }
            // At most one deleted bomb is removed per tick. The break is required because removing
            // from a list inside its own foreach throws on the next step.
            if (chaseBombList.Count > 0)
            {
                foreach (var bomb in chaseBombList)
                {
                    if (bomb.self.ShouldDelete())
                    {
                        chaseBombList.Remove(bomb);
                        break;
                    }
                }

                // This runs only on the tick that empties a non-empty list, so the fade and the
                // event happen once each time the list empties.
                if (chaseBombList.Count <= 0)
                {
                    if (pirateAttackManager != null)
                    {
                        pirateAttackManager.FadeOutTensionTrack();
                    }
                    
                    if (Utility.IsNotNull(eventOnDefeat))
                    {
                        StartEvent(eventOnDefeat);
                    }
                }
            }
            // Flash and firing never overlap: bombDelay waits while flashDelay counts down.
            if (flashDelay > 0)
            {
                flashDelay--;
                if (flashDelay <= 0)
                {
                    self.Animator.setAnimation("idle", false, 0);
                }
            }
            else if (bombDelay > 0)
            {
                bombDelay--;
                if (bombDelay <= 0)
                {
                    ShootBomb();
                    currentBomb++;
                    // After the last rectangle bombDelay stays 0, which ends the volley until the
                    // next Alert.
                    if (currentBomb < self.definedRectangles.Count)
                    {
                        bombDelay = 10;
                    }
                }
            }
        }

        public virtual void ShootBomb()
        {
            var bOpt = bombPool.PlaceParticle(self.X, self.Y, self.Layer);
            if (bOpt.HasValue)
            {
                var b = bOpt.Value.MustGetAnimator<ChaseBomb>();
                var targetX = self.definedRectangles[currentBomb].X;
                var target = self.definedRectangles[currentBomb];
                // Launch speed scales with the target's height relative to rectangle 0. If
                // rectangle 0 is 200 px above the cannon and the target is 100 px above,
                // heightAdjust is 0.5 and the bomb gets -9 × 0.5 = -4.5.
                var heightDistance = (float)(self.definedRectangles[0].Y - self.Y);
                var heightDifference = target.Y - self.Y;
                var heightAdjust = heightDifference / heightDistance;
                b.ShootTowardsTarget(targetX, bombSpeedY * heightAdjust);
                b.SetIgnoreManager(ignoreManager);
                // The barrel turns toward the target point, and the muzzle explosion is drawn 24
                // px out along that angle.
                self.angle = Geometry.PointDirection(self.X, self.Y, target.X, target.Y);
                level.cam.SetWildShake(6, 0.5f, 3);
                AudioManager.PlaySound("chaseBombCannonShoot", "sndHeavyShot2", 10);
                shakeMove.SetShake(6f, 6f);
                Vector2 firePos = self.Pos + Geometry.ToVector(24, self.angle);
                level.effects.CreateSmallExplosion(firePos, self.Layer);
                // The bomb is tracked for the defeat check and also added to
                // CutsceneEnabledEnemies.
                chaseBombList.Add(b);
                level.CutsceneEnabledEnemies.Add(b.self);
            }
        }
    }
}
