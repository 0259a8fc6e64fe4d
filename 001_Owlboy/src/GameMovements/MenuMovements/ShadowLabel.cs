/*
 * Makes a Label that draws through a bitmap sprite using the ShadowFloatFont.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
	public class ShadowLabel : Label
	{
		public ShadowLabel(MenuScreen screen, TextureSprite self)
			: base(screen, self)
		{
			SetBitmapFont(new BitmapFontSprite(screen.Sprites, BitmapFonts.ShadowFloatFont));
		}
	}
}
