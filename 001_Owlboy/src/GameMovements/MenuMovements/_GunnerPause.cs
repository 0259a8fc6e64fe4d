/*
 * Drives the pause menu's animated icons and panels. Most icons stay hidden until an unlock flag
 * or unlock state is set, and then play a scripted reveal. The unlockable icons share one pattern:
 * Unlock locks the pause controller and schedules the reveal with Delay. The reveal then flashes
 * the screen, plays sounds and shows the icon. Finally it releases the controller, writes the
 * icon's headline and description into the description pane, and selects the icon unless the mouse
 * is in control. Multi-frame reveals are stepped once per Update from fields, while the top bar
 * and side buttons slide in as the screen's transition alpha rises.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Steamworks;
using static System.String;
using static GamedevUtility.Geometry;
using static GamedevUtility.PositionStructExtensions;
using static GamedevUtility.Utility;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector4 = Microsoft.Xna.Framework.Vector4;

namespace Owlboy.GameMovements.MenuMovements
{
	#region Gunner icon
	/// <summary>
	/// Shown only when the matching unlock is set. Its reveal animates a separate rising sprite
	/// plus a shadow copy on "aboveLayer", and the real icon reappears once the unlock animation
	/// ends.
	/// </summary>
	public class PauseGunnerIcon : PauseIcon, IUnlockable
	{
		readonly TextureSprite risingIcon;
		readonly TextureSprite shadow;
		readonly Gunner gunner;
		/// <summary>
		/// Tracked as a float because the sprite's Y is only written back as a truncated int. It
		/// moves up during spin and is stepped back down during smackDown.
		/// </summary>
		float risingIconY;
		/// <summary>
		/// The resting Y, captured when the sequence starts; smackDown ends when risingIconY gets
		/// back to it.
		/// </summary>
		float origRisingIconY;

		/// <summary>
		/// The hit area is the drawn rectangle inflated by -10 on both axes, then shifted 7 pixels
		/// down.
		/// </summary>
		public override Option<Rectangle> SelectRectangle =>
			self.RealDestRect
				.WithInflate(-10, -10)
				.WithOffset(0, 7);

		public PauseGunnerIcon(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
			var layer = screen.Layers["aboveLayer"];
			shadow = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Pause\\unlockGunner_64x100", 64, 100,
				self.X,
				self.Y,
				layer,
				true);
			risingIcon = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Pause\\unlockGunner_64x100", 64, 100,
				self.X,
				self.Y,
				layer,
				true);
			risingIcon.Visible = false;
			shadow.Visible = false;
			// These origins are restored on landing, and the shadow then takes the rising icon's
			// origin.
			risingIcon.SetOrigin(8, 40);
			shadow.SetOrigin(8, 20);

			CreateRisingIconAnims(risingIcon);
			CreateRisingIconAnims(shadow);

			// Update overwrites the current frame every tick (frame 1 when highlighted, 0
			// otherwise), so this animation only holds the two frames.
			self.CreateAnimations(screen.Sprites, 1);
			self.DefineAnimation(2, 0, 0, 0.12f);
			self.Animator.PlayAnimation(0);
			self.SetCollisionDefinition(8, 15, 29, 29);
			// Each test lowercases the texture path, so matching ignores case, and the first
			// matching name decides both the gunner and the visibility.
			if(self.Texture.ToLowerInvariant().Contains("geddy"))
			{
				self.Visible = screen.GameLevel.Unlocks.GeddyUnlocked;
				gunner = Gunner.Geddy;
			}
			else if(self.Texture.ToLowerInvariant().Contains("alphonse"))
			{
				self.Visible = screen.GameLevel.Unlocks.AlphonseUnlocked;
				gunner = Gunner.Alphonse;
			}
			else if(self.Texture.ToLowerInvariant().Contains("twig"))
			{
				self.Visible = screen.GameLevel.Unlocks.TwigUnlocked;
				gunner = Gunner.Twig;
			}
		}

		/// <summary>
		/// Both sprites get the same seven animations in the same order, so the shadow can copy the
		/// rising icon's frame numbers directly.
		/// </summary>
		private TextureSpriteAnimator CreateRisingIconAnims(TextureSprite ts)
		{
			ts.CreateAnimations(screen.Sprites, 7);
			ts.DefineAnimation(10, 0, 0, 0.09f, animName: "rise");
			ts.DefineAnimation(8, -1, 0, 0.09f, animName: "spin");
			ts.DefineAnimation(1, 0, 0, 0.09f, animName: "smackDown");
			ts.DefineAnimation(8, -1, 0, 0.09f, animName: "shadow");
			
			ts.DefineAnimation(6, 0, 0, 0.09f, animName: "unlockGeddy");
			ts.DefineAnimation(6, 0, 0, 0.09f, animName: "unlockAlphonse");
			ts.DefineAnimation(6, 0, 0, 0.09f, animName: "unlockTwig");
			return ts.Animator;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// The text is kept in fields here; the unlock sequence passes it to the description
			// pane once the reveal animation finishes.
			switch(gunner)
			{
				case Gunner.Geddy:
					headline = I18n("Geddy");
					description = I18n("Otus's best friend and Vellie's defence") + "\n"
					           + I18n("mechanic.") + "\n\n"
					           + I18n("Geddy carries a blaster, effective") + "\n"
					           + I18n("in most combat situations, but") + "\n"
					           + I18n("not against solid rock or steel.");
					break;
				case Gunner.Alphonse:
					headline = I18n("Alphonse");
					description = I18n("A gallant and friendly former pirate.") + "\n"
					           + I18n("Loves theatre and poetry.") + "\n\n"
					           + I18n("Alphonse's shotgun shoots a fire blast") + "\n"
					           + I18n("that burns trees and damages enemies.") + "\n"
					           + I18n("It needs to cool down after use.");
					break;
				case Gunner.Twig:
					headline = I18n("Twig");
					description = I18n("A prankster and a troublemaker") + "\n"
					           + I18n("who likes to dress up as a spider.") + "\n\n"
					           + I18n("Twig shoots web pellets that can") + "\n"
					           + I18n("slow down or tangle enemies. Twig can") + "\n"
					           + I18n("also grapple to walls or objects.");
					break;
				default:
					throw new ArgumentException("The spriteID should be either GeddyIcon, AlphonseIcon, or TwigIcon.");
			}
		}

		/// <summary>
		/// The icon is hidden at once, but the rising sprite only appears when StartUnlockSequence
		/// runs after the 60 delay. The controller stays locked until the unlock animation ends.
		/// </summary>
		public void Unlock()
		{
			screen.Controller.locked = true;
			Delay(60, StartUnlockSequence);
			self.Visible = false;
		}

		private void StartUnlockSequence()
		{
			// Both values are captured before any movement, so spin and smackDown measure against
			// the icon's real resting height.
			origRisingIconY = risingIcon.Y;
			risingIconY = risingIcon.Y;
			shadow.Animator.PlayAnimation("spin");
			risingIcon.Animator.PlayAnimation("rise", true);
			risingIcon.Visible = true;
			AudioManager.PlaySound("PauseGunnerIconRise", "click");
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(highlighted)
			{
				self.Animator.CurrentFrame = 1;
			}
			else
			{
				self.Animator.CurrentFrame = 0;
			}

			UpdateIconWithShadow();
		}

		/// <summary>
		/// Runs the reveal: rise, then spin when rise finishes, then smackDown after 13 spin loops,
		/// then the gunner's unlock animation, then restore. It exits early whenever the rising
		/// sprite is hidden, which covers both before Unlock and after the reveal ends.
		/// </summary>
		private void UpdateIconWithShadow()
		{
			if(!risingIcon.Visible)
			{
				return;
			}

			var activeAnim = risingIcon.Animator;
			var inactiveAnim = shadow.Animator;

			// This test does not check the animation name. It fires on the last frame once the
			// loop count reaches 13.
			if(activeAnim.CurrentLoop >= 13 && activeAnim.CurrentFrame == activeAnim.CurrentMaxFrame - 1)
			{
				activeAnim.PlayAnimation("smackDown");
			}

			if(activeAnim.AnimationPlaying == "rise" && activeAnim.AnimationFinished)
			{
				activeAnim.PlayAnimation("spin");
				AudioManager.PlaySoundPitched("PauseGunnerIconSwoosh", "sndSwoosh3", 0);
			}

			switch(activeAnim.AnimationPlaying)
			{
				case "rise":
					// The shadow lags two frames behind; for example, rising frame 5 puts the
					// shadow on frame 3. It is only shown from frame 2, so the lag never goes
					// negative.
					if(activeAnim.CurrentFrame >= 2)
					{
						inactiveAnim.PlayAnimation("shadow");
						inactiveAnim.self.Alpha = 0.7f;
						inactiveAnim.self.Visible = true;
						inactiveAnim.CurrentFrame = activeAnim.CurrentFrame - 2;
						if(inactiveAnim.justLooped)
						{
							// The third argument grows by 0.2 per completed loop; for example,
							// loop 3 passes 0.6.
							float timeout = inactiveAnim.CurrentLoop * 0.2f;
							AudioManager.PlaySoundPitched("PauseGunnerIconSwoosh", "sndSwoosh3", timeout);
						}
					}
					
					break;

				case "spin":
					// While spinning, the shadow mirrors the frame exactly and the icon climbs 0.2
					// per update.
					inactiveAnim.CurrentFrame = activeAnim.CurrentFrame;
					risingIconY -= 0.2f;

					// Reads the speed at animation index 1 and writes it back to spin 0.0005
					// closer to zero, so the spin slows each update; for example, 0.09 becomes
					// 0.0895.
					float speed = activeAnim.GetAnimationSpeed(1);
					speed = Utility.StepTowards(speed, 0.0005f, 0f);
					activeAnim.setAnimationSpeed("spin", speed);
					if(activeAnim.justLooped)
					{	
						float timeout = inactiveAnim.CurrentLoop * 0.2f;
						AudioManager.PlaySoundPitched("PauseGunnerIconSwoosh", "sndSwoosh3", timeout);
					}

					break;

				case "smackDown":
					inactiveAnim.CurrentFrame = 7;
					// Drops the icon 30 per update back toward its resting Y. Once it gets there,
					// the comparison below fires on that same update.
					risingIconY = Utility.StepTowards(risingIconY, 30, origRisingIconY);
					if(risingIconY >= origRisingIconY)
					{
						risingIcon.SetOrigin(8, 40);
						shadow.origin = risingIcon.origin;
						// FlashBlack lifts the icon to "aboveLayer" and hides the shadow; one
						// delay later, FlashWhite puts the icon back on the base icon's layer.
						FlashBlack();
						Delay(1, FlashWhite);
						switch(gunner)
						{
							case Gunner.Geddy:
								activeAnim.PlayAnimation("unlockGeddy");
								break;
							case Gunner.Alphonse:
								activeAnim.PlayAnimation("unlockAlphonse");
								break;
							case Gunner.Twig:
								activeAnim.PlayAnimation("unlockTwig");
								break;
						}

						AudioManager.PlaySound("PauseGunnerIconUnlockBlam", "rockBlam");
						AudioManager.PlaySound("PauseGunnerIconUnlockChime", "sndChimes");
					}

					break;

				case "unlockGeddy":
				case "unlockAlphonse":
				case "unlockTwig":
					// Hands control back in one step: it unlocks the controller, fills the pane,
					// swaps the rising sprite for the real icon and, for non-mouse input, selects
					// it.
					if(activeAnim.AnimationFinished)
					{
						var screen = (PauseScreenController) this.screen.Controller;
						screen.locked = false;
						descManager.SetDescription(headline, description);
						activeAnim.self.Visible = false;
						self.Visible = true;
						if(!Input.mouseControl)
						{
							this.screen.Controller.SelectMenuItem(self.spriteID);
						}
					}

					break;
			}

			// The shadow stays on the resting line. It is offset by half the height gap along
			// angle -0.45, so a 40-unit rise moves it by a vector of length 20.
			var shadowPos = risingIcon.Pos;
			shadowPos.Y = origRisingIconY;
			float diff = Math.Abs(risingIconY - origRisingIconY);

			shadow.SetPosition(shadowPos + (diff * 0.5f).ToVector(-0.45f));
			// During rise the animation frames carry the motion, so Y is written only for the
			// later animations.
			if(risingIcon.Visible && risingIcon.Animator.AnimationPlaying != "rise")
			{
				risingIcon.Y = (int) risingIconY;
			}
		}

		private void FlashBlack()
		{
			var screen = (PauseScreenController) this.screen.Controller;
			screen.FlashScreen(Color.Black, 0.6f, 0.02f);
			risingIcon.Layer = this.screen.Layers["aboveLayer"];
			shadow.Visible = false;
		}

		private void FlashWhite()
		{
			var screen = (PauseScreenController) this.screen.Controller;
			screen.FlashScreen(Color.White, 1, 0.02f);
			risingIcon.Layer = self.Layer;
		}


		private enum Gunner
		{
			Geddy, Alphonse, Twig
		}
	}
	#endregion
	#region Items
	/// <summary>
	/// Visible and selectable only while the flag "&lt;spriteID&gt;-Unlocked" is positive; Unlock
	/// sets that flag to 1.
	/// </summary>
	public class PauseItem : PauseIcon, IUnlockable
	{
		public PauseItem(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
			headline = "";
			description = "";
			if(self.spriteID == "shellitem")
			{
				headline = "Shell";
				// The shell text depends on "gotShell": 2 gives the plain text, 1 gives the longer
				// text, and any other value gives the short literal.
				if(screen.GameLevel.Flags["gotShell"] == 2)
				{
					description = I18n("A normal sea shell.");
				}
				else if(screen.GameLevel.Flags["gotShell"] == 1)
				{
					description = I18n("A pristine sea shell.") + "\n\n"
					           + I18n("Can it be used to communicate") + "\n"
					           + I18n("with the dead?");
				}
				else
				{
					description = "A pristine sea shell.";
				}
			}
			else if(self.spriteID == "keyitem")
			{
				headline = I18n("Key");
				description = I18n("A key you found in Bomboman's house.") + "\n"
				           + I18n("It doesn't look like it would open any") + "\n"
				           + I18n("doors in Vellie...");
			}
			
			// True when the unlock flag is positive; it drives both visibility and selectability.
			bool locked = screen.GameLevel.Flags[Flag] > 0;
			self.Visible = locked;
			notSelectable = !locked;
		}

		private string Flag => self.spriteID + "-Unlocked";

		/// <summary>
		/// The flag is written before the 60 delay, so the unlocked state is stored while the
		/// reveal is still pending.
		/// </summary>
		public void Unlock()
		{
			screen.GameLevel.Flags[Flag] = 1;
			var pauseScreen = (PauseScreenController) screen.Controller;
			pauseScreen.locked = true;
			Delay(60, InternalUnlock);
		}

		private void InternalUnlock()
		{
			// Scheduled at the start of the reveal, so the controller is released 60 after the
			// flash, which is 120 after Unlock.
			Delay(60, () =>
			{
				var screen = (PauseScreenController) this.screen.Controller;
				screen.locked = false;
			});

			var pauseScreen = (PauseScreenController) screen.Controller;
			pauseScreen.FlashScreen(Color.White, 1, 0.05f);
			AudioManager.PlaySound("PauseItemUnlockChime", "sndChimes");
			AudioManager.PlaySound("PauseItemUnlockImpact", "rockBlam");
			self.Visible = true;
			notSelectable = false;
			descManager.SetDescription(headline, description);
			if(!Input.mouseControl)
			{
				screen.Controller.SelectMenuItem(self.spriteID);
			}
		}
	}

	/// <summary>
	/// Same unlock flow as PauseItem. The twig and cloak IDs share one text, and other IDs keep
	/// whatever text the base class set.
	/// </summary>
	public class PauseGunnerUpgrade : PauseIcon, IUnlockable
	{
		public PauseGunnerUpgrade(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
			if(self.spriteID == "geddyunlock")
			{
				headline = "Scope";
				description = I18n("A scope that attaches to a gun.") + "\n\n"
				           + I18n("Increases the range of Geddy's pistol.");
			}
			else if(self.spriteID == "alphonseunlock")
			{
				headline = "Fire Drive";
				description = I18n("A powerful pump for flammable fuel.") + "\n\n"
				           + I18n("Powers up Alphonse's shotgun blast.");
			}
			else if(self.spriteID == "twigunlock" || self.spriteID == "cloakunlock")
			{
				headline = "Spectre Cloak";
				description = I18n("A dark, beautiful owl cloak made") + "\n"
				           + I18n("strong spider silk.") + "\n\n"
				           + I18n("Allows for more rapid flight than a") + "\n"
				           + I18n("normal owl cloak.");
			}

			bool locked = screen.GameLevel.Flags[Flag] > 0;
			self.Visible = locked;
			notSelectable = !locked;
		}

		private string Flag => self.spriteID + "-Unlocked";

		public void Unlock()
		{
			screen.GameLevel.Flags[Flag] = 1;
			var pauseScreen = (PauseScreenController) screen.Controller;
			pauseScreen.locked = true;
			Delay(60, InternalUnlock);
		}

		private void InternalUnlock()
		{
			Delay(60, () =>
			{
				var screen = (PauseScreenController) this.screen.Controller;
				screen.locked = false;
			});

			var pauseScreen = (PauseScreenController) screen.Controller;
			pauseScreen.FlashScreen(Color.White, 1, 0.05f);
			AudioManager.PlaySound("PauseItemUnlockChime", "sndChimes");
			AudioManager.PlaySound("PauseItemUnlockImpact", "rockBlam");
			self.Visible = true;
			notSelectable = false;
			descManager.SetDescription(headline, description);
			if(!Input.mouseControl)
			{
				screen.Controller.SelectMenuItem(self.spriteID);
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Picks its font by reflection. The "bitmapfont" argument names a static property on
	/// BitmapFonts, which GetValue reads with a null target. A name with no matching property makes
	/// GetProperty return null, so the next call throws.
	/// </summary>
	public class BitmapFontLabel : Label
	{
		public BitmapFontLabel(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			var nameOfFont = args.Get<string>("bitmapfont");
			var getFontName = typeof(BitmapFonts).GetProperty(nameOfFont);
			var found = (IFont) getFontName.GetValue(null,null);
			var spriteFont = new BitmapFontSprite(screen.Sprites, found);
			SetBitmapFont(spriteFont);
		}
	}

	/// <summary>
	/// Holds the "Text" and "Headline" labels, hidden until the first SetDescription.
	/// LoadAdditionalContent must run first, or the label fields are still null.
	/// </summary>
	public class DescriptionPaneManager : MenuSpriteAnimator
	{
		private Label text;
		private Label headline;

		public DescriptionPaneManager(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			text = screen.MenuSprites["Text"].MustGetAnimator<Label>();
			headline = screen.MenuSprites["Headline"].MustGetAnimator<Label>();
			text.self.Visible = false;
			headline.self.Visible = false;
			headline.padded = true;
		}

		public void SetDescription(string headlineText, string bodyText)
		{
			headline.self.Visible = true;
			headline.Text = headlineText;
			text.self.Visible = true;
			text.Text = bodyText;
		}
	}

	/// <summary>
	/// Idle in Locked or Unlocked. Appearing lasts 200 updates while the engraving fades in under a
	/// darkening screen. Appeared holds the flash for 40 updates, fades it out, and returns to
	/// Unlocked at -160.
	/// </summary>
	public class PauseTeleporter : PauseIcon, IUnlockable
	{
		private readonly TextureSprite flash;
		private readonly TextureSprite engraving;
		private readonly Pool<ReuseSprite> particles;
		private float fadeAlpha;
		private float engravingAlpha;
		private int unlockDelay;
		private State state;

		public PauseTeleporter(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
			var layer = screen.Layers["aboveLayer"];

			flash = TextureSprite.CreateSprite(_spriteHandler,
				"Menus\\_Pause\\teleporterFlash_56x70", 56, 70, self.X + 6, self.Y + 5, layer, true);

			engraving = TextureSprite.CreateSprite(_spriteHandler,
				"Menus\\_Pause\\teleporterEngraving_53x65", 53, 65, self.X + 7, self.Y + 7, layer, true);

			flash.Alpha = 0;
			engraving.Alpha = 0;
			// Ten particles are premade; the reveal places six of them.
			particles = new Pool<ReuseSprite>(10, PremakeParticle);

			self.CreateAnimations(screen.Sprites, 1);
			self.DefineAnimation(30, -1, 0, 0.1f);
			self.Visible = screen.GameLevel.Flags["DungeonVellie/completedDungeon"] > 0;
			
			// The flag value picks the text: -1 or 0 gives the unknown-device text, 1 gives the
			// teleporter text, and other values keep the base text.
			switch(screen.GameLevel.Flags["TeleporterKnowledge"])
			{
				case -1:
				case 0:
					headline = I18n("Strange device");
					description = I18n("A strange device with a button.\n\n")
					           + I18n("Seems to have been made by the\nancient owls.");
					break;
				case 1:
					headline = I18n("Teleporter device");
					description = I18n("Allows you to teleport friends to\nyour side.\n\n")
					           + I18n("Seems to have been made by the\nancient owls.");
					break;
			}

			state = self.Visible ? State.Unlocked : State.Locked;
		}

		public void Unlock()
		{
			screen.Controller.locked = true;
			self.Visible = false;
			Delay(60, StartUnlockSequence);
		}
		
		private void StartUnlockSequence()
		{
			AudioManager.PlaySound("PauseTeleporterStartUnlock", "unlockTeleporter");
			unlockDelay = 200;
			state = State.Appearing;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			var anim = self.Animator;
			switch(state)
			{
				case State.Locked:
				case State.Unlocked:
					if(anim.active)
					{
						// Speed changes only on these checkpoint frames and holds until the next
						// one. Frames 1–8 and 10–23 run slowly, while frames 9 and 24 run at speed
						// 1.
						int f = anim.CurrentFrame;
						if(f == 1) anim.setCustomSpeed(0.1f);
						if(f == 9) anim.setCustomSpeed(1);
						if(f == 10) anim.setCustomSpeed(0.1f);
						if(f == 24) anim.setCustomSpeed(1);
						if(f == 25) anim.setCustomSpeed(0.1f);
					}

					break;
				case State.Appearing:
					// Each update raises the engraving toward alpha 1 by 0.01, reaching it after
					// 100 updates, and subtracts a random flicker. The black overlay reaches 0.6
					// after 60 updates.
					unlockDelay--;
					engravingAlpha = Utility.StepTowards(engravingAlpha, 0.01f, 1f);
					engraving.Alpha = engravingAlpha - Utility.Randomize(0.1f);

					fadeAlpha = Utility.StepTowards(fadeAlpha, 0.01f, 0.6f);
					var pauseScreen = (PauseScreenController) screen.Controller;
					pauseScreen.FlashScreen(Color.Black, fadeAlpha, 0.02f);

					// At zero the engraving is swapped for the flash sprite. The icon is shown at
					// alpha 0, frozen on frame 10 and selected regardless of mouse control, and
					// six particles scatter from 10 below its center.
					if(unlockDelay <= 0)
					{
						AudioManager.PlaySound("PauseTeleporterUnlockBlam", "rockBlam");
						AudioManager.PlaySound("PauseTeleporterUnlockChime", "sndChimes");
						engraving.Alpha = 0;
						pauseScreen.FlashScreen(Color.White, 1, 0.01f);
						unlockDelay = 40;
						flash.Alpha = 1;
						self.Alpha = 0;
						self.Visible = true;
						pauseScreen.SelectMenuItem(self.spriteID);
						anim.CurrentFrame = 10;
						anim.active = false;

						var rect = self.RealDestRect;
						var pos = rect.Center.AsVector2().WithOffset(0, 10);
						for(int i = 0; i < 6; i++)
						{
							var dir = Rad.Random;
							var pos2 = pos + GamedevUtility.Geometry.ToVector( Utility.Randomize(40), dir);
							particles.PlaceParticle(pos2, self.Layer);
						}

						state = State.Appeared;
					}

					break;
				case State.Appeared:
					unlockDelay--;
					// The flash holds for 40 updates, then drops by 0.02 per update, which takes
					// 50 updates. The icon's alpha mirrors it, so the two sum to 1.
					if(unlockDelay <= 0)
					{
						flash.Alpha = Utility.StepTowards(flash.Alpha, 0.02f, 0f);
						self.Alpha = 1 - flash.Alpha;
					}

					// Reached 200 updates after entering Appeared; input and the idle animation
					// resume only here.
					if(unlockDelay <= -160)
					{
						screen.Controller.locked = false;
						anim.active = true;
						anim.setCustomSpeed(0.1f);
						state = State.Unlocked;
					}

					break;
			}
		}

		private enum State
		{
			Locked, Unlocked, Appearing, Appeared
		}

		/// <summary>
		/// The particle is a 3x3 "white" sprite owned by the pool, with a centered origin and an
		/// UnlockParticle animator.
		/// </summary>
		private ReuseSprite PremakeParticle(Pool<ReuseSprite> pool)
		{
			var ts = new ReuseSprite(screen.Sprites, pool, "white", 3, 3);
			ts.setOriginMiddle();
			var anim = new UnlockParticle(screen, ts);
			ts.AddAnimator(anim);
			return ts;
		}

		private class UnlockParticle : MenuSpriteAnimator, IResettable
		{
			public Vector2 pos;
			public Vector2 velocity;
			int fadeDelay;

			public UnlockParticle(MenuScreen screen, TextureSprite self) : base(screen, self)
			{
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				// Constant upward pull with 0.92 damping. Velocity settles where v = (v - 0.04) *
				// 0.92, which is about -0.46, so particles drift upward at about 0.46 per update.
				velocity.Y -= 0.04f;
				velocity *= 0.92f;
				pos += velocity;
				self.SetPosition(pos);
				fadeDelay--;
				// After the delay, alpha drops 0.01 per update; from 0.7 it takes 70 updates
				// before destroy.
				if(fadeDelay <= 0)
				{
					self.Alpha -= 0.01f;
					if(self.Alpha <= 0)
						self.destroy();
				}
			}

			public void Reset()
			{
				self.Alpha = 0.7f;
				// Motion starts from wherever the sprite currently sits. Velocity is not cleared
				// here, so it keeps its value across uses.
				pos = self.Pos;
				fadeDelay = 100 - Utility.Randomize(30);
			}
		}
	}

	/// <summary>
	/// Gathers every TopBarBubble animator on the screen, spaces the bubbles across a fixed span,
	/// and slides the bar in with the screen transition.
	/// </summary>
	public class PauseTopBar : MenuSpriteAnimator
	{
		private readonly List<TopBarBubble> bubbles;
		private Vector2 origPos;

		public PauseTopBar(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			bubbles = new List<TopBarBubble>();
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			foreach(var sprite in screen.MenuSprites.Values)
			{
				var maybeBubble = sprite.TryGetAnimator<TopBarBubble>();
				if(maybeBubble.HasValue)
				{
					var bubble = maybeBubble.Value;
					bubbles.Add(bubble);
				}
			}

			// Last() throws if no bubble was found. Only that bubble's locale change triggers
			// realignment, and which one it is depends on the dictionary's enumeration order,
			// since sorting happens later.
			bubbles.Last().OnChangedLocale = AlignBubbles;
			AlignBubbles();
		}

		void AlignBubbles()
		{
			// Sorting by current X keeps the left-to-right order stable across realignments.
			bubbles.Sort((a, b) => a.self.X.CompareTo(b.self.X));

			var lastBubble = bubbles.Last().self;
			var firstBubble = bubbles.First().self;

			int totalWidth = 0;
			int firstWidth = firstBubble.DestinationRect.Width / 2;
			int lastWidth = lastBubble.DestinationRect.Width / 2;
			// Half widths are taken before any origin is reset; the second pass uses them to
			// re-centre each bubble.
			var bubbleCenters = bubbles.Select(b => b.self.DestinationRect.Width / 2).ToArray();

			foreach(var bubble in bubbles)
			{
				// With origin X at 0, X is the left edge during spacing.
				bubble.self.SetOriginX(0);
				totalWidth += bubble.self.DestinationRect.Width;
			}

			// The span runs from -130 to 170 plus the last bubble's half width. For widths 60, 80
			// and 100 it is 350 wide with 110 spare, giving a gap of 36 (divided by the count, 3).
			// Left edges land at -160, -64 and 52, and centres at -130, -24 and 102.
			int endOfGameRect = 170 + lastWidth;
			int beginningOfGameRect = -130;
			int usedRect = endOfGameRect - beginningOfGameRect;
			int spaceLeft = usedRect - totalWidth;
			int spaceBetween = spaceLeft / bubbles.Count;
			int x = -130 - firstWidth;
			foreach(var bubble in bubbles)
			{
				bubble.self.X = x;
				x += bubble.self.DestinationRect.Width + spaceBetween;
			}

			for(int i = 0; i < bubbles.Count; i++)
			{
				var bubble = bubbles[i];
				var center = bubbleCenters[i];
				// Moving the origin to the centre while adding the half width to X leaves each
				// bubble where it is drawn; origPos.X records that centre.
				bubble.self.SetOriginX(center);
				bubble.self.SetOriginY(bubble.self.DestinationRect.Height / 2);
				bubble.self.X += center;
				bubble.origPos.X = bubble.self.X;
			}

			origPos = self.Pos;
		}


		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// TransitionAlpha runs from 0 to 255; at 127.5, t is 0.5, so the bar is eased partway
			// down from 60 above and drawn at half alpha.
			float t = screen.TransitionAlpha / 255f;
			var pos = Tween.ByFunction(origPos + new Vector2(0, -60), origPos, t, Tween.EaseOutSine);
			self.SetPosition(pos);
			self.Alpha = t;
		}

		/// <summary>
		/// Returns the bubble's index in the X-sorted order, or an empty default Option when no
		/// entry matches with ==.
		/// </summary>
		public Option<int> GetOrderInTopBar(TitleScreenBubble orderedBubble)
		{
			for(int i = 0; i < bubbles.Count; i++)
			{
				var bubble = bubbles[i];
				if(orderedBubble == bubble)
				{
					return i;
				}
			}

			return default;
		}
	}

	public class TopBarSideButton : MenuSpriteAnimator
	{
		private readonly bool tweenIn;
		private readonly Vector2 origPos;

		public TopBarSideButton(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			// An optional "tween" argument, false when absent, decides whether the button slides
			// in with the top bar or stays fixed.
			tweenIn = args.GetMaybe<bool>("tween").OrElse(false);
			origPos = self.Pos;
			// Two textures are added per known ID; other IDs add none.
			switch(self.spriteID)
			{
				case "lb":
					self.AddTextures(level, "Menus\\_Pause\\", "l1_24x11");
					self.AddTextures(level, "Menus\\_Pause\\", "l_24x11");
					break;
				case "rb":
					self.AddTextures(level, "Menus\\_Pause\\", "r1_24x11");
					self.AddTextures(level, "Menus\\_Pause\\", "r_24x11");
					break;
				case "lt":
					self.AddTextures(level, "Menus\\_Pause\\", "l2_24x11");
					self.AddTextures(level, "Menus\\_Pause\\", "zl_24x11");
					break;
				case "rt":
					self.AddTextures(level, "Menus\\_Pause\\", "r2_24x11");
					self.AddTextures(level, "Menus\\_Pause\\", "zr_24x11");
					break;
			}

			self.CreateAnimations(_spriteHandler, 3, false);
			self.DefineAnimation(1, "xbox", -1, 0, 0.12f);
			self.DefineAnimation(1, "other", -1, 0, 0.12f);
			self.DefineAnimation(1, "switch", -1, 0, 0.12f);
		}


		/// <summary>
		/// The animation is chosen from the controller setting on every update, so changing the
		/// option mid-pause updates the prompt. Unlisted controller values keep the previous
		/// animation.
		/// </summary>
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			switch(GameInfo.Options.Controller)
			{
				case SupportedController.Xbox:
					self.Animator.PlayAnimation("xbox");
					break;
				case SupportedController.PS4:
				case SupportedController.Steam:
					self.Animator.PlayAnimation("other");
					break;
				case SupportedController.Switch:
					self.Animator.PlayAnimation("switch");
					break;
			}

			if(tweenIn)
			{
				float t = screen.TransitionAlpha / 255f;
				var pos = Tween.ByFunction(origPos + new Vector2(0, -60), origPos, t, Tween.EaseOutSine);
				self.SetPosition(pos);
			}
			else
			{
				self.SetPosition(origPos);
			}
		}
	}
}
