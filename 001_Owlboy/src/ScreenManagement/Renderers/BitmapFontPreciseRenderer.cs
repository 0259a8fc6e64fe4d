/*
 * Draws single-line text from a bitmap font whose glyphs lie side by side in the top row of one
 * texture, each with its own pixel span and an optional kerning partner. LoadFromFile picks a
 * localized texture and ini when the current language has them, otherwise the defaults. It then
 * sets CharMap, which allocates the span and kerning arrays, fills the spans and applies kerning
 * last. Measuring and all three draw methods walk a string the same way: find the character in the
 * map or fall back to 'x', then advance by span width, horizontal spacing and any kerning toward
 * the next character.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Owlboy.ScreenManagement.Renderers
{
	public class BitmapFontPreciseRenderer : BitmapFontRendererBase, IFontRenderer, IReloadFont
	{
		/// <summary>
		/// Holds one kerning rule for a character: the offset applies only when the given character
		/// follows it. kerningInfos keeps one entry per character index, so a second rule for the
		/// same first character replaces the first; kerning_ti and kerning_tj cannot both take
		/// effect.
		/// </summary>
		private class KerningInfo
		{
			public int characterAfter;

			public int kerningOffset;

			public KerningInfo(char characterAfter, int kerningOffset)
			{
				this.characterAfter = characterAfter;
				this.kerningOffset = kerningOffset;
			}
		}

		/// <summary>
		/// Indexed like charmap; null means the character has no kerning rule.
		/// </summary>
		private BitmapFontPreciseRenderer.KerningInfo[] kerningInfos;

		private int[] charStartArray;

		/// <summary>
		/// Exclusive end of each glyph's span, so a glyph's width is its charEndArray value minus
		/// its charStartArray value.
		/// </summary>
		private int[] charEndArray;

		private int charHeight;

		/// <summary>
		/// Gates SetChar; it is set from the most recent SetKerningOffset call only, so a later
		/// zero offset clears it again.
		/// </summary>
		private bool anyKerningSet;

		/// <summary>
		/// Only the texture name is kept here; the character map and spans come later, normally
		/// from LoadFromFile.
		/// </summary>
		public BitmapFontPreciseRenderer(LoadHandle handle, string texture, int numCharacters)
			: base(handle)
		{
			textureName = texture;
		}

		public override string CharMap
		{
			get
			{
				return charmap;
			}
			// Replacing the map reallocates all per-character arrays and drops any kerning, so it
			// must be set before SetChar and SetKerningOffset. Every index used later must be
			// below charmap.Length.
			set
			{
				charmap = value;
				charStartArray = new int[charmap.Length];
				charEndArray = new int[charmap.Length];
				kerningInfos = new BitmapFontPreciseRenderer.KerningInfo[CharMap.Length];
				anyKerningSet = false;
			}
		}

		/// <summary>
		/// Stores the span with an exclusive end: startX 1 and endX 5 give width 5. Throws once a
		/// nonzero kerning offset has been recorded, which is why LoadFromFile applies kerning
		/// last.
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
			// A first character missing from charmap gives -1 here, and the array write below
			// throws IndexOutOfRangeException.
			int charIndex = charmap.IndexOf(currentChar);
			kerningInfos[charIndex] = new BitmapFontPreciseRenderer.KerningInfo(afterChar, kerningOffset);
		}

		public void SetCharHeight(int h)
		{
			charHeight = h;
		}

		public void SetSpacing(int horizontal)
		{
			horizontalSpacing = horizontal;
		}

		public string Characters
		{
			get
			{
				return charmap;
			}
		}

		/// <summary>
		/// Sums each character's span width plus spacing plus kerning, including spacing after the
		/// last character. With t 3 wide, i 1 wide, spacing 1 and kerning_ti=-1, "ti" gives
		/// (3+1-1)+(1+1+0)=5. Characters absent from the map measure as 'x'; if 'x' is absent too
		/// they add nothing.
		/// </summary>
		public override int getTextWidth(string s)
		{
			int width = 0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				int charIndex = charmap.IndexOf(c);
				if (charIndex < 0)
				{
					charIndex = charmap.IndexOf('x');
				}
				if (charIndex >= 0)
				{
					width += charEndArray[charIndex] - charStartArray[charIndex] + horizontalSpacing + GetKerningOffset(charIndex, i, s);
				}
			}
			return width;
		}

		/// <summary>
		/// Glyphs here are one row tall, so the string is not inspected.
		/// </summary>
		public override int getTextHeight(string s)
		{
			return charHeight;
		}

		public Vector2 MeasureString(string text)
		{
			return new Vector2(getTextWidth(text), getTextHeight(text));
		}

		public void LoadFromFile(string fileName)
		{
			TextureHandler.fontManager.RegisterBitmapFont(fileName, this);
			Localizer lang = Localizer.Lang;
			string language = lang.Language;
			// The language check runs twice, once for the texture and once for the ini, and each
			// falls back to the default on its own, so a language may localize only one of the
			// two.
			if (language == "en")
			{
				loadTexture();
			}
			else
			{
				string texturePath = Path.Combine("Data", "Localizations", lang.Language, fileName + ".png");
				if (!ResExt.Exists(texturePath))
				{
					loadTexture();
				}
				else
				{
					_texture = TextureHandler.GetRuntimeTexture(texturePath, handle);
				}
			}
			string defaultIniPath = Path.Combine("Data", "Fonts", fileName + ".ini");
			string iniPath;
			if (language == "en")
			{
				iniPath = defaultIniPath;
			}
			else
			{
				iniPath = Path.Combine("Data", "Localizations", lang.Language, fileName + ".ini");
				if (!ResExt.Exists(iniPath))
				{
					iniPath = defaultIniPath;
				}
			}
			using (FileStream fi = ResExt.OpenRead(iniPath))
			{
				INI iNI = new INI(fi, Encoding.UTF8);
				iNI.ReadFromCategory("bitmapfont");
				CharMap = iNI.GetValue("charmap");
				int spacing = iNI.GetIntValue("spacing_x");
				int height = iNI.GetIntValue("char_size_y");
				List<Entry> entries = iNI.GetEntries("bitmapfont");
				Entry[] widthEntries = (from e in entries
					where e.name.StartsWith("char_width_")
					select e).ToArray();
				Entry[] kerningEntries = (from e in entries
					where e.name.StartsWith("kerning_")
					select e).ToArray();
				SetSpacing(spacing);
				SetCharHeight(height);
				// Width-group format: each char_width_N entry lists the characters that are N
				// pixels wide, and glyphs are packed from x=1 in charmap order with a 2-pixel gap
				// between them.
				if (widthEntries.Length > 0)
				{
					int defaultWidth = iNI.GetIntValue("default_char_size_x");
					Dictionary<char, int> dictionary = new Dictionary<char, int>();
					foreach (Entry entry in widthEntries)
					{
						int width = Parse.AsInt(entry.name.Substring("char_width_".Length));
						string chars = entry.value;
						for (int j = 0; j < chars.Length; j++)
						{
							char c = chars[j];
							// A character listed under two widths takes the one from the later
							// entry.
							dictionary[c] = width;
						}
					}
					int x = 1;
					for (int k = 0; k < CharMap.Length; k++)
					{
						char key = CharMap[k];
						// Characters with no width entry use default_char_size_x.
						int value = Option.GetMaybe(dictionary, key).OrElse(defaultWidth);
						SetChar(k, x, x + value - 1);
						// With widths 3 then 5, the first glyph spans 1..3 and x moves to 6; the
						// second spans 6..10 and x moves to 13.
						x += value + 2;
					}
				}
				else
				{
					// Explicit format: char_start_xs and char_end_xs are space-separated pixel
					// columns, and the l-th pair belongs to the l-th character of the map.
					string startsValue = iNI.GetValue("char_start_xs");
					string endsValue = iNI.GetValue("char_end_xs");
					string[] starts = startsValue.Trim().Split(new char[1]
					{
						' '
					});
					string[] ends = endsValue.Trim().Split(new char[1]
					{
						' '
					});
					if (starts.Length != ends.Length)
					{
						throw new Exception("The number of character starts and character ends \nin " + iniPath + "\nshould be equal.");
					}
					for (int l = 0; l < starts.Length; l++)
					{
						string startText = starts[l];
						string endText = ends[l];
						int start;
						int end;
						// A pair that fails to parse is skipped, leaving that character at span
						// 0..0, so it draws nothing and measures only as spacing. An empty token
						// from a doubled space also fails here but still uses up an index.
						if (int.TryParse(startText, out start) && int.TryParse(endText, out end))
						{
							SetChar(l, start, end);
						}
					}
				}
				// Kerning must follow all SetChar calls, since SetChar throws once a nonzero
				// offset is recorded.
				if (kerningEntries.Length > 0)
				{
					foreach (Entry kerningEntry in kerningEntries)
					{
						string pair = kerningEntry.name.Substring("kerning_".Length);
						// The key after the prefix must be exactly two characters, the first
						// character and the one that follows it, as in kerning_ti.
						if (pair.Length != 2)
						{
							throw new Exception("A kerning offset should be between two characters, like kerning_ti=2");
						}
						char currentChar = pair[0];
						char afterChar = pair[1];
						SetKerningOffset(currentChar, afterChar, Parse.AsInt(kerningEntry.value));
					}
				}
			}
		}

		/// <summary>
		/// Positions are floored to whole pixels, and each glyph is copied 1:1 from the texture's
		/// top row, charHeight tall. Kerning is added after drawing, so it moves the next glyph
		/// rather than this one.
		/// </summary>
		public void DrawString(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint)
		{
			int x = Utility.Floor(pos.X);
			int y0 = Utility.Floor(pos.Y);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				int charIndex = charmap.IndexOf(c);
				if (charIndex < 0)
				{
					charIndex = charmap.IndexOf('x');
				}
				if (charIndex >= 0)
				{
					int start = charStartArray[charIndex];
					int width = charEndArray[charIndex] - start;
					int y = 0;
					spriteBatch.Draw(_texture, new Rectangle(x, y0, width, charHeight), new Rectangle(start, y, width, charHeight), tint);
					x += GetKerningOffset(charIndex, i, text);
					x += width + horizontalSpacing;
				}
			}
		}

		/// <summary>
		/// Same walk as DrawString, but drawn through DrawIgnoreScaleAndCamera.
		/// </summary>
		public void DrawStringIgnoreScale(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint)
		{
			int x = Utility.Floor(pos.X);
			int y0 = Utility.Floor(pos.Y);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				int charIndex = charmap.IndexOf(c);
				if (charIndex < 0)
				{
					charIndex = charmap.IndexOf('x');
				}
				if (charIndex >= 0)
				{
					int start = charStartArray[charIndex];
					int width = charEndArray[charIndex] - start;
					int y = 0;
					spriteBatch.DrawIgnoreScaleAndCamera(_texture, new Rectangle(x, y0, width, charHeight), new Rectangle(start, y, width, charHeight), tint, 0f, Vector2.Zero, SpriteEffects.None, 0f);
					x += GetKerningOffset(charIndex, i, text);
					x += width + horizontalSpacing;
				}
			}
		}

		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// Only BitmapFontSprite parents are drawn; any other sprite is ignored.
			BitmapFontSprite bitmapFontSprite = parent as BitmapFontSprite;
			if (bitmapFontSprite == null)
			{
				return;
			}
			// Sprite position minus origin, truncated toward zero by the cast rather than floored
			// as in DrawString.
			int x = (int)(bitmapFontSprite.X - parent.origin.X);
			int y0 = (int)(bitmapFontSprite.Y - parent.origin.Y);
			if (bitmapFontSprite.align == GameMovements.MenuMovements.Align.Center)
			{
				// Center alignment shifts left by half the measured width using integer division:
				// a width of 25 moves 12 pixels.
				x -= getTextWidth(bitmapFontSprite.displayText) / 2;
			}
			for (int i = 0; i < bitmapFontSprite.displayText.Length; i++)
			{
				char c = bitmapFontSprite.displayText[i];
				int charIndex = charmap.IndexOf(c);
				if (charIndex < 0)
				{
					charIndex = charmap.IndexOf('x');
				}
				if (charIndex >= 0)
				{
					int start = charStartArray[charIndex];
					int width = charEndArray[charIndex] - start;
					int y = 0;
					// An invisible sprite still runs the loop but draws nothing.
					if (parent.Visible)
					{
						spriteBatch.Draw(_texture, new Rectangle(x, y0, width, charHeight), new Rectangle(start, y, width, charHeight), parent.DrawingColor);
					}
					x += GetKerningOffset(charIndex, i, bitmapFontSprite.displayText);
					x += width + horizontalSpacing;
				}
			}
		}

		/// <summary>
		/// Returns the offset only when the character right after charPosition matches the stored
		/// partner; the last character of the string always gets 0.
		/// </summary>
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
	}
}
