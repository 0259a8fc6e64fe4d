/*
 * Draws multi-line text from a glyph texture using per-character source rectangles, with the same
 * one-partner-per-character kerning as the bitmap renderer. InternalDraw serves both drawing
 * paths: onScreen draws through DrawIgnoreScaleAndCamera with an optional scale, otherwise it
 * draws in world space at 1:1. Measurement takes the widest line from charStartArray and
 * charEndArray and the height from the count of newlines, while drawing advances by each source
 * rectangle's width. Characters missing from the map are skipped, with no fallback glyph.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement.Renderers
{
	public class DynamicFont : IFontRenderer
	{
		public class Info
		{
			public Color[] colors;

			public Rectangle[] sourceRects;

			public int[] charStarts;

			public int[] charEnds;

			public int charHeight;

			public int totalHeight;
		}

		private class KerningInfo
		{
			public readonly int characterAfter;

			public readonly int kerningOffset;

			public KerningInfo(char characterAfter, int kerningOffset)
			{
				this.characterAfter = characterAfter;
				this.kerningOffset = kerningOffset;
			}
		}

		public static string DefaultFont = "Arial";

		public static float DefaultFontSize = 9f;

		private Texture2D _texture;

		private int horizontalSpacing;

		private int charHeight;

		private string charmap;

		private KerningInfo[] kerningInfos;

		private int[] charStartArray;

		private int[] charEndArray;

		private Rectangle[] sourceRects;

		private bool anyKerningSet;

		public int Height => charHeight;

		public string Characters => charmap;

		public string CharMap => charmap;

		/// <summary>
		/// Allocates every per-character array at charmap's length, so indices given to SetChar and
		/// found by IndexOf stay in range.
		/// </summary>
		private DynamicFont(Texture2D texture, string charmap, int charHeight, int horizontalSpacing)
		{
			this.horizontalSpacing = horizontalSpacing;
			this.charmap = charmap;
			this.charHeight = charHeight;
			_texture = texture;
			kerningInfos = new KerningInfo[charmap.Length];
			charStartArray = new int[charmap.Length];
			charEndArray = new int[charmap.Length];
			sourceRects = new Rectangle[charmap.Length];
		}

		/// <summary>
		/// Same rule as the bitmap renderer: endX is stored exclusive, and calls throw once a
		/// nonzero kerning offset has been recorded.
		/// </summary>
		public void SetChar(int index, int startX, int endX)
		{
			if (!anyKerningSet)
			{
				charStartArray[index] = startX;
				charEndArray[index] = endX + 1;
				return;
			}
			throw new Exception("Please set all chars before supplying any kerning info.");
		}

		public void SetKerningOffset(char currentChar, char afterChar, int kerningOffset)
		{
			anyKerningSet = (kerningOffset != 0);
			int charIndex = charmap.IndexOf(currentChar);
			kerningInfos[charIndex] = new KerningInfo(afterChar, kerningOffset);
		}

		/// <summary>
		/// Line width resets at each newline, and the result is the widest line. With a, b and c 5,
		/// 6 and 4 wide and spacing 1, "ab\nc" measures lines of 13 and 5 and returns 13.
		/// </summary>
		private int GetTextWidth(string s)
		{
			int lineWidth = 0;
			int maxWidth = 0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c != '\n')
				{
					int charIndex = charmap.IndexOf(c);
					if (charIndex >= 0)
					{
						int charWidth = charEndArray[charIndex] - charStartArray[charIndex] + horizontalSpacing + GetKerningOffset(charIndex, i, s);
						lineWidth += charWidth;
					}
					maxWidth = Math.Max(lineWidth, maxWidth);
				}
				else
				{
					lineWidth = 0;
				}
			}
			return maxWidth;
		}

		public Vector2 MeasureString(string text)
		{
			// Height is newlines plus one lines, so "a\nb\n" is three lines tall even though the
			// last is empty.
			int lines = 1;
			string str = text;
			for (int i = 0; i < str.Length; i++)
			{
				if (str[i] == '\n')
				{
					lines++;
				}
			}
			return new Vector2(GetTextWidth(text), charHeight * lines);
		}

		public void DrawStringIgnoreScale(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint)
		{
			InternalDraw(spriteBatch, text, pos, tint, 1f, onScreen: true);
		}

		public void DrawStringIgnoreScale(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint, float scale = 1f)
		{
			InternalDraw(spriteBatch, text, pos, tint, scale, onScreen: true);
		}

		public void DrawString(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint)
		{
			// This draws in world space, so it respects scale and camera unlike
			// DrawStringIgnoreScale.
			InternalDraw(spriteBatch, text, pos, tint, 1f, onScreen: false);
		}

		private void InternalDraw(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint, float scale, bool onScreen)
		{
			int x = (int)pos.X;
			int y = (int)pos.Y;
			int lineOffset = 0;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\n')
				{
					// lineOffset grows in unscaled pixels and is scaled only when y is computed,
					// so each line's y is truncated once from the total rather than gathering
					// per-line rounding.
					lineOffset += charHeight;
					x = (int)pos.X;
					y = (int)pos.Y + (int)(lineOffset * scale);
					continue;
				}
				int charIndex = charmap.IndexOf(c);
				if (charIndex >= 0)
				{
					Rectangle sourceRectangle = sourceRects[charIndex];
					if (onScreen)
					{
						// Destination size is the source size times scale, truncated to whole
						// pixels.
						Rectangle screenDestRect = new Rectangle(x, y, (int)(sourceRectangle.Width * scale), (int)(sourceRectangle.Height * scale));
						spriteBatch.DrawIgnoreScaleAndCamera(_texture, screenDestRect, sourceRectangle, tint, 0f, Vector2.Zero, SpriteEffects.None, 0f);
					}
					else
					{
						Rectangle worldDestRect = new Rectangle(x, y, sourceRectangle.Width, sourceRectangle.Height);
						spriteBatch.Draw(_texture, worldDestRect, sourceRectangle, tint);
					}
					// Kerning and advance are scaled and truncated separately: at scale 2, width 5
					// and spacing 1 move x by 12.
					x += (int)(GetKerningOffset(charIndex, i, text) * scale);
					x += (int)((sourceRectangle.Width + horizontalSpacing) * scale);
				}
			}
		}

		private int GetKerningOffset(int charIndex, int charPosition, string str)
		{
			KerningInfo kerningInfo = kerningInfos[charIndex];
			if (kerningInfo != null && charPosition < str.Length - 1)
			{
				char c = str[charPosition + 1];
				if (c == kerningInfo.characterAfter)
				{
					return kerningInfo.kerningOffset;
				}
			}
			return 0;
		}

		public bool IsDisposed
		{
			get;
			private set;
		}

		/// <summary>
		/// Calls after the first do nothing, and a texture already disposed elsewhere is not
		/// disposed again.
		/// </summary>
		public void Dispose()
		{
			if (!IsDisposed)
			{
				if (!_texture.IsDisposed)
				{
					_texture.Dispose();
				}
				IsDisposed = true;
			}
		}
	}
}
