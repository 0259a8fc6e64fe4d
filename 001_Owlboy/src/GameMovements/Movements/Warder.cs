/*
 * Vertical ward enemy that slides up and down inside definedRectangles[0] while the hero is within
 * definedRectangles[1], crushing the hero at either end of its track and firing bullets on a
 * timer. It moves in bursts: the speed decays to zero, the ward pauses, then it relaunches, and
 * reaching an end reverses the launch direction. bulletDamage and HurtEnemy set the shared
 * counters (hurtDelay, flashDelay, shootTimer, moveTimer, velocityY) and the animation frames, and
 * Update reads them each frame. Frame 2 of animation 0 marks the dying state, which Update counts
 * down before exploding and destroying the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class Warder : BaseWard
	{
	/// <summary>
	/// args[2] gives the launch speed, and its sign picks the first direction. The ward starts
	/// moving at once, and its single health point means one damaging hit defeats it.
	/// </summary>
	public Warder(Level level, TextureSprite self, string[] args) : base(level, self, args)
		{
		health = 1;
		posY = self.Y;
		launchVelocity = Parse.AsFloat(args[ 2 ]);
		velocityY = launchVelocity;
		knockBackAmount = 0f;
		}

	/// <summary>
	/// Builds the stem the ward rides on: a cap at each end of definedRectangles[0] and a repeating
	/// middle texture whose source height is the track height minus 16, so a height of 200 gives
	/// 184.
	/// </summary>
	protected override void CreateRopes(string layerName)
		{
		var layer = level.layerDictionary[ layerName ];
		sprRopeTop = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemTop_22x16", 22, 16, self.X,
			self.definedRectangles[ 0 ].Top, layer, true);
		sprRopeTop.origin = new Vector2(12f, 0.0f);
		sprRopeBottom = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemBottom_22x16", 22, 16, self.X,
			self.definedRectangles[ 0 ].Bottom, layer, true);
		sprRopeBottom.origin = new Vector2(12f, 16f);
		sprRopeMiddle = TextureSprite.CreateSprite(level, "Enemies\\MiniAegis\\stemMid_32x64", 32, 64, self.X - 12,
			self.definedRectangles[ 0 ].Top + 16, layer, true);
		sprRopeMiddle.origin = new Vector2(4f, 0.0f);
		sprRopeMiddle.zOrder = -1000;
		sprRopeMiddle.TexRenderer.Repeat = true;
		sprRopeMiddle.SetSourceRect(0, 0, 32, (self.definedRectangles[ 0 ].Height - 16));
		}

	private int moveTimer;
	private float posY;
	private float launchVelocity;
	private float velocityY;

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
		LightweightBullet newBullet = null)
		{
		if (health <= 0)
			{
			return;
			}
		// Only the hero's spin attack can hurt the ward, and only once hurtDelay has run out.
		// Every other bullet is handled in the else branch.
		if (bullet.bulletType == BulletType.HeroSpinAttack)
			{
			if (hurtDelay <= 0)
				{
				health--;
				if (health <= 0)
					{
					// Frame 2 of animation 0 with hurtDelay 35 starts the dying countdown in
					// Update, while the particle movement flings the body away from the bullet.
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
					AudioManager.PlaySound("WarderDeath", "sndEnemyDeath");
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
					AudioManager.PlaySound("WarderHit", "sndHit");
					// A surviving hit pauses shooting for twice the normal interval, stops the
					// current slide and waits 60 updates before the next launch.
					shootTimer = shootTimerMax * 2;
					self.Animator.setAnimation(0);
					self.Animator.active = false;
					SetShakeAmount(3f, 0f, true);
					hurtDelay = 5;
					flashDelay = 7;
					level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0.0f, 180f, 3);
					velocityY = 0f;
					moveTimer = 60;
					}

				base.bulletDamage(bullet, parent, damage, isProjectile);
				}
			}
		else
			{
			// These two bullet types get no reaction at all: no flash, no reflect and no base
			// call.
			switch (bullet.GetBulletType)
				{
				case BulletType.AlphonseShotgunBlast:
				case BulletType.AlphonseLighter: return;
				}

			// A webbed ward only flashes and shakes. Otherwise it shows hit frame 1 for 12 updates
			// and reflects the bullet.
			if (isWebbed)
				{
				flashDelay = 7;
				self.SpriteRenderer.SetUseEffect(true);
				SetShakeAmount(3f, 3f, true);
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
				}

			base.bulletDamage(bullet, parent, damage, isProjectile);
			}
		}

	public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
		if (action != null && health > 0)
			{
			// A fire blast kills outright and sends the ward off horizontally, with an added
			// RotatorMovement spinning it.
			if (action == "fireBlast")
				{
				health = 0;
				var launchSpeedX = (12f + Utility.Randomize(2f));
				// Launch speed points away from the hero, e.g. hero to the right gives launchSpeedX between
				// -14 and -12.
				if (self.X < level.hero.X)
					{
					launchSpeedX = -launchSpeedX;
					}

				Defeat(launchSpeedX, 0.0f);
				hurtDelay = 18;
				particleMovement.gravity = 0.0f;
				particleMovement.frictionX = 0.0f;
				self.AddAnimator(new RotatorMovement(level, self, launchSpeedX));
				isLaunched = true;
				return true;
				}

			// Molt flame only halts the flame particle, and the call still ends by returning
			// false.
			if (action == "moltFlame" && otherMovement != null)
				{
				(otherMovement as MoltParticleMovement)?.SetSpeed(0.0f);
				}

			// A ward hit kills outright, knocking the body up and away from the other movement's
			// sprite.
			if (action == "ward")
				{
				health = 0;
				var sY = -(3f + Utility.Randomize(1f));
				var sX = (3f + Utility.Randomize(1f));
				if (otherMovement.self.X < self.X)
					{
					sX = -sX;
					}

				Defeat(sX, sY);
				return true;
				}

			// Twig web sets isWebbed, which makes Update skip movement and shooting. This branch
			// also ends by returning false.
			if (action == "twigWeb")
				{
				isWebbed = true;
				self.Animator.setAnimation("webbed");
				flashDelay = 12;
				AudioManager.PlaySound("WarderTwigWebBullet", "gawkBigflap");
				AudioManager.PlaySound("WarderTwigWebBullet2", "hitWall1");
				SetShakeAmount(3f, 3f, true);
				CreateHitSteamEffect(self.CenterX, self.CenterY, 0.0f, 180f, 3, 8);
				level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
				}

			// A hero roll damages exactly like the spin attack, and it reports the action as
			// handled even when hurtDelay blocks the damage.
			if (action == "heroRoll")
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
						AudioManager.PlaySound("WarderRolled", "sndEnemyDeath");
						if (level.hero.X < self.X)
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
						AudioManager.PlaySound("WarderHit", "sndHit");
						shootTimer = shootTimerMax * 2;
						self.Animator.setAnimation(0);
						self.Animator.active = false;
						SetShakeAmount(3f, 0f, true);
						hurtDelay = 5;
						flashDelay = 7;
						level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0.0f, 180f, 3);
						velocityY = 0f;
						moveTimer = 60;
						}
					}

				return true;
				}
			}

		return false;
		}

	public override void Update(Sprite parent)
		{
		if (active)
			{
			UpdateShake(self);
			var isNearView = level.cam.IsCloseWithinView(self.X, self.Y);
			var hero = level.hero;
			// The ward moves and shoots only while the hero overlaps definedRectangles[1].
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
				// A webbed ward freezes in place, and this return also skips base.Update for the
				// frame.
				if (isWebbed)
					{
					return;
					}

				if (heroInArea)
					{
					var heroMove = level.heroMove;
					// Crushing needs three things: the hero's gravity collision flag at index 3
					// must be set, and both hero and ward must overlap a 48-pixel band at the end
					// the ward is heading toward. HurtPlayer with 10000 is then applied.
					var gotGrav = heroMove.gravity.collision[ 3 ];
					if (gotGrav)
						{
						if (velocityY < 0f)
							{
							var topCrushBand = new Rectangle(self.collisionRect.X, self.definedRectangles[ 0 ].Top,
								self.collisionRect.Width, 48);
							if (hero.collisionRect.Intersects(topCrushBand) && self.collisionRect.Intersects(topCrushBand))
								{
								heroMove.HurtPlayer(10000, true, false);
								}
							}
						else if (velocityY > 0f)
							{
							var bottomCrushBand = new Rectangle(self.collisionRect.X,
								self.definedRectangles[ 0 ].Bottom - 48, self.collisionRect.Width, 48);
							if (hero.collisionRect.Intersects(bottomCrushBand) &&
							    self.collisionRect.Intersects(bottomCrushBand))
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

						// Each update moves by the current speed, then eases it 0.075 toward zero.
						// Starting from 3, that is 40 updates covering about 61.5 pixels, followed
						// by a 30-update pause before relaunching.
						posY += velocityY;
						if (velocityY != 0f)
							{
							velocityY = Utility.StepTowards(velocityY, 0.075f, 0f);
							if (velocityY == 0f)
								{
								moveTimer = 30;
								}
							}
						else
							{
							moveTimer--;
							if (moveTimer <= 0)
								{
								velocityY = launchVelocity;
								}
							}

						// The track stops 32 pixels inside each end. Arriving there plays a wall
						// effect once (tracked by bangedWall) when near the view, flips
						// launchVelocity and waits 60 updates, so the next burst heads back.
						posY = Utility.Clamp(posY, self.definedRectangles[ 0 ].Top + 32,
							self.definedRectangles[ 0 ].Bottom - 32);
						self.Y = (int)posY;
						if (self.Y == self.definedRectangles[ 0 ].Top + 32 ||
						    self.Y == self.definedRectangles[ 0 ].Bottom - 32)
							{
							if (!bangedWall)
								{
								bangedWall = true;
								if (isNearView)
									{
									if (self.Y == self.definedRectangles[ 0 ].Top + 32)
										{
										CheckCollisionEffect(1);
										}
									else
										{
										CheckCollisionEffect(3);
										}
									}

								if (self.Y == self.definedRectangles[ 0 ].Top + 32)
									{
									velocityY = 0f;
									launchVelocity = -launchVelocity;
									moveTimer = 60;
									}
								else
									{
									velocityY = 0f;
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

				if (hurtDelay > 0)
					{
					hurtDelay--;
					if (hurtDelay <= 0)
						{
						self.Animator.CurrentFrame = 0;
						}
					}

				if (self.Animator.AnimationFinished)
					{
					// Finishing the charge animation fires one bullet 8 pixels left of the ward
					// and restarts shootTimer. Finishing shoot returns to the idle frame with the
					// animator stopped.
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
	}
