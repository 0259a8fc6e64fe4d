/*
 * Shows a big-coin counter on the pause menu and plays a short burst when a coin is added.
 * Increment raises the "BigCoins" game flag at once and locks the screen's controller. After
 * Delay(90, ...) it runs IncrementInternal, which plays a sound, scatters pooled glitter sprites
 * around the icon, adds one to the number on the "BigCoinText" label and unlocks the controller.
 * That label is fetched in LoadAdditionalContent, so loading must happen before any Increment.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.SavedGames;
using static GamedevUtility.PositionStructExtensions;

namespace Owlboy.GameMovements.MenuMovements
{

	public class BigCoinIndicator : PauseIcon {

		private readonly Pool<ReuseSprite> glitters;

		private Label label;

		public BigCoinIndicator(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args) {
			notSelectable = true;
			// Pool of 20 glitter sprites, each built once by PremakeGlitter and then reused.
			glitters = new Pool<ReuseSprite>(20, PremakeGlitter);
		}

		private ReuseSprite PremakeGlitter(Pool<ReuseSprite> pool) {
			var glitter = new ReuseSprite(screen.Sprites, pool, "Effects\\sprPickupGlow_9x13_strip7", 9, 13);
			glitter.setOriginMiddle();

			var animator = new Glitter(screen, glitter);
			glitter.AddAnimator(animator);

			return glitter;
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
			label = screen.MenuSprites["BigCoinText"].MustGetAnimator<Label>();
		}

		public override Option<Rectangle> SelectRectangle => 
			self.RealDestRect.WithInflate(-10, -10).WithOffset(0, 7);

		public void Increment() {
			GameFlags flags = screen.GameLevel.Flags;
			int current = flags["BigCoins"].Min(0);
			flags["BigCoins"] = current + 1;

			// The flag changes now, but the shown number changes only after the delay, and the
			// controller stays locked for that whole time.
			screen.Controller.locked = true;
			Delay(90, IncrementInternal);
		}

		private void IncrementInternal() {
			AudioManager.PlaySound("BigCoinIndicatorIncrementInternal", "relicBoxFlash");

			// Glitter area is the icon bounds grown by 30 across and 10 down-up, then moved 10
			// down.
			Rectangle sprRect = self.Pos.WithInflate(30, 10).WithOffset(0, 10);
			// Calls PlaceParticle glitters.Count times, one for each pooled sprite.
			for (int i = 0; i < glitters.Count; i++)
				glitters.PlaceParticle(sprRect, self.Layer);

			// Bumps the displayed text rather than rereading the flag, so the label must already
			// hold a number.
			int currentDisp = label.Text.AsInt();
			label.Text = (currentDisp + 1).ToString();

			screen.Controller.locked = false;
		}

		private class Glitter : MenuSpriteAnimator, IResettable {

			private Vector2 pos;
			private Vector2 velocity;

			public Glitter(MenuScreen screen, TextureSprite self) : base(screen, self) {
				self.AddAnimator(new LightweightAnimator(screen.Sprites, self, 7, 0.09f, true));
			}

			public override void Update(Sprite parent) {
				base.Update(parent);

				// Y velocity drops by 0.02 per update, so after 10 updates it is -0.2 and the
				// glitter drifts toward negative Y faster each frame.
				velocity.Y -= 0.02f;
				pos += velocity;

				self.SetPosition(pos);
			}

			/// <summary>
			/// Takes the sprite's current position as the start point with zero velocity, so the
			/// sprite should already be placed when this runs.
			/// </summary>
			public void Reset() {
				velocity = Vector2.Zero;
				pos = self.Pos;
			}

		}

	}

}
