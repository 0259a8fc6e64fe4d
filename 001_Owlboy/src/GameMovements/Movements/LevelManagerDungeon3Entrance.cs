/*
 * Prepares the dungeon entrance on load by unlocking three companions, switching off the gunner
 * call and turning off teleport re-enabling.
 */
using Owlboy;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerDungeon3Entrance : LevelManager
	{
		
		public LevelManagerDungeon3Entrance(Level level, TextureSprite self) : base(level, self)
		{
		}
		
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			Unlocks unlocks = level.Unlocks;
			unlocks.GeddyUnlocked = true;
			unlocks.AlphonseUnlocked = true;
			unlocks.TwigUnlocked = true;
			level.callGunners.active = false;
			
			// Only a crashedRocket value of exactly 1 adds this one collision area at fixed
			// coordinates; any other value leaves collision as loaded.
			if(Flag("Dungeon3/crashedRocket") == 1)
			{
				level.col.AddCollisionArea(462,331,462,347);
			}
			GetAnimator<FlightManager>("FlightManager").ReenableTeleport = false;
		}
	}
}
