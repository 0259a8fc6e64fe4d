/*
 * Builds the text-button menu items used on the title, load and language screens. A
 * TitleScreenBubble renders its localized text into a generated texture and sizes its sprite and
 * hit box from that text. Each update it fades and slides itself by its show and hover state, and
 * when clicked it invokes a controller method found by reflection. TitleScreenBubbleRow slides a
 * set of bubbles horizontally together and scrolls them vertically, and LoadGameRow fills such a
 * row from save files on its first Show. LanguageSelector cycles flag sprites through the
 * localizer's languages and applies a change on the update after the index moves; bubbles then
 * notice the new language in their own Update and re-render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.Localization;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement.SpriteClasses;
using static GamedevUtility.Utility;
using static GamedevUtility.Geometry;


namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// Menu item that draws its localized text with an underline that grows on hover; the fields
	/// below hold the per-update tween state that Update advances and Draw reads.
	/// </summary>
	public class TitleScreenBubble : MenuSpriteAnimator, ISelectable, ISpriteWatcher
	{
		private bool m_show;
		/// <summary>
		/// Setting show also flips notSelectable, so a hidden bubble cannot be chosen by menu
		/// navigation.
		/// </summary>
		public bool show
		{
			get {return m_show;}
			set
			{
				m_show = value;
				notSelectable = !value;
			}
		}
		/// <summary>
		/// Update writes this only under mouse control: true when the controller is not locked,
		/// alpha is above 0.1 and the cursor is inside the hit box. Otherwise it keeps whatever
		/// value was set from outside.
		/// </summary>
		public bool highlighted
		{
			get;
			set;
		}

		public List<string> group
		{
			get;
			private set;
		}
		public int selectIndex
		{
			get;
			private set;
		}
		public bool notSelectable
		{
			get;
			set;
		}
		/// <summary>
		/// Always returns an empty Option; the hit box comes from the collision definition set in
		/// SetText.
		/// </summary>
		public Option<Rectangle> SelectRectangle{get{return new Option<Rectangle>();}}

		private readonly Texture2D white;
		/// <summary>
		/// Vertical pixel offset reached at full hover; the constructor defaults it to -4, lifting
		/// the bubble 4 pixels.
		/// </summary>
		private readonly int hoverOffset;
		private    readonly Option<string> onClick;
		/// <summary>
		/// Argument array for the reflected click call, with the bubble itself as the sole
		/// parameter.
		/// </summary>
		private    readonly object[]        methodArgs;
		/// <summary>
		/// Resolved in LoadAdditionalContent or SetOnClick; stays null when no onclick argument was
		/// given.
		/// </summary>
		private    MethodInfo               clickMethod;

		protected    string displayText;
		protected    string drawnText;
		protected    int    origY;
		/// <summary>
		/// Amount showRatio steps per update, toward 1 when shown or 0 when hidden.
		/// </summary>
		public float showHideSpeed = 0.015f;
		/// <summary>
		/// Appearance progress from 0 to 1; it drives the 30-pixel slide-in and multiplies the
		/// alpha.
		/// </summary>
		protected float showRatio;
		/// <summary>
		/// Highlight fade factor: steps by 0.02 toward 1 while highlighted and toward 0.5
		/// otherwise, so an unhighlighted, fully shown bubble sits at half alpha.
		/// </summary>
		protected float nn;
		/// <summary>
		/// Steps by 0.2 toward 1 while highlighted and toward 0 otherwise; it drives the hover lift
		/// and the underline width.
		/// </summary>
		protected float hoverRatio;
		public Color UnderlineColor = Color.Black;
		public string locale;
		public bool highResFonts;
		/// <summary>
		/// Localization key captured from spriteID at construction; locale changes re-translate
		/// this key, not the last text passed to SetText.
		/// </summary>
		private string untranslated;
		private bool forceNonBitmapFont;
		private bool leftAligned;

		public Action OnGenerate;
		protected IFont ffont;

		public object data;

		public bool HideUnderline;

		/// <summary>
		/// Extra vertical offset added to the base Y; rows set it to scroll their bubbles.
		/// </summary>
		public int OffsetY;
		public Action OnHighlighted;
		public Action OnChangedLocale;

		/// <summary>
		/// Only 'index' and 'group' are read with Get; every other argument is optional. Direction
		/// arguments become menu*Target alterable values for navigation. showinstant makes show
		/// default to true and starts showRatio at 1, so the bubble skips its slide-in. The sprite
		/// starts at alpha 0, and the closing SetText call does not rebuild the render target
		/// because displayText is still null.
		/// </summary>
		public TitleScreenBubble(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			selectIndex = args.Get<int>("index");
			group = args.Get<List<string>>("group");
			hoverOffset = args.GetMaybe<int>("hoverOffset").OrElse(-4);
			var showinstant = args.GetMaybe<bool>("showinstant").OrElse(false);
			leftAligned = args.GetMaybe<string>("align") == "left";

			onClick = args.GetMaybe<string>("onclick");
			this.show = args.GetMaybe<bool>("show").OrElse(showinstant);

			methodArgs = new object[] {this};

			Option<int>    rightTarget     = args.GetMaybe<int>("right");
			Option<int>    leftTarget     = args.GetMaybe<int>("left");
			Option<int>    downTarget   = args.GetMaybe<int>("down");
			Option<int>    upTarget     = args.GetMaybe<int>("up");

			if(rightTarget.HasValue)
				self.AlterableValues["menuRightTarget"] = rightTarget.Value;
			if(leftTarget.HasValue)
				self.AlterableValues["menuLeftTarget"]  = leftTarget.Value;
			if(downTarget.HasValue)
				self.AlterableValues["menuDownTarget"]  = downTarget.Value;
			if(upTarget.HasValue)
				self.AlterableValues["menuUpTarget"]    = upTarget.Value;

			if(showinstant)
				showRatio = 1.0f;

			this.ffont = FontMaker.GetBitmapFont("paddedFloat", @"Fonts\paddedFloat");
			origY = self.Y;

			this.white = TextureHandler.GetTexture("white", this._spriteHandler.LoadHandle);

			CreateRenderTargets();
			self.Visible = true;
			self.Alpha = 0;
			this.untranslated = self.spriteID;
			SetText(self.spriteID);
		}
		/// <summary>
		/// Sizes the sprite from the translation of spriteID, not from displayText, and installs a
		/// renderer that calls Generate and Draw. High-res text is doubled, then rounded up to even
		/// and padded by 2: a 41x13 measure becomes 42x14 and a 44x16 sprite, while high-res 82x26
		/// gives 84x28.
		/// </summary>
		private void CreateRenderTargets()
		{
			string newText = Localizer.Lang.GetString(self.spriteID);

			Vector2 size = MeasureString(newText);
			if(ffont.IsHighRes(newText))
				size *= 2;
			if((int)size.X % 2 == 1)
				++size.X;
			if((int)size.Y % 2 == 1)
				++size.Y;

			self.Width  = (int)size.X + 2;
			self.Height = (int)size.Y + 2;

			self.SetDestinationRectBounds(self.Width, self.Height);
			self.SetOrigin(0, 0);

			var gensr = new Owlboy.ScreenManagement.Renderers.GeneratedSpriteRenderer(_spriteHandler, self, (int)size.X + 2, (int)size.Y + 2);
			gensr.GenerateFunction = Generate;
			gensr.DrawFunction = Draw;

			self.SpriteRenderer = gensr;
		}
		public override void LoadAdditionalContent()
		{
			if(onClick.HasValue)
			{
				SetOnClick(onClick.Value);
			}
		}
		/// <summary>
		/// Looks up a public method of that name on the controller's runtime type. Type.GetMethod
		/// returns null if none is found and throws if the name is overloaded; a null result
		/// surfaces only when Click runs.
		/// </summary>
		public void SetOnClick(string onClickMethod)
		{
			var var = screen.Controller;
			var type = var.GetType();

			var method = type.GetMethod(onClickMethod);

			clickMethod = method;
		}
		/// <summary>
		/// Replaces the base Y that Update adds the slide and OffsetY to, so the move shows on the
		/// next Update.
		/// </summary>
		public void MoveY(int move)
		{
			origY = move;
		}
		/// <summary>
		/// Rebuilds the render target only when a previous text exists and the language, the
		/// high-res option or the translated text changed. It then halves the scale for high-res
		/// text and inflates a zero point by half the displayed size as the hit box. A 44-wide
		/// normal sprite gives 22; an 84-wide high-res one at scale 0.5 gives 21.
		/// </summary>
		public void SetText(string text)
		{
			bool sameChanged = locale != Owlboy.Localization.Localizer.Lang.Language
			    || highResFonts != GameInfo.Options.HighResFonts;

			locale = Owlboy.Localization.Localizer.Lang.Language;
			highResFonts = GameInfo.Options.HighResFonts;

			string newText = Owlboy.Localization.Localizer.Lang.GetString(text);

			var changed = sameChanged || newText != this.displayText;

			if(this.displayText != null && changed)
			{
				CreateRenderTargets();
			}
			this.displayText = newText;

			var highRes = ffont.IsHighRes(this.displayText);
			this.self.SetScale(highRes ? .5f : 1);
			int xinf = highRes ? this.self.Width / 4 : this.self.Width / 2;
			int height = highRes ? this.self.Height / 4 : this.self.Height / 2;
			var area = PositionStructExtensions.WithInflate(Vector2.Zero, xinf, height);

			this.self.SetCollisionDefinition(area);
		}
		public string Text
		{
			get{return this.displayText;}
			set{SetText(value);}
		}
		/// <summary>
		/// Order matters here. The locale is checked first so the bubble re-renders before drawing.
		/// The highlight is computed before hoverRatio and Click use it. wasHighlighted lets
		/// OnHighlighted fire only on the update where highlighting starts.
		/// </summary>
		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Re-translates the original key when the language or high-res option changed
			// elsewhere, such as in LanguageSelector; SetText records the new values, so this
			// fires once per change.
			if(Owlboy.Localization.Localizer.Lang.Language != locale || GameInfo.Options.HighResFonts != highResFonts)
			{
				// Changing font/languages.
				this.SetText(untranslated);
				if(OnChangedLocale != null)
					OnChangedLocale();
			}

			bool wasHighlighted = highlighted;

			Input input = Input.State;
			if(Input.mouseControl)
			{
				var mousePos = Input.GetAdjustedMousePos(screen.Camera, self.Layer).AsPoint();
				highlighted = !screen.Controller.locked && self.Alpha > 0.1f && self.collisionRect.Contains(mousePos);
			}

			hoverRatio = Utility.StepTowards(hoverRatio, 0.2f, highlighted ? 1 : 0);

			// Clicks fire only while the bubble is highlighted and shown, on an X or A release or
			// the X key.
			if(highlighted && show && (input.XReleased || input.AReleased || input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.X)))
				Click();

			float nnstep = .5f;

			float realstep = highlighted ? 1 : nnstep;

			showRatio = Utility.StepTowards(showRatio, showHideSpeed, show ? 1 : 0);

			// Slide-in offset, eased from 30 pixels below at showRatio 0 to 0 at showRatio 1.
			int startMove = (int)Movements.Tween.ByFunction(30f, 0, showRatio, Movements.Tween.EaseOutSine);

			self.Y = origY + startMove + OffsetY;

			nn = Utility.StepTowards(nn, .02f, realstep);

			// Final alpha is the highlight fade times the show progress; nn 0.5 and showRatio 1
			// give 0.5.
			self.Alpha = nn * showRatio;

			// Hover lift, eased from 0 to hoverOffset as hoverRatio goes to 1.
			self.offsetY = (int)Movements.Tween.ByFunction(0, hoverOffset, hoverRatio, Movements.Tween.EaseOutSine);

			if(highlighted && !wasHighlighted)
			{
				if(OnHighlighted != null)
					OnHighlighted();
			}
		}

		public Vector2 GetSize()
		{
			return ffont.Measure(displayText);
		}

		/// <summary>
		/// Invokes the reflected method on the controller with this bubble as its argument.
		/// MethodInfo.Invoke wraps the target's exception in a TargetInvocationException, so the
		/// inner message is used. A null clickMethod throws inside the try and is reported the same
		/// way. The rethrown exception names the sprite ID and screen file and keeps only the
		/// message.
		/// </summary>
		protected virtual void Click()
		{
			try
			{
				clickMethod.Invoke(screen.Controller, methodArgs);
			}
			catch(Exception e)
			{
				string extraMessage = "Calling a function from " + self.spriteID + " in " + screen.fileName + " failed with the following message: ";
				Exception exc = new Exception(extraMessage + (e.InnerException ?? e).Message);
				throw exc;
			}
		}

		/// <summary>
		/// Renders the text into the generated texture. It ends the caller's batch, clears to
		/// transparent and restarts with non-premultiplied blending, then draws white text centered
		/// horizontally, one pixel from the top. drawnText records which text was rendered, and
		/// OnGenerate runs afterward inside the same batch.
		/// </summary>
		private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent,
		                      Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer renderer)
		{
			drawnText = displayText;
			Vector2 textMeasure = MeasureString(displayText);
			if(ffont.IsHighRes(displayText))
				textMeasure *= 2;

			Vector2 offset = new Vector2((renderer.Width - textMeasure.X) / 2, 1);
			var textPos   = offset;
			Color c = Color.Black;
			Color textColor = Color.White;

			spriteBatch.End();

			spriteBatch.GraphicsDevice.Clear(Color.Transparent);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

			ffont.DrawOnScreen(spriteBatch, displayText, textPos, textColor, 1, pad: true);

			if(OnGenerate != null)
			{
				OnGenerate();
			}
		}
		protected virtual void Draw(ScaledSpriteBatch spriteBatch, Sprite parent,
		                            Owlboy.ScreenManagement.Renderers.TextureSpriteRenderer renderer)
		{
			if(parent.Visible)
			{
				if(parent.origin != Vector2.Zero)
				{
					parent.origin = Vector2.Zero;
				}
				int drawX = -parent.DestinationRect.Width / 2;
				int drawY = -parent.DestinationRect.Height / 2;

				if(!leftAligned)
					drawX = -parent.DestinationRect.Width / 2;
				var highRes = ffont.IsHighRes(displayText);
				renderer.DrawSprite(spriteBatch, self, drawX, drawY);

				if(!HideUnderline)
				{
					float width = ffont.Measure(displayText).X * .8f;
					float mul = highRes ? 1 : .5f;

					int realWidth = (int)(Movements.Tween.ByFunction(0f, width, hoverRatio, Movements.Tween.EaseOutSine) * mul);
					var rect = this.self.Pos.WithInflate(realWidth, 0).WithHeight(1).WithOffset(0, 7);

					if(highRes)
					{
						rect = rect.WithInflate(-rect.Width / 4, 0);
					}

					var area = new Rectangle(0, 0, 32, 32);
					var color = UnderlineColor;
					color.A = self.AlphaAsByte;
					spriteBatch.Draw(white, rect, area, color);
				}
			}
		}

		/// <summary>
		/// ISpriteWatcher callbacks, which the bubble ignores.
		/// </summary>
		public void RegisterMovement(Sprite spr)
		{
		}
		public void DeleteSprite(Sprite spr)
		{
		}

		private Vector2 MeasureString(string text)
		{
			return ffont.Measure(text);
		}
	}

	/// <summary>
	/// Pulses a triangle wave: alpha rises by 0.005 to 0.3 and falls back to 0, taking 60 updates
	/// each way. While not highlighted, it replaces the base alpha with 0.5 minus that value, so
	/// the alpha moves between 0.5 and 0.2.
	/// </summary>
	public class TitleScreenBubbleBlinky : TitleScreenBubble
	{
		public TitleScreenBubbleBlinky(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
		}

		float alpha;
		bool fade;
		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if(!fade)
			{
				alpha += .005f;
				if(alpha >= .3f)
				{
					fade = true;
					alpha = .3f;
				}
			}
			else
			{
				alpha -= .005f;
				if(alpha <= 0)
				{
					fade = false;
					alpha = 0;
				}
			}

			if(!highlighted)
				self.Alpha = .5f - alpha;
		}
	}

	/// <summary>
	/// Steps showRatio a second time, at 0.1 per update after the base step, so the bubble appears
	/// faster. It also resets Y to the base position without the slide-in offset.
	/// </summary>
	public class LoadScreenBubble : TitleScreenBubble
	{
		public LoadScreenBubble(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);

			showRatio = Utility.StepTowards(showRatio, .1f, show ? 1 : 0);
			self.Y = origY + OffsetY;
		}
	}

	/// <summary>
	/// Keeps a list of bubbles on the row's X while the row eases between positions. When MaxScroll
	/// is nonzero, it scrolls them vertically through their OffsetY.
	/// </summary>
	public class TitleScreenBubbleRow : MenuSpriteAnimator
	{
		protected readonly List<TitleScreenBubble> bubbles;
		/// <summary>
		/// targetOffset is the scroll position that input asks for, clamped to 0..MaxScroll;
		/// currentOffset eases toward it and is applied negated to each bubble.
		/// </summary>
		protected float targetOffset, currentOffset;
		private float ratio;

		private float startX;
		private float targetX;

		/// <summary>
		/// Update countdown for held Up/Down repeats, stepped down by 1 each update.
		/// </summary>
		private int selectHoldDelay;
		protected bool ScrollLocked;
		protected int MaxScroll;
		/// <summary>
		/// UpdateOffscreen keeps Update running while the row is off screen, so it can still move
		/// back in.
		/// </summary>
		public TitleScreenBubbleRow(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			bubbles = new List<TitleScreenBubble>();
			this.startX = this.targetX = self.X;
			this.ratio = 1;

			self.UpdateOffscreen = true;
			ScrollLocked = true;
		}

		public bool FinishedMoving{get {return this.ratio >= 1;}}

		/// <summary>
		/// Snaps to the previous target before starting, so a move issued mid-tween starts from the
		/// old destination rather than the current position; setting ratio to 0 restarts the tween.
		/// </summary>
		public void MoveTo(int x)
		{
			this.self.X = (int)this.targetX;

			this.startX = this.self.X;
			this.targetX = x;
			this.ratio = 0;
		}

		public void AddBubble(params TitleScreenBubble[] newBubbles)
		{
			foreach(var bubble in newBubbles)
				bubbles.Add(bubble);
		}

		public virtual void Show()
		{
			foreach(var bubble in bubbles)
				bubble.show = true;
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// ratio advances by 0.04 per update from the 0 that MoveTo sets; FinishedMoving is
			// true once it reaches 1.
			ratio = (ratio + .04f).Max(1);

			int nX = (int)Movements.Tween.ByFunction(startX, targetX, ratio, Movements.Tween.EaseOutSine);

			// Bubbles follow the row's X every update, overwriting their own X.
			foreach(var bubble in bubbles)
				bubble.self.X = nX;

			this.self.X = nX;

			selectHoldDelay = Utility.StepTowards(selectHoldDelay, 1, 0);

			if(this.MaxScroll != 0)
			{
				// Scroll input is read only while the row is within 100 pixels of x=300; elsewhere
				// currentOffset also eases at the faster 0.4 rate.
				if(Geometry.Distance(this.self.X, 300) < 100)
				{
					Input input = Input.State;
					if(Input.mouseControl)
					{
						// Under mouse control the shoulder buttons page by 80 pixels.
						if(input.LB)
							targetOffset += 80;
						if(input.RB)
							targetOffset -= 80;
					}
					else
					{
						// A press scrolls one 22-pixel row and waits 20 updates before a held key
						// repeats; while held, it then repeats every 5 updates.
						if(input.DownPressed)
						{
							targetOffset += 22;
							selectHoldDelay = 20;
						}
						if(input.UpPressed)
						{
							targetOffset -= 22;
							selectHoldDelay = 20;
						}

						if(input.Down && selectHoldDelay <= 0)
						{
							targetOffset += 22;
							selectHoldDelay = 5;
						}
						if(input.Up && selectHoldDelay <= 0)
						{
							targetOffset -= 22;
							selectHoldDelay = 5;
						}
					}

					targetOffset = Utility.Clamp(targetOffset, 0, MaxScroll);
				}
				else
					currentOffset = Utility.EaseTowards(currentOffset, .4f, targetOffset);

				// This runs every update, so outside the scroll zone both easing rates apply in
				// the same update.
				currentOffset = Utility.EaseTowards(currentOffset, .1f, targetOffset);
				foreach(var bubble in bubbles)
					bubble.OffsetY = (int)(-currentOffset);
			}

			// Once the move ends with a target more than 200 pixels from x=300, the scroll resets
			// to the top.
			if(ratio >= 1 && Geometry.Distance(this.targetX, 300) > 200)
				currentOffset = targetOffset = 0;
		}
	}

	/// <summary>
	/// Language picker: a cursor-drawn frame with one flag sprite per localizer language, arrow
	/// buttons, a headline and a back or continue bubble, all laid out around its own position. It
	/// works under either a title-screen or a language-screen controller.
	/// </summary>
	public class LanguageSelector : MenuSpriteAnimator
	{
		readonly TextureSprite[] flags;
		readonly string[] langs;
		readonly TitleScreenMenuController tController;
		readonly LanguageScreenController lController;
		readonly int origX;
		readonly Cursor cursor;
		readonly PaddedLabel headline;
		readonly TexturedButton leftArrow, rightArrow;
		readonly TitleScreenBubble backButton;
		readonly bool shouldContinue;
		/// <summary>
		/// currentLanguage indexes langs and flags; previousLanguage lags it by one update so that
		/// Update applies each change once.
		/// </summary>
		int currentLanguage, previousLanguage;

		HighresButton sdButton;
		HighresButton hdButton;

		public int TargetX;
		/// <summary>
		/// percent is the 0..1 progress of the flag hop, and targetOffsetX is its direction, +8 or
		/// -8 pixels.
		/// </summary>
		private float percent;
		private float targetOffsetX;
		public LanguageSelector(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			var spriteHd = TextureSprite.CreateSprite(screen.Sprites, @"Menus\highres-font-icon", 64, 41, self.Layer);
			spriteHd.SetPosition(self.X + 50, self.Y - 50);
			spriteHd.setOriginMiddle();

			sdButton = new HighresButton(screen, spriteHd, self, new Vector2(150, 22), false);
			spriteHd.AddAnimator(sdButton);

			var spriteHdOld = TextureSprite.CreateSprite(screen.Sprites, @"Menus\highres-font-icon", 64, 41, self.Layer);
			spriteHdOld.SetPosition(self.X + 50, self.Y - 50);
			spriteHdOld.setOriginMiddle();
			spriteHdOld.SetSourceRect(0, 41, 64, 41);

			hdButton = new HighresButton( screen, spriteHdOld, self, new Vector2(150, -23), true);
			spriteHdOld.AddAnimator(hdButton);

			// 'button:continue' switches the back bubble to a Continue label that calls
			// GoToTitleScreen and moves it 20 pixels lower.
			shouldContinue = args.GetMaybe<string>("button") == "continue";

			self.Y -= 37;
			self.Visible = true;

			this.cursor = new Cursor(screen, self, screen.Controller);
			self.SpriteRenderer = new Owlboy.GameMovements.Movements.GenericRenderer(self, this.cursor.Draw);
			self.zOrder = 10000;
			self.Layer.sortList = true;

			int cursorNextOffset = shouldContinue ? 20 : 0;

			var backYesNo = TextureSprite.CreateSprite(screen.Sprites, "white", 32, 32, self.Layer);
			backYesNo.SetPosition(self.X, self.Y + 89 + cursorNextOffset);
			backYesNo.spriteID = shouldContinue ? "Continue" : "Back to main menu";
			backYesNo.Layer = self.Layer;
			string onClick = shouldContinue ? "GoToTitleScreen" : "BackToMainMenu";
			// Navigation indices within the language group are: left arrow 0, right arrow 1 and
			// this bubble 2; both arrows point down to 2.
			backButton = new Owlboy.GameMovements.MenuMovements.TitleScreenBubble(screen, backYesNo, "index:2,group:language,onclick:" + onClick + ",bitmapfont:PaddedFloatFont,showinstant:true");
			backYesNo.AddAnimator(backButton);
			screen.MenuSprites[backYesNo.spriteID] = backYesNo;

			var removalWarning = TextureSprite.CreateSprite(screen.Sprites, "white", 32, 32, self.Layer);
			removalWarning.spriteID = "Select a language";
			removalWarning.SetPosition(self.Pos + new Vector2(0, -60));
			removalWarning.setOriginMiddle();
			headline = new PaddedLabel(screen, removalWarning);
			headline.TextAlign = Align.Center;
			removalWarning.AddAnimator(headline);

			var leftArrowSprite = TextureSprite.CreateSprite(screen.Sprites, @"Menus\_Options\leftArrow_23x23", 23, 23, self.Layer);
			leftArrowSprite.SetPosition(self.X - 71 - 10 - 23, self.Y - 11);
			leftArrowSprite.Layer = self.Layer;
			leftArrow = new TexturedButton(screen, leftArrowSprite, "index:0,group:language,onclick:PreviousLanguage,right:1,down:2");
			leftArrowSprite.AddAnimator(leftArrow);

			var rightArrowSprite = TextureSprite.CreateSprite(screen.Sprites, @"Menus\_Options\rightArrow_23x23", 23, 23, self.Layer);
			rightArrowSprite.SetPosition(self.X + 71 + 10, self.Y - 11);
			rightArrowSprite.Layer = self.Layer;
			rightArrow = new TexturedButton(screen, rightArrowSprite, "index:1,group:language,onclick:NextLanguage,left:0,down:2");
			rightArrowSprite.AddAnimator(rightArrow);

			this.langs = Localizer.Lang.Languages;
			string enginelocale = System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
			int lookupWithOs = -1;
			// The OS UI language picks the start index only until the first language prompt has
			// been cleared. Inside the loop, the special cases are checked after each failed
			// match. For example, with OS 'es' and langs[0] not 'es', the first pass breaks with
			// index 8.
			if (!GameInfo.Options.FirstLanguagePromptCleared)
			{
				for(int i = 0; i < langs.Length; ++i)
				{
					if(enginelocale == this.langs[i])
					{
						lookupWithOs = i;
						break;
					}

					if(enginelocale == "nb" || enginelocale == "no" || enginelocale == "nn")
					{
						lookupWithOs = 11;
						break;
					}
					if(enginelocale == "zh")
					{
						lookupWithOs = 2;
						break;
					}
					if(enginelocale == "es")
					{
						lookupWithOs = 8;
						break;
					}
				}
			}


			this.flags = new TextureSprite[this.langs.Length];

			for(int i = 0; i < this.langs.Length; ++i)
			{
				string lang = this.langs[i];

				// An OS match sets previousLanguage to -1, so the first active Update sees a
				// change and applies the language. Otherwise the saved locale's index is used for
				// both. If nothing matches, both stay 0 and no language is applied.
				if (lookupWithOs != -1)
				{
					currentLanguage = lookupWithOs;
					previousLanguage = -1;
				}
				else if(lang == GameInfo.Options.Locale)
				{
					currentLanguage = i;
					previousLanguage = i;
				}

				// Languages without a flag image fall back to unknown.png.
				string flagPath = Path.Combine( "Data", "Localizations", "Flags", lang + ".png");
				if(!ResExt.Exists(flagPath))
				{
					flagPath = Path.Combine("Data", "Localizations", "Flags", "unknown.png");
				}
				var flagTex = TextureHandler.GetRuntimeTexture(flagPath, this.CurrentLoadHandle);
				TextureSprite sprite = new TextureSprite(_spriteHandler, flagTex);
				sprite.Width = 142;
				sprite.Width = 89;
				sprite.SetSourceRect(0, 0, 142, 89);
				sprite.SetDestinationRectBounds(142, 89);
				sprite.Layer = self.Layer;
				sprite.Alpha = 0f;
				sprite.setOriginMiddle();
				sprite.SetPosition(this.self.Pos);

				flags[i] = sprite;
			}

			this.TargetX = self.X;
			this.origX = self.X;
			// Update prefers tController and falls back to lController.
			this.tController = screen.Controller as TitleScreenMenuController;
			this.lController = screen.Controller as LanguageScreenController;
		}
		/// <summary>
		/// Layout runs every update, even outside the language group. X eases toward TargetX at
		/// 0.12, and the flags, headline, arrows and back bubble move with it. Outside the language
		/// group, only the current flag is shown and input is ignored; an inactive selector stops
		/// there too.
		/// </summary>
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			cursor.Update(cursor.self);


			self.PreciseX = Utility.EaseTowards(this.self.PreciseX, .12f, this.TargetX);

			UpdateHighResControls();

			foreach(var sprite in flags)
			{
				sprite.SetPosition(this.self.Pos);
			}

			headline.self.X = this.self.X;
			headline.self.Y = this.self.Y - 66;

			leftArrow.self.X = this.self.X - 71 - 8 - 23;
			rightArrow.self.X = this.self.X + 71 + 8;

			int cursorNextOffset = shouldContinue ? 20 : 0;

			this.backButton.self.SetPosition(this.self.X, this.self.Y + 56 + cursorNextOffset);
			MenuController controller = tController;
			if (controller == null)
				controller = lController;

			if(controller.currentMenuGroup != "language")
			{
				foreach(var sprite in flags)
				{
					sprite.Alpha = 0f;
				}
				this.flags[this.currentLanguage].Alpha = 1f;
				return;
			}
			else if(!this.active)
			{
				return;
			}

			Input input = Input.State;

			if (tController != null)
			{
				// Under the title controller, B or Z returns to the main menu, slides the selector
				// back to origX and deactivates it.
				if (input.BPressed || input.KeyPressed(Microsoft.Xna.Framework.Input.Keys.Z))
				{
					tController.BackToMainMenu(null);
					this.TargetX = origX;
					active = false;
				}
			}
			else if (lController != null)
			{
				if (input.StartPressed)
				{
					lController.GoToTitleScreen(null);
				}
			}

			

			// Left/Right presses change the language here only under mouse control.
			if(Input.mouseControl)
			{
				if(input.LeftPressed)
					this.PreviousLanguage();
				if(input.RightPressed)
					this.NextLanguage();
			}

			// Wraps out-of-range indices: -1 becomes the last flag and flags.Length becomes 0.
			if(currentLanguage < 0)
			{
				currentLanguage = flags.Length-1;
			}
			if(currentLanguage >= flags.Length)
			{
				currentLanguage = 0;
			}

			foreach(var sprite in flags)
			{
				sprite.Alpha = 0f;
			}
			this.flags[this.currentLanguage].Alpha = 1f;

			// Hop progress rises by 0.08 per update and is clamped, so a hop finishes in 13
			// updates.
			this.percent += .08f;
			this.percent = Utility.Clamp(this.percent, 0, 1);

			this.flags[this.currentLanguage].X = (int)Movements.Tween.ByFunction(this.self.X, this.self.X + this.targetOffsetX, this.percent, Movements.Tween.Hop);

			// Applies a changed language once and reloads the fonts; bubbles notice the new
			// language in their own Update and re-render.
			if(previousLanguage != currentLanguage)
			{
				Localizer.Lang.SetLanguage(langs[currentLanguage]);
				Font.ReloadFonts();
			}
			previousLanguage = currentLanguage;
		}

		/// <summary>
		/// Advances the index with wrap-around and restarts the flag hop to the right; the language
		/// itself is applied by the next Update.
		/// </summary>
		public void NextLanguage()
		{
			currentLanguage++;
			if(currentLanguage < 0)
			{
				currentLanguage = flags.Length-1;
			}
			if(currentLanguage >= flags.Length)
			{
				currentLanguage = 0;
			}

			this.percent = 0f;
			this.targetOffsetX = 8;
		}
		/// <summary>
		/// Mirror of NextLanguage, stepping back and hopping left.
		/// </summary>
		public void PreviousLanguage()
		{
			currentLanguage--;
			if(currentLanguage < 0)
			{
				currentLanguage = flags.Length-1;
			}
			if(currentLanguage >= flags.Length)
			{
				currentLanguage = 0;
			}

			this.percent = 0f;
			this.targetOffsetX = -8;
		}

		private void UpdateHighResControls()
		{
			this.sdButton.Update();
			this.hdButton.Update();
		}

		/// <summary>
		/// Stores the high-res font option, saves the options and reloads the language; bubbles
		/// pick up the option change in their Update.
		/// </summary>
		private void SetHighres(bool highres)
		{
			if(highres)
				GameInfo.Options.HighResFonts = true;
			else
				GameInfo.Options.HighResFonts = false;

			GameInfo.Options.Save();
			Localizer.Lang.ReloadLanguage();
		}
	}

	/// <summary>
	/// Font-mode icon button. It creates an arrow sprite rotated -90 degrees and placed 22 pixels
	/// above the icon for HD, or +90 degrees and below it otherwise. Update sets the icon's alpha
	/// to 0 each update.
	/// </summary>
	public class HighresButton : MenuSpriteAnimator
	{
		private Sprite parent;
		private Vector2 offset;
		private bool isHd;
		private TextureSprite arrow;
		float sinstep;
		float pressedButtonOffset;
		public HighresButton(MenuScreen screen, TextureSprite self, Sprite parent, Vector2 offset, bool isHd) : base(screen, self)
		{
			this.parent = parent;
			this.offset = offset;
			this.isHd = isHd;

			this.arrow = TextureSprite.CreateSprite(screen.Sprites, @"Menus\arrowR_9x14", 9, 14, self.Layer);
			this.arrow.setOriginMidLeft();

			if(isHd)
			{
				arrow.angle = -Geometry.Rad(90);
				arrow.SetPosition(this.self.Pos + new Vector2(0, -22));
			}
			else
			{
				arrow.angle = Geometry.Rad(90);
				arrow.SetPosition(this.self.Pos + new Vector2(0, 22));
			}

			this.pressedButtonOffset = 1;
		}

		public void SetPressedButton()
		{
			pressedButtonOffset = 0;
		}

		public void Update()
		{
			self.Alpha = 0f;
		}
	}

	/// <summary>
	/// Scrollable row of save-file bubbles from the premade save folder, with a back bubble at the
	/// row's own position.
	/// </summary>
	public class LoadGameRow : TitleScreenBubbleRow
	{
		/// <summary>
		/// Bubble that loads its save on click instead of calling a reflected method, and starts
		/// with showRatio 1 so it does not slide in. Click sets the current save slot to 0, then
		/// casts the controller to TitleScreenMenuController, which throws InvalidCastException
		/// under any other controller.
		/// </summary>
		private class LoadGameBubble : TitleScreenBubble
		{
			private readonly SaveGameStructure save;
			public LoadGameBubble(MenuScreen screen, TextureSprite self, Arguments args, SaveGameStructure save) : base(screen, self, args)
			{
				this.save = save;
				this.showRatio = 1f;
			}

			protected override void Click()
			{
				SaveGameManager.CurrentSlot = 0;
				var ctrl = (TitleScreenMenuController)this.screen.Controller;
				ctrl.LoadGame(save);
			}
		}

		/// <summary>
		/// Pairs a loaded save with whether it is the continue file.
		/// </summary>
		private class SaveGameSlot
		{
			public readonly SaveGameStructure saveGame;
			public readonly bool isContinueFile;

			public SaveGameSlot(SaveGameStructure saveGame, bool isContinueFile)
			{
				this.saveGame = saveGame;
				this.isContinueFile = isContinueFile;
			}
		}

		public LoadGameRow(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			ScrollLocked = false;

			var backButton = new TextureSprite(_spriteHandler);

			backButton.X = self.X;
			backButton.Y = self.Y;
			backButton.spriteID = "Back to main menu";
			backButton.Layer = self.Layer;

			// Index -2 keeps the back bubble apart from the save indices, which start at 0.
			Arguments backArgs = new Arguments( "onclick:BackToMainMenu," +
			                                    "index:-2," +
			                                    "group:debugloadgame");

			var backBubble = new TitleScreenBubble(screen, backButton, backArgs);
			backBubble.show = true;
			backButton.AddAnimator(backBubble);

			this.AddBubble(backBubble);

			// With only the back bubble, MaxScroll is 22 + 50 = 72.
			MaxScroll = 22 * bubbles.Count + 50;
		}

		bool spawned;
		/// <summary>
		/// Spawns the save bubbles on the first call, discarding any exception so the row still
		/// shows whatever bubbles exist, then sets show on every bubble.
		/// </summary>
		public override void Show()
		{
			try
			{
				SpawnBubbles();
			}
			catch{}

			base.Show();
		}

		public void SpawnBubbles()
		{
			// spawned is set before any file work, so a failed spawn is not retried on later Show
			// calls.
			if(spawned)
				return;

			spawned = true;
			SaveGameManager manager = new SaveGameManager(null);
			string folder = manager.GetPremadeSaveFolder();
			DirectoryInfo d = new DirectoryInfo(folder);
			var saves = d.GetFiles("*.sav");

			List<SaveGameSlot> slots = new List<SaveGameSlot>();
			// Files are sorted by name with string.CompareTo, which is culture-sensitive.
			Array.Sort(saves, (a, b) => a.Name.CompareTo(b.Name));

			foreach(var save in saves)
			{
				SaveGameStructure realSave = manager.GetSavedGame(save.FullName, false);
				var slot = new SaveGameSlot(realSave, false);
				slots.Add(slot);
			}
			
			// The first continue-file slot, if any, is removed from the list and placed at index
			// 0, 22 pixels below the back bubble. The remaining saves take indices from 1, so the
			// first of them sits 44 pixels below.
			for(int i = 0; i < slots.Count; ++i)
			{
				var slot = slots[i];
				if(slot.isContinueFile)
				{
					slots.Remove(slot);
					CreateMenuItem(slot, 0, 22);
					break;
				}
			}

			for(int i = 0; i < slots.Count; ++i)
			{
				var slot = slots[i];
				CreateMenuItem(slot, i + 1, 22);
			}

			// Recomputed with the spawned bubbles: the back bubble plus 5 saves gives 22 * 6 + 50
			// = 182.
			MaxScroll = 22 * bubbles.Count + 50;
		}

		/// <summary>
		/// Skips slots whose save came back null, leaving that index unused. Y is the row's Y plus
		/// index * 22 plus yOffset. Labels read 'Continue from last save' or 'index : map name'.
		/// </summary>
		private void CreateMenuItem(SaveGameSlot slot, int index, int yOffset = 0)
		{
			if(slot.saveGame != null)
			{
				var saveButton = new TextureSprite(_spriteHandler);

				saveButton.X = self.X;
				saveButton.Y = self.Y + index * 22 + yOffset;
				saveButton.spriteID = slot.isContinueFile ? "Continue from last save" : index.ToString() + " : " + slot.saveGame.mapCommonName;
				saveButton.Layer = self.Layer;

				Arguments bubbleArgs = new Arguments("index:" + index.ToString() + ",group:debugloadgame");

				var saveBubble = new LoadGameBubble(screen, saveButton, bubbleArgs, slot.saveGame);
				saveButton.AddAnimator(saveBubble);

				this.AddBubble(saveBubble);
			}
		}
	}
}
