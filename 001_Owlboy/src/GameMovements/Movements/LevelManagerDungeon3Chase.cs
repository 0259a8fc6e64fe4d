/*
 * Configures the chase room on load. The level-skip animator stays off unless ReachedSolus is
 * exactly 1, and the flight manager gets a 180 flight delay with teleport re-enabling turned off.
 */
using Owlboy;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerDungeon3Chase : LevelManager
	{
		
		public LevelManagerDungeon3Chase(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if(Flag("ReachedSolus") != 1)
			{
				GetAnimator<SkipLevelManager>("SkipLevel").active = false;
			}
			var flightManager = GetAnimator<FlightManager>("FlightManager");
			flightManager.SetFlightDelay(180);
			flightManager.ReenableTeleport = false;
		}
	}
}
