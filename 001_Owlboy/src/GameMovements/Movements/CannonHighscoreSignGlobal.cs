/*
 * Global-list sign: it keeps the base class's top-list rows and only replaces the placeholder
 * title with the localized "Global Best".
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
	public class CannonHighscoreSignGlobal : CannonHighscoreSignBase, IShootable
	{
		public CannonHighscoreSignGlobal(Level level, TextureSprite self) : base(level, self)
		{
			signTitle = new FreeTypeFont(CurrentLoadHandle, Localizer.Lang.GetString("Global Best"), 14f);
		}
	}
}
