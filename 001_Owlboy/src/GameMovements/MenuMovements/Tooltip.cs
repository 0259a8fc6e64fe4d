/*
 * Draws a speech-bubble tooltip sized to its text, built from 6x13 strips of the speechbubble
 * texture and placed above and to the left of the sprite's position. Show sets the text, the
 * position and full alpha. The tooltip hides itself after 5 updates without another Show call.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;

using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.MenuMovements
{
	public class Tooltip : MenuSpriteAnimator
	{
		protected const int tileWidth = 6;
		protected const int tileHeight = 13;

		protected readonly Texture2D texture;
		private readonly Font font;

		private int hideDelay;

		public string Text;

		public Tooltip(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			texture = TextureHandler.GetTexture ("speechbubble", _spriteHandler.GameScreen.LoadHandle);
			font = TextureHandler.GetFont("SpriteFont1", _spriteHandler.GameScreen.LoadHandle);

			self.SpriteRenderer = new GenericRenderer (self, Draw);
		}

		public void Show(string message, int x, int y)
		{
			this.Text = message;
			self.X = x;
			self.Y = y;
			self.Alpha = 1f;

			// Show has to be called again to keep the tooltip visible, because Update sets alpha
			// to zero once this countdown reaches 0.
			hideDelay = 5;
		}

		private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			if (Text != null)
			{
				Vector2 measured = font.MeasureString (Text);

				// For example, text measuring 40x12 gives a middleWidth of 45, so the bubble is 57
				// pixels wide (6 + 45 + 6) and 26 high.
				int middleWidth = (int)measured.X + 5;
				int middleHeight = tileHeight;

				// chunk sheet
				DrawTabPart (spriteBatch, new Rectangle (6, 0, middleWidth - 6, tileHeight + middleHeight), new Rectangle (30, 0, 6, tileHeight));

				// dark tab
				DrawTabPart (spriteBatch, new Rectangle (6, 0, middleWidth - 6, tileHeight), new Rectangle (24, 0, 6, tileHeight));
				// The lower edge reuses the dark strip, flipped vertically.
				DrawTabPart (spriteBatch, new Rectangle (6, middleHeight, middleWidth - 6, tileHeight), new Rectangle (24, 0, 6, tileHeight), false, true);

				DrawTabPart (spriteBatch, new Rectangle (0, 0, 6, tileHeight), new Rectangle (12, 0, 6, tileHeight));
				// The right-hand caps reuse the left strips, mirrored horizontally.
				DrawTabPart (spriteBatch, new Rectangle (6 + middleWidth, 0, 6, tileHeight), new Rectangle (12, 0, 6, tileHeight), true);

				DrawTabPart (spriteBatch, new Rectangle (0, middleHeight, 6, tileHeight), new Rectangle (6, 0, 6, tileHeight));
				DrawTabPart (spriteBatch, new Rectangle (6 + middleWidth, middleHeight, 6, tileHeight), new Rectangle (6, 0, 6, tileHeight), true);

				// DrawTabPart shifts every piece by -(measured + 10), so this offset puts the text
				// 5 right and 6 down from the bubble's top-left. middleHeight / 2 is integer
				// division, so 13 / 2 = 6.
				Vector2 offset = new Vector2 (5, middleHeight  / 2) - measured - new Vector2 (10, 10);

				spriteBatch.DrawString (font, Text, self.Pos + offset, Color.Black * self.Alpha);
			}
		}

		protected void DrawTabPart(ScaledSpriteBatch spriteBatch, Rectangle dest, Rectangle src, bool flip = false, bool flipY = false)
		{
			// A horizontal flip takes priority, so setting both flags gives only a horizontal
			// flip.
			var castflip = flip
				? SpriteEffects.FlipHorizontally
				: flipY
					? SpriteEffects.FlipVertically
					: SpriteEffects.None;

			// Text is measured again on every call, so this needs Text to be set, which Draw
			// checks first.
			Vector2 measured = font.MeasureString (Text) + new Vector2 (10, 10);
			spriteBatch.Draw(texture, dest.WithOffset(self.Pos - measured), src, Color.White * self.Alpha, 0f, Vector2.Zero, castflip, 0f);
		}

		public override void Update(Sprite parent)
		{
			base.Update (parent);

			if (hideDelay > 0)
			{
				hideDelay--;
			}

			if (hideDelay <= 0)
			{
				self.Alpha = 0f;
			}
		}
	}
}
