/*
 * Drops rocks from a ceiling line. While active, it counts down SpawnRate ticks (3 by default) and
 * then places an invisible 32×32 sprite at a random x from MinX across Width, at height Y. That
 * sprite carries Guardian2RockSpawnPoint, which makes the chips and the falling crystal. ActiveFor
 * keeps the spawner running for a set number of ticks, and Tick runs one update even while it is
 * inactive and leaves it inactive afterwards.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian2RocksFromCeiling : SpriteAnimator
    {
        private int timer;
        private int activityTimer;
        private int blinkTimer;

        public static int currentRubbleIndex;


        public Guardian2RocksFromCeiling(Level level, TextureSprite self, int yPosition, int minX, int width) : base(level, self)
        {
            Y = yPosition;
            MinX = minX;
            Width = width;
            SpawnRate = 3;
            // The first spawn comes after SpawnRate active ticks rather than at once.
            timer = SpawnRate;
            blinkTimer = BlinkDelay;
        }

        public int Y { get; set; }

        public int Width { get; set; }

        public int MinX { get; set; }

        public int SpawnRate { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;
            if (timer > 0)
            {
                timer--;
                // The timer is reloaded to SpawnRate right after spawning. If SpawnRate is set to
                // zero or less, timer stops being positive and no more spawn points are made.
                if (timer == 0)
                {
                    int x = MinX + Utility.Randomize(Width);
                    TextureSprite spawnPoint = TextureSprite.CreateSprite("white", 32, 32, x, Y, "aboveLayer", level);
                    // Alpha 0 hides the marker; only the debris it creates is seen.
                    spawnPoint.Alpha = 0;
                    spawnPoint.AddAnimator(new Guardian2RockSpawnPoint(level, spawnPoint));
                    timer = SpawnRate;
                }
            }
            // activityTimer counts only active ticks, and the spawn check runs first, so a spawn
            // due on the last tick still happens. ActiveFor(0) sets no limit, so the spawner stays
            // on until active is cleared elsewhere.
            if (activityTimer > 0)
            {
                activityTimer--;
                if (activityTimer == 0)
                    active = false;
            }
        }

        /// <summary>
        /// Each read rolls a new random value, 10 plus up to 30.
        /// </summary>
        int BlinkDelay { get { return 10 + Utility.Randomize(30); } }

        void CreateBlink()
        {
            int x = MinX + Utility.Randomize(Width);
            // The blink is a zero-size sprite that carries a light of 30 and is destroyed after 20
            // ticks.
            TextureSprite light = TextureSprite.CreateSprite("white", 0, 0, x, Y, "aboveLayer", level);
            light.Alpha = 1f;
            DestructibleLight anm = DestructibleLight.CreateDefault(level, 30);
            DestroyAfterTicks destroyAnm = new DestroyAfterTicks(level, 20);
            light.AddAnimators(anm, destroyAnm);
        }

        public void ActiveFor(int i)
        {
            active = true;
            activityTimer = i;
        }

        public void Tick()
        {
            active = true;
            // Passing self as the parent makes this a normal update; resetting active afterwards
            // also overrides any ActiveFor window that was running.
            Update(self);
            active = false;
        }
    }
}
