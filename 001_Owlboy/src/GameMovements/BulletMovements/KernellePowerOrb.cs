/*
 * Steers a growing power orb toward the mouse. It absorbs enemy bullets, damages other enemies,
 * and zooms out after 600 frames. Each Update first accelerates the orb and caps its speed, then
 * grows or pulses its scale. After the base update it runs the cooldown, lifetime and collision
 * logic. While flashingDelay is above zero, the white FullColorShader is switched on.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.BulletMovements
{
	public class KernellePowerOrb : LightweightBullet
	{
		private bool fading;
		private int aliveTime;

		/// <summary>
		/// Frames left before the orb may hit again; it is only set after a hit at full size.
		/// </summary>
		private int damageCooldown;

		private int flashingDelay;

		private Vector2 pos;

		private Vector2 velocity;
		private float scale;
		private bool fullSize;
		private float sinStep;

		public KernellePowerOrb(Level level, TextureSprite self, Vector2 velocity) : base(level, self)
		{
			this.velocity = velocity;
			this.pos = self.Pos;
			this.aliveTime = 600;
			this.ignoreWalls = true;
			this.ignoreEnemies = true;
			this.ignoreView = true;
			this.explosiveDamage = 2;
			self.UpdateOffscreen = true;
			self.SetCollisionDefinition(-10, -10, 20, 20);
			
			self.Shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
			
			scale = 1;
		}
		

		public override void Update(Sprite parent)
		{
			Vector2 adjustedMousePos = Input.adjustedMousePos;
			float stepLength = 0.8f;
			float angle = Geometry.PointDirection(this.pos, adjustedMousePos);
			Vector2 vec = Geometry.ToVector(stepLength, angle);
			// Velocity grows by 0.8 toward the adjusted mouse position and is rescaled to length 4
			// when it gets longer. For example, (4, 0) plus (0, -0.8) has length about 4.08, so it
			// is cut back to 4 at the new angle.
			this.velocity += vec;

			float length = this.velocity.Length();
			if (length > 4f)
			{
				this.velocity = Geometry.ToVector(4f, Geometry.GetAngle(this.velocity));
			}
			this.pos += this.velocity;
			this.self.SetPosition(this.pos);

			// Growing from 1 at 0.002 per frame takes 250 frames to reach 1.5. At that point the
			// orb flashes for 7 frames and from then on pulses about 0.2 around 1.5.
			scale = Utility.StepTowards(scale, 0.002f, 1.5f);
			self.SetScale(scale);
			if (scale == 1.5f && !fullSize)
			{
				flashingDelay = 7;
				fullSize = true;
			}

			if (fullSize)
			{
				sinStep += 0.3f;
				scale = (1.5f + (float)Math.Sin(sinStep) * 0.2f);
			}
			
			
			base.Update(parent);
			if (this.damageCooldown > 0)
			{
				this.damageCooldown--;
			}
			// The lifetime stops counting once the zoom-out has started, and a fading orb deals no
			// damage.
			if (this.aliveTime > 0 && !this.fading)
			{
				this.aliveTime--;
				if (this.aliveTime == 0)
				{
					self.AddAnimator(new OldZoomOutAndDestroy(this.level, self, 0.02f));
					this.fading = true;
				}
			}
			if (this.damageCooldown == 0 && !this.fading)
			{
				BaseEnemyMovement baseEnemyMovement = this.CheckEnemyCollision();
				if (baseEnemyMovement != null)
				{
					EnemyBulletMovement enemyBulletMovement = baseEnemyMovement as EnemyBulletMovement;
					if (enemyBulletMovement != null)
					{
						// Absorbing an enemy bullet grows a small orb by 0.1, for example from 1.2
						// to 1.3, and destroys the bullet.
						if (!fullSize)
						{
							scale = Utility.StepTowards(this.scale, 0.1f, 1.5f);
						}
						level.effects.CreatePixelParticleEffect(pos.X, pos.Y, 20, -Geometry.Rad(90), 90f, 0, Color.White, 2,4,0.02f, 0.025f, 0.1f, 40);
						flashingDelay = 7;
						enemyBulletMovement.self.destroy();
					}
					else
					{
						BulletMovement bulletMove = this.CreateBullet();
						baseEnemyMovement.bulletDamage(bulletMove, baseEnemyMovement.self, this.damage, false, this);
						// A full-size orb survives the hit and waits 10 frames; a smaller orb is
						// destroyed.
						if (this.fullSize)
						{
							this.damageCooldown = 10;
						}
						else
						{
							self.destroy();
						}

						this.level.effects.CreateExplosionCentered(pos, (NonNull<SpriteList>)self.Layer, null, null, true);
					}
				}
			}
			if (flashingDelay > 0)
			{
				flashingDelay--;
			}
			self.TexRenderer.SetUseEffect(flashingDelay > 0);
		}

		private BaseEnemyMovement CheckEnemyCollision()
		{
			FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(self.collisionRect);
			foreach (Sprite sprite in closeSprites)
			{
				if (sprite.CollidesWith(self))
				{
					// Returns the animator of the first colliding sprite, which is null when that
					// sprite has no BaseEnemyMovement.
					return sprite.GetAnimator<BaseEnemyMovement>();
				}
			}
			return null;
		}
	}
}
