/*
 * Base for menu inputs that draw a colored box with centered text and react to mouse highlight and
 * confirm presses. Both constructors store layout, load the font and a white texture, install Draw
 * as the renderer, set a collision box and register with an IInputManager controller. The
 * Arguments form also reads "index", "group" and optional navigation targets. Each Update sets
 * highlighted from the mouse, calls OnClick on a confirm while unselected, runs ListenForInput
 * while selected, and clears selected on a confirm elsewhere.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public abstract class MenuInput : MenuSpriteAnimator, ISelectable {

		/// <summary>
		/// Static and writable, so changing one recolors every menu input.
		/// </summary>
		protected static Color BackgroundColor = Color.Green;
		protected static Color HighlightedColor = Color.GreenYellow;
		protected static Color ActivatedColor = Color.White;
		protected static Color TextColor = Color.Black;

		/// <summary>
		/// offsetX shifts background, text and collision box right of the sprite's X; width is
		/// their shared width in pixels.
		/// </summary>
		protected readonly int offsetX;
		protected readonly int width;

		/// <summary>
		/// Label font; subclasses may swap it after construction.
		/// </summary>
		protected Font ne;

		private readonly Texture2D white;

		protected bool forceMouse;

		public bool highlighted { get; set; }
		public bool selected { get; set; }
		public int selectIndex { get; protected set; }
		public List<string> group { get; private set; }
		public bool notSelectable { get; set; }

		public virtual Option<Rectangle> SelectRectangle => self.RealDestRect;

		protected MenuInput(MenuScreen screen, TextureSprite self, int width, int selectIndex, List<string> group, int offsetX = 0) : base(screen, self) {
			this.selectIndex = selectIndex;
			this.group = group;
			this.offsetX = offsetX;
			this.width = width;
			ne = Font.GetFont("SpriteFont1");
			white = TextureHandler.GetTexture("white", CurrentLoadHandle);
			self.SpriteRenderer = new GenericRenderer(self, Draw);
			// Collision box starts offsetX across, is width wide, and uses the sprite's height at
			// this moment.
			self.SetCollisionDefinition(offsetX, 0, width, self.DestinationRect.Height);
			self.Visible = true;

			if (screen.Controller is IInputManager inputManager)
				inputManager.RegisterInput(this);
		}

		protected MenuInput(MenuScreen screen, TextureSprite self, Arguments args, int width, int offsetX = 0) : base(screen, self) {
			// "index" and "group" are required, while the four direction targets are optional.
			selectIndex = args.Get<int>("index");
			group = args.Get<List<string>>("group");

			Option<int> right = args.GetMaybe<int>("right");
			Option<int> left = args.GetMaybe<int>("left");
			Option<int> down = args.GetMaybe<int>("down");
			Option<int> up = args.GetMaybe<int>("up");

			// Targets are stored under the menu...Target keys, the same keys SetRightTarget and
			// SetLeftTarget overwrite later.
			if (right.HasValue) self.AlterableValues["menuRightTarget"] = right.Value;
			if (left.HasValue) self.AlterableValues["menuLeftTarget"] = left.Value;
			if (down.HasValue) self.AlterableValues["menuDownTarget"] = down.Value;
			if (up.HasValue) self.AlterableValues["menuUpTarget"] = up.Value;

			this.offsetX = offsetX;
			this.width = width;
			ne = Font.GetFont("SpriteFont1");
			white = TextureHandler.GetTexture("white", CurrentLoadHandle);
			self.SpriteRenderer = new GenericRenderer(self, Draw);
			self.SetCollisionDefinition(offsetX, 0, width, self.DestinationRect.Height);
			self.Visible = true;

			if (screen.Controller is IInputManager inputManager)
				inputManager.RegisterInput(this);
		}

		public void SetRightTarget(int rightTarget) {
			self.AlterableValues["menuRightTarget"] = rightTarget;
		}

		public void SetLeftTarget(int leftTarget) {
			self.AlterableValues["menuLeftTarget"] = leftTarget;
		}

		protected abstract string GetString();

		protected virtual void ListenForInput() {}

		protected virtual void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer) {
			DrawBackground(spriteBatch, parent);
			DrawText(spriteBatch);
		}

		protected virtual void DrawBackground(ScaledSpriteBatch spriteBatch, Sprite parent) {
			// Box spans width across and the parent's height.
			Rectangle bg = self.Pos.WithOffset(offsetX, 0).WithBounds(width, parent.DestinationRect.Height);
			Rectangle source = new Rectangle(0, 0, 32, 32);

			Color color = BackgroundColor;
			// Selected wins over highlighted, so an input that is both is drawn white.
			if (selected) color = ActivatedColor;
			else if (highlighted) color = HighlightedColor;

			spriteBatch.Draw(white, bg, source, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
		}

		protected virtual void DrawText(ScaledSpriteBatch spriteBatch) {
			int halfWidth = width / 2;

			string text = GetString();
			Point size = ne.Measure(text).AsPoint();

			// Centers the text: with width 30 and text 12 wide, x = X + 15 - 6 = X + 9, before
			// offsetX is added.
			int x = self.X + halfWidth - size.X / 2;

			// Text top sits a quarter of its own height below the sprite's Y.
			Vector2 textPivot = new Vector2(x + offsetX, self.Y + size.Y / 4);
			ne.DrawOnMap(spriteBatch, text, textPivot, TextColor, 1f);
		}

		public override void Update(Sprite parent) {
			base.Update(parent);

			// Hidden inputs drop selection and ignore input.
			if (!self.Visible) {
				selected = false;
				return;
			}

			bool fire = false;

			// We shouldn't be able to select this if we're not connected to a screen.
			if (self.Layer != null) {
				Input input = Input.State;
				var mousePos = Input.GetAdjustedMousePos(screen.Camera, self.Layer).AsPoint();
				// Fires on release of X or A, not on press.
				fire = input.XReleased || input.AReleased;

				// Without mouse control highlighted keeps its old value; with it, notSelectable
				// inputs and a locked controller are never highlighted.
				if (Input.mouseControl || forceMouse)
					highlighted = !notSelectable && !screen.Controller.locked && self.CollidesWith(mousePos);
			}

			// Clicks start only from an unselected state; while selected, input goes to
			// ListenForInput instead.
			if (!selected) {
				if (highlighted && fire)
					OnClick();
			} else {
				ListenForInput();
			}

			// Runs after OnClick, so a confirm while highlighted keeps any selection OnClick set.
			if (!highlighted && fire)
				selected = false;

		}

		protected virtual void OnClick() {}

	}

}
