/*
 * Renders one string to a texture with FreeType, using the DroidSansFallback face, and keeps that
 * texture until displayText changes. GenerateTexture makes two passes over the text. The first
 * sums advances, kerning, a leading bearing offset and a trailing overhang for the width, and adds
 * the tallest ascent and descent for the height. The second loads each glyph again, renders it and
 * copies its coverage as white alpha onto a shared baseline. The static NoFreeTypeFound flag, set
 * the first time setup throws, makes every instance skip loading and drawing afterwards.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharpFont;

namespace Owlboy.ScreenManagement.Renderers
{
	public class FreeTypeFont
	{
		public static bool NoFreeTypeFound;

		public string displayText;

		private readonly LoadHandle loadHandle;

		private readonly Face face;

		private Texture2D tex;

		private string renderedText;

		public string Characters
		{
			get;
			private set;
		}

		public FreeTypeFont(LoadHandle loadHandle, string displayText, float size)
		{
			this.loadHandle = loadHandle;
			this.displayText = displayText;
			if (NoFreeTypeFound)
			{
				return;
			}
			try
			{
				// Calls into FreeType inside the try, so a failure to reach the library lands in
				// the catch along with any failure to open the font file.
				FT.Sin(new Fixed16Dot16(2));
				Library library = new Library();
				string fileName = Path.Combine("Data", "FontTTF", "DroidSansFallback.ttf");
				face = new Face(library, fileName);
				// A width of 0 takes the height as the width, and a horizontal resolution of 0
				// takes the vertical 96.
				face.SetCharSize((Fixed26Dot6)0, (Fixed26Dot6)size, 0u, 96u);
			}
			catch (Exception arg)
			{
				GameInfo.AddLog("FreeType not found: " + arg);
				NoFreeTypeFound = true;
			}
		}

		public void Precalculate(ScaledSpriteBatch sb)
		{
			// Regenerates when the text changed since the last render, or when no texture exists
			// yet. The return value is dropped here because GenerateTexture stores its texture in
			// tex itself.
			if ((!NoFreeTypeFound && renderedText != displayText) || tex == null)
			{
				renderedText = displayText;
				GenerateTexture(sb, renderedText);
			}
		}

		public void DrawString(ScaledSpriteBatch spriteBatch, Vector2 pos, Color tint)
		{
			if ((!NoFreeTypeFound && renderedText != displayText) || tex == null)
			{
				renderedText = displayText;
				// Text with zero width or height yields null, so tex stays null and the next call
				// tries again.
				tex = GenerateTexture(spriteBatch, displayText);
			}
			if (!NoFreeTypeFound && tex != null)
			{
				// Drawn at half the texture's size, the same size MeasureString reports, while
				// DrawStringIgnoreScale draws at full size.
				spriteBatch.Draw(tex, new Rectangle((int)pos.X, (int)pos.Y, tex.Width / 2, tex.Height / 2), new Rectangle(0, 0, tex.Width, tex.Height), tint, 0f, Vector2.Zero, SpriteEffects.None, 0f);
			}
		}

		public void DrawStringIgnoreScale(ScaledSpriteBatch spriteBatch, Vector2 pos, Color tint)
		{
			if ((!NoFreeTypeFound && renderedText != displayText) || tex == null)
			{
				renderedText = displayText;
				tex = GenerateTexture(spriteBatch, displayText);
			}
			if (!NoFreeTypeFound && tex != null)
			{
				spriteBatch.DrawIgnoreScaleAndCamera(tex, new Rectangle((int)pos.X, (int)pos.Y, tex.Width, tex.Height), new Rectangle(0, 0, tex.Width, tex.Height), tint, 0f, Vector2.Zero, SpriteEffects.None, 0f);
			}
		}

		public Vector2 MeasureString()
		{
			// Before any texture exists the size is zero, so measure after Precalculate or a draw.
			if (NoFreeTypeFound || tex == null)
			{
				return Vector2.Zero;
			}
			return new Vector2(tex.Width / 2f, tex.Height / 2f);
		}

		public Texture2D GenerateTexture(ScaledSpriteBatch spriteBatch, string text)
		{
			if (NoFreeTypeFound)
			{
				return null;
			}
			float textHeight = 0f;
			float penX = 0f;
			float textWidth = 0f;
			float overhang = 0f;
			float bearingOffset = 0f;
			float kerning = 0f;
			float penY = 0f;
			bool firstGlyph = true;
			float maxAscent = 0f;
			float maxDescent = 0f;
			for (int i = 0; i < text.Length; i++)
			{
				char measuredChar = text[i];
				uint measuredCharIndex = face.GetCharIndex(measuredChar);
				face.LoadGlyph(measuredCharIndex, LoadFlags.Default, LoadTarget.Normal);
				FTVector26Dot6 advance = face.Glyph.Advance;
				float advanceX = (float)advance.X;
				float bearingX = (float)face.Glyph.Metrics.HorizontalBearingX;
				Fixed26Dot6 width = face.Glyph.Metrics.Width;
				float glyphWidth = width.ToSingle();
				// For the first glyph textWidth is still 0, so a negative bearing adds room on the
				// left: bearingX -2 gives bearingOffset 2 and widens the text by 2. A positive
				// bearing such as 1 narrows it by 1 and resets bearingOffset to 0.
				bearingOffset += 0f - bearingX;
				if (textWidth == 0f)
				{
					textWidth += bearingOffset;
				}
				if (firstGlyph && bearingOffset <= 0f)
				{
					bearingOffset = 0f;
					firstGlyph = false;
				}
				if (bearingX + glyphWidth > 0f || advanceX > 0f)
				{
					// Overhang is how far a glyph's ink reaches past its advance, and only the
					// last glyph's counts. With bearingX 1, width 9 and advance 8 on the last
					// glyph, a previous overhang of 0 drops to -10, clamps to 0, then gains 2,
					// which is added to the width.
					overhang -= Math.Max(bearingX + glyphWidth, advanceX);
					if (overhang <= 0f)
					{
						overhang = 0f;
					}
				}
				overhang += (bearingX == 0f && glyphWidth == 0f) ? 0f : (bearingX + glyphWidth - advanceX);
				if (i == text.Length - 1)
				{
					textWidth += overhang;
				}
				float ascent = (float)face.Glyph.Metrics.HorizontalBearingY;
				float descent = (float)(face.Glyph.Metrics.Height - face.Glyph.Metrics.HorizontalBearingY);
				if (ascent > maxAscent)
				{
					maxAscent = ascent;
				}
				if (descent > maxDescent)
				{
					maxDescent = descent;
				}
				textWidth += advanceX;
				if (face.HasKerning && i < text.Length - 1)
				{
					char nextMeasuredChar = text[i + 1];
					advance = face.GetKerning(measuredCharIndex, face.GetCharIndex(nextMeasuredChar), KerningMode.Default);
					kerning = (float)advance.X;
					// Kerning larger than five advances either way is dropped: with an advance of
					// 8, anything beyond ±40 becomes 0.
					if (kerning > advanceX * 5f || kerning < -(advanceX * 5f))
					{
						kerning = 0f;
					}
					textWidth += kerning;
				}
			}
			textHeight = maxAscent + maxDescent;
			if (textWidth == 0f || textHeight == 0f)
			{
				return null;
			}
			// Each side is capped at 2048 pixels before rounding up to whole texture pixels.
			textWidth = Math.Min(textWidth, 2048f);
			textHeight = Math.Min(textHeight, 2048f);
			int texWidth = (int)Math.Ceiling(textWidth);
			int texHeight = (int)Math.Ceiling(textHeight);
			tex = TextureHandler.GenerateTexture(texWidth, texHeight, loadHandle);
			// Pixels start transparent; only glyph coverage is written.
			Color[] array = new Color[tex.Width * tex.Height];
			firstGlyph = true;
			bearingOffset = 0f;
			overhang = 0f;
			textWidth = 0f;
			for (int j = 0; j < text.Length; j++)
			{
				char drawnChar = text[j];
				uint drawnCharIndex = face.GetCharIndex(drawnChar);
				face.LoadGlyph(drawnCharIndex, LoadFlags.Default, LoadTarget.Normal);
				face.Glyph.RenderGlyph(RenderMode.Normal);
				FTBitmap bitmap = face.Glyph.Bitmap;
				FTVector26Dot6 advance = face.Glyph.Advance;
				float advanceX = (float)advance.X;
				float bearingX = (float)face.Glyph.Metrics.HorizontalBearingX;
				float glyphWidth = (float)face.Glyph.Metrics.Width;
				// This pass repeats the measuring pass's bearing, overhang, advance and kerning
				// steps so pen positions match the width the texture was sized for.
				bearingOffset += 0f - bearingX;
				if (penX == 0f)
				{
					penX += bearingOffset;
				}
				if (firstGlyph && bearingOffset <= 0f)
				{
					bearingOffset = 0f;
					firstGlyph = false;
				}
				if (bitmap.Width > 0 && bitmap.Rows > 0)
				{
					byte[] buffer = bitmap.BufferData;
					int left = (int)Math.Round((double)(penX + face.Glyph.BitmapLeft));
					// Placing each bitmap at maxAscent minus its own bearing Y puts every glyph on
					// a shared baseline at y = maxAscent.
					int top = (int)Math.Round((double)(penY + maxAscent - (float)face.Glyph.Metrics.HorizontalBearingY));
					for (int k = 0; k < bitmap.Rows; k++)
					{
						for (int l = 0; l < bitmap.Width; l++)
						{
							int sourceIndex = k * bitmap.Width + l;
							byte b = buffer[sourceIndex];
							// Each coverage byte becomes alpha from 0 to 1, and white times that
							// alpha gives a premultiplied pixel that the tint later colors.
							float alpha = b / 255f;
							int targetIndex = (k + top) * tex.Width + (l + left);
							// Writes that fall outside the pixel array are dropped.
							if (targetIndex >= 0 && targetIndex < array.Length)
							{
								array[targetIndex] = Color.White * alpha;
							}
						}
					}
				}
				if (bearingX + glyphWidth > 0f || advanceX > 0f)
				{
					overhang -= Math.Max(bearingX + glyphWidth, advanceX);
					if (overhang <= 0f)
					{
						overhang = 0f;
					}
				}
				overhang += (bearingX == 0f && glyphWidth == 0f) ? 0f : (bearingX + glyphWidth - advanceX);
				if (j == text.Length - 1)
				{
					penX += overhang;
				}
				advance = face.Glyph.Advance;
				penX += (float)advance.X;
				advance = face.Glyph.Advance;
				penY += (float)advance.Y;
				if (face.HasKerning && j < text.Length - 1)
				{
					char nextDrawnChar = text[j + 1];
					advance = face.GetKerning(drawnCharIndex, face.GetCharIndex(nextDrawnChar), KerningMode.Default);
					kerning = (float)advance.X;
					if (kerning > advanceX * 5f || kerning < -(advanceX * 5f))
					{
						kerning = 0f;
					}
					penX += kerning;
				}
			}
			tex.SetData(array);
			return tex;
		}

		/// <summary>
		/// Releases the cached texture, if one was generated.
		/// </summary>
		public void Dispose()
		{
			if (tex != null)
			{
				tex.Dispose();
			}
		}
	}
}
