/*
 * Makes a Label that attaches a PaddedFloatFont bitmap sprite and sets padded, which switches
 * Label's sprite-font draw path to its padded call. Update re-translates from the stored key when
 * the language changes.
 */
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
	public class PaddedLabel : Label
	{
		public PaddedLabel(MenuScreen screen, TextureSprite self)
			: base(screen, self)
		{
			SetBitmapFont(new BitmapFontSprite(screen.Sprites, BitmapFonts.PaddedFloatFont));
			padded = true;
		}

		public PaddedLabel(MenuScreen screen, TextureSprite self, Arguments args)
			: base(screen, self, args)
		{
			SetBitmapFont(new BitmapFontSprite(screen.Sprites, BitmapFonts.PaddedFloatFont));
			padded = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Runs after base.Update, comparing the recorded locale with the active language once
			// more.
			if (locale != Localizer.Lang.Language)
			{
				Text = ni;
			}
		}
	}
}
