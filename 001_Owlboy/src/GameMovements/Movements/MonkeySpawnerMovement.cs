/*
 * Spawns lava monkey enemies near the hero while active. A countdown picks when to spawn, and a
 * defined rectangle near and above the hero picks where. Each new monkey gets a white solid-colour
 * shader, that rectangle and a numbered id, and is then added to the level's enemies. At most ten
 * tracked monkeys spawn at once, and a monkey leaves the list once it is marked for deletion.
 * Activate and Deactivate switch spawning on and off, and KillMonkeys destroys every tracked
 * monkey.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using static Owlboy.TextureSprite;


namespace Owlboy.GameMovements.Movements {
    public class MonkeySpawnerMovement : SpriteAnimator {
        private List<LavaMonkeyMovement> monkeyList;
        int monkeysSpawned;
        /// <summary>
        /// The spawner starts inactive, and this first wait of 180 frames runs only after Activate.
        /// </summary>
        int spawnCooldown = 180; // initial is higher so theres time for cutscene

        public MonkeySpawnerMovement(Level level, TextureSprite self) : base(level, self) {
            monkeyList = new List<LavaMonkeyMovement>();
            active = false;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent) {
            if (active) {
                if (spawnCooldown > 0) {
                    spawnCooldown--;
                    if (spawnCooldown <= 0) {
                        float minDist = 10000;
                        int bestPos = 0;
                        // Only rectangles whose Y is smaller than the hero's count, and the one
                        // with the nearest centre wins. If none qualify, bestPos stays 0.
                        for (int i = 0; i < self.definedRectangles.Count; i++) {
                            var rect = self.definedRectangles[i];
                            if (rect.Y < level.hero.Y) {
                                var dist = Geometry.PointDistance(level.hero.X, level.hero.Y, rect.Center.X, rect.Center.Y);
                                if (dist < minDist) {
                                    minDist = dist;
                                    bestPos = i;
                                }
                            }
                        }
                        // Moves the pick by about one rectangle with a random shift. For example,
                        // bestPos 3 with a rounded draw of 1 gives index 3. The clamp keeps the
                        // index inside the list.
                        int rectIndex = (bestPos + 1) - Utility.Round(Utility.Randomize(2));
                        rectIndex = rectIndex.Clamp(0, self.definedRectangles.Count - 1);
                        var spawnRect = self.definedRectangles[rectIndex];
                        int spawnY = spawnRect.Bottom;
                        int spawnX = spawnRect.Left + Utility.Randomize(spawnRect.Width);
                        if (monkeyList.Count < 10) {
                            // The spawn is skipped when the point is not close to the camera view
                            // or not above the hero. In that case a cooldown of 1 retries on the
                            // next frame, and when ten monkeys exist it retries every 5 frames.
                            if (level.cam.IsCloseWithinView(spawnX, spawnY) && spawnY < level.hero.Y) {
                                SpawnMonkey(spawnX, spawnY, rectIndex);
                                spawnCooldown = 45 + Utility.Randomize(45);
                            }
                            else {
                                spawnCooldown = 1;
                            }
                        }
                        else {
                            spawnCooldown = 5;
                        }
                    }
                }
                // Removes at most one finished monkey per frame. The break is needed because
                // changing a list while a foreach walks it invalidates the enumerator.
                foreach (var monkey in monkeyList) {
                    if (monkey.self.ShouldDelete()) {
                        monkeyList.Remove(monkey);
                        break;
                    }
                }
            }
            base.Update(parent);
        }

        public void SpawnMonkey(int x, int y, int spawnRectIndex) {
            // The sprite is created 89 px, its frame height, below the spawn Y taken from the
            // rectangle's bottom.
            TextureSprite monkey = CreateSprite(level, "Levels\\Dungeon2\\sprMonkey98x89", 98, 89, x, y + 89, level.spriteLayer, true);
            monkey.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            monkey.SpriteRenderer.shader.LoadEffect();
            monkey.definedRectangles = new List<Rectangle>();
            // The monkey's only defined rectangle is the one it spawned from.
            monkey.definedRectangles.Add(self.definedRectangles[spawnRectIndex]);
            LavaMonkeyMovement monkeyMovement = new LavaMonkeyMovement(level, monkey);
            monkey.AddAnimator(monkeyMovement);
            monkeyList.Add(monkeyMovement);
            monkeysSpawned++;
            // Ids use the running spawn count, so a spawner "lava" names its monkeys
            // "lavaMonkey1", "lavaMonkey2" and so on.
            monkey.spriteID = self.spriteID + "Monkey" + monkeysSpawned.ToString();
            level.AddToEnemyList(monkey);
        }

        /// <summary>
        /// Activate the monkey spawner.
        /// </summary>
        public void Activate() {
            active = true;
        }

        /// <summary>
        /// Deactivate the monkey spawner.
        /// </summary>
        public void Deactivate() {
            active = false;
        }

        /// <summary>
        /// Destroy all monkeys belonging to this spawner.
        /// </summary>
        public void KillMonkeys() {
            foreach (var monkey in monkeyList) {
                monkey.self.destroy();
            }
            monkeyList = null;
        }
    }
}
