/*
 * Displays a localized text label that can be aligned and tinted. It draws through an attached
 * BitmapFontSprite when one is present, and otherwise through the "paddedFloat" IFont. Setting
 * Text translates the key, keeps the raw key in ni and resizes the collision box. Setting
 * TextAlign moves the sprite's origin. Both Update and Draw re-translate from ni when the active
 * language changes.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
	public class Label : MenuSpriteAnimator
	{
		public readonly int origY;

		public Option<BitmapFontSprite> mBitmapFont;

		public Color Tint;

		protected string locale;

		protected string ni;

		private readonly Font spriteFont;

		private IFont font;

		private string m_text;

		private Align m_textAlign;

		public bool forceSpriteFont;

		public bool padded;

		public Label(MenuScreen screen, TextureSprite self)
			: base(screen, self)
		{
			// This font measures every string and serves as the draw font on the non-bitmap path.
			// spriteFont is only tested for null.
			font = FontMaker.GetBitmapFont("paddedFloat", "Fonts\\paddedFloat");
			// This runs before spriteFont is assigned. With no bitmap font attached yet,
			// RecalculateCollisionDefinition returns early, so no collision box is set here.
			Text = self.spriteID;
			spriteFont = TextureHandler.GetFont("SpriteFont1", CurrentLoadHandle);
			self.SpriteRenderer = new GenericRenderer(self, Draw);
			self.Visible = true;
			origY = self.Y;
			Tint = Color.Black;
		}

		public Label(MenuScreen screen, TextureSprite self, Arguments args)
			: this(screen, self)
		{
			// "label" overrides the spriteID text. "align" goes through Enum.Parse, which is
			// case-sensitive and throws on an unknown name.
			Option<string> labelArg = args.GetMaybe<string>("label");
			if (labelArg.HasValue)
			{
				Text = labelArg.Value;
			}
			Option<List<int>> colorArg = args.GetMaybe<List<int>>("color");
			Option<string> alignArg = args.GetMaybe<string>("align");
			if (alignArg.HasValue)
			{
				string alignName = alignArg.Value;
				TextAlign = (Align)Enum.Parse(typeof(Align), alignName);
			}
			if (colorArg.HasValue)
			{
				// "color" must hold at least three ints, read as r, g and b in 0-255. Alpha is
				// fixed at 255, and a shorter list throws.
				List<int> rgb = colorArg.Value;
				int r = rgb[0];
				int g = rgb[1];
				int b = rgb[2];
				Tint = Color.FromNonPremultiplied(r, g, b, 255);
			}
		}

		public Label(MenuScreen screen, TextureSprite self, BitmapFontSprite font)
			: this(screen, self)
		{
			mBitmapFont = font;
		}

		public void SetBitmapFont(BitmapFontSprite bitmapFont)
		{
			mBitmapFont = bitmapFont;
		}

		public virtual string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				// locale changes only when the translated string differs. If the new language
				// yields the same string, Update keeps finding a mismatch and re-reads the key.
				ni = value;
				string @string = Localizer.Lang.GetString(value);
				if (m_text != @string)
				{
					locale = Localizer.Lang.Language;
					m_text = @string;
					RecalculateCollisionDefinition();
				}
			}
		}

		public float TextWidth(string text)
		{
			return font.Measure(text).X;
		}

		public Align TextAlign
		{
			get
			{
				return m_textAlign;
			}
			set
			{
				m_textAlign = value;
				switch (m_textAlign)
				{
				case Align.Left:
					self.setOriginMidLeft();
					break;
				case Align.Center:
					self.setOriginMiddle();
					break;
				case Align.Right:
					self.setOriginMidRight();
					break;
				}
				RecalculateCollisionDefinition();
			}
		}

		private void RecalculateCollisionDefinition()
		{
			// Left gives (0,0,w,h). Right gives (-w,0,w,h), so the box extends left of the origin.
			// Center leaves the existing box unchanged.
			Point point = font.Measure(Text).AsPoint();
			if (!mBitmapFont.HasValue && spriteFont == null)
			{
				return;
			}
			switch (m_textAlign)
			{
			case Align.Left:
				self.SetCollisionDefinition(0, 0, point.X, point.Y);
				break;
			case Align.Right:
				self.SetCollisionDefinition(-point.X, 0, point.X, point.Y);
				break;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (locale != Localizer.Lang.Language)
			{
				Text = ni;
			}
		}

		private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			if (locale != Localizer.Lang.Language)
			{
				Text = ni;
			}
			if (!parent.Visible)
			{
				return;
			}
			if (mBitmapFont.HasValue && !forceSpriteFont)
			{
				BitmapFontSprite bitmapFont = mBitmapFont.Value;
				// The bitmap sprite is always drawn left-aligned, and alignment is applied by
				// offsetting X here. For Center, a 40-pixel text gives X-20.
				bitmapFont.align = Align.Left;
				bitmapFont.displayText = Text;
				float alignOffsetX = 0f;
				switch (TextAlign)
				{
				case Align.Left:
					alignOffsetX = 0f;
					break;
				case Align.Center:
					alignOffsetX = -mBitmapFont.Value.getTextWidth() / 2;
					break;
				case Align.Right:
					alignOffsetX = -mBitmapFont.Value.getTextWidth();
					break;
				}
				bitmapFont.X = self.X + (int)alignOffsetX;
				bitmapFont.Y = self.Y;
				// On this path the default black tint is replaced with white.
				bitmapFont.Tint = ((Tint == Color.Black) ? Color.White : Tint);
				bitmapFont.Draw(spriteBatch);
				return;
			}
			// When forceSpriteFont bypasses an attached bitmap font, that font's alpha is still
			// used.
			float textAlpha = (mBitmapFont.HasValue ? mBitmapFont.Value.Alpha : self.Alpha);
			Vector2 position = Vector2.Zero;
			switch (TextAlign)
			{
			case Align.Center:
			{
				float measuredWidth = font.Measure(Text).X;
				position = self.Pos - new Vector2(measuredWidth / 2f, 0f);
				break;
			}
			case Align.Left:
				position = self.Pos;
				break;
			case Align.Right:
			{
				float measuredWidth = font.Measure(Text).X;
				position = self.Pos - new Vector2(measuredWidth, 0f);
				break;
			}
			}
			if (padded)
			{
				float scale = 1f;
				Color color = ((Tint == Color.Black) ? Color.White : Tint) * textAlpha;
				// The padded path also swaps black for white, scales the tint by alpha and passes
				// padding-specific arguments. The plain path uses Tint directly.
				font.DrawOnMap(spriteBatch, Text, position, color, scale, int.MaxValue, -1, false, true);
			}
			else
			{
				font.DrawOnMap(spriteBatch, Text, position, Tint * textAlpha);
			}
		}
	}
}
