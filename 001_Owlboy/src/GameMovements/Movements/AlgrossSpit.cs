/*
 * Fires a spit projectile from its sprite toward the hero on a curving path. The constructor picks
 * a random speed and a random angular offset to either side of the line to the hero, then derives
 * a per-step turn that bends the path back toward that line. Each Update moves and stretches the
 * sprite and destroys it on hitting the hero, leaving the camera's near view, or striking tiles
 * after it has been clear of them.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class AlgrossSpit : SpriteAnimator
	{
		public AlgrossSpit(Level level, TextureSprite self) : base(level, self)
		{
			this.pos = new Vector2(self.X, self.Y);
			self.SetCollisionDefinition(-16, -16, 32, 32);
			self.setOriginMiddle();
			self.UpdateOffscreen = true;

			AudioManager.PlaySound("AlgrossSpitStart", "bolt");

			self.AddAnimator(new LightweightAnimator(level, self, 4, 0.08f, false, true)
			{
				CurrentFrame = GamedevUtility.Utility.Randomize(4)
			});
			// The offset is 10 plus a random amount up to 50 degrees, in radians; the next lines
			// give it a random sign.
			float angleOffset = GamedevUtility.Utility.ToRadians(10 + GamedevUtility.Utility.Randomize(50));
			if (GamedevUtility.Utility.Round(GamedevUtility.Utility.Randomize(1)) == 0)
			{
				angleOffset = -angleOffset;
			}
			this.origPos = self.Position;
			this.targetAngle = GamedevUtility.Geometry.PointDirection(self.X, self.Y, level.hero.X, level.hero.CenterY);
			this.speed = 8 + GamedevUtility.Utility.Randomize(8);
			this.angle = this.targetAngle + angleOffset;
			this.distanceToTravel = GamedevUtility.Geometry.PointDistance(self.Position, level.hero.Position);
			// Closes the offset over distanceToTravel / 10 steps: an offset of 0.5 rad and a
			// distance of 200 give 20 steps of -0.025 rad.
			this.anglePerStep = -((this.angle - this.targetAngle) / (this.distanceToTravel / 10f));
			this.velocity = GamedevUtility.Geometry.ToVector(12f, this.angle);
			this.pos += this.velocity;
			self.SetPosition(this.pos);
			self.angle = this.angle;
			// Spawning inside tiles leaves this false, so tiles cannot destroy the spit until
			// Update first sees it clear of them.
			this.outsideCollision = !level.col.AreaHasTile(self.collisionRect, true);
		}

		public override void Update(Sprite parent)
		{
			// Turning goes on only while the spit is within twice the original hero distance of
			// its start.
			if (GamedevUtility.Geometry.PointDistance(self.Position, this.origPos) < this.distanceToTravel * 2f)
			{
				this.angle += this.anglePerStep;
			}
			this.velocity = GamedevUtility.Geometry.ToVector(this.speed, this.angle);
			self.angle = this.angle;
			this.pos += this.velocity;
			self.SetPosition(this.pos);
			// Speeds 8 to 16 give a stretch of 1 to 2; speed 12 draws 96 by 39 pixels.
			float stretch = this.speed / 8f;
			self.SetDestinationRectWidth(GamedevUtility.Utility.Floor(64f * stretch));
			self.SetDestinationRectHeight(GamedevUtility.Utility.Floor(59f / stretch));
			if (self.CollidesWith(level.hero))
			{
				this.CreateImpactEffect();
				level.heroMove.HurtPlayer(30, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit", false);
				self.destroy();
			}
			else if (!level.cam.IsCloseWithinView(self.X, self.Y))
			{
				self.destroy();
			}
			else if (this.outsideCollision)
			{
				if (level.col.AreaHasTile(self.collisionRect, true))
				{
					// A tile hit out of view removes the spit without the splat, shake or tint.
					if (level.cam.IsInCurrentView(self.collisionRect))
					{
						this.CreateImpactEffect();
					}
					self.destroy();
				}
			}
			else
			{
				this.outsideCollision = !level.col.AreaHasTile(self.collisionRect, true);
			}
			base.Update(parent);
		}

		private void CreateImpactEffect()
		{
			level.cam.SetShakeAmount(1f, 0.1f);
			level.MainGameFrame.BackBufferColor = new Color(155, 243, 141);
			level.MainGameFrame.ScreenFade = 128;
			level.MainGameFrame.backBufferColorFadePerStep = 16;
			// Picks splat strip 1 or 2.
			int splatNumber = 1 + GamedevUtility.Utility.Round(GamedevUtility.Utility.Randomize(1));
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\sprSpit" + splatNumber.ToString() + "_103x87_strip6", 103, 87, self.X, self.Y, level.spriteLayer, true);
			// Points the splat back along the spit's travel direction.
			textureSprite.angle = this.angle + GamedevUtility.Utility.ToRadians(180);
			textureSprite.setOriginMiddle();
			LightweightAnimator animator = new LightweightAnimator(level, textureSprite, 6, 0.1f, false, true);
			textureSprite.AddAnimator(animator);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(level, textureSprite, animator, 6));

			AudioManager.PlaySound("AlgrossSpitSplat", "splat");
		}

		private Vector2 pos;

		private Vector2 velocity;

		private Point origPos;

		private float angle;

		private float targetAngle;

		private float anglePerStep;

		private float speed;

		private float distanceToTravel;

		private bool outsideCollision;
	}
}
