/*
 * A SmashableIce that pays out three copper coins, one silver and one blue the first time it is
 * destroyed. The payout is tracked by a level flag keyed on the level name plus the sprite id,
 * which is why a missing sprite id throws.
 */
using System;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SmashableIceCoins : SmashableIce, ICoinSpawner
	{
		int copper;
		int silver;
		int blue;

		public int NumCopper
		{
			get { return copper; }
		}

		public int NumSilver
		{
			get { return silver; }
		}

		public int NumBlue
		{
			get { return blue; }
		}

		public string FlagId
		{
			get { return level.MainGameFrame.LevelName + self.spriteID; }
		}

		public SmashableIceCoins(Level level, TextureSprite self)
		: base(level, self, true)
		{
			if (Utility.IsNull(self.spriteID))
			{
				throw new ArgumentException("Define sprite id for coin spawning ice");
			}

			copper = 3;
			silver = 1;
			blue = 1;
		}

		public override void OnDestroy(Sprite parent)
		{
			if (level.Flags[FlagId] != 1)
			{
				// The saved value weighs the coins 1, 2 and 5, giving 3 + 1*2 + 1*5 = 10. The flag
				// is set before the coins spawn, so later destroys skip the payout while
				// base.OnDestroy still runs.
				level.CoinMaker.SaveCoinValue(NumCopper + (NumSilver * 2) + (NumBlue * 5));
				level.Flags[FlagId] = 1;
				for (var i = 0; i < copper; i++)
				{
					level.CoinMaker.PlaceCopperCoin(this, self.CenterX, self.CenterY, level.spriteLayer, true, 3f, 2f);
				}

				for (var i = 0; i < silver; i++)
				{
					level.CoinMaker.PlaceSilverCoin(this, self.CenterX, self.CenterY, level.spriteLayer, true, 3f, 2f);
				}

				for (var i = 0; i < blue; i++)
				{
					level.CoinMaker.PlaceBlueCoin(this, self.CenterX, self.CenterY, level.spriteLayer, true, 3f, 2f);
				}
			}

			base.OnDestroy(parent);
		}
	}
}
