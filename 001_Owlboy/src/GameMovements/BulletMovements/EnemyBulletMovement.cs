/*
 * Moves an enemy projectile by its own velocity each frame and destroys it with an optional impact
 * effect when it hits a wall or an interaction, or when it leaves the view. The constructor puts
 * the sprite on the level's enemy list and attaches a Gravity animator whose pull is zeroed; that
 * animator is used only for its side-by-side wall tests. Update adds velocity to pos, then waits
 * out CollisionCheckDelay before it runs any hit test. On a hit, Update calls
 * CreateCollisionEffect, which picks its sound and sprites from the value given to
 * SetCollisionEffect.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.BulletMovements
{
	public class EnemyBulletMovement : BaseEnemyMovement, IEnemyBullet, IResettable
	{
		private readonly BulletMovement bullet;

		public Vector2 velocity;

		public Vector2 pos;

		protected Gravity grav;

		private List<Color> colorList;

		/// <summary>
		/// While this is positive, Update lowers it by one per frame and skips every hit test, but
		/// the bullet still moves.
		/// </summary>
		public int CollisionCheckDelay;

		private BulletCollisionEffect collisionEffect;

		public bool leaveTrail;

		public bool DestroyOutsideView;

		public bool CanBeReflectedByHero;

		public EnemyBulletMovement(Level level, TextureSprite self, float speed, float angle, int damage, List<Color> colorList = null) : base(level, self)
		{
			base.enemyDamage = damage;
			// Position is kept as a float vector because the sprite's X and Y are ints; adding a
			// velocity such as 0.3 straight to the sprite would be lost each frame.
			this.pos = new Vector2(self.X, self.Y);
			this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
			this.grav.PullDelay = 0f;
			this.grav.MaxPull = 0f;
			self.AddAnimator(this.grav);
			this.colorList = colorList;
			self.UpdateOffscreen = true;
			// With a speed of 0, velocity stays zero, so Update never moves the bullet and
			// self.angle is left unchanged.
			if (speed != 0f)
			{
				// For example, speed 4 at angle 0 gives a velocity of (4, 0), which is 4 pixels to
				// the right per frame.
				this.velocity = new Vector2(speed * Geometry.Cos(angle), speed * Geometry.Sin(angle));
				self.angle = angle;
			}
			// An id the caller set beforehand is kept; otherwise a new id is made from "Bullet"
			// plus a unique number.
			self.spriteID = (self.spriteID ?? ("Bullet" + GameInfo.UniqueSpriteId));
			level.AddToEnemyList(self);
			this.KnockOutHero = true;
			this.collisionEffect = BulletCollisionEffect.None;
			this.bulletCollision = BulletCollisionType.Nothing;
			bullet = new BulletMovement(level, self, BulletType.None);
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
		}

		public void SetCollisionEffect(BulletCollisionEffect effect)
		{
			this.collisionEffect = effect;
		}

		public void SetVelocity(float speed, float angle)
		{
			this.velocity = new Vector2(speed * (float)Math.Cos((double)angle), speed * (float)Math.Sin((double)angle));
			this.self.angle = angle;
		}

		/// <summary>
		/// Unlike SetVelocity, this sets only the velocity and leaves the sprite's drawn angle as
		/// it was.
		/// </summary>
		public void SetAngle(float speed, Rad angle)
		{
			this.velocity = Geometry.ToVector(speed, angle);
		}

		public Rad GetAngle()
		{
			return new Rad(Geometry.GetAngle(this.velocity));
		}

		public void Reflect()
		{
			// This flips the direction of travel but leaves self.angle, so the sprite keeps its
			// old facing.
			this.velocity = -this.velocity;
		}

		public virtual void Reset()
		{
			this.level.AddToNpcList(this.self);
		}

		public bool IgnoreWallCollisions
		{
			get;
			set;
		}

		public override void Update(Sprite parent)
		{
			if (this.velocity != Vector2.Zero)
			{
				this.pos += this.velocity;
				this.self.SetPosition(this.pos);
			}
			if (this.CollisionCheckDelay > 0)
			{
				this.CollisionCheckDelay--;
			}
			else
			{
				bool hit = false;
				if (!this.IgnoreWallCollisions)
				{
					// Only the sides the bullet moves toward are tested, using the floored
					// velocity: an X of 0.5 floors to 0 and tests neither side, while -0.5 floors
					// to -1 and tests the left.
					if (Utility.Floor(this.velocity.X) > 0)
					{
						hit |= this.grav.CheckRight(null);
					}
					else if (Utility.Floor(this.velocity.X) < 0)
					{
						hit |= this.grav.CheckLeft(null);
					}
					if (Utility.Floor(this.velocity.Y) > 0)
					{
						hit |= this.grav.CheckBottom(null);
					}
					else if (Utility.Floor(this.velocity.Y) < 0)
					{
						hit |= this.grav.CheckTop(null);
					}
				}
				hit |= this.CheckForInteractions();
				if (hit)
				{
					if (this.colorList != null)
					{
						// The particles are thrown back along the reverse of the bullet's facing.
						this.CreatePixelParticle(this.self.X, this.self.Y, this.self.angle + Utility.ToRadians(180), 35f, 8, 8, this.colorList);
					}
					this.CreateCollisionEffect();
					this.self.destroy();
				}
			}
			if (!this.self.IsInsideView(this.level))
			{
				// When this is false, the bullet keeps updating off screen, because
				// UpdateOffscreen is set in the constructor.
				if (this.DestroyOutsideView)
				{
					this.CreateCollisionEffect();
					this.self.destroy();
				}
			}
			else if (this.leaveTrail && this.colorList != null)
			{
				this.level.effects.CreatePixelParticleEffect(this.self.X, this.self.Y, 1, 0f, 0f, 0, this.colorList, 0f, 0f, 0f, 0.1f, 0f, 0, 2f, 0f);
			}
			base.Update(parent);
		}

		/// <summary>
		/// Subclasses override this hook; a true result is treated the same as a wall hit.
		/// </summary>
		protected virtual bool CheckForInteractions()
		{
			return false;
		}

		private void CreateCollisionEffect()
		{
			switch (this.collisionEffect)
			{
			case BulletCollisionEffect.Firebolt:
			{
				AudioManager.PlaySoundPitched("bulletImpact", "crush2", 0.25f + Utility.Randomize(0.2f), -8f, true);
				TextureSprite explosion = TextureSprite.CreateSprite(base.level, "Bullets\\fireBoltExplode_27x38_strip9", 27, 38, this.self.X, this.self.Y, this.self.Layer, true);
				explosion.AddAnimator(new LightweightAnimator(base.level, explosion, 9, 0.06f, true, true));
				explosion.setOriginMiddle();
				explosion.angle = this.self.angle;
				return;
			}
			case BulletCollisionEffect.Web:
			{
				AudioManager.PlaySound("bulletWebCollision", "strike5");
				int x = this.self.X;
				int y = this.self.Y;
				SpriteList layer = this.self.Layer;
				TextureSprite flair = TextureSprite.CreateSprite(base.level, "Effects\\flair_35x37_strip13", 35, 37, x, y, layer, true);
				flair.setOriginMiddle();
				flair.AddAnimator(new LightweightAnimator(base.level, flair, 13, 0.06f, true, false));
				flair.zOrder = 10000000;
				// The loop uses i from 1 to 5, so webPiece1 to webPiece5 are spawned, each pushed
				// outward with slowing speed and faded out.
				for (int i = 1; i < 6; i++)
				{
					TextureSprite webPiece = TextureSprite.CreateSprite(base.level, "Effects\\Webpieces\\webPiece" + i.ToString(), 4, 6, x, y, layer, true);
					webPiece.angle = this.self.angle + Utility.ToRadians(180) - Utility.ToRadians(70 + Utility.Randomize(140));
					webPiece.AddAnimator(new DecceleratedMovement(base.level, webPiece, 6f, webPiece.angle, 0.75f));
					webPiece.AddAnimator(new FadeOutAndDestroy(base.level, webPiece, 0.025f, 0, false));
				}
				return;
			}
			default:
				return;
			}
		}
	}
}
