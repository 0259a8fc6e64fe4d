/*
 * Runs a dagger thrown at the hero, from flight to impact, bounce, sticking and webbing. In flight
 * it hurts the hero on overlap, or uses an inactive gravity animator only to record wall contacts
 * from CheckAllSides, and either bounces off or sticks. The flying and bouncing branches then
 * remove the dagger off view and move it by its velocity. Twig swish or web actions catch an
 * airborne dagger and drop it spinning. Bullets have no effect.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Steamworks;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ThrownDagger : BaseEnemyMovement
	{
		private Vector2 pos;
		private Vector2 velocity;
		private Gravity grav;
		private bool collided;
		private int dissapearTimer;
		private bool isWebbed;
		private float rotateSpeed;
		public bool stickToWall;

		public ThrownDagger(Level level, TextureSprite self, float angle, float speed = 16f) : base(level, self)
		{
			this.pos = self.Position.AsVector2();
			// Spawns 24 units ahead of the thrower along the throw angle.
			this.pos.MoveInDirection(24f, angle);
			self.SetPosition(this.pos);
			self.angle = angle;
			PlatformMovement mover = level.heroMove;
			// When the hero is off the ground for its gravity direction, the aim tilts by 10
			// degrees. Which way it tilts depends on the gravity sign and whether the sprite is
			// flipped vertically. Only the velocity uses the tilted angle, since the sprite angle
			// was set before.
			if (self.flipped == SpriteEffects.FlipVertically)
			{
				if (mover.gravity.force > 0f && !mover.gravity.collision[3])
				{
					angle -= 10.ToRadians();
				}
				if (mover.gravity.force < 0f && !mover.gravity.collision[1])
				{
					angle += 10.ToRadians();
				}
			}
			else
			{
				if (mover.gravity.force > 0f && !mover.gravity.collision[3])
				{
					angle += 10.ToRadians();
				}
				if (mover.gravity.force < 0f && !mover.gravity.collision[1])
				{
					angle -= 10.ToRadians();
				}
			}
			this.velocity.MoveInDirection(speed, angle);
			self.SetCollisionDefinition(-8, -8, 16, 16);
			self.setOriginMiddle();
			this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
			// Gravity stays inactive and serves only as the collision state that CheckAllSides
			// fills in.
			this.grav.active = false;
			self.AddAnimator(this.grav);
			this.bulletCollision = BulletCollisionType.Nothing;
			self.spriteID = "dagger" + GameInfo.UniqueSpriteId;
			level.AddToEnemyList(self);
			// Zero enemyDamage means contact damage only comes from the explicit hero overlap
			// check in Update.
			this.enemyDamage = 0;
		}


		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (this.isWebbed)
			{
				// A webbed dagger's fall speed approaches 12 in steps of 0.3 while it spins. It is
				// destroyed 64 pixels below the view.
				this.velocity.Y = this.velocity.Y.StepTowards(0.3f, 12f);
				this.pos += this.velocity;
				self.angle += this.rotateSpeed;
				self.SetPosition(this.pos);
				this.pos += this.velocity;
				self.SetPosition(this.pos);
				if (this.pos.Y > level.cam.ViewRect.Bottom + 64)
				{
					self.destroy();
				}
				return;
			}
			if (this.collided)
			{
				if (!this.stickToWall)
				{
					// A bounced dagger spins 10 degrees a frame, blinks every 5 ticks and falls up
					// to speed 6.
					self.angle += 10.ToRadians();
					if (level.ticks % 5U == 0U)
					{
						self.Visible = !self.Visible;
					}
					if (this.velocity.Y < 6f)
					{
						this.velocity.Y += 0.2f;
					}
				}
				else
				{
					this.dissapearTimer--;
					// A stuck dagger blinks during its last 60 of 180 frames, then is destroyed.
					if (this.dissapearTimer <= 60 && level.ticks % 5U == 0U)
					{
						self.Visible = !self.Visible;
					}
					if (this.dissapearTimer <= 0)
					{
						self.destroy();
					}
				}
			}
			else if (self.collisionRect.Intersects(level.hero.collisionRect))
			{
				// The hero takes 20 damage and the dagger is removed at once.
				level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
				self.destroy();
			}
			else
			{
				level.col.CheckAllSides(self, this.grav, null);
				// Indices 0 and 2 are side walls and reverse a quarter of the horizontal speed.
				// Index 3 is the floor and kicks the dagger up by 4 to 6. Index 1 is the ceiling
				// and pushes it down.
				if (this.grav.collision[0] || this.grav.collision[2])
				{
					this.collided = true;
					this.CollideWithWall(-this.velocity.X / 4f, -(float)(2 + 2.Randomize()));
				}
				else if (this.grav.collision[3])
				{
					this.collided = true;
					this.CollideWithWall(this.velocity.X / 4f, -(float)(4 + 2.Randomize()));
				}
				else if (this.grav.collision[1])
				{
					this.collided = true;
					this.CollideWithWall(this.velocity.X / 4f, 4 + 2.Randomize());
				}
			}
			if (!self.IsInsideView(level))
			{
				self.destroy();
			}
			this.pos += this.velocity;
			self.SetPosition(this.pos);
		}

		/// <summary>
		/// With stickToWall the dagger stops and starts a 180-frame timer. Otherwise it takes the
		/// given bounce velocity. Both paths play a sound and leave a fading dust mark.
		/// </summary>
		private void CollideWithWall(float velocityX, float velocityY)
		{
			if (this.stickToWall)
			{
				this.velocity = Vector2.Zero;
				this.dissapearTimer = 180;
				AudioManager.PlaySound("ThrownDaggerStickToWall", "hitWood");
				TextureSprite mark = TextureSprite.CreateSprite(level, "sprLandingDust_79x50_strip8", 79, 50, self.X, self.Y, level.spriteLayer, true);
				mark.setOriginMiddle();
				mark.angle = self.angle - 90f;
				mark.AddAnimator(new LightweightAnimator(level, mark, 8, 0.12f, true, false));
				mark.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.015f, mark));
				return;
			}
			this.velocity.X = velocityX;
			this.velocity.Y = velocityY;
			AudioManager.PlaySound("ThrownDaggerCollideWithWall", "knifeHit");
			TextureSprite sprite = TextureSprite.CreateSprite(level, "sprLandingDust_79x50_strip8", 79, 50, self.X, self.Y, level.spriteLayer, true);
			sprite.setOriginMiddle();
			sprite.angle = self.angle - 90f;
			sprite.Alpha = 0.75f;
			sprite.AddAnimator(new LightweightAnimator(level, sprite, 8, 0.12f, true, false));
			sprite.AddAnimator(new FadeOutAndDestroy(this._spriteHandler, 0.015f, sprite));
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			// Both twig actions only catch a dagger still in flight. Swish throws it harder (X 1
			// plus up to 3, Y up 4 plus up to 2) than web (X 1 plus up to 1, Y up 3 plus up to 1).
			// Each picks a random side and a 9 degree per frame spin.
			if (action == "twigSwish" && !this.isWebbed && !this.collided)
			{
				this.isWebbed = true;
				this.enemyDamage = 0;
				this.grav.active = false;
				AudioManager.PlaySound("DaggerWebbed", "hitWall1");
				this.SetShakeAmount(3f, 3f, true);
				CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, null, 99999, -1f);
				level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
				this.velocity.X = 1f + 3f.Randomize();
				if (100.Randomize() < 50)
				{
					this.velocity.X = -this.velocity.X;
				}
				this.rotateSpeed = Geometry.Rad(9f);
				if (100.Randomize() < 50)
				{
					this.rotateSpeed = -Geometry.Rad(9f);
				}
				this.velocity.Y = -(4f + 2f.Randomize());
				return true;
			}
			if (action == "twigWeb" && !this.isWebbed && !this.collided)
			{
				this.isWebbed = true;
				this.grav.active = false;
				this.enemyDamage = 0;
				AudioManager.PlaySound("DaggerWebbed", "hitWall1");
				this.SetShakeAmount(3f, 3f, true);
				CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, null, 99999, -1f);
				level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
				this.velocity.X = 1f + 1f.Randomize();
				if (100.Randomize() < 50)
				{
					this.velocity.X = -this.velocity.X;
				}
				this.velocity.Y = -(3f + 1f.Randomize());
				this.rotateSpeed = Geometry.Rad(9f);
				if (100.Randomize() < 50)
				{
					this.rotateSpeed = -Geometry.Rad(9f);
				}
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}
    }
}
