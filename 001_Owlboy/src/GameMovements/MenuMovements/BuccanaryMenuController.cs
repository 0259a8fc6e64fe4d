/*
 * Runs the Buccanary shop screen. The constructor disables hero input under the "buccShop"
 * request, registers this controller with the Buccanary NPC's BuccanaryShop, and preloads the
 * events that the item icons start. The icons fill the description panel through SetDescription
 * and share currentSelectedIndex with this class. Draw renders a pulsing four-corner cursor around
 * the highlighted selectable, using sinstep, which Update advances. Releasing B or pressing Back
 * calls ExitMenu, which withdraws the input request, hides the tutorial and closes the screen.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
namespace Owlboy.GameMovements.MenuMovements
{
	public class BuccanaryMenuController : MenuController
	{
		private readonly Texture2D cTopLeft;
		private readonly Texture2D cTopRight;
		private readonly Texture2D cBotLeft;
		private readonly Texture2D cBotRight;
		private Label headline;
		private Label description;
		private Label cost;
		private Label lblFree;
		private float sinstep;
		/// <summary>
		/// The 1-based index of the highlighted item icon, or -1 when none is highlighted; it is
		/// written by BuccanaryItemRow and its icons.
		/// </summary>
		public int currentSelectedIndex;
		private Level level;
		private BuccanaryShop buccMove;
		public BuccanaryMenuController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			cTopLeft = TextureHandler.GetTexture("Menus\\_Start\\cursorTopLeft_7x7", _spriteHandler.GameScreen.LoadHandle);
			cTopRight = TextureHandler.GetTexture("Menus\\_Start\\cursorTopRight_7x7", _spriteHandler.GameScreen.LoadHandle);
			cBotLeft = TextureHandler.GetTexture("Menus\\_Start\\cursorBotLeft_7x7", _spriteHandler.GameScreen.LoadHandle);
			cBotRight = TextureHandler.GetTexture("Menus\\_Start\\cursorBotRight_7x7", _spriteHandler.GameScreen.LoadHandle);
			// Sends this sprite's drawing to Draw, which renders the cursor corners.
			self.SpriteRenderer = new GenericRenderer(self, Draw);
			self.Visible = true;
			self.UpdateOffscreen = true;
			screen.StealsFocus = false;
			level = screen.GameLevel;
			// Preloads the events that ItemIcon and BuyItem start, so they are available when
			// those calls happen.
			LevelCreator.LoadEvent(level, "Buccanary\\inspectItem");
			LevelCreator.LoadEvent(level, "Buccanary\\equipItem");
			LevelCreator.LoadEvent(level, "Buccanary\\itemHidden");
			LevelCreator.LoadEvent(level, "doNothing");
			// The "buccShop" request is withdrawn by the matching CancelRequest in ExitMenu.
			level.heroMove.InputDisabled.AddRequest("buccShop");
			buccMove = level.npcList["Buccanary"].MustGetAnimator<BuccanaryShop>();
			buccMove.SetShopScreen(this);
			if (Input.mouseControl)
			{
				level.guiRender.SetTutorial("cancel", "mouseRight", "", false);
			}
			else
			{
				level.guiRender.SetTutorial("cancel", "B", "", false);
				level.guiRender.SetTutorialLeft("inspect", "A", "", false);
			}
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			Sprite sprite = screen.MenuSprites["CamTarget"];
			screen.Camera.setTarget(sprite);
			screen.Camera.fixTarget();
			headline = screen.MenuSprites["Headline"].MustGetAnimator<Label>();
			description = screen.MenuSprites["Description"].MustGetAnimator<Label>();
			cost = screen.MenuSprites["MoneyText"].MustGetAnimator<Label>();
			// The cost and "Free" labels are right-aligned. All panel labels stay hidden until the
			// first SetDescription call shows them.
			cost.TextAlign = Align.Right;
			cost.self.Visible = false;
			lblFree = screen.MenuSprites["FreeText"].MustGetAnimator<Label>();
			lblFree.TextAlign = Align.Right;
			lblFree.self.Visible = false;
			lblFree.Tint = new Color(255, 200, 0);
			headline.self.Visible = false;
			description.self.Visible = false;
			cost.self.Visible = false;
			SetMenuGroup("buccanary");
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Advances the phase of the sine that makes the cursor corners pulse.
			sinstep += 0.14f;
			Input state = Input.State;
			if (state.BReleased || state.BackPressed)
			{
				ExitMenu();
			}
		}
		public void ExitMenu()
		{
			// Moves the flag off 1 so that BuccanaryItemRow.AddItem does not replay the unlock
			// effect.
			level.Flags["buccanaryItemGained"] = 9999;
			level.heroMove.InputDisabled.CancelRequest("buccShop");
			level.guiRender.HideTutorial();
			level.heroMove.attackCooldown = 5;
			level.heroMove.jumpCooldown = 10;
			screen.ExitScreen();
		}
		public void SetDescription(string headlineText, string descriptionText, int moneyCost)
		{
			headline.Text = Localizer.Lang.GetString(headlineText);
			description.Text = Localizer.Lang.GetString(descriptionText);
			// Costs of 0 or less show "Free". The cloak's 1000000000 cost shows "???". Any other
			// cost, for example 750, shows the number and hides the "Free" label.
			if (moneyCost <= 0)
			{
				lblFree.Text = Localizer.Lang.GetString("Free");
				lblFree.self.Visible = true;
				cost.Text = 0.ToString();
				cost.self.Visible = false;
			}
			else if (moneyCost == 1000000000)
			{
				lblFree.Text = Localizer.Lang.GetString("???");
				lblFree.self.Visible = true;
				cost.Text = 0.ToString();
				cost.self.Visible = false;
			}
			else
			{
				cost.Text = moneyCost.ToString();
				cost.self.Visible = true;
				lblFree.self.Visible = false;
			}
			headline.self.Visible = true;
			description.self.Visible = true;
		}
		public void BuyItem(object obj)
		{
			// Only starts the "doNothing" event; the actual inspect, equip and unlock events are
			// started by ItemIcon.
			LevelCreator.StartEvent(screen.GameLevel, "doNothing");
		}
		private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
		{
			// Looks up the current selectable by selectIndex. The cursor is drawn only when that
			// item has a select rectangle, is highlighted and visible, and is selectable.
			Option<ISelectable> option = Option.GetMaybe<ISelectable>(selectables, selectIndex);
			if (option.HasValue)
			{
				if (option.Value.SelectRectangle.HasValue)
				{
					ISelectable selectable = option.Value;
					if (selectable.highlighted && selectable.self.Visible && !selectable.notSelectable)
					{
						Rectangle value = selectable.SelectRectangle.Value;
						int width = value.Width;
						int height = value.Height;
						// The pulse distance swings around 2 pixels as sin(sinstep) moves between
						// -1 and 1.
						int val = 2 + Utility.Round(Geometry.Sin(sinstep) * 1.5f);
						// Each corner is pushed out diagonally from its rectangle corner: up-left
						// at -135°, up-right at -45°, down-left at 135° and down-right at 45°,
						// with y pointing down.
						Vector2 offset = Geometry.ToVector(val, -Geometry.Rad(135));
						Vector2 offset2 = new Vector2(width, 0f) + Geometry.ToVector(val, -Geometry.Rad(45));
						Vector2 offset3 = new Vector2(0f, height) + Geometry.ToVector(val, Geometry.Rad(135));
						Vector2 offset4 = new Vector2(width, height) + Geometry.ToVector(val, Geometry.Rad(45));
						// Each 7x7 corner uses an origin on its inner edge, so the right and
						// bottom pieces line up with the far edges of the rectangle.
						Rectangle rectangle = new Rectangle(value.X, value.Y, 7, 7);
						sb.Draw(cTopLeft, rectangle.WithOffset(offset), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
						sb.Draw(cTopRight, rectangle.WithOffset(offset2), null, Color.White, 0f, new Vector2(7f, 0f), SpriteEffects.None, 0f);
						sb.Draw(cBotLeft, rectangle.WithOffset(offset3), null, Color.White, 0f, new Vector2(0f, 7f), SpriteEffects.None, 0f);
						sb.Draw(cBotRight, rectangle.WithOffset(offset4), null, Color.White, 0f, new Vector2(7f, 7f), SpriteEffects.None, 0f);
					}
				}
			}
		}
	}
}
