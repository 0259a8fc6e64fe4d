/*
 * Runs a two-wave arena battle. Once active, it spawns flying gawks one at a time at its own
 * position and tracks them in enemyList. When the first wave is cleared, it fires a wave-end
 * event, adds a hidden golden gawk boss and starts a faster second wave. The public bossDefeated
 * flag switches Update into a finale: it zeroes the health of every gawk still tracked and queues
 * the battle-end event once. It then sets off seven timed explosions around the boss before
 * destroying both the boss and the spawner. CreateGawk and CreateGoldenGawk build the sprites, and
 * the boss references they store are what the finale acts on.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpawnerEnemyBattle : SpriteAnimator
    {
        /// <summary>
        /// Set when the current wave has spawned its full count; until then, finished gawks are not
        /// pruned from enemyList.
        /// </summary>
        bool allEnemiesSpawned;
        int maxEnemiesToSpawn;
        int enemiesSpawned;
        int spawnCooldown;
        List<TextureSprite> enemyList;
        /// <summary>
        /// Updates left before the next finale blast. The first blast comes 120 updates after
        /// bossDefeated is seen, and later ones come every 12.
        /// </summary>
        int explosionCooldown = 120;
        /// <summary>
        /// 0 during the first wave and 1 once the second wave has started, so the wave-clear setup
        /// runs only once.
        /// </summary>
        int currentEvent;
        int maxSpawnCooldown;
        /// <summary>
        /// Read on every update; while true, spawning and pruning stop and the destruction finale
        /// runs instead.
        /// </summary>
        public bool bossDefeated;
        TextureSprite boss;
        /// <summary>
        /// Counts finale blasts; after the seventh, the next expiry of explosionCooldown destroys
        /// the boss.
        /// </summary>
        int numberOfExplosions;
        /// <summary>
        /// Ensures the battle-end event is queued only on the first finale update.
        /// </summary>
        bool finalCutsceneStarted;
        EnemyGoldenGawk goldenGawk;
        public SpawnerEnemyBattle(SpriteHandler sprHandler, TextureSprite self) : base(sprHandler, self)
        {
            // Starts inactive, so Update does nothing beyond the base call until active is set.
            active = false;
            enemyList = new List<TextureSprite>();
            movementType = "SpawnerEnemyBattle";

            // Only the SpawnerBattleGawks ID registers the two events that are later looked up by
            // the same keys in level.availableEvents. It also sets the first wave to 30 gawks with
            // a 10-update cooldown; other IDs keep both counts at 0.
            switch (self.spriteID)
            {
                case "SpawnerBattleGawks":
                    _spriteHandler.AddCustomEvent("Dungeon1\\battleDungeon1Gawks1stWaveEnd");
                    _spriteHandler.AddCustomEvent("Dungeon1\\battleDungeon1GawksEnd");
                    maxEnemiesToSpawn = 30;
                    maxSpawnCooldown = 10;
                    break;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                if (!bossDefeated)
                {
                    if (!allEnemiesSpawned)
                    {
                        // Tick cooldown and spawn next enemy
                        if (spawnCooldown > 0)
                        {
                            // Spawns are spaced cooldown+1 updates apart: with maxSpawnCooldown
                            // 10, a gawk appears every 11 updates. The first one comes on the very
                            // first active update, because spawnCooldown starts at 0.
                            spawnCooldown--;
                        }
                        else
                        {
                            if (enemiesSpawned < maxEnemiesToSpawn)
                            {
                                TextureSprite gawk = CreateGawk();
                                enemyList.Add(gawk);
                                spawnCooldown = maxSpawnCooldown;
                                enemiesSpawned++;

                                if (enemiesSpawned >= maxEnemiesToSpawn)
                                {
                                    allEnemiesSpawned = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Remove enemies from list
                        foreach (TextureSprite sprite in enemyList)
                        {
                            // Only one finished sprite is removed per update. The break is
                            // required because removing from a List while enumerating it makes the
                            // next MoveNext throw; with 5 dead gawks, the list takes 5 updates to
                            // drain.
                            if (sprite.ShouldDelete())
                            {
                                enemyList.Remove(sprite);
                                break;
                            }
                        }

                        // All enemies are defeated
                        if (enemyList.Count <= 0)
                        {
                            // Reached once every tracked gawk has been pruned. The golden gawk is
                            // never put in enemyList, so it never counts here.
                            switch (self.spriteID)
                            {
                                case "SpawnerBattleGawks":
                                    if (currentEvent == 0)
                                    {
                                        // Second-wave setup: a 240-update pause before its first
                                        // gawk, then 20 gawks every 6 updates. With currentEvent
                                        // now 1, clearing the second wave leaves this switch doing
                                        // nothing.
                                        currentEvent = 1;
                                        allEnemiesSpawned = false;

                                        // The boss goes only into the level's enemy list, not into
                                        // enemyList.
                                        level.AddToEnemyList(CreateGoldenGawk());

                                        spawnCooldown = 240;
                                        enemiesSpawned = 0;
                                        maxEnemiesToSpawn = 20;
                                        maxSpawnCooldown = 5;

                                        level.availableEvents["Dungeon1\\battleDungeon1Gawks1stWaveEnd"].AddNextEvent(null, null);
                                    }
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // Runs on every finale update, so any gawk still tracked, including leftovers
                    // from a wave that was still spawning, is forced to zero health through each
                    // BaseEnemyMovement animator it carries.
                    foreach(TextureSprite sprite in enemyList){
                        foreach(var anim in sprite.SpriteAnimators)
                        {
                            BaseEnemyMovement movement = anim as BaseEnemyMovement;
                            if(movement != null)
                            {
                                movement.health = 0;
                            }
                        }
                    }

                    if (!finalCutsceneStarted)
                    {
                        finalCutsceneStarted = true;
                        level.availableEvents["Dungeon1\\battleDungeon1GawksEnd"].AddNextEvent(null, null);
                    }

                    // Trace: 120 updates to the first blast, blasts 2 to 7 each 12 updates apart,
                    // then 12 more updates to the final destroy.
                    explosionCooldown--;
                    if (explosionCooldown <= 0)
                    {
                        if (numberOfExplosions < 7)
                        {

                            if (goldenGawk != null)
                            {
                                // Makes the boss movement flash on every blast.
                                goldenGawk.flashingDelay = 5;
                            }

                            numberOfExplosions += 1;
                            explosionCooldown = 12;
                            // Next(64) yields 0..63, so each blast is offset by -31 to +32 pixels
                            // on each axis from the boss position.
                            level.effects.CreateExplosionEffect(boss.X + 32 - GameInfo.random.Next(64), boss.Y + 32 - GameInfo.random.Next(64), level.spriteLayer);
                            level.cam.SetShakeAmount(3, 0.25f);
                            // Any explode sound still playing is stopped before the next one
                            // starts.
                            if (AudioManager.isSoundPlaying("explode"))
                            {
                                AudioManager.stopSound("explode");
                            }
                            AudioManager.PlaySound("SpawnerEnemyBattleExplode", "explode");
                        }
                        else
                        {
                            // Final blow: a big explosion sound, 25 dust puffs at the boss, a
                            // heavier camera shake, then the boss and spawner sprites are both
                            // destroyed.
                            AudioManager.PlaySound("SpawnerEnemyBattleDestroy", "sndExplodeBig");
                            for (int i = 0; i < 25; i++)
                            {
                                level.effects.CreateDustEffect(boss.X, boss.Y, 32, level.spriteLayer, 0.005f, -1f, -3, -2, 2, 1f, 1f);
                            }
                            level.cam.SetShakeAmount(6, 0.25f);
                            boss.destroy();
                            self.destroy();
                        }
                    }
                }
            }
        }

        TextureSprite CreateGawk()
        {
            TextureSprite sprite = new TextureSprite(_spriteHandler, "monster1", 81, 70);
            sprite.SpriteRenderer.loadTexture();
            sprite.setOriginBottom();
            // IDs use the count before it is incremented, so the first wave is Enemy0..Enemy29 and
            // the second wave restarts at Enemy0.
            sprite.spriteID = self.spriteID + "Enemy" + enemiesSpawned.ToString();
            sprite.X = self.X;
            sprite.Y = self.Y;

            // Animation
            TextureSpriteAnimator anims = AnimationCreator.CreateGawkAnims(_spriteHandler, sprite);

            // Gravity
            Gravity gravity = new Gravity(_spriteHandler, level.collisions);
            gravity.DelaySeconds = 0;
            // Detector rectangles are offsets from the bottom origin set above: the bottom sensor
            // sits just above the feet and the top one 45 pixels up.
            gravity.detectorBottom = new Rectangle(-7, -2, 12, 1);
            gravity.detectorTop = new Rectangle(-7, -45, 12, 1);
            gravity.detectorRight = new Rectangle(14, -43, 1, 14);
            gravity.detectorLeft = new Rectangle(-9, -43, 1, 14);
            gravity.ObstacleList = level.obstacleList;

            sprite.AddAnimator(gravity);

            // Flying comportment
            FlyingEnemyMovement1 flyingEnemy = new FlyingEnemyMovement1(_spriteHandler, gravity, anims, level.hero, level.cam, sprite,
                level.enemyList, level.spriteLayer, level.explosionType1, 2);
            // Each gawk's home point is spread around the spawner: X in self.X-300..self.X+299,
            // and Y between 100 and 499 pixels above it.
            flyingEnemy.originalX = self.X - 300 + GameInfo.random.Next(600);
            flyingEnemy.originalY = self.Y - 100 - GameInfo.random.Next(400);
            flyingEnemy.searchRadius = 400;
            // Next(6) gives 0..5, so the starting speed is -3..2.
            flyingEnemy.currentSpeed = -3 + GameInfo.random.Next(6);
            flyingEnemy.gravity.force = -6f;
            flyingEnemy.flyDelay = 60;
            // A single hit kills each gawk, and dropChance 0 turns item drops off.
            flyingEnemy.health = 1;
            flyingEnemy.dropChance = 0;

            sprite.AddAnimator(flyingEnemy);
            level.spriteLayer.AddSprite(sprite);

            // Each gawk is added to the level enemy list here. The caller puts it into this
            // class's enemyList.
            level.AddToEnemyList(sprite);
            return sprite;
        }

        TextureSprite CreateGoldenGawk()
        {
            // Builds the boss sprite; it is kept in boss and its movement in goldenGawk for the
            // finale.
            TextureSprite sprite = new TextureSprite(_spriteHandler, "sprGawkGolden_116x88_strip6", 116, 88);
            sprite.SpriteRenderer.loadTexture();
            sprite.setOriginBottom();
            sprite.spriteID = "GoldenGawk";
            sprite.X = self.X;
            sprite.Y = self.Y;

            // Initialize shader
            TextureSpriteRenderer renderer = sprite.SpriteRenderer as TextureSpriteRenderer;
            // Gives the renderer a solid white FullColorShader whose effect is loaded immediately.
            renderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            renderer.shader.LoadEffect();

            sprite.collisionDefinition = new Rectangle(-10, -46, 28, 27);


            // Animation
            TextureSpriteAnimator anims = new TextureSpriteAnimator(_spriteHandler);
            anims.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "", 0);
            anims.Loop = true;
            anims.active = true;

            sprite.AddAnimator(anims);

            // Gravity
            Gravity gravity = new Gravity(_spriteHandler, level.collisions);
            gravity.DelaySeconds = 0;
            gravity.detectorBottom = new Rectangle(-14, -2, 19, 1);
            gravity.detectorTop = new Rectangle(-14, -45, 19, 1);
            gravity.detectorRight = new Rectangle(14, -43, 1, 14);
            gravity.detectorLeft = new Rectangle(-16, -43, 1, 21);
            gravity.ObstacleList = level.obstacleList;

            sprite.AddAnimator(gravity);

            // Flying comportment
            EnemyGoldenGawk flyingEnemy = new EnemyGoldenGawk(_spriteHandler, gravity, anims, level.hero, level.cam, sprite,
                level.enemyList, level.spriteLayer, level.explosionType1, 6, this);
            // The movement receives this spawner as its last argument. The boss has 15 health,
            // starts inactive, and its original point is 400 pixels above the spawner.
            flyingEnemy.health = 15;
            flyingEnemy.originalX = self.X;
            flyingEnemy.originalY = self.Y - 400;
            flyingEnemy.searchRadius = 600;
            flyingEnemy.active = false;
            flyingEnemy.dropChance = 0;

            sprite.AddAnimator(flyingEnemy);

            // Starts hidden as well as inactive; nothing in this class turns either back on.
            sprite.Visible = false;

            FocusPointMovement focusPointMovement = new FocusPointMovement(_spriteHandler, sprite, 1200, false, 25);
            sprite.AddAnimator(focusPointMovement);

            level.spriteLayer.AddSprite(sprite);

            level.AddToEnemyList(sprite);

            boss = sprite;
            goldenGawk = flyingEnemy;

            return sprite;
        }

    }
}
