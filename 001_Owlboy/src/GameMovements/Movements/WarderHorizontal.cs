/*
 * Horizontal ward enemy that slides left and right inside definedRectangles[0] while the hero is
 * within definedRectangles[1], crushing the hero against either end and firing bullets;
 * AegisBullet is the straight-moving projectile it fires. Its bursts, pauses, end reversals, hurt
 * delays and dying countdown use the same counters as the vertical Warder, on X instead of Y.
 * Update calls CreateBullet when the charge animation finishes, and each bullet gets an
 * AegisBullet movement bounded by the hero area rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class WarderHorizontal : BaseWard
	{
	/// <summary>
	/// Replaces the collision box with a 50 by 16 one offset by (-25, -8) and uses it as the only
	/// obstacle collision shape.
	/// </summary>
	public WarderHorizontal(Level level, TextureSprite self, string[] args) : base(level, self, args)
		{
		health = 1;
		posX = self.X;
		launchVelocity = Parse.AsFloat(args[ 2 ]);
		velocityX = launchVelocity;
		knockBackAmount = 0f;
		self.SetCollisionDefinition(-25, -8, 50, 16);
		self.ObstacleCollisionList = new[]
			{
			self.collisionDefinition
			};
		}

	private int moveTimer;
	private float posX;
	private float launchVelocity;
	private float velocityX;

	/// <summary>
	/// Lays the stem sideways. The caps, rotated 90 degrees, sit at the right and left edges of
	/// definedRectangles[0]. The middle, rotated 270 degrees, repeats across the width minus 24, so
	/// a width of 200 gives 176.
	/// </summary>
	protected override void CreateRopes(string layerName)
		{
		var layer = level.layerDictionary[ layerName ];
		var rectangle = self.definedRectangles[ 0 ];
		sprRopeTop = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemTop_22x16", 22, 16, rectangle.Right, self.Y, layer, true);
		sprRopeTop.origin = new Vector2(11f, 0f);
		sprRopeTop.angle = Utility.ToRadians(90);
		sprRopeBottom = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemBottom_22x16", 22, 16, rectangle.Left, self.Y, layer, true);
		sprRopeBottom.origin = new Vector2(12f, 16f);
		sprRopeBottom.angle = Utility.ToRadians(90);
		sprRopeMiddle = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemMid_32x64", 32, 64, rectangle.Left + 14, self.Y, layer, true);
		sprRopeMiddle.origin = new Vector2(16f, 0f);
		sprRopeMiddle.zOrder = -1000;
		sprRopeMiddle.TexRenderer.Repeat = true;
		sprRopeMiddle.angle = Utility.ToRadians(270);
		sprRopeMiddle.SetSourceRect(0, 0, 32, (rectangle.Width - 24));
		sprRopeMiddle.SetDestinationRectHeight(sprRopeMiddle.TexRenderer.SourceRect.Height);
		}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
		LightweightBullet newBullet = null)
		{
		// Only the spin attack does damage, and only once hurtDelay has run out. Every other
		// bullet gets hit frame 1 and is reflected, with no check on health or bullet type.
		if (bullet.bulletType == BulletType.HeroSpinAttack)
			{
			if (hurtDelay <= 0)
				{
				health--;
				if (health <= 0)
					{
					self.Animator.setAnimation(0);
					self.Animator.CurrentFrame = 2;
					self.Animator.active = false;
					hurtDelay = 35;
					particleMovement.active = true;
					particleMovement.gravity = 0.15f;
					particleMovement.frictionX = 0.05f;
					particleMovement.vspeed = -(3 + Utility.Randomize(1));
					particleMovement.pos = new Vector2(self.X, self.Y);
					bulletCollision = BulletCollisionType.Destroy;
					AudioManager.PlaySound("WarderHorizontalDeath", "sndEnemyDeath");
					if (bullet.self.X < self.X)
						{
						particleMovement.hspeed = 3 + Utility.Randomize(1);
						}
					else
						{
						particleMovement.hspeed = -(3 + Utility.Randomize(1));
						}
					}
				else
					{
					AudioManager.PlaySound("WarderHorizontalHit", "sndHit");
					// A surviving hit doubles the shooting pause, stops the slide and waits 60
					// updates before relaunching.
					shootTimer = shootTimerMax * 2;
					self.Animator.setAnimation(0);
					self.Animator.active = false;
					SetShakeAmount(3f, 0f, true);
					hurtDelay = 5;
					flashDelay = 7;
					level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0.0f, 180f, 3);
					velocityX = 0f;
					moveTimer = 60;
					}

				base.bulletDamage(bullet, parent, damage, isProjectile);
				}
			}
		else
			{
			self.Animator.setAnimation(0);
			self.SpriteRenderer.SetUseEffect(true);
			self.Animator.active = false;
			shootTimer = 60;
			self.Animator.CurrentFrame = 1;
			hurtDelay = 12;
			flashDelay = 7;
			bulletCollision = BulletCollisionType.Reflect;
			base.bulletDamage(bullet, parent, damage, isProjectile);
			}
		}

	public override void Update(Sprite parent)
		{
		if (active)
			{
			var isNearView = level.cam.IsCloseWithinView(self.X, self.Y);
			var hero = level.hero;
			var heroInArea = hero.collisionRect.Intersects(self.definedRectangles[ 1 ]);

			if (flashDelay > 0)
				{
				flashDelay--;
				self.SpriteRenderer.SetUseEffect(flashDelay > 0);
				}

			// Dying state: hurtDelay counts down, then the ward explodes and its sprite is
			// destroyed.
			if (self.Animator.CurrentFrame == 2 && self.Animator.CurrentAnimation == 0)
				{
				hurtDelay--;
				if (hurtDelay <= 0)
					{
					level.effects.CreateExplosionCentered(self.Pos,
						(NonNull<SpriteList>)self.Layer,
						Color.GreenYellow);
					self.destroy();
					}
				}
			else
				{
				if (heroInArea)
					{
					var heroMove = level.heroMove;
					// Crushing applies only within 32 pixels of the end the ward is moving toward,
					// and only when both hero and ward overlap a 32-pixel band at that edge. No
					// gravity flag is checked here.
					if (velocityX < 0f)
						{
						if (self.X < self.definedRectangles[ 0 ].Left + 32)
							{
							var leftCrushBand = new Rectangle(self.definedRectangles[ 0 ].Left, self.collisionRect.Top,
								32, self.collisionRect.Height);
							if (hero.collisionRect.Intersects(leftCrushBand) && self.collisionRect.Intersects(leftCrushBand))
								{
								heroMove.HurtPlayer(10000, true, false);
								}
							}
						}
					else if (velocityX > 0f)
						{
						if (self.X > self.definedRectangles[ 0 ].Right - 32)
							{
							var rightCrushBand = new Rectangle(self.definedRectangles[ 0 ].Right - 32,
								self.collisionRect.Top, 32, self.collisionRect.Height);
							if (hero.collisionRect.Intersects(rightCrushBand) &&
							    self.collisionRect.Intersects(rightCrushBand))
								{
								heroMove.HurtPlayer(10000, true, false);
								}
							}
						}

					if (hurtDelay <= 0)
						{
						if (shootTimer > 0)
							{
							shootTimer--;
							if (shootTimer <= 0)
								{
								self.Animator.active = true;
								self.Animator.setAnimation("charge");
								}
							}

						// Movement on X works in bursts: speed eases 0.075 per update to zero, a
						// 30-update pause follows, then launchVelocity restarts it.
						posX += velocityX;
						if (velocityX != 0f)
							{
							velocityX = Utility.StepTowards(velocityX, 0.075f, 0f);
							if (velocityX == 0f)
								{
								moveTimer = 30;
								}
							}
						else
							{
							moveTimer--;
							if (moveTimer <= 0)
								{
								velocityX = launchVelocity;
								}
							}

						// The ward stops 32 pixels inside each end. Arriving there plays a wall
						// effect once when near the view (2 on the left, 0 on the right), flips
						// launchVelocity and waits 60 updates.
						posX = Utility.Clamp(posX, self.definedRectangles[ 0 ].Left + 32,
							self.definedRectangles[ 0 ].Right - 32);
						self.X = (int)posX;
						if (self.X == self.definedRectangles[ 0 ].Left + 32 ||
						    self.X == self.definedRectangles[ 0 ].Right - 32)
							{
							if (!bangedWall)
								{
								bangedWall = true;
								if (isNearView)
									{
									if (self.X == self.definedRectangles[ 0 ].Left + 32)
										{
										CheckCollisionEffect(2);
										}
									else
										{
										CheckCollisionEffect(0);
										}
									}

								if (self.X == self.definedRectangles[ 0 ].Left + 32)
									{
									velocityX = 0f;
									launchVelocity = -launchVelocity;
									moveTimer = 60;
									}
								else
									{
									velocityX = 0f;
									launchVelocity = -launchVelocity;
									moveTimer = 60;
									}
								}
							}
						else
							{
							bangedWall = false;
							}
						}
					}

				// When the hurt delay expires, the animation goes back to frame 0.
				if (hurtDelay > 0)
					{
					hurtDelay--;
					if (hurtDelay <= 0)
						{
						self.Animator.CurrentFrame = 0;
						}
					}

				// Finishing charge fires a bullet and restarts shootTimer. Finishing shoot returns
				// to the idle frame.
				if (self.Animator.AnimationFinished)
					{
					switch (self.Animator.AnimationPlaying)
						{
						case "charge":
							self.Animator.setAnimation("shoot");
							CreateBullet(self.X - 8, self.Y);
							shootTimer = shootTimerMax;
							break;
						case "shoot":
							self.Animator.setAnimation(0);
							self.Animator.active = false;
							break;
						}
					}
				}
			}

		base.Update(parent);
		}

	/// <summary>
	/// Update passes self.X - 8, so adding 8 puts the bullet at the ward's X, 16 pixels below its
	/// Y, at 90 degrees. A flipped ward places it 24 pixels above its Y, at 270 degrees. The bullet
	/// gets speed 3 and the hero area rectangle.
	/// </summary>
	protected override TextureSprite CreateBullet(int x, int y)
		{
		AudioManager.PlaySound("WarderHorizontalCreateBullet", "sndLaser01");
		var pos = new Vector2(x + 8, y + 16);
		var angle = Utility.ToRadians(90);
		if (self.IsFlipped)
			{
			pos.Y = (y - 24);
			angle = Utility.ToRadians(270);
			}

		var textureSprite = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, pos, level.spriteLayer);
		textureSprite.AddAnimator(new AegisBullet(level, textureSprite, 3f, angle, self.definedRectangles[ 1 ]));
		return textureSprite;
		}
	}

/// <summary>
/// Enemy projectile that travels in a straight line at a constant velocity built from speed and
/// angle, keeping its position as a float vector.
/// </summary>
public class AegisBullet : BaseEnemyMovement
	{
	private Vector2 pos;
	private Vector2 velocity;
	private Rectangle checkRect;

	public AegisBullet(Level level, TextureSprite self, float speed, float angle, Rectangle checkRect) : base(level,
		self)
		{
		pos = self.Pos;
		velocity = Geometry.ToVector(speed, angle);
		enemyDamage = 25;
		// Appending GameInfo.UniqueSpriteId gives each bullet its own sprite ID.
		self.spriteID = "aegisBullet" + GameInfo.UniqueSpriteId;
		self.zOrder = 9999999;
		self.SetCollisionDefinition(-12, -4, 20, 8);
		self.UpdateOffscreen = true;
		self.angle = angle;
		self.setOriginMiddle();
		self.AddAnimator(new LightweightAnimator(level, self, 7, 0.06f));
		self.AddAnimator(new DeleteOutsideRectAndView(level, self, checkRect));
		KnockOutHero = true;
		knockBackAmount = 0.1f;
		bulletCollision = BulletCollisionType.Nothing;
		}

	public override void Update(Sprite parent)
		{
		// The bullet moves first, then the base movement runs at the new position.
		pos += velocity;
		self.SetPosition(pos);
		base.Update(parent);
		}

	public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
		// A hero spin or roll destroys the bullet with a flair effect and camera shake and reports
		// it handled. Other actions go to the base class.
		if (action == "heroSpin" || action == "heroRoll")
			{
			AudioManager.PlaySound("AegisBulletSpun", "turn1");
			level.effects.CreateFlairEffect(self.X, self.Y, (NonNull<SpriteList>)self.Layer);
			level.cam.SetWildShake(3, 0.25f, 3);
			self.destroy();
			return true;
			}

		return base.HurtEnemy(damage, action, otherMovement);
		}

	/// <summary>
	/// Touching the hero destroys the bullet before the base contact handling runs.
	/// </summary>
	public override void CollisionWithPlayer(TextureSprite sprHero)
		{
		self.destroy();
		base.CollisionWithPlayer(sprHero);
		}
	}
