/*
 * Drives the hurt popup tick by tick as an animator on the hero copy. The constructor saves the
 * level hero's and hat's visibility, hides the hero, adds an input-disable request, zeroes
 * horizontal speed, and puts a transparent full-screen black sprite on the back list. Update
 * shakes the copy's offset around its original value until both shake amounts reach zero. It then
 * counts down the delay, and when that runs out it restores input and visibility, exits the owning
 * screen and stops itself.
 */
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.Screens
{
	public class HurtScreenManager : SpriteAnimator
	{
		public HurtScreenManager(Level level, SpriteHandler sprHandler, TextureSprite self, Vector2 shakeAmount, SpriteList layerBack, GameScreen currentScreen, Vector2 origOffset, int delay)
			: base(sprHandler)
		{
			this.level = level;
			this.shakeAmount = shakeAmount;
			this.origOffset = origOffset;
			this.sprHero = self;
			this.heroMovement = level.heroMove;
			this.origVisible = level.hero.Visible;
			this.origHatVisible = this.heroMovement.hat.sprHat.Visible;
			// A 32x32 black texture stretched to 1000x800 at the origin and fully transparent;
			// nothing in this class changes its alpha.
			TextureSprite textureSprite = new TextureSprite(this._spriteHandler, "black", 32, 32);
			textureSprite.SpriteRenderer.loadTexture();
			textureSprite.spriteID = "frontBlack";
			textureSprite.X = 0;
			textureSprite.Y = 0;
			textureSprite.SetDestinationRectWidth(1000);
			textureSprite.SetDestinationRectHeight(800);
			textureSprite.Alpha = 0f;
			layerBack.AddSprite(textureSprite);
			level.hero.Visible = false;
			// The key "hurtScreen" must match the CancelRequest call in Update, or input stays
			// disabled.
			this.heroMovement.InputDisabled.AddRequest("hurtScreen");
			this.heroMovement.horizontalSpeed = 0f;
			// The level's hero movement also runs as an animator on the copy.
			this.sprHero.AddAnimator(this.heroMovement);
			this.delay = delay;
			this.currentScreen = currentScreen;
		}

		public override void Update(Sprite parent)
		{
			if (!this.active)
			{
				return;
			}
			base.Update(parent);
			// Hero and hat are hidden on every tick, not just once, so anything that shows them in
			// the meantime is overridden.
			this.level.hero.Visible = false;
			this.level.heroMove.hat.sprHat.Visible = false;
			// Every fourth tick, each positive amount drops by 0.5 and the offset jumps to the
			// other side of the original, truncated to int. With shakeX 2 and an original offset
			// of 0, the steps go: tick 4 gives amount 1.5 and offset 1, tick 8 gives 1.0 and -1,
			// tick 12 gives 0.5 and 0, and tick 16 gives 0 and snaps back to the original.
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
						// Clamping to exactly 0 lets the Vector2.Zero test end the shake once both
						// axes are done.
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
				// Runs only after shaking is over. With a delay of 3 the screen exits on the third
				// tick after that; with 0 it exits on the first.
				this.delay = GamedevUtility.Utility.StepTowards(this.delay, 1, 0);
				if (this.delay <= 0)
				{
					this.heroMovement.InputDisabled.CancelRequest("hurtScreen");
					// Restores the visibility saved in the constructor rather than forcing it on.
					this.level.hero.Visible = this.origVisible;
					this.level.heroMove.hat.sprHat.Visible = this.origHatVisible;
					this.currentScreen.ExitScreen();
					// Once inactive, later Update calls return at once, so the exit runs only one
					// time.
					this.active = false;
				}
			}
		}

		private readonly TextureSprite sprHero;

		private readonly GameScreen currentScreen;

		private readonly PlatformMovement heroMovement;

		private readonly Level level;

		private readonly bool origVisible;

		private readonly bool origHatVisible;

		private Vector2 shakeAmount;

		private Vector2 origOffset;

		private int shakeTimer;

		private int delay;
	}
}
