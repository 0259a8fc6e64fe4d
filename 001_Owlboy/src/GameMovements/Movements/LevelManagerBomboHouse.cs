/*
 * Sets up the Bomboman house room on load. It places three cutscene characters, shows the map
 * text, and reads the VellieProgress flag to decide whether those characters stay and whether
 * music starts.
 */
using Owlboy;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerBomboHouse : LevelManager
	{
		public LevelManagerBomboHouse(Level level, TextureSprite self) : base(level, self)
		{
		}
		
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			SetRelativeCutscenePos("Bomboman", 60);
			GetAnimator<Kid>("Kid").active = false;
			SetRelativeCutscenePos("Kid", 30);
			SetRelativeCutscenePos("SleepyLady", -40);
			
			ActivateMapText();
			
			int vellie = Flag("VellieProgress");
			
			// Below 15 all three characters are removed. Music then starts at once unless progress
			// is exactly 10, so 12 plays it and 10 does not.
			if(vellie < 15)
			{
				TryDestroy("Bomboman", "Kid", "SleepyLady");
				if(vellie != 10)
				{
					playMusicImmediate("musicBomboman");
				}
			}
		}
	}
}
