/*
 * Base animator for simple projectiles. Each update it finds overlapping visible enemies and hands
 * them a lazily created BulletMovement through IShootable.bulletDamage. It then reacts to the
 * target's BulletCollisionType by reflecting, destroying the sprite, or destroying it with an
 * effect. After that it checks walls and the view, and calls the overridable CreateDestroyEffect
 * when the sprite is marked for deletion while WillCreateEffect holds. Subclasses tune behaviour
 * through the ignore flags, damage fields, canReflect and indestructable, and override the two
 * effect hooks.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.BulletMovements
{
	public class LightweightBullet : SpriteAnimator
	{
		public LightweightBullet(Level level, TextureSprite self) : base(level, self)
		{
		}

		public bool IsGeddyBullet
		{
			get
			{
				return this.fireDamage == 0;
			}
		}

		/// <summary>
		/// Creates the companion on first use and syncs its angle to the sprite's, so damage code
		/// sees the current heading.
		/// </summary>
		public BulletMovement AsBulletMovement
		{
			get
			{
				if (this.bulletMove == null)
				{
					this.bulletMove = this.CreateBullet();
				}
				this.bulletMove.Angle = this.self.angle;
				return this.bulletMove;
			}
		}

		public override void Update(Sprite parent)
		{
			if (!this.active)
			{
				return;
			}
			if (!this.self.ShouldDelete())
			{
				// Once reflected, this bullet no longer hits enemies.
				if (!this.ignoreEnemies && !this.reflected)
				{
					List<TextureSprite> list = this.CheckCollisionWithEnemy();
					if (list.Count > 0)
					{
						foreach (TextureSprite t in list)
						{
							foreach (SpriteAnimator spriteAnimator in t.SpriteAnimators)
							{
								IShootable shootable = spriteAnimator as IShootable;
								if (shootable != null)
								{
									if (this.bulletMove == null)
									{
										this.bulletMove = this.CreateBullet();
									}
									this.bulletMove.Angle = this.self.angle;
									// Passes this.damage as is, without the hero attack bonus that
									// BulletMovement adds in its own Update.
									shootable.bulletDamage(this.bulletMove, t, this.damage, false, this);
									switch (shootable.bulletCollision)
									{
									case BulletCollisionType.Reflect:
									{
										// Turns the companion back by pi plus a random offset
										// within ±45 degrees, once and only if it does not pierce.
										// A heading of 0 leaves at 135 to 225 degrees.
										if (!this.bulletMove.reflected && !this.bulletMove.pierce)
										{
											this.bulletMove.Angle += (float)(GamedevUtility.Rad.Pi + GamedevUtility.Rad.Between(GamedevUtility.Rad.FromDeg(-45f), GamedevUtility.Rad.FromDeg(45f)));
											this.bulletMove.self.angle = this.bulletMove.Angle;
											this.bulletMove.reflected = true;
										}
										// Only with canReflect does this bullet itself stop
										// hitting enemies and show a reflect effect.
										if (this.canReflect)
										{
											this.reflected = true;
											this.CreateReflectEffect(t);
											this.WillCreateEffect = false;
										}
										break;
									}
									case BulletCollisionType.Destroy:
									{
										this.bulletMove.Angle = this.self.angle;
										// With noEffect, which is the default, a plain Destroy
										// response suppresses the destroy effect.
										if (this.noEffect)
										{
											this.WillCreateEffect = false;
										}
										// Indestructible bullets keep flying after damaging.
										if (!this.indestructable)
										{
											this.self.destroy();
										}
										// Vampirism heals 5 on each destroying hit.
										if (this.level.heroMove.vampirism)
										{
											this.level.CurrentPlayerInfo.currentHealth += 5;
										}
										break;
									}
									case BulletCollisionType.DestroyWithEffect:
									{
										this.bulletMove.Angle = this.self.angle;
										this.WillCreateEffect = true;
										if (!this.indestructable)
										{
											this.self.destroy();
										}
										if (this.level.heroMove.vampirism)
										{
											this.level.CurrentPlayerInfo.currentHealth += 5;
										}
										break;
									}
									}
									// Stops checking this target's remaining animators once the
									// sprite is deleted; the loop over other targets continues.
									if (this.self.ShouldDelete())
									{
										break;
									}
								}
							}
						}
					}
				}
				if (!this.ignoreWalls && this.CheckCollisionWalls())
				{
					this.self.destroy();
				}
				if (!this.ignoreView && !parent.IsInsideView(this.level))
				{
					this.WillCreateEffect = false;
					this.self.destroy();
				}
			}
			if (this.self.ShouldDelete() && this.WillCreateEffect)
			{
				this.CreateDestroyEffect();
			}
		}

		/// <summary>
		/// Entry point for reflecting from outside. It applies the same turn as the Reflect
		/// response, but the canReflect effects run only when the companion was actually turned,
		/// and both this and the companion spawn reflect effects.
		/// </summary>
		public void Reflect(TextureSprite reflecter)
		{
			this.AsBulletMovement.Angle = this.self.angle;
			if (!this.bulletMove.reflected && !this.bulletMove.pierce)
			{
				this.bulletMove.Angle += (float)(GamedevUtility.Rad.Pi + GamedevUtility.Rad.Between(GamedevUtility.Rad.FromDeg(-45f), GamedevUtility.Rad.FromDeg(45f)));
				this.bulletMove.self.angle = this.bulletMove.Angle;
				this.bulletMove.reflected = true;
				if (this.canReflect)
				{
					this.reflected = true;
					this.CreateReflectEffect(reflecter);
					this.AsBulletMovement.CreateReflectEffect(reflecter);
					this.WillCreateEffect = false;
				}
			}
		}

		public virtual void CreateDestroyEffect()
		{
		}

		/// <summary>
		/// Collects the visible enemies whose collision rectangles overlap this sprite's, each cast
		/// to TextureSprite.
		/// </summary>
		public List<TextureSprite> CheckCollisionWithEnemy()
		{
			List<TextureSprite> list = new List<TextureSprite>();
			FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(this.self.collisionRect);
			for (int i = 0; i < closeSprites.Count; i++)
			{
				Sprite sprite = closeSprites[i];
				if (sprite.Visible && this.self.collisionRect.Intersects(sprite.collisionRect))
				{
					list.Add(sprite as TextureSprite);
				}
			}
			return list;
		}

		public bool CheckCollisionWalls()
		{
			return this.level.collisions != null && this.level.col.IsObstacleTile(this.self.X, this.self.Y, this.level.collisions);
		}

		/// <summary>
		/// The companion copies this bullet's damage split; with no life limit and zero speed it
		/// never moves on its own.
		/// </summary>
		protected BulletMovement CreateBullet()
		{
			return new BulletMovement(this.level, this.self, BulletType.None)
			{
				powerValue = this.damage,
				fireDamage = this.fireDamage,
				explosiveDamage = this.explosiveDamage
			};
		}

		public virtual void CreateReflectEffect(TextureSprite textureSprite)
		{
		}

		public int damage = 1;

		public bool noEffect = true;

		public bool WillCreateEffect = true;

		public int stopTimer;

		public bool ignoreWalls;

		public bool ignoreEnemies;

		public bool ignoreView;

		protected bool reflected;

		/// <summary>
		/// Lets an enemy's Reflect response mark this bullet reflected and spawn the reflect
		/// effect.
		/// </summary>
		protected bool canReflect;

		/// <summary>
		/// When set, destroying collision responses leave the sprite alive.
		/// </summary>
		protected bool indestructable;

		public int fireDamage;

		public int explosiveDamage;

		protected BulletMovement bulletMove;
	}
}
