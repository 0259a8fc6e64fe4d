/*
 * A top-bar bubble that slides into place as its screen transitions in, and draws four bobbing
 * corner brackets while highlighted. LoadAdditionalContent records the resting position and
 * centers the origin, so Pos is the bubble's center from then on. Each Update turns
 * TransitionAlpha (0 to 255) into a ratio from 0 to 1. It eases the position from 60 pixels above
 * the rest point down to it, and it advances sinstep, which drives the bob in Draw.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public class TopBarBubble : TitleScreenBubble {

		private readonly Texture2D cTopLeft;
		private readonly Texture2D cTopRight;
		private readonly Texture2D cBotLeft;
		private readonly Texture2D cBotRight;

		public Vector2 origPos;

		private float sinstep;

		public TopBarBubble(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args) {
			cTopLeft = TextureHandler.GetTexture(@"Menus\_Start\cursorTopLeft_7x7", CurrentLoadHandle);
			cTopRight = TextureHandler.GetTexture(@"Menus\_Start\cursorTopRight_7x7", CurrentLoadHandle);
			cBotLeft = TextureHandler.GetTexture(@"Menus\_Start\cursorBotLeft_7x7", CurrentLoadHandle);
			cBotRight = TextureHandler.GetTexture(@"Menus\_Start\cursorBotRight_7x7", CurrentLoadHandle);
			HideUnderline = true;
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
			// Update tweens around origPos, which stays at (0,0) until this runs.
			origPos = self.Pos;
			self.origin = new Vector2(self.DestinationRect.Width / 2, self.DestinationRect.Height / 2);
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			// At 0.14 per update, one full sine bob takes about 45 updates.
			sinstep += 0.14f;
			showRatio = 1f;
			float ratio = screen.TransitionAlpha / 255f;

			// TransitionAlpha 0 puts the bubble 60 above its rest point, and 255 puts it exactly
			// there.
			Vector2 newPos = Tween.ByFunction(origPos + new Vector2(0f, -60f), origPos, ratio, Tween.EaseOutSine);
			self.SetPosition(newPos);
		}

		protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer) {
			base.Draw(spriteBatch, parent, renderer);

			if (highlighted) {
				Vector2 size = new Vector2(parent.DestinationRect.Width, parent.DestinationRect.Height);
				// Bubble-sized rect centered on Pos, grown by 8 across and 4 vertically.
				Rectangle rect = (self.Pos - size / 2).WithBounds((int)size.X, (int)size.Y).WithInflate(8, 4);
				int width = rect.Width;
				int height = rect.Height;
				// The offset swings around 2 by up to 1.5 before rounding, so the brackets pulse
				// in and out.
				int offset = 2 + ((float)Geometry.Sin(sinstep) * 1.5f).Round();

				// The corner points of the rect sit relative to its top-left, and each is pushed
				// along a diagonal by offset.
				Vector2 outTopLeft = Geometry.ToVector(offset, -Geometry.Rad(45 + 90));
				Vector2 outTopRight = new Vector2(width, 0) + Geometry.ToVector(offset, -Geometry.Rad(45));
				Vector2 outBotLeft = new Vector2(0, height) + Geometry.ToVector(offset, Geometry.Rad(45 + 90));
				Vector2 outBotRight = new Vector2(width, height) + Geometry.ToVector(offset, Geometry.Rad(45));

				Rectangle srcRect = new Rectangle(rect.X, rect.Y, 7, 7);
				// The origins move the right brackets 7 left and the bottom brackets 7 up, so each
				// 7x7 bracket meets its corner point from inside.
				spriteBatch.Draw(cTopLeft, srcRect.WithOffset(outTopLeft), null, Color.White, 0, Vector2.Zero, SpriteEffects.None, 0);
				spriteBatch.Draw(cTopRight, srcRect.WithOffset(outTopRight), null, Color.White, 0, new Vector2(7, 0), SpriteEffects.None, 0);
				spriteBatch.Draw(cBotLeft, srcRect.WithOffset(outBotLeft), null, Color.White, 0, new Vector2(0, 7), SpriteEffects.None, 0);
				spriteBatch.Draw(cBotRight, srcRect.WithOffset(outBotRight), null, Color.White, 0, new Vector2(7, 7), SpriteEffects.None, 0);

			}
		}
	}

}
