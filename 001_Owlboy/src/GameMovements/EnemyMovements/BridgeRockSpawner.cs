/*
 * Spawns rising bridge rocks one at a time from a pool, taking one x position from each rectangle
 * defined on the spawner sprite. The spawner starts inactive, so nothing appears until something
 * sets active. From then on Update places a rock 50 px below the camera's bottom every 120 ticks
 * until the positions run out. The last spawned rock, the hero's fall and the spawner's height
 * together decide Cleared, and DestroyRemainingRocks breaks every pooled rock still in play.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BridgeRockSpawner : SpriteAnimator
    {
        readonly Pool<PassingBridgeRock> bridgeRocks;
        readonly int[] spawnXs;
        Option<PassingBridgeRock> lastSpawnedRock;
        
        int currentIndex;
        int spawnDelay;
        
        public BridgeRockSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Rectangle order sets spawn order, and only X is read, so the rectangles' Y and size
            // have no effect here.
            spawnXs = self.definedRectangles.Select(r => r.X).ToArray();
            bridgeRocks = Pool.CreateAnims<PassingBridgeRock>(level, 10, @"Levels\Dungeon3\spr_bridgerock_54x50", 54, 50);
            active = false;
        }

        public bool OutOfRocks => currentIndex >= spawnXs.Length;
        /// <summary>
        /// True once the newest rock has risen more than 30 px above the spawner, the hero's
        /// gravity force exceeds 1 and the hero is more than 50 px below it; it is false before any
        /// rock has spawned.
        /// </summary>
        public bool Cleared => lastSpawnedRock.HasValue && lastSpawnedRock.Value.self.Y + 30 < self.Y && level.heroMove.PlayerGravity.force > 1f && level.hero.Y > self.Y + 50;

        public void DestroyRemainingRocks()
        {
            // The loop walks a copy, so the destroy calls cannot disturb the collection it
            // iterates.
            var rocksToBreak = new List<PassingBridgeRock>();
            rocksToBreak.AddRange(bridgeRocks.ActiveParticles);
            foreach (var rock in rocksToBreak)
            {
                rock.self.destroy();
            }
            AudioManager.PlaySound("bridgeRockSpawnerDestroyRemainingRocks", "sndExplosionSmall2");
        }
        
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!active)
                return;
            // spawnDelay starts at 0, so the first active tick spawns at once and later rocks
            // follow every 120 ticks.
            spawnDelay--;
            if (spawnDelay <= 0)
            {
                spawnDelay = 120;
                var nextX = spawnXs.GetMaybe( currentIndex);
                if (nextX.HasValue)
                {
                    var spawnY = level.cam.Bottom() + 50;
                    lastSpawnedRock = bridgeRocks.PlaceParticle(nextX.Value, spawnY, self.Layer);
                }
                // The index advances even when no position was found, so OutOfRocks stays true
                // after the last spawn.
                currentIndex++;
            }
        }
    }

    /// <summary>
    /// Adds no behaviour beyond SpriteAnimator; the constructor only forwards to the base.
    /// </summary>
    public class MiniElevatorSequence : SpriteAnimator
    {
        public MiniElevatorSequence(Level level, TextureSprite self) : base(level, self)
        {
        }
    }
}
