/*
 * Once the base content has loaded, the sprite with id DarkFigure is removed, but only when the
 * DarkFigureConvos flag is exactly 2.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class LevelManagerDungeon2Entrance : LevelManager
	{
		public LevelManagerDungeon2Entrance(Level level, TextureSprite self) : base(level, self)
		{

		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if (Flag("DarkFigureConvos") == 2)
				TryDestroy("DarkFigure");
		}
	}
}
