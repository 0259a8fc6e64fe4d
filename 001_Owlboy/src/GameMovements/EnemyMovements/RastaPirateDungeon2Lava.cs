/*
 * Controls a pirate driven by outside calls. SetPos places it, and RunToXAndJump makes it run
 * until it passes a target X and jump. It is moved to (-1000, -1000) 120 frames after the jump.
 * Movement lives in posX and velocityX, which Update writes into the sprite's X on each active
 * frame before calling the base update. The other public methods throw a dagger at the miniboss or
 * the king, push the hero or Twig aside, or send the pirate offscreen at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class RastaPirateDungeon2Lava : RastaPirateBase
	{
		private float velocityX;
		/// <summary>
		/// Float copy of X. The sprite's X is overwritten from it on every active frame, which is
		/// why SetPos sets both.
		/// </summary>
		private float posX;
		private int oldFrame;
		private int targetX;
		/// <summary>
		/// Frames left until the pirate is sent offscreen after a jump; zero means no hide is
		/// pending.
		/// </summary>
		private int hideTimer;
		private TextureSprite sprDagger;

		public RastaPirateDungeon2Lava(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			this.anims.setAnimation("idle");
			this.posX =  self.X;
		}

		public override void Update(Sprite parent)
		{
			if (this.active)
			{
				string animationPlaying = this.anims.AnimationPlaying;
				if (animationPlaying == "run")
				{
					// Each new run frame plays a step sound and drops a dust puff at the feet,
					// facing the same way as the pirate.
					if (oldFrame != anims.CurrentFrame)
					{
						Owlboy.ScreenManagement.AudioManager.PlaySound("RastaPirateDungeon2LavaStep", "stepGrass1");
						TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\feetDust_16x9_strip5", 16, 9, self.X, self.collisionRect.Bottom, self.Layer, true);
						textureSprite.IsFlipped = self.IsFlipped;
						textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 5, 0.08f, true, true));
					}
					// Speed builds by 0.5 per frame up to 8 in the facing direction, so a standing
					// start reaches full speed in 16 frames.
					if (self.IsFlipped)
					{
						if (this.velocityX > -8f)
						{
							this.velocityX -= 0.5f;
						}
					}
					else if (this.velocityX < 8f)
					{
						this.velocityX += 0.5f;
					}
					// The frame time shrinks as speed grows: 0.3 at rest, and 0.3 - 8/30 ≈ 0.033
					// at full speed.
					this.anims.setAnimationSpeed(7, 0.3f - Utility.Abs(this.velocityX) / 30f);
					// Jumps once posX passes targetX in the running direction. With targetX 200
					// and running right, the jump fires on the first frame posX exceeds 200.
					if (self.IsFlipped)
					{
						if (this.posX <  this.targetX)
						{
							this.Jump();
						}
					}
					else if (this.posX >  this.targetX)
					{
						this.Jump();
					}
				}
				// Applied in every animation, so after the jump the pirate keeps its ±8 horizontal
				// speed until the hide timer stops it.
				this.posX += this.velocityX;
				this.self.X = (int) this.posX;
				if (this.hideTimer > 0)
				{
					this.hideTimer--;
					if (this.hideTimer <= 0)
					{
						this.self.SetPosition(-1000, -1000);
						this.velocityX = 0f;
						this.anims.setAnimation("idle");
					}
				}
				this.oldFrame = this.anims.CurrentFrame;
			}
			base.Update(parent);
		}

		public void RunOff()
		{
			self.SetPosition(-1000, -1000);
			this.velocityX = 0f;
			this.anims.setAnimation("idle");
		}

		public void SetPos(int x, int y)
		{
			this.posX = x;
			this.self.SetPosition(x, y);
			this.anims.setAnimation("idle");
			this.self.Visible = true;
		}

		public void RunToXAndJump(int x)
		{
			this.anims.setAnimation("run");
			this.targetX = x;
			// Faces left when the target lies to the left, and this choice sets the run direction
			// in Update.
			this.self.IsFlipped = (this.self.X > x);
		}

		private void Jump()
		{
			AudioManager.PlaySound("RastaPirateDungeon2LavaJump", "jumpHard");
			this.anims.setAnimation("jumpKnives");
			// Launches with gravity force -4.5 and full speed in the facing direction, then starts
			// the 120-frame hide timer.
			this.gravity.force = -4.5f;
			if (self.IsFlipped)
			{
				this.velocityX = -8f;
			}
			else
			{
				this.velocityX = 8f;
			}
			TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "sprLandingDust_79x50_strip8", 79, 50, this.self.X, this.self.Y, this.level.spriteLayer, true);
			textureSprite.setOriginBottom();
			textureSprite.angle = 0f;
			textureSprite.AddAnimator(new LightweightAnimator(this.level, textureSprite, 8, 0.12f, true, false));
			textureSprite.AddAnimator(new FadeOutAndDestroy(this.level, textureSprite, 0.015f, 0, false));
			this.hideTimer = 120;
		}

		public void ThrowKnifeMidBoss(int xTarget, int yTarget)
		{
			self.IsFlipped = false;
			// Needs a "Miniboss" entry in enemyList; ThrowKnifeKaboonKing likewise needs
			// "KaboonKing" in npcList.
			MiniBossDungeon2 miniBossDungeon = this.level.enemyList["Miniboss"].MustGetAnimator<MiniBossDungeon2>();
			this.CreateThrowKnife(xTarget, yTarget, miniBossDungeon);
		}

		public void ThrowKnifeKaboonKing(int xTarget, int yTarget)
		{
			var kaboonKing = this.level.npcList["KaboonKing"].MustGetAnimator<KaboonKing>();
			this.CreateThrowKnife(xTarget, yTarget, kaboonKing);
		}

		private void CreateThrowKnife(int xTarget, int yTarget, IRastaDaggerHitable hitableMove)
		{
			AudioManager.PlaySound("RastaPirateDungeon2LavaThrowKnife", "throw");
			// The dagger starts at the pirate's center height and is given the target point and
			// the character it should hit.
			this.sprDagger = TextureSprite.CreateSprite(this.level, "Characters\\RastaPirate\\sprThrowingDagger_45x22", 45, 22, this.self.X, this.self.CenterY, this.level.spriteLayer, true);
			this.sprDagger.AddAnimator(new RastaThrowingDagger(this.level, this.sprDagger, new Vector2(xTarget, yTarget), hitableMove));
			this.sprDagger.flipped = SpriteEffects.FlipHorizontally;
		}

		public void PushOtusAside()
		{
			AudioManager.PlaySound("RastaPirateDungeon2LavaPushOtusAside", "crush");
			this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.05f);
			TextureSprite hero = this.level.hero;
			// Tweens the hero 24 pixels left; PushTwigAside does the same to the stored Twig
			// sprite with 16 pixels.
			hero.AddAnimator(new TweenToPositionEaseOut(this.level, hero, new Vector2(hero.X - 24, hero.Y), 0.05f));
		}

		public void PushTwigAside()
		{
			AudioManager.PlaySound("RastaPirateDungeon2LavaPushTwigAside", "crush");
			this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.05f);
			TextureSprite textureSprite = this.level.storedSprites["Twig"] as TextureSprite;
			textureSprite.AddAnimator(new TweenToPositionEaseOut(this.level, textureSprite, new Vector2(textureSprite.X - 16, textureSprite.Y), 0.05f));
		}
	}
}
