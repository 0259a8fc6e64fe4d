/*
 * Draws the player's health bar from a HealthBar's widths using one texture. It draws a frame
 * sized to the maximum health plus the blue and red extra widths, then the health fill with a
 * divider every 12 pixels. The blue and red segments go right after the fill, followed by a white
 * strip for the tweened change, an optional blink overlay and a corner graphic. Draw takes the bar
 * from the level's GUI updater before the base sprite drawing. offsetX shifts the whole bar
 * sideways, which UnlockGunnerManager uses to jolt it.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.Screens
{
	public class HPBarRenderer : TextureSpriteRenderer
	{
		Level level;
		/// <summary>
		/// Horizontal shift in pixels added to the bar's draw position; it is not multiplied by
		/// scale.
		/// </summary>
		public int offsetX;

		public HPBarRenderer(Level level, string texture) : base(level.sprites)
		{
			this.level = level;
			textureName = new string[1];
			textureName[0] = texture;
		}

		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			DrawHealthBar(_texture[0], spriteBatch, level.guiUpdater.healthBar);
			base.Draw(spriteBatch, parent);
		}

		public void DrawHealthBar(Texture2D tex, ScaledSpriteBatch sb, HealthBar healthBar, int scale = 1)
		{
			int blueBarWidth = healthBar.BlueBarWidth.Min(0);				// we know they're both non negative
			int redBarWidth = healthBar.RedBarWidth.Min(0);
			Color barColor = healthBar.BarTint;

			int posX = healthBar.DrawPosition.X + offsetX, posY = healthBar.DrawPosition.Y;	// health bar position.
			// Width of the frame's interior; for example, a maximum of 36 with 12 blue and 0 red
			// gives a 48-pixel inside.
			int totalHPandImmunity = healthBar.MaxHealthWidth + blueBarWidth + redBarWidth;

			/*
			// Draw the actual health bar
			*/
			int barPosX = posX + scale;
			int insidePosY = posY + scale;
			// side caps
			sb.Draw(tex, new Rectangle(posX, posY, scale, 12 * scale), new Rectangle(0, 12, 1, 12), Color.White);
			// middle bar
			sb.Draw(tex, new Rectangle(barPosX, posY, totalHPandImmunity * scale, 12 * scale), new Rectangle(1, 12, 2, 12), Color.White);
			// The right cap sits just past the interior, at barPosX + totalHPandImmunity * scale.
			sb.Draw(tex, new Rectangle(barPosX + totalHPandImmunity * scale, posY, 1, 12 * scale), new Rectangle(3, 12, 1, 12), Color.White);



			/*
			// Red health bar
			*/
			int hp = healthBar.HealthWidth;
			sb.Draw(tex, new Rectangle(barPosX, insidePosY, hp * scale, 9 * scale), new Rectangle(0, 24, 2, 9), barColor);
			// increment hp by 12 each time. (when hp is a non empty bar)
			for(int i = 12; i < hp; i += 12)
			{
				// For hp 30 the loop draws dividers at offsets 12 and 24 only. Since i starts at
				// 12, no divider is drawn at the left edge, and none at all when hp is 12 or less.
				sb.Draw(tex, new Rectangle(barPosX + i, insidePosY + 1, 1, 8), new Rectangle(25, 25, 1, 8), Color.White);
			}



			/*
			// Blue bar
			*/
			int bluePosX = posX + (1 + (hp)) * scale;
			// The blue segment starts right after the health fill; with scale 1 and hp 30,
			// bluePosX is posX + 31.
			if (blueBarWidth > 0)
			{
				sb.Draw(tex, new Rectangle(bluePosX, posY + scale, blueBarWidth * scale, 9 * scale), new Rectangle(4, 24, 2, 9), barColor);
				// dividing lines every 12 pixels
				for (int i = bluePosX + 12; i < bluePosX + blueBarWidth; i += 12)
				{
					sb.Draw(tex, new Rectangle(i, insidePosY + 1, 1, 8), new Rectangle(27, 25, 1, 8), Color.White);
				}
				// end of the blue bar
				sb.Draw(tex, new Rectangle(bluePosX + (blueBarWidth - 2) * scale, posY + scale, 2 * scale, 9 * scale), new Rectangle(6, 24, 2, 9), barColor);
				// Advancing bluePosX makes the red segment start where blue ends, e.g. at posX +
				// 51 after a 20-wide blue bar.
				bluePosX += blueBarWidth * scale;
			}

			/*
			// Red bar
			*/
			if (redBarWidth > 0)
			{
				sb.Draw(tex, new Rectangle(bluePosX, posY + scale, redBarWidth * scale, 9 * scale), new Rectangle(16, 24, 2, 9), barColor);
				sb.Draw(tex, new Rectangle(bluePosX + (redBarWidth - 2) * scale, posY + scale, 2 * scale, 9 * scale), new Rectangle(18, 24, 2, 9), barColor);
			}

			/*
			// Draw the end of the health bar when there is no blue bar
			*/
			if (blueBarWidth <= 0 && hp > 2)
			{
				// Without a blue bar, the fill gets its own 2-pixel end piece drawn over its last
				// two pixels; at hp 2 or less it is skipped.
				sb.Draw(tex, new Rectangle(posX + (1 + hp - 2) * scale, posY + scale, 2 * scale, 9 * scale), new Rectangle(2, 24, 2, 9), barColor);
			}

			/*
			// Tweened change
			*/
			int changeWidth = healthBar.TweenedWidth - hp;
			// The white strip covers the gap between the current and tweened widths; tweened 40
			// with hp 30 gives a 10-pixel strip starting where the fill ends.
			sb.Draw(tex, new Rectangle(posX + (1 + (hp)) * scale, posY + scale, changeWidth * scale, 9 * scale), new Rectangle(2, 24, 2, 9), Color.White);

			/*
			// Damaged related stuffs
			*/
			if (healthBar.Blinking)
			{
				Color bc = healthBar.BlinkColor;
				// The blink overlay stretches one texel over the health fill only, tinted with
				// BlinkColor.
				sb.Draw(tex, new Rectangle(posX + scale, posY + scale, hp * scale, 9 * scale), new Rectangle(6, 62, 1, 1), bc);
			}



			/*
			// Draw corner graphic
			*/
			sb.Draw(tex, new Rectangle(posX - 22 + scale, posY - 3 + scale, 23, 16), new Rectangle(33, 13, 23, 16), Color.White);

		}
	}
}
