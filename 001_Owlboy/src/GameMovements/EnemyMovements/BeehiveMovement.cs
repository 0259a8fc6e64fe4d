/*
 * Drives a stationary beehive boss that bullets never damage and that is beaten by clearing waves
 * of bees. Each Update first prunes one deleted bee from beeList. It then either spawns the
 * current wave one bee per spawnTimer countdown or, once the wave is out and every bee is gone,
 * queues the next, larger wave. After the eighth wave clears, health is forced to zero and the
 * list is dropped, and later updates run DeathEffect, a chain of timed explosions ending in debris
 * and the web-break animation. flashDelay is shared by both phases to drive the sprite's flash
 * effect.
 */
namespace Owlboy.GameMovements.EnemyMovements {
    using System;
    using System.Collections.Generic;
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Owlboy.GameMovements.BulletMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    public class BeehiveMovement : BaseEnemyMovement {
        /// <summary>
        /// Frames until the next death explosion; it counts down only once health is zero, is set
        /// to 30 when the hive breaks and is set to 0 after the final burst.
        /// </summary>
        private int explosionTimer = 10;
        private int beesToSpawn;
        /// <summary>
        /// Running count of every bee ever spawned, used only to give each bee a distinct spriteID.
        /// </summary>
        private int currentBee;
        /// <summary>
        /// Bees spawned so far in the current wave; reset to 0 when a new wave starts.
        /// </summary>
        public int currentNumberOfBees;
        private int maxSpawnTimer;
        private int spawnTimer;
        /// <summary>
        /// Timed explosions left before the final burst; with the 30-frame explosionTimer, the
        /// fifth comes 150 frames after the hive breaks.
        /// </summary>
        private int numberOfExplosions = 5;
        private string eventName;
        /// <summary>
        /// Frames left of the flash effect; Update counts it down and turns the effect off on the
        /// frame it reaches zero.
        /// </summary>
        private int flashDelay;
        /// <summary>
        /// Bee count for the current wave, equal to 1 + waveId, so waves 0 to 7 spawn 1 to 8 bees,
        /// 36 in all.
        /// </summary>
        private int maxBees;
        private int waveId;
        private bool waveSpawned;
        /// <summary>
        /// Live bees of the current wave; set to null once the hive breaks, which is why Update
        /// checks it for null.
        /// </summary>
        public List<EnemyBeeMidBossMovement> beeList;
        public BeehiveMovement(Level level, TextureSprite self, string[] args) : base(level, self) {
            this.movementType = "BeehiveMovement";
            this.self.AddTextures(this.level, "Enemies\\Beehive\\", "buzzing_strip7", "broken", "webBreak_strip5");
            this.self.CreateAnimations(level, 4);
            this.self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
            this.self.DefineAnimation(7, -1, 0, 0.06f, -1, "buzz");
            this.self.DefineAnimation(1, -1, 0, 0.12f, -1, "broken");
            this.self.DefineAnimation(5, 0, 0, 0.12f, -1, "webBreak");
            this.spawnTimer = 15;
            this.maxSpawnTimer = 15;
            this.beesToSpawn = 1;
            this.maxBees = this.beesToSpawn;
            // A third argument of "false" keeps the hive idle until Activate is called; any other
            // value, or no third argument, starts it active.
            if (args.Length > 2 && args[2] == "false") {
                this.active = false;
            } else {
                this.active = true;
            }

            // The optional fourth argument names a level event, which is registered now and
            // started when the last wave is cleared.
            if (args.Length > 3) {
                this.eventName = args[3];
                LevelCreator.AddEvent(this.level, this.eventName);
            }
            this.health = 20;
            this.beeList = new List<EnemyBeeMidBossMovement>();
        }

        /// <summary>
        /// Left empty so bullets never lower health; only the wave logic in Update ends the fight.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
        }

        /// <summary>
        /// Each dust puff is offset from (x, y) by Utility.Randomize applied to the spans x2 - x
        /// and y2 - y.
        /// </summary>
        public void CreateAreaExplosion(int amount, int x, int y, int x2, int y2) {
            for (int i = 0; i < amount; i++) {
                var randomX = x + Utility.Randomize(x2 - x);
                var randomY = y + Utility.Randomize(y2 - y);
                this.level.effects.CreateDustEffect(randomX, randomY, 20, this.level.layerDictionary["frontlayer"], .0050f, -1f, -3f, -2f, 2f, 1, 1);
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if (this.active) {
                if (this.beeList != null) {
                    // Removes at most one finished bee per frame; the break is required because
                    // removing from a List during a foreach makes the next step of the enumeration
                    // throw.
                    foreach (var bee in this.beeList) {
                        if (bee.self.ShouldDelete()) {
                            this.beeList.Remove(bee);
                            break;
                        }
                    }
                }
                if (this.flashDelay > 0) {
                    this.flashDelay--;
                    parent.SpriteRenderer.SetUseEffect(this.flashDelay > 0);
                }
                if (this.health > 0) {
                    if (!this.waveSpawned) {
                        // Spawns one bee each time the countdown hits zero and restarts it at
                        // maxSpawnTimer, so bees in a wave come 15 frames apart.
                        if (this.spawnTimer > 0) {
                            this.spawnTimer--;
                            if (this.spawnTimer <= 0) {
                                this.beesToSpawn--;
                                this.spawnTimer = this.maxSpawnTimer;
                                this.SpawnBee();
                                AudioManager.PlaySound("beehiveSpawnBee", "sndBeeSpawn");
                                this.currentNumberOfBees++;
                                if (this.currentNumberOfBees >= this.maxBees) {
                                    this.waveSpawned = true;

                                }
                            }
                        }
                    } else {
                        // The next wave waits until every bee of the current wave has been pruned
                        // from beeList.
                        if (this.beeList.Count == 0) {
                            // waveId 7 is the eighth wave (8 bees), so clearing it breaks the
                            // hive.
                            if (this.waveId >= 7) {
                                this.health = 0;
                                foreach (var bee in this.beeList) {
                                    bee.Destroy();
                                }
                                if (this.eventName != null) {
                                    this.StartEvent(this.eventName);
                                }
                                AudioManager.stopSound("beeBuzzLoop");
                                this.SetShakeAmount(6, 0, true);
                                this.flashDelay = 12;
                                this.self.Animator.setAnimation("broken");
                                AudioManager.PlaySound("beehiveBroken", "sndPunchFinal");
                                // With health at 0 and the list dropped, wave handling ends, and
                                // from the next frame Update goes to DeathEffect.
                                this.beeList = null;
                                this.explosionTimer = 30;
                            } else {
                                // Starts the next wave one bee larger after a 30-frame pause; for
                                // example, after wave 2 (3 bees), waveId becomes 3 and maxBees 4.
                                this.waveSpawned = false;
                                this.waveId++;
                                this.maxBees = 1 + this.waveId;
                                this.currentNumberOfBees = 0;
                                this.spawnTimer = 30;
                            }
                        }
                    }
                } else {
                    this.DeathEffect();
                }
            }
        }

        private void SpawnBee() {
            // Each bee starts 16 pixels above the hive's position.
            TextureSprite bee = TextureSprite.CreateSprite(this.level, "Enemies\\Bee\\sprBee_62x59", 62, 59, this.self.X, this.self.Y - 16, this.level.spriteLayer);
            bee.setOriginMiddle();
            var beeMovement = new EnemyBeeMidBossMovement(this.level, bee, this);
            Rectangle rect = this.self.definedRectangles[0];
            // Even waves send bees toward the top-left corner of the hive's first defined
            // rectangle and odd waves toward the top-right, so the side alternates from wave to
            // wave.
            if (this.waveId % 2 == 0) {
                beeMovement.SetTargetPos(new Vector2(rect.Left, rect.Top));
            } else {
                beeMovement.SetTargetPos(new Vector2(rect.Right, rect.Top));
            }
            beeMovement.velocity.Y = 1 + Utility.Random(2f);
            bee.AddAnimator(beeMovement);
            this.beeList.Add(beeMovement);
            this.level.spriteLayer.Add(bee);
            bee.spriteID = this.self.spriteID + "Bee" + this.currentBee.ToString();
            this.level.AddToEnemyList(bee);

            this.currentBee++;
        }

        public void Activate() {
            this.active = true;
        }

        /// <summary>
        /// Runs each frame after the hive breaks. Every 30 frames it places one explosion offset on
        /// each axis by 32 minus Utility.Random(64f) and adds a shake, flash and sound; the fifth
        /// explosion triggers the final burst instead.
        /// </summary>
        private void DeathEffect() {
            if (this.explosionTimer > 0) {
                this.explosionTimer--;
                if (this.explosionTimer <= 0) {
                    this.explosionTimer = 30;
                    this.numberOfExplosions--;
                    this.level.effects.CreateExplosionEffect(this.self.X + (32f - Utility.Random(64f)), this.self.Y + (32f - Utility.Random(64f)), this.level.spriteLayer);
                    if (this.numberOfExplosions <= 0) {
                        AudioManager.PlaySound("beehiveFinalExplosion", "sndExplosionSmall");

                        const int ExplosionCount = 5;

                        for (int i = 0; i < ExplosionCount; i++) {
                            this.level.effects.CreateExplosionEffect(this.self.X + (32f - Utility.Random(64f)), this.self.Y + (32f - Utility.Random(64f)), this.level.spriteLayer);
                        }

                        this.level.effects.CreateDustEffect(this.self.X, this.self.Y, 10, 32, this.level.spriteLayer);

                        TextureSprite debris = TextureSprite.CreateSprite(this.level, "Enemies\\Beehive\\Debris\\sprDebris_68x71_strip2", 68, 71, this.self.X, this.self.Y, this.level.spriteLayer);
                        debris.AddAnimator(new BeeHiveFalling(this.level, debris));
                        this.self.Animator.setAnimation("webBreak", false);
                        // Zero stops the countdown, so DeathEffect does nothing on later frames
                        // and the burst happens only once.
                        this.explosionTimer = 0;

                    } else {
                        this.SetShakeAmount(3, 0, true);
                        this.flashDelay = 7;
                        AudioManager.PlaySound("beehiveExplode", "explode");
                    }
                }
            }
        }
    }
}
