/*
 * Drives the wall-hit popup as an animator on the hero copy: a short white flash, a shrinking
 * offset shake, then control handed back to the level. The constructor hides the level hero, adds
 * an input-disable request and spawns rotated landing dust at the copy. Update counts the flash
 * down and shakes the offset the same way HurtScreenManager does. Once both shake amounts are
 * zero, it moves the dust to the level's sprite layer, cancels the request, shows the hero and
 * hat, and exits the screen.
 */
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.Screens
{
	public class HurtWallScreenManager : SpriteAnimator
	{
		public HurtWallScreenManager(Level level, SpriteHandler sprHandler, TextureSprite self, Vector2 shakeAmount, SpriteList layerBack, GameScreen currentScreen, Vector2 origOffset)
			: base(sprHandler)
		{
			this.level = level;
			this.sprHero = self;
			this.shakeAmount = shakeAmount;
			this.origOffset = origOffset;
			// A countdown of seven: the flash effect is on for the first six Update calls and off
			// from the seventh onward.
			this.flashDelay = 7;
			level.hero.Visible = false;
			this.heroMovement = level.heroMove;
			// This lower-case key differs from HurtScreen's, so the two screens hold separate
			// input requests; it must match the CancelRequest call in Update.
			this.heroMovement.InputDisabled.AddRequest("hurtwallscreen");
			this.heroMovement.horizontalSpeed = 0f;
			this.sprHero.AddAnimator(this.heroMovement);
			this.currentScreen = currentScreen;
			// The dust is placed 8 less than the copy's centre plus its vertical offset, on the
			// copy's layer, which is this screen's main list. It may be null, so every use checks
			// for that.
			this.landingDust = level.effects.CreateLandingDust(self.CenterX, self.CenterY + self.offsetY - 8, self.Layer);
			if (this.landingDust != null)
			{
				this.landingDust.setOriginMiddle();
				this.landingDust.AddOriginY(-15);
				// A quarter turn: -90 degrees when the copy is flipped, +90 when it is not.
				if (this.sprHero.IsFlipped)
				{
					this.landingDust.angle = -GamedevUtility.Utility.ToRadians(90);
				}
				else
				{
					this.landingDust.angle = GamedevUtility.Utility.ToRadians(90);
				}
			}
		}

		public override void Update(Sprite parent)
		{
			if (!this.active)
			{
				return;
			}
			base.Update(parent);
			// With no shake at all, the screen exits on the first Update, so the flash shows for
			// that single tick only.
			if (this.flashDelay > 0)
			{
				this.flashDelay--;
				this.sprHero.TexRenderer.SetUseEffect(this.flashDelay > 0);
			}
			this.level.hero.Visible = false;
			this.level.heroMove.hat.sprHat.Visible = false;
			// Every fourth tick, each positive amount loses 0.5 and the offset swaps sides of the
			// original. For example, shakeY 1 with an original offset of 0 gives amount 0.5 and
			// offset 0 at tick 4, then reaches 0 and snaps back at tick 8.
			if (this.shakeAmount != Vector2.Zero)
			{
				this.shakeTimer++;
				if (this.shakeTimer % 4 == 0)
				{
					if (this.shakeAmount.X > 0f)
					{
						this.shakeAmount.X = this.shakeAmount.X - 0.5f;
						if (this.sprHero.offsetX - this.origOffset.X > 0f)
						{
							this.sprHero.offsetX = (int)(this.origOffset.X - this.shakeAmount.X);
						}
						else
						{
							this.sprHero.offsetX = (int)(this.origOffset.X + this.shakeAmount.X);
						}
						if (this.shakeAmount.X <= 0f)
						{
							this.shakeAmount.X = 0f;
							this.sprHero.offsetX = (int)this.origOffset.X;
						}
					}
					if (this.shakeAmount.Y > 0f)
					{
						this.shakeAmount.Y = this.shakeAmount.Y - 0.5f;
						if (this.sprHero.offsetY - this.origOffset.Y > 0f)
						{
							this.sprHero.offsetY = (int)(this.origOffset.Y - this.shakeAmount.Y);
						}
						else
						{
							this.sprHero.offsetY = (int)(this.origOffset.Y + this.shakeAmount.Y);
						}
						if (this.shakeAmount.Y <= 0f)
						{
							this.shakeAmount.Y = 0f;
							this.sprHero.offsetY = (int)this.origOffset.Y;
							return;
						}
					}
				}
			}
			else
			{
				if (this.landingDust != null)
				{
					// The dust is moved to the level's sprite layer before the screen exits, so it
					// no longer sits on this screen's main list.
					this.landingDust.Layer = this.level.spriteLayer;
				}
				this.heroMovement.InputDisabled.CancelRequest("hurtwallscreen");
				// Hero and hat are set visible outright rather than restored from saved values.
				this.level.hero.Visible = true;
				this.level.heroMove.hat.sprHat.Visible = true;
				this.currentScreen.ExitScreen();
				// Once inactive, Update returns at once, so the exit runs only one time.
				this.active = false;
			}
		}

		private TextureSprite landingDust;

		private TextureSprite sprHero;

		private GameScreen currentScreen;

		private PlatformMovement heroMovement;

		private Level level;

		private Vector2 shakeAmount;

		private Vector2 origOffset;

		private int shakeTimer;

		private int flashDelay;
	}
}
