/*
 * Renders a menu button as a speech-bubble tab with localized text centered in it, and runs a
 * controller method when the button is clicked. The constructor installs a generated-sprite
 * renderer: Generate builds the bubble texture and Draw paints it along with the text.
 * LoadAdditionalContent turns the optional "onclick" argument into a MethodInfo on the screen
 * controller's runtime type. After that, each Update refreshes the highlight, checks for a click
 * and eases the alpha toward 0 or targetAlpha. The Text setter records the language it translated
 * under, and Draw re-translates the stored key when that language changes.
 */
using System;
using System.Reflection;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Steamworks;

namespace Owlboy.GameMovements.MenuMovements
{
	public class Button : MenuInput
	{
		protected const int tileWidth = 6;

		protected const int tileHeight = 13;

		private readonly Font font;

		private readonly Texture2D speechBubbleTexture;

		private readonly object[] clickArgs;

		protected float targetAlpha;

		private Option<MethodInfo> clickMethod;

		private Option<string> onClick;

		protected string locale;

		protected string untranslated;

		protected bool isHighRes;

		private string m_text;

		public bool Hide;

		public override Option<Rectangle> SelectRectangle
		{
			get
			{
				// Keeps the full width but only the top 80% of the height. For the default height
				// of 26, that gives (int)20.8 = 20.
				Rectangle destinationRect = self.DestinationRect;
				int bubbleWidth = destinationRect.Width;
				int topAreaHeight = (int)(destinationRect.Height * 0.8f);
				return destinationRect.WithWidth(bubbleWidth).WithHeight(topAreaHeight);
			}
		}

		public Button(MenuScreen screen, TextureSprite self, Arguments args)
			: base(screen, self, args, self.DestinationRect.Width, 0)
		{
			// "index" is read with Get, while "onclick" and "width" are optional. The width falls
			// back to 75 and the height is fixed at 26.
			selectIndex = args.Get<int>("index");
			onClick = args.GetMaybe<string>("onclick");
			Option<int> widthArg = args.GetMaybe<int>("width");
			int buttonWidth = widthArg.OrElse(75);
			// Allocated once so that every invoke passes this button as the single argument to the
			// controller method.
			clickArgs = new object[1] { this };
			font = Font.GetFont("SpriteFont1");
			speechBubbleTexture = TextureHandler.GetTexture("speechBubble", CurrentLoadHandle);
			GeneratedSpriteRenderer generatedSpriteRenderer = new GeneratedSpriteRenderer(_spriteHandler, self, buttonWidth, 26);
			generatedSpriteRenderer.GenerateFunction = Generate;
			generatedSpriteRenderer.DrawFunction = Draw;
			self.SpriteRenderer = generatedSpriteRenderer;
			untranslated = self.spriteID;
			Text = self.spriteID;
			targetAlpha = 0.8f;
			// The button starts fully transparent, and Update steps the alpha up toward
			// targetAlpha so the button fades in.
			self.Alpha = 0f;
			self.SetDestinationRectBounds(buttonWidth, 26);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// The method is resolved at content load, after construction, by looking the name up
			// on screen.Controller.
			if (onClick.HasValue)
			{
				SetOnClick(onClick.Value);
			}
		}

		public void SetOnClick(string onClick)
		{
			this.onClick = onClick;
			MenuController controller = screen.Controller;
			Type type = controller.GetType();
			// Type.GetMethod(string) matches public methods of the controller's runtime type by
			// exact name. The result is what Click invokes.
			MethodInfo method = type.GetMethod(onClick);
			clickMethod = method;
		}

		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				// Records the language and the high-res font option at translation time, and keeps
				// the raw key in untranslated. Draw compares the language with the current one and
				// re-runs this setter from the key.
				locale = Localizer.Lang.Language;
				isHighRes = GameInfo.Options.HighResFonts;
				untranslated = value;
				string @string = Localizer.Lang.GetString(value);
				m_text = @string;
			}
		}

		protected override string GetString()
		{
			return "";
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			CheckHighlighted();
			CheckClick();
			// Moves the alpha by Utility.StepTowards with a step of 0.1. The target is 0 while
			// Hide is set and targetAlpha otherwise.
			self.Alpha = Utility.StepTowards(self.Alpha, 0.1f, (Hide ? 0f : targetAlpha));
		}

		protected virtual void CheckHighlighted()
		{
			// Only mouse control updates highlighted here. Otherwise the value is left as it is.
			if (Input.mouseControl && self.Visible)
			{
				Rectangle destinationRect = self.DestinationRect;
				Point point = Input.adjustedMousePos.AsPoint();
				// Shifts the hit box up by Height/2 - 5. For a height of 26 that is -8, so the box
				// covers from Y-8 to Y+18.
				highlighted = destinationRect.WithOffset(0, -destinationRect.Height / 2 + 5).Contains(point);
			}
		}

		protected virtual void CheckClick()
		{
			// Fires on a release of X or A, and only while the button is highlighted and
			// selectable.
			if ((!notSelectable && highlighted) && (Input.State.XReleased || Input.State.AReleased))
			{
				Click();
			}
		}

		protected virtual void Click()
		{
			if (clickMethod.HasValue)
			{
				// The controller is the invoke target and clickArgs is the argument list. Without
				// a resolved method, a click does nothing.
				clickMethod.Value.Invoke(screen.Controller, clickArgs);
			}
		}

		private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			// Clears to transparent, then builds two 10-pixel rows from 6-wide source columns: 12
			// for the corner, 24 for the edge and 30 for the fill. The middle pieces stretch over
			// Width-12. With a width of 75, the middle is 63 wide and the right corners start at x
			// 69.
			spriteBatch.GraphicsDevice.Clear(Color.Transparent);
			int rowHeight = 10;
			Rectangle cornerDest = new Rectangle(0, 0, 6, rowHeight);
			Rectangle cornerSource = cornerDest.WithX(12).WithHeight(rowHeight);
			Rectangle edgeSource = cornerDest.WithX(24).WithHeight(rowHeight);
			Rectangle fillSource = cornerDest.WithX(30).WithHeight(rowHeight);
			Rectangle destinationRect = self.DestinationRect;
			Rectangle middleDest = new Rectangle(0, 0, destinationRect.Width - 12, rowHeight);
			DrawTabPart(spriteBatch, cornerDest, cornerSource);
			DrawTabPart(spriteBatch, middleDest.WithX(6).WithHeight(rowHeight), edgeSource);
			DrawTabPart(spriteBatch, cornerDest.WithX(6 + middleDest.Width), cornerSource, flip: true);
			// Bottom-row corners reuse the top corner source flipped vertically. The right-hand
			// corner is also flipped horizontally.
			DrawTabPart(spriteBatch, cornerDest.WithY(rowHeight), cornerSource, flip: false, flipY: true);
			DrawTabPart(spriteBatch, cornerDest.WithOffset(6 + middleDest.Width, rowHeight), cornerSource, flip: true, flipY: true);
			DrawTabPart(spriteBatch, middleDest.WithOffset(6, rowHeight), fillSource);
			// Drawn after the fill so that the vertically flipped edge lies over it.
			DrawTabPart(spriteBatch, middleDest.WithHeight(rowHeight).WithOffset(6, rowHeight), edgeSource, flip: false, flipY: true);
		}

		private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			if (parent.Visible)
			{
				// Re-translates from the stored key whenever the active language differs from the
				// one last used.
				if (locale != Localizer.Lang.Language)
				{
					Text = untranslated;
				}
				Rectangle destinationRect = self.DestinationRect;
				int width = destinationRect.Width;
				// Centers the text horizontally across the width and vertically within the top
				// 80%. With a 75x26 rect and 30x10 text, the offset is (22.5, 5).
				int topAreaHeight = (int)(destinationRect.Height * 0.8f);
				Vector2 vector = font.Measure(Text);
				float x = vector.X;
				float y = vector.Y;
				int sourceIndex = 0;
				renderer.DrawSprite(spriteBatch, parent, 0, sourceIndex);
				// The text is black, scaled by the button's current alpha so it fades with the
				// bubble.
				Color color = Color.Black * self.Alpha;
				font.DrawOnMap(spriteBatch, Text, self.Pos.WithOffset(width / 2 - x / 2f, sourceIndex + topAreaHeight / 2 - y / 2f), color);
			}
		}

		protected void DrawTabPart(ScaledSpriteBatch spriteBatch, Rectangle dest, Rectangle src, bool flip = false, bool flipY = false)
		{
			// Converts the two flags into SpriteEffects and draws the source piece into dest with
			// the sprite's tint. The drawing goes through DrawIgnoreScaleAndCamera.
			SpriteEffects effects;
			if (flip)
			{
				// Both flags together combine both flips; either alone maps to its single flip.
				effects = (flipY ? (SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically) : SpriteEffects.FlipHorizontally);
			}
			else
			{
				effects = (flipY ? SpriteEffects.FlipVertically : SpriteEffects.None);
			}
			spriteBatch.DrawIgnoreScaleAndCamera(speechBubbleTexture, dest, src, self.Tint, 0f, Vector2.Zero, effects, 0f);
		}
	}
}
