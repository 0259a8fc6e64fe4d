/*
 * Draws an animated selection cursor as four 7x7 corner pieces around the rectangle of the
 * controller's current selectable. Update advances a sine phase, and Draw turns that phase into a
 * pulsing offset for each corner. The pieces are tinted with the sprite's drawing colour.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;

using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.MenuMovements
{
	internal class Cursor : MenuSpriteAnimator
	{
		private readonly Texture2D cTopLeft;
		private readonly Texture2D cTopRight;
		private readonly Texture2D cBotLeft;
		private readonly Texture2D cBotRight;

		private readonly MenuController controller;

		/// <summary>
		/// This is the pulse phase. At 0.14 per update, one full sine cycle takes about 45 updates.
		/// </summary>
		private float sinstep = 0f;

		public Cursor(MenuScreen screen, TextureSprite self, MenuController controller) : base(screen, self)
		{
			this.controller = controller;

			cTopLeft = TextureHandler.GetTexture("Menus\\_Start\\cursorTopLeft_7x7", _spriteHandler.GameScreen.LoadHandle);
			cTopRight = TextureHandler.GetTexture("Menus\\_Start\\cursorTopRight_7x7", _spriteHandler.GameScreen.LoadHandle);
			cBotLeft = TextureHandler.GetTexture("Menus\\_Start\\cursorBotLeft_7x7", _spriteHandler.GameScreen.LoadHandle);
			cBotRight = TextureHandler.GetTexture("Menus\\_Start\\cursorBotRight_7x7", _spriteHandler.GameScreen.LoadHandle);
		}

		public override void Update(Sprite parent)
		{
			base.Update (parent);
			sinstep += 0.14f;
		}

		public void Draw(ScaledSpriteBatch sb, Rectangle r)
		{
			int width = r.Width;
			int height = r.Height;

			// Sin times 1.5, rounded, adds about -2 to 2, so the offset pulses between roughly 0
			// and 4 pixels.
			int offset = 2 + (Geometry.Sin (sinstep) * 1.5f).Round();

			// Each corner is moved by the offset along its own diagonal angle of 45 or 135
			// degrees, with the sign set per corner.
			Vector2 ltpos = Geometry.ToVector(offset, -Geometry.Rad(135));

			Vector2 rtpos = new Vector2 (width, 0);
			rtpos += Geometry.ToVector(offset, -Geometry.Rad(45));

			Vector2 lbpos = new Vector2(0, height);
			lbpos += Geometry.ToVector(offset, Geometry.Rad(135));

			Vector2 rbpos = new Vector2 (width, height);
			rbpos += Geometry.ToVector (offset, Geometry.Rad (45));

			// All pieces start at the rectangle's top-left. The origins (7,0), (0,7) and (7,7)
			// anchor each piece by its outer corner, so before the pulse the top-right piece's
			// right edge lands at r.X + width.
			Rectangle cursorBox = new Rectangle (r.X, r.Y, 7, 7);

			sb.Draw(cTopLeft, cursorBox.WithOffset(ltpos), null, self.DrawingColor, 0f, Vector2.Zero, SpriteEffects.None, 0f);
			sb.Draw(cTopRight, cursorBox.WithOffset(rtpos), null, self.DrawingColor, 0f, new Vector2 (7, 0), SpriteEffects.None, 0f);

			sb.Draw(cBotLeft, cursorBox.WithOffset(lbpos), null, self.DrawingColor, 0f, new Vector2 (0, 7), SpriteEffects.None, 0f);
			sb.Draw(cBotRight, cursorBox.WithOffset(rbpos), null, self.DrawingColor, 0f, new Vector2 (7, 7), SpriteEffects.None, 0f);
		}

		public void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer renderer)
		{
			// Nothing is drawn unless a current selectable exists, has a select rectangle, is
			// highlighted and visible, and is not notSelectable.
			var s = controller.TryGetCurrentSelectable ();
			if (s.HasValue)
			{
				if (s.Value.SelectRectangle.HasValue)
				{
					var selectable = s.Value;
					if (selectable.highlighted && selectable.self.Visible  && !selectable.notSelectable)
					{
						Rectangle rect = selectable.SelectRectangle.Value;
						Draw (sb, rect);
					}
				}
			}
		}
	}
}
