/*
 * Draws the game version string right-aligned to the sprite's position. It fades toward half
 * opacity while the shared static Show flag is set.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;

using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements
{
	internal class VersionText : MenuSpriteAnimator
	{
		private readonly IFont font;

		/// <summary>
		/// This is static, so changing it affects every instance at once.
		/// </summary>
		public static bool Show = false;
		public bool Disabled = false;
		private float alpha = 0f;

		public VersionText(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			font = BitmapFonts.PaddedFloatFont;

			self.SpriteRenderer = new GenericRenderer(self, Draw);
			self.Visible = true;
		}

		private void Draw(ScaledSpriteBatch sb, Sprite parent, Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer renderer)
		{
			if (Disabled) { return; }

			float targetAlpha = Show ? 0.5f : 0f;
			// Alpha is stepped inside Draw, so the fade follows draw calls and takes 25 draws to
			// go from 0 to 0.5. Setting Disabled freezes the fade where it is.
			alpha = Utility.StepTowards (alpha, 0.02f, targetAlpha);

			string version = "Owlboy version " + GameInfo.Version;
			Vector2 pos = self.Pos;
			// Subtracting the text width makes the string end at the sprite's X.
			pos.X -= font.GetTextWidth(version, 0, -1);

			font.DrawOnMap (sb, version, pos, new Color (255, 255, 255, (byte)(255f * alpha)), 1f, int.MaxValue, -1, false, true);
		}
	}
}
