/*
 * Runs a fight that triggers on entering an area: it fires a start event, waits until every
 * registered enemy is dead, fires an end event, then stages a long death sequence for the last
 * enemy to fall. BattleReady instances register themselves through AddEnemy while content loads.
 * StartBattle switches them on. Update then polls CheckDefeatedEnemies each frame until the list
 * is empty. The final enemy is shaken and flashed red, and explodes 240 frames after its defeat.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BattleRoomBase : SpriteAnimator
    {
        private readonly string eventOnStart;
        private readonly string eventOnEnd;

        protected bool isTriggered;
        protected bool isBattleStarted;

		private List<BattleReady> enemyList;

        private BaseEnemyMovement lastEnemy;
        
        /// <summary>
        /// Frames counted since the last enemy was chosen. Only advances while lastEnemy is set.
        /// </summary>
        private int deathTimer;

        private ShakerMovement lastEnemyShakeMove;
        private FullColorShader lastEnemyFlashShader;
        /// <summary>
        /// Frames left in the current red flash. See the countdown near the end of Update.
        /// </summary>
        private int flashDelay;

        public BattleRoomBase(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            eventOnStart = args[0];
            eventOnEnd = args[1];

            AddEvent(eventOnStart);
            AddEvent(eventOnEnd);

            enemyList = new List<BattleReady>();

            lastEnemyFlashShader = new FullColorShader(_spriteHandler, Color.Red);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Fires the start event at most once, only if the level has no flag under that
                // event name and the hero overlaps the room's first defined rectangle.
                if (!isTriggered && !level.Flags.ContainsKey(eventOnStart) && level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    StartEvent(eventOnStart);
                    isTriggered = true;
                }

                // If the list is already empty when the battle starts, this is true on the first
                // check and the end event fires straight away.
                if (isBattleStarted && CheckDefeatedEnemies())
                {
                    isBattleStarted = false;
                    
                    StartEvent(eventOnEnd);
                }

                if (lastEnemy != null)
                {
                    deathTimer++;

                    // The first 60 frames are quiet. From frame 70 to 230, every tenth frame
                    // shakes the enemy and throws out dust. Frame 240 is handled before the modulo
                    // test: it explodes and destroys the enemy, and clearing lastEnemy stops the
                    // sequence.
                    if (deathTimer > 60)
                    {
                        if (deathTimer == 240)
                        {
                            level.cam.SetWildShake(6, 0.5f);
							level.effects.CreateExplosionCentered(lastEnemy.self.Center.AsVector2(), self.Layer, null, null, true);

                            AudioManager.PlaySound("battleRoomDeath", "sndExplodeBig");
                            lastEnemy.self.destroy();
                            lastEnemy = null;
                        }
                        else 
                        {
                            if(deathTimer % 10 == 0)
                            {
                                lastEnemyShakeMove.SetShakeAmount(5, 5);
                                flashDelay = 3;

                                // Picks a random direction, spawns dust 16 px from the enemy's
                                // centre that way, and tilts it 60 degrees back from that
                                // direction.
                                float effectDirection = Geometry.Rad(Utility.Randomize(360));
                                var effectPos = lastEnemy.self.CenterPos;
                                Geometry.MoveInDirection(ref effectPos, 16, effectDirection);

                                var effect = level.effects.CreateExplosionDustEffect(effectPos, self.Layer);
                                if(effect != null)
                                {
                                    effect.angle = effectDirection - Utility.ToRadians(60);
                                }

                                level.cam.SetWildShake(3, 0.5f);
                                AudioManager.PlaySound("battleRoomExplode", "explode");
                            }
                        }
                    }

                    // A flash set to 3 keeps UseEffect on for two frames (3→2, 2→1) and turns it
                    // off when the count reaches 0. The red shader comes from FocusOnLastEnemy.
                    if (flashDelay > 0)
                    {
                        flashDelay--;
                        lastEnemy.self.UseEffect = flashDelay > 0;
                    }

                }

            }

            base.Update(parent);
        }



        private bool CheckDefeatedEnemies()
        {
            // Removing from enemyList inside the foreach would invalidate the enumerator. So each
            // removal breaks out of the foreach, and the outer loop rescans until a pass removes
            // nothing.
            bool innerLoopBreaker = true;
            while (innerLoopBreaker)
            {
                innerLoopBreaker = false;

            	foreach(var battleReady in enemyList)
            	{
                    BaseEnemyMovement enemyMovement = battleReady.EnemyMove;

            	    if(enemyMovement.health <= 0 || enemyMovement.self.ShouldDelete())
                    {
                        // The enemy that becomes last is whichever one is removed while it is
                        // alone in the list. If two die on the same frame, the first one found is
                        // removed at count 2, and the second becomes lastEnemy.
                        if(enemyList.Count == 1)
                        {
                            lastEnemy = enemyMovement;
                            lastEnemyShakeMove = new ShakerMovement(level, enemyMovement.self);
                            enemyMovement.self.AddAnimator(lastEnemyShakeMove);

                            AudioManager.PlaySound("battleRoomFinalEnemyDefeated", "sndStrikeFinal");
                        }

                        enemyList.Remove(battleReady);
                        innerLoopBreaker = true;
                        
                        break;
                    }
				}
            }

            // True once every registered enemy has been removed.
            return enemyList.Count <= 0;
        }

        public void AddEnemy(BattleReady enemy)
        {
            enemyList.Add(enemy);
        }

        /// <summary>
        /// Reactivates every registered BattleReady, including any that a delay had switched off.
        /// </summary>
        public virtual void StartBattle()
        {
            isBattleStarted = true;

            foreach(var enemy in enemyList)
            {
                enemy.active = true;
            }
        }

        /// <summary>
        /// Dereferences lastEnemy, so it is only valid after the final enemy has been chosen and
        /// before the explosion at frame 240 clears it. It also stops that enemy's own movement and
        /// installs the red flash shader, with the flash off until Update turns it on.
        /// </summary>
        public void FocusOnLastEnemy()
        {
            level.cam.setTarget(new CameraPoint(lastEnemy.self.CenterX, lastEnemy.self.CenterY));
            level.cam.setWeightX(0);
            level.cam.EaseIn = false;

            lastEnemy.active = false;
            lastEnemy.self.Shader = lastEnemyFlashShader;
            lastEnemy.self.UseEffect = false;
        }
    }
}
