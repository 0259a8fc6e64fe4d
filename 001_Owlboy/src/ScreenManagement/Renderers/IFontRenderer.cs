using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement.Renderers
{
	/// <summary>
	/// A font that measures and draws text on its own, without a sprite to carry it.
	/// </summary>
	public interface IFontRenderer
	{
		Vector2 MeasureString(string text);

		void DrawString(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint);

		void DrawStringIgnoreScale(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint);
	}
}
