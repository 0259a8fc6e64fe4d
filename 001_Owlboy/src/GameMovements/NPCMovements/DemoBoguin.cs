/*
 * Adds a coin burst to the rolling penguin behaviour. SpawnMoney takes coins from a pool of 20 and
 * fans them out in two angle bands. Update counts a shared delay down, blinks the coins during the
 * last 60 frames and destroys them all when the delay reaches zero. Every SpawnCoins call resets
 * the delay to 300, so a new burst also restarts the timer for coins already out.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Demo-only behaviour. Spawns some coins, makes them blink, and destroys them after some time.
    /// </summary>
    public class DemoBoguin : PenguinRollFree
    {
        public DemoBoguin(Level level, TextureSprite self) : base(level, self)
        {
            // The pool and the list both hold 20, which matches the 20 coins SpawnMoney places.
            coinPool = new Pool<ReuseSprite>(20, PrepareCoin);
            spawnedCoins = new List<Coin>(20);
        }
        
        /// <summary>
        /// Spawn some money - copper, silver, and some blue even.
        /// </summary>
        public void SpawnMoney()
        {
            SpawnCoins(8, 1);
            SpawnCoins(8, 2);
            SpawnCoins(4, 5);
        }

        private void SpawnCoins(int amount, int value)
        {
            disappearDelay = 300;
            // Upwards
            SpawnInAngleRange(amount / 2, -Geometry.Rad(160), -Geometry.Rad(110), value, 3.0f);
            // Downwards
            SpawnInAngleRange(amount / 2, -Geometry.Rad( 20), -Geometry.Rad( 80), value, 4.0f);
        }

        /// <summary>
        /// Spawns a bunch of coins spread over an angle range.
        /// </summary>
        private void SpawnInAngleRange(int amount, float start, float end, int value, float speed)
        {
            var layer = level.layerDictionary["aboveLayer"];
            // The count is used as given, so SpawnCoins(8, 1) places 4 upward and 4 downward
            // coins; SpawnMoney places 20 in all.
            for (int i = 0; i < amount; i++)
            {
                // factor runs from 0 up to, but not including, 1, so the last coin never reaches
                // end. For example, 4 coins from -160° to -110° get base angles of -160, -147.5,
                // -135 and -122.5 degrees. An amount of 0 skips the loop, so there is no division.
                var factor = (float)i / amount;
                var coin = coinPool.PlaceParticle(self.X + 10, self.Y - 60, layer);
                // When the pool yields no sprite, that coin is skipped and not tracked.
                if (coin.HasValue)
                {
                    float angle = start + (end - start) * factor;
                    var movement = coin.Value.MustGetAnimator<Coin>();
                    movement.SetValue(value);
                    // Each coin gets a random extra on its speed and on its angle, and a further 5
                    // degrees is subtracted from the angle.
                    movement.SetSpeedAndAngle(speed + Utility.Randomize(1), angle - Geometry.Rad(5 + Utility.Randomize(10)));
                    spawnedCoins.Add(movement);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The count keeps falling past zero, but after the clear the loops below have nothing
            // left to act on.
            disappearDelay--;
            if (disappearDelay <= 60)
            {
                // Blink.
                float alpha = (disappearDelay % 10) > 5 ? 0f : 1f;
                // Remainders 6 to 9 hide the coins and 0 to 5 show them, so they are off for 4
                // frames in every 10. For example, 59 hides them and 55 shows them.
                foreach (var spawned in spawnedCoins)
                {
                    spawned.self.Alpha = alpha;
                }
            }

            if (disappearDelay <= 0)
            {
                foreach (var coin in spawnedCoins)
                {
                    coin.self.destroy();
                }
                spawnedCoins.Clear();
            }
        }

        private readonly Pool<ReuseSprite> coinPool;
        private readonly List<Coin> spawnedCoins;
        private int disappearDelay;

        private ReuseSprite PrepareCoin(Pool<ReuseSprite> pool)
        {
            // Each pooled coin is an 18×18 sprite carrying a Coin movement that uses the level's
            // CoinMaker.
            var template = new ReuseSprite(level, pool, "Misc\\Coins\\coinSheet_18x18", 18, 18);
            template.AddAnimator(new Coin(level, template, level.CoinMaker));
            return template;
        }
    }
}
