/*
 * Places pooled coins worth 1, 2 or 5 and books the money they give. Each Place method takes a
 * sprite from a 150-coin pool, sets it up and records it, and it throws once the pool is
 * exhausted. SaveCoinValue caps the coins counted per level at the level's known total, adds only
 * the uncapped part to the player's money, and then updates the money achievement stat through the
 * cloud service when one exists. GetCoin keeps separate per-level and overall pickup counters.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using GamedevUtility;
    using Owlboy.ScreenManagement;
    using System;
    using System.Collections.Generic;

    public class CoinMaker
    {
        /// <summary>
        /// A pool of 20 glow particles, built by PrepareGlowParticles.
        /// </summary>
        public Pool<ReuseSprite> glowParticles;

        private readonly Pool<ReuseSprite> coinPool;
        private readonly List<Coin> spawnedCoins;
        private readonly Level level;

        /// <summary>
        /// When set through SetCustomLevel, this replaces the level file name as the key for coin
        /// counts.
        /// </summary>
        private string customLevel;
        /// <summary>
        /// Money thresholds checked in ascending order; only reaching the last one unlocks the
        /// grand master achievement.
        /// </summary>
        private static readonly int[] moneyAchievements = new int[]
        { 500, 750, 1000, 1250, 1500, 1750, 2000, 2800 };

        public CoinMaker(Level level)
        {
            this.level = level;

            this.coinPool = new Pool<ReuseSprite>(150, this.PrepareCoin);
            this.glowParticles = new Pool<ReuseSprite>(20, this.PrepareGlowParticles);

            this.spawnedCoins = new List<Coin>();
        }

        public void PlaceCopperCoin(
            ICoinSpawner spawner, int x, int y, SpriteList layer,
            bool landBeforePickup = false, float minSpeed = 3f, float randomSpeed = 2f)
        {
            // A value is present only while the pool still has a free coin.
            var particle = this.coinPool.PlaceParticle(x, y, layer);
            if (particle.HasValue)
            {
                var coin = particle.Value.MustGetAnimator<Coin>();
                coin.SetCoinSpawner(spawner);
                coin.MustLandBeforePickup = landBeforePickup;
                coin.SetSpeed(minSpeed, randomSpeed);
                coin.SetValue(1);

                this.spawnedCoins.Add(coin);
            }
            else
            {
                throw new ArgumentException("Not enough coins pooled. Consider adding more coins to the pool.");
            }
        }

        public void PlaceSilverCoin(
            ICoinSpawner spawner, int x, int y, SpriteList layer,
            bool landBeforePickup = false, float minSpeed = 3f, float randomSpeed = 2f)
        {
            var particle = this.coinPool.PlaceParticle(x, y, layer);
            if (particle.HasValue)
            {
                var coin = particle.Value.MustGetAnimator<Coin>();
                coin.SetCoinSpawner(spawner);
                coin.MustLandBeforePickup = landBeforePickup;
                coin.SetSpeed(minSpeed, randomSpeed);
                coin.SetValue(2);

                this.spawnedCoins.Add(coin);
            }
            else
            {
                throw new ArgumentException("Not enough coins pooled. Consider adding more coins to the pool.");
            }
        }

        public void PlaceBlueCoin(
            ICoinSpawner spawner, int x, int y, SpriteList layer,
            bool landBeforePickup = false, float minSpeed = 3f, float randomSpeed = 2f)
        {
            var particle = this.coinPool.PlaceParticle(x, y, layer);
            if (particle.HasValue)
            {
                var coin = particle.Value.MustGetAnimator<Coin>();
                coin.SetCoinSpawner(spawner);
                coin.MustLandBeforePickup = landBeforePickup;
                coin.SetSpeed(minSpeed, randomSpeed);
                coin.SetValue(5);

                this.spawnedCoins.Add(coin);
            }
            else
            {
                throw new ArgumentException("Not enough coins pooled. Consider adding more coins to the pool.");
            }
        }

        /// <summary>
        /// Pool factory: each coin sprite carries a Coin animator that holds a reference back to
        /// this maker.
        /// </summary>
        private ReuseSprite PrepareCoin(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(this.level,
                pool, "Misc\\Coins\\coinSheet_18x18", 18, 18);
            reuseSprite.AddAnimator(new Coin(this.level, reuseSprite, this));

            return reuseSprite;
        }

        private ReuseSprite PrepareGlowParticles(Pool<ReuseSprite> pool)
        {
            var reuseSprite = new ReuseSprite(this.level,
                pool, "Effects\\sprPickupGlow_9x13_strip7", 9, 13);
            reuseSprite.AddAnimator(new GlowParticle(level, reuseSprite));

            return reuseSprite;
        }

        public void SaveCoinValue(int coinValue)
        {
            var key = level.fileName;
            if (customLevel.IsNotNull()) key = customLevel;
            var fileName = "CoinsIn_" + key;

            // -1 marks a flag that has never been set; it becomes 0 before the coin value is
            // added.
            if (level.Flags[fileName] == -1) level.Flags[fileName] = 0;

            level.Flags[fileName] += coinValue;
            int coinOverFlow = 0;
            int totalCoinsInFile = level.CoinDictionary[key];

            // Caps the saved count at the level's total and keeps the excess out of the money.
            // With a total of 100, a stored 98 and a coin worth 5, the flag reaches 103, the
            // overflow is 3, the flag is set back to 100 and the money grows by 2.
            if (level.Flags[fileName]
                > totalCoinsInFile)
            {
                coinOverFlow = level.Flags[fileName] - totalCoinsInFile;
                level.Flags[fileName] = totalCoinsInFile;
            }

            level.CurrentPlayerInfo.money += coinValue - coinOverFlow;
            var currMoney = level.CurrentPlayerInfo.money;

            this.CheckAchievementUnlocked(currMoney);
        }

        public void CheckAchievementUnlocked(int moneyAmount)
        {
            if (GameInfo.CloudService != null)
            {
                var cloudSer = GameInfo.CloudService;

                // Every threshold reached sets the stat again, so the last call carries the
                // highest tier. For 1100 money the stat is set to 1, 2 and then 3. Only the eighth
                // tier, 2800, passes false as the last argument and unlocks the achievement.
                for (int i = 0; i < moneyAchievements.Length; i++)
                {
                    var coinAmount = moneyAchievements[i];

                    if (moneyAmount >= coinAmount)
                    {
                        var setAchieved = i == moneyAchievements.Length - 1;

                        cloudSer.SetStat(Achievements.TreasureSeeker,
                            Stat.TreasureSeekerStat, i + 1, setAchieved == false);

                        if (setAchieved)
                        {
                            cloudSer.UnlockAchievement(Achievements.TreasureSeekerGrandMaster);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the level's pickup counters only; money is changed in SaveCoinValue.
        /// </summary>
        public void GetCoin(int coinValue)
        {
            this.level.CoinsPickedUpThisLevel += coinValue;
            this.level.CoinsPickedUp += coinValue;
        }

        public void PickUpDroppedCoins()
        {

        }

        public void SetCustomLevel(string name)
        {
            this.customLevel = name;
        }
    }
}
