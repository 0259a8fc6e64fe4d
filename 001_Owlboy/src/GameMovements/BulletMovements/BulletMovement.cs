/*
 * Drives a projectile sprite each frame. It moves the sprite along an angle at a speed that can
 * ramp up, then checks nearby enemies, spore-plant NPCs, the hero, wall tiles, the view and a
 * distance budget, and removes the bullet on a hit. Enemy hits go through IShootable.bulletDamage
 * on the target's animators, and GetDamage drops the damage kinds an enemy resists. Every removal
 * path goes one of two ways, chosen by DoActualDestroy: set Destroyed, or destroy the parent
 * sprite. Reset refills the distance budget, speed ramp and effect flag so the same instance can
 * fly again.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.BulletMovements
{
	public class BulletMovement : SpriteAnimator
	{
		/// <summary>
		/// Copies the sprite's start position into the double x/y so Move can accumulate fractional
		/// steps. realSpeedValue starts at 0, so a ramping bullet accelerates from rest.
		/// </summary>
		public BulletMovement(Level level, SortedList<string, Sprite> enemList, int lifeSpan, int damage, float speed, float angle, Sprite bullet, Tile[,] collisionMap) : base(level, bullet as TextureSprite)
		{
			this.enemyList = enemList;
			this.lifeCounter = lifeSpan;
			this.lifeSpan = lifeSpan;
			// A negative life span turns off the distance limit; zero or more keeps it on.
			this.doDestroy = (lifeSpan >= 0);
			this.acceleration = 1f;
			this.realSpeedValue = 0f;
			this.IgnoreEnemyReflection = false;
			this.powerValue = damage;
			this.speedValue = speed;
			this.movementAngle = angle;
			this.active = true;
			this.x = bullet.X;
			this.y = bullet.Y;
			this.Hero = level.hero;
			this.DestroyedByHero = true;
			this.self.UpdateOffscreen = true;
		}

		/// <summary>
		/// Takes the level from the sprite handler.
		/// </summary>
		public BulletMovement(SpriteHandler sprHandler, SortedList<string, Sprite> enemList, int lifeSpan, int damage, float speed, float angle, Sprite bullet, Tile[,] collisionMap) : this(sprHandler.level, enemList, lifeSpan, damage, speed, angle, bullet, collisionMap)
		{
		}

		/// <summary>
		/// Builds an inert bullet with a negative life span (no distance limit) and zero damage,
		/// speed and angle. Move does nothing until Speed is set above 0.
		/// </summary>
		public BulletMovement(Level level, TextureSprite self, BulletType bulletType = BulletType.None) : this(level, self, -1, 0, 0f, 0f)
		{
			this.bulletType = bulletType;
		}

		/// <summary>
		/// Uses the level's own enemy list and collision tiles.
		/// </summary>
		public BulletMovement(Level level, TextureSprite self, int lifeSpan, int damage, float speed, float angle) : this(level, level.enemyList, lifeSpan, damage, speed, angle, self, level.collisions)
		{
		}

		public void SetPixelColorList(List<Color> pixelColorList)
		{
			this.pixelColorList = pixelColorList;
		}

		/// <summary>
		/// Sets the fraction of the target speed added per update while ramping. For example, 0.25
		/// reaches full speed in four updates.
		/// </summary>
		public float Acceleration
		{
			set
			{
				this.acceleration = value;
			}
		}

		/// <summary>
		/// Setting a negative value also turns the distance limit off.
		/// </summary>
		public float LifeSpan
		{
			set
			{
				this.lifeSpan = value;
				this.doDestroy = (this.lifeSpan >= 0.0);
			}
		}

		public float Angle
		{
			get
			{
				return this.movementAngle;
			}
			set
			{
				this.movementAngle = value;
			}
		}

		public BulletType GetBulletType
		{
			get
			{
				return this.bulletType;
			}
		}

		public float Speed
		{
			get
			{
				return this.speedValue;
			}
			set
			{
				this.speedValue = value;
			}
		}

		public bool IgnoreNPCs { get; set; }

		/// <summary>
		/// Restores per-flight state: refills the distance budget from lifeSpan, drops speed to 0
		/// so it ramps again, and clears createdEffect so particles can be spawned again. Angle,
		/// reflected and position are left untouched.
		/// </summary>
		public void Reset(TextureSprite bullet)
		{
			this.realSpeedValue = 0f;
			this.destroyNextUpdate = false;
			this.lifeCounter = this.lifeSpan;
			this.Destroyed = false;
			this.createdEffect = false;
			bullet.Visible = true;
		}

		/// <summary>
		/// Turns the bullet roughly back by adding pi minus a random offset within ±0.2 rad. A
		/// bullet heading at 0 rad leaves at about 2.94 to 3.34 rad. Setting reflected stops
		/// further enemy hits in Update.
		/// </summary>
		public void Reflect(TextureSprite reflecter)
		{
			this.reflected = true;
			this.CreateReflectEffect(reflecter);
			this.Angle += MathHelper.Pi - (float)GamedevUtility.Rad.Between(-0.2f, 0.2f);
			this.reflected = true;
			this.self.angle = this.Angle;
		}

		/// <summary>
		/// Spawns a reflect flash at the bullet's centre, flipped according to which side the
		/// reflecting sprite is on. It clears willCreateEffect, so no impact particles follow.
		/// </summary>
		public virtual void CreateReflectEffect(TextureSprite other)
		{
			TextureSprite textureSprite = EffectCreator.CreateSpriteAnimationEffect(this.level, "Bullets\\sprReflect_36x52_strip4", this.self.CenterX, this.self.CenterY, 0.06f, this.level.spriteLayer, 0f, false, 0f, true, false);
			textureSprite.setOriginMiddle();
			textureSprite.flipped = ((other.X > this.self.X) ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
			textureSprite.zOrder = 10000000;
			this.willCreateEffect = false;
		}

		public bool DestroyedByHero { get; set; }

		/// <summary>
		/// First finishes a removal deferred by a hero hit. Then, once DelaySeconds have passed
		/// since StartSeconds, it moves and runs the checks in this order: enemies, NPCs, hero,
		/// walls, view, distance.
		/// </summary>
		public override void Update(Sprite parent)
		{
			TextureSprite textureSprite = parent as TextureSprite;
			if (textureSprite != null && this.active)
			{
				// This flag was set by a hero hit on an earlier update and is handled before any
				// movement.
				if (this.destroyNextUpdate)
				{
					if (!this.DoActualDestroy)
					{
						this.Destroyed = true;
					}
					else
					{
						parent.destroy();
					}
				}
				// Until the delay has run out, the bullet neither moves nor collides.
				if (this._spriteHandler.CurrentElapsedTime - this.StartSeconds >= (double)this.DelaySeconds)
				{
					this.Move(textureSprite);
					// Reflected bullets, already destroyed ones and those told to ignore enemies
					// skip the enemy pass.
					if (!this.ignoreEnemy && this.enemyList != null && !this.Destroyed && !this.reflected)
					{
						FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(parent.collisionRect);
						for (int i = 0; i < closeSprites.Count; i++)
						{
							Sprite sprite = closeSprites[i];
							if (sprite.Visible && sprite != parent && sprite != this.spriteToIgnore && parent.collisionRect.Intersects(sprite.collisionRect))
							{
								for (int j = 0; j < sprite.SpriteAnimators.Count; j++)
								{
									IShootable shootable = sprite.SpriteAnimators[j] as IShootable;
									if (shootable != null)
									{
										// The damage passed is the bullet's power plus the hero's
										// currentAttack.
										shootable.bulletDamage(this, sprite, this.powerValue + this.level.heroMove.currentAttack, this.IgnoreEnemyReflection, null);
										// Only a DestroyWithEffect response ends the bullet here;
										// other responses leave it flying and checking further
										// sprites.
										if (shootable.bulletCollision == BulletCollisionType.DestroyWithEffect)
										{
											foreach (SpriteAnimator spriteAnimator in textureSprite.SpriteAnimators)
											{
												Movements.BulletAnimation bulletAnimation = spriteAnimator as Movements.BulletAnimation;
												if (bulletAnimation != null)
												{
													bulletAnimation.DestroyAnimation(textureSprite);
													bulletAnimation.PlayImpactSound();
												}
											}
											// Piercing bullets play the impact animation and sound
											// but keep going.
											if (!this.pierce)
											{
												if (!this.DoActualDestroy)
												{
													this.Destroyed = true;
												}
												else
												{
													parent.destroy();
												}
											}
										}
									}
								}
							}
						}
					}
					// Hitting a spore plant, real or dud, disables it and then ends the bullet the
					// same way as an enemy impact.
					if (!this.IgnoreNPCs && this.level.npcList != null && !this.Destroyed)
					{
						FastClearList<Sprite> closeNpcs = this.level.npcSearcher.GetCloseSprites(parent.collisionRect);
						for (int k = 0; k < closeNpcs.Count; k++)
						{
							Sprite npc = closeNpcs[k];
							if (npc.Visible && parent.collisionRect.Intersects(npc.collisionRect))
							{
								foreach (SpriteAnimator npcAnimator in npc.SpriteAnimators)
								{
									bool hitSporePlant = false;
									Movements.SporePlantMovement2 sporePlantMovement = npcAnimator as Movements.SporePlantMovement2;
									if (sporePlantMovement != null)
									{
										sporePlantMovement.Disable();
										hitSporePlant = true;
									}
									else
									{
										Movements.SporePlantDudMovement sporePlantDudMovement = npcAnimator as Movements.SporePlantDudMovement;
										if (sporePlantDudMovement != null)
										{
											sporePlantDudMovement.Disable();
											hitSporePlant = true;
										}
									}
									if (hitSporePlant)
									{
										foreach (SpriteAnimator spriteAnimator in textureSprite.SpriteAnimators)
										{
											Movements.BulletAnimation bulletAnimation = spriteAnimator as Movements.BulletAnimation;
											if (bulletAnimation != null)
											{
												bulletAnimation.DestroyAnimation(textureSprite);
												bulletAnimation.PlayImpactSound();
											}
										}
										if (!this.pierce)
										{
											if (!this.DoActualDestroy)
											{
												this.Destroyed = true;
											}
											else
											{
												parent.destroy();
											}
										}
									}
								}
							}
						}
					}
					// On hero contact with reflectProjectiles, the bullet turns 90 degrees once
					// and ricochets. Otherwise, if DestroyedByHero is set, it is removed at the
					// start of the next update.
					if (this.HurtHero && this.Hero.collisionRect.Intersects(parent.collisionRect))
					{
						if (this.level.heroMove.reflectProjectiles)
						{
							if (!this.reflected)
							{
								this.Angle += MathHelper.PiOver2;
								this.reflected = true;
								textureSprite.angle = this.Angle;
								AudioManager.PlaySound("bulletRicochet", "ricochet");
							}
						}
						else if (this.DestroyedByHero)
						{
							this.destroyNextUpdate = true;
						}
					}
					// The wall test uses only the sprite's X/Y point, not its collision rectangle.
					// Wall hits play the destroy animation but no impact sound.
					if (this.level.collisions != null && !this.ignoreCollisionWithWalls && this.level.col.IsObstacleTile(textureSprite.X, textureSprite.Y, this.level.collisions))
					{
						foreach (SpriteAnimator spriteAnimator in textureSprite.SpriteAnimators)
						{
							Movements.BulletAnimation bulletAnimation = spriteAnimator as Movements.BulletAnimation;
							if (bulletAnimation != null)
							{
								bulletAnimation.DestroyAnimation(textureSprite);
							}
						}
						if (!this.DoActualDestroy)
						{
							this.Destroyed = true;
						}
						else
						{
							parent.destroy();
						}
					}
					// Leaving the view removes the bullet without particles.
					if (this.destroyWhenOutsideView && !parent.IsInsideView(this.level))
					{
						this.willCreateEffect = false;
						if (!this.DoActualDestroy)
						{
							this.Destroyed = true;
						}
						else
						{
							parent.destroy();
						}
					}
					if (this.doDestroy)
					{
						// Life is spent as distance travelled, not as time.
						this.lifeCounter -= this.realSpeedValue;
						// For example, life 100 at speed 10 lasts 11 moves: after ten the counter
						// is exactly 0, which is not below zero.
						if (this.lifeCounter < 0.0)
						{
							if (!this.DoActualDestroy)
							{
								this.Destroyed = true;
							}
							else
							{
								parent.destroy();
							}
						}
					}
				}
				// Sits outside the delay block so a bullet removed by any path gets its particles
				// once; createdEffect blocks repeats until Reset. It also clears reflected.
				if ((this.Destroyed || parent.ShouldDelete()) && (this.willCreateEffect && !this.createdEffect))
				{
					this.reflected = false;
					this.createdEffect = true;
					this.CreateBulletParticles(textureSprite);
				}
			}
		}

		/// <summary>
		/// Keeps the position as doubles so sub-pixel steps add up; the sprite gets only the
		/// truncated values. If something else moved the sprite, its position replaces the stored
		/// one before stepping.
		/// </summary>
		public void Move(TextureSprite p)
		{
			if (this.speedValue > 0f)
			{
				// Ramps realSpeedValue up by acceleration times speed each update, clamped to
				// speed. For example, speed 8 and acceleration 0.3 give 2.4, 4.8, 7.2, then 8.
				if (this.speedUpBullet)
				{
					if (this.realSpeedValue < this.speedValue)
					{
						this.realSpeedValue += this.acceleration * this.speedValue;
						if (this.realSpeedValue > this.speedValue)
						{
							this.realSpeedValue = this.speedValue;
						}
					}
				}
				else
				{
					this.realSpeedValue = this.speedValue;
				}
				// Compares against the truncated stored coordinates, because only those were
				// written to the sprite.
				if (p.X != (int)this.x || p.Y != (int)this.y)
				{
					this.x = p.X;
					this.y = p.Y;
				}
				// Polar step: angle 0 moves right, and positive angles move down in XNA's y-down
				// screen space.
				this.x += this.realSpeedValue * Math.Cos(this.movementAngle);
				this.y += this.realSpeedValue * Math.Sin(this.movementAngle);
				p.X = (int)this.x;
				p.Y = (int)this.y;
			}
		}

		/// <summary>
		/// Does nothing when bulletEffectName is empty. Otherwise it builds a one-shot animated
		/// sprite at a random offset and flip around the bullet, which destroys itself after its
		/// animation, and then hides the bullet.
		/// </summary>
		public void CreateBulletParticles(TextureSprite p)
		{
			if (this.bulletEffectName != "")
			{
				TextureSprite textureSprite = new TextureSprite(this._spriteHandler, this.bulletEffectName, this.bulletEffectWidth, this.bulletEffectHeight);
				// The steambomb explosion is centred and fades out; other effects use a bottom
				// origin.
				if (this.bulletEffectName == "steambomb-explode")
				{
					textureSprite.setOriginMiddle();
					textureSprite.AddAnimator(new Movements.FadeOutAndDestroy(this._spriteHandler, 0.05f, textureSprite));
				}
				else
				{
					textureSprite.setOriginBottom();
				}
				textureSprite.SpriteRenderer.loadTexture();
				TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(this._spriteHandler, 1);
				textureSpriteAnimator.active = true;
				textureSpriteAnimator.setAnimationDetails(0, this.bulletEffectFrames, 0, 0, 0.06f - Utility.Randomize(0.02f), -1, "", 0, null);
				textureSprite.AddAnimator(textureSpriteAnimator);
				textureSprite.zOrder = int.MaxValue;
				textureSprite.AddAnimator(new Movements.DestroyAfterAnimation(this._spriteHandler, textureSpriteAnimator));
				// The effect is rotated a quarter turn back from the bullet's angle.
				textureSprite.angle = p.angle - MathHelper.ToRadians(90f);
				this.level.spriteLayer.AddSprite(textureSprite);
				textureSprite.X = p.X + (12 - Utility.Randomize(24));
				textureSprite.Y = p.Y + (12 - Utility.Randomize(24));
				textureSprite.IsFlipped = (Utility.Round(Utility.Randomize(1)) == 0);
				p.Visible = false;
			}
		}

		/// <summary>
		/// Adds up the damage kinds the resistance does not block. For example, power 3, fire 2 and
		/// explosive 0 against Physical gives 2. A resistance value not listed here throws.
		/// </summary>
		public int GetDamage(DamageResistance type)
		{
			switch (type)
			{
			case DamageResistance.None:
				return this.powerValue + this.fireDamage + this.explosiveDamage;
			case DamageResistance.Physical:
				return this.fireDamage + this.explosiveDamage;
			case DamageResistance.PhysicalAndFire:
				return this.explosiveDamage;
			case DamageResistance.Fire:
				return this.powerValue + this.explosiveDamage;
			case DamageResistance.FireAndExplosive:
				return this.powerValue;
			case DamageResistance.PhysicalFireAndExplosive:
				return 0;
			case DamageResistance.PhysicalAndExplosive:
				return this.fireDamage;
			}
			throw new Exception("Specify a damage type for this enemy.");
		}

		public int GetDamage(BaseEnemyMovement enemy)
		{
			return this.GetDamage(enemy.DamageResistance);
		}

		public int waterDamage;

		public int fireDamage;

		public int explosiveDamage;

		public int powerValue;

		/// <summary>
		/// When set, impacts on enemies and spore plants play their effect but do not remove the
		/// bullet.
		/// </summary>
		public bool pierce;

		public bool isTurretBullet;

		public bool breakable;

		public bool HurtHero;

		public bool IgnoreEnemyReflection;

		/// <summary>
		/// Soft removal flag, used when DoActualDestroy is false; it also stops the enemy and NPC
		/// checks.
		/// </summary>
		public bool Destroyed;

		/// <summary>
		/// Chooses between setting Destroyed and calling parent.destroy() on every removal path.
		/// </summary>
		public bool DoActualDestroy;

		/// <summary>
		/// Set by Reflect or a hero ricochet. It blocks enemy hits and further ricochets, and is
		/// cleared when the particles are created.
		/// </summary>
		public bool reflected;

		/// <summary>
		/// Must be true for CreateBulletParticles to run on removal; reflecting and leaving the
		/// view clear it.
		/// </summary>
		public bool willCreateEffect;

		public bool pirateTurretBullet;

		public bool ignoreEnemy;

		public bool ignoreCollisionWithWalls;

		public bool destroyWhenOutsideView;

		public TextureSprite spriteToIgnore;

		public bool heroBullet;

		private float speedValue;

		private float movementAngle;

		private bool outsideView;

		public Sprite Hero;

		private SortedList<string, Sprite> enemyList;

		/// <summary>
		/// True when lifeSpan is 0 or more; enables the distance budget.
		/// </summary>
		private bool doDestroy;

		private bool createdEffect;

		private float acceleration;

		/// <summary>
		/// The current ramped speed, which is also the distance taken off lifeCounter each update.
		/// </summary>
		private float realSpeedValue;

		private double lifeCounter;

		private double lifeSpan;

		public BulletType bulletType;

		protected double x;

		protected double y;

		/// <summary>
		/// Makes the next Update remove the bullet before it moves.
		/// </summary>
		protected bool destroyNextUpdate;

		public List<Color> pixelColorList;

		/// <summary>
		/// Names the impact effect sprite; an empty string turns particles off.
		/// </summary>
		public string bulletEffectName = "sprMechanicBulletEffect_41x40_strip18";

		public int bulletEffectWidth = 41;

		public int bulletEffectHeight = 40;

		public int bulletEffectFrames = 18;

		/// <summary>
		/// When false, Move uses full speed at once.
		/// </summary>
		public bool speedUpBullet = true;
	}
}
