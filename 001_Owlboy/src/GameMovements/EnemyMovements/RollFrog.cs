/*
 * Drives a frog through the Status state machine: it waits until the hero enters rectangle 0,
 * shows a surprise marker, then curls into a ball that jumps, rolls and falls toward the hero.
 * Gravity handles vertical motion, while hspeed is applied one pixel at a time through Move, and
 * any wall it hits reverses the direction. Bullets drain health and start the roll early if the
 * frog is idle; at zero health the frog switches to Dead, explodes 30 frames later and fires three
 * spit balls from OnDestroy. A frog that is rolling or falling is destroyed once it leaves the
 * view below or to the side.
 */
namespace Owlboy.GameMovements.EnemyMovements;

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

public class RollFrog : BaseEnemyMovement
{
	private int attackDelay;
	private float hspeed;
	private Status status;
	private Gravity grav;
	/// <summary>
	/// Set when the frog makes its hero-seeking check during a roll, and cleared only when it lands
	/// from Fall, so that check fires at most once between such landings.
	/// </summary>
	private bool jumpedThisFall;
	private bool jumpAtLedges;
	/// <summary>
	/// Progress of the surprise squash, from 0 to 1; at 1 the effect does nothing, and spotting the
	/// hero resets it to 0.
	/// </summary>
	private float spotFactor;

	public RollFrog(Level level, TextureSprite self, Arguments args)
		: base(level, self)
	{
		// Short box while idle; it becomes 64 tall once the frog curls up.
		self.SetCollisionDefinition(-32, -32, 64, 28);
		self.CreateAnimations(level, 2, true);
		self.DefineAnimation(6, "idle");
		self.DefineAnimation(1, "curl");

		grav = MovementCreator.CreateGravityMovement(level, self, 0);
		grav.MaxPull = grav.PullDelay = 0.4f;
		grav.MaxFallSpeed = 12;
		grav.DisableShadow = true;
		self.AddAnimator(grav);

		attackDelay = Utility.Randomize(60);
		enemyDamage = 50;
		KnockOutHero = true;

		health = 15;

		flashEffect = new FullColorShader(_spriteHandler, Color.White);
		flashEffect.LoadEffect();

		jumpAtLedges = args.GetMaybe<bool>("jumpAtLedges").OrElse(false);

		spotFactor = 1.0f;
	}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		// A frog already at zero health ignores hits, and so does any bullet whose damage reports
		// 0.
		if (health > 0 && bullet.GetDamage(DamageResistance.None) > 0)
		{
			health -= damage;

			flashDelay = 7;

			if (health <= 0)
			{
				AudioManager.PlaySound("RollFrogDeath", "sndEnemyDeath");
				SetShakeAmount(0f, 6f, true);
				CreateWhiteCircleEffect(self.X, self.Y);
				CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180, 5, 8);
				attackDelay = 30;
				flashDelay = 12;
				self.Animator.setAnimation("curl", true, 1);
				status = Status.Dead;
				(self.SpriteRenderer.shader as FullColorShader)?.SetColor(Color.Red);
				bulletCollision = BulletCollisionType.Nothing;
				grav.active = false;
				grav.force = 0;
				enemyDamage = 0;
			}
			else
			{
				// Hurting an idle frog starts its roll at once, without waiting to be spotted.
				if (status == Status.Idle)
				{
					StartRoll(-(6 + Utility.Randomize(2f)));
				}

				AudioManager.PlaySound("RollFrogHit", "sndHit");
				SetShakeAmount(3.0f, 0.0f);
				CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180, 2, 8);
			}
		}

		base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			UpdateFlashEffect();
			UpdateSurpriseEffect();
			if (status == Status.Fall || status == Status.Roll)
			{
				if (!self.IsInsideView(level))
				{
					Rectangle viewRect = level.cam.GetViewRect();
					// Only leaving below the bottom or past a side counts; a frog above the top of
					// the view stays alive.
					if (self.Y > viewRect.Bottom || self.X < viewRect.Left || self.X > viewRect.Right)
					{
						self.destroy();
					}
				}
			}

			switch (status)
			{
				case Status.Idle:
					// Spotting starts a 30-frame wait, during which UpdateSurpriseEffect plays the
					// squash.
					if (level.hero.Intersects(self.definedRectangles[0]))
					{
						status = Status.Spot;
						CreateSpotEffect();
						attackDelay = 30;
						spotFactor = 0.0f;
					}

					break;

				case Status.Spot:
					attackDelay--;
					if (attackDelay <= 0)
					{
						StartRoll(-6);
					}

					break;

				case Status.Jump:
					if (self.IsFlipped)
					{
						self.angle += Geometry.Rad(3.0f);
					}
					else
					{
						self.angle -= Geometry.Rad(3);
					}

					int jumpSteps;
					// Moves one pixel per step toward the truncated speed, so a speed of 2.7 gives
					// 2 pixel moves and a wall is hit exactly; a blocked step reverses
					// direction once and ends the loop.
					for (jumpSteps = (int)hspeed; Utility.Abs(jumpSteps) > 0; jumpSteps = Utility.StepTowards(jumpSteps, 1))
					{
						if (Move(jumpSteps))
						{
							continue;
						}

						self.IsFlipped = !self.IsFlipped;
						hspeed = -hspeed;
						jumpSteps = 0;
						AudioManager.PlaySound("RollFrogCollidedWithWall", "crush");
						level.cam.SetWildShake(3, 0.5f);
						ReuseSprite landingDust = level.effects.CreateLandingDust(self.X, self.Y + 40, self.Layer);
						if (landingDust != null)
						{
							landingDust.zOrder = int.MaxValue;
						}
					}

					// On landing the frog starts rolling at 1 pixel per frame in the direction it
					// faces; flipped means moving right.
					if (grav.CheckBottom(self))
					{
						status = Status.Roll;
						AudioManager.PlaySound("RollFrogRoll", "crush");
						level.cam.SetWildShake(3, 0.5f);
						ReuseSprite landingDust = level.effects.CreateLandingDust(self.X, self.Y + 40, self.Layer);
						if (landingDust != null)
						{
							landingDust.zOrder = int.MaxValue;
						}

						if (self.IsFlipped)
						{
							hspeed = 1.0f;
						}
						else
						{
							hspeed = -1.0f;
						}
					}

					break;

				case Status.Roll:
					// Speed grows by 0.15 per frame up to 2 in the facing direction; from 1 it
					// takes 7 frames to reach 2.
					if (self.IsFlipped)
					{
						hspeed = Utility.StepTowards(hspeed, 0.15f, 2f);
					}
					else
					{
						hspeed = Utility.StepTowards(hspeed, 0.15f, -2f);
					}

					int rollSteps;
					for (rollSteps = (int)hspeed; Utility.Abs(rollSteps) > 0; rollSteps = Utility.StepTowards(rollSteps, 1))
					{
						if (!Move(rollSteps))
						{
							self.IsFlipped = !self.IsFlipped;
							hspeed = -hspeed;
							rollSteps = 0;
							AudioManager.PlaySound("RollFrogCollidedWithWall", "crush");
							level.cam.SetWildShake(3, 0.5f);
							ReuseSprite landingDust = level.effects.CreateLandingDust(self.X, self.Y + 40, self.Layer);
							if (landingDust != null)
							{
								landingDust.zOrder = int.MaxValue;
							}
						}
						else if (!jumpedThisFall && Geometry.Distance(self.X, hero.X) < 128f && self.Y + 48 > hero.Y)
						{
							jumpedThisFall = true;
							if (self.IsFlipped)
							{
								if (hero.X > self.X)
								{
									Jump(3.0f, -6.0f);
								}
							}
							else if (hero.X < self.X)
							{
								Jump(-3.0f, -6.0f);
							}
						}

						// With ground below, the roll goes on. At a ledge the frog jumps forward
						// if jumpAtLedges is set or the hero's Y is below self.Y + 32; otherwise
						// it drops into Fall with no horizontal speed.
						if (grav.CheckBottom(self))
						{
							continue;
						}

						if (jumpAtLedges || self.Y + 32 > hero.Y)
						{
							if (self.IsFlipped)
							{
								Jump(3.0f, -6.0f);
							}
							else
							{
								Jump(-3.0f, -6.0f);
							}
						}
						else
						{
							status = Status.Fall;
							rollSteps = 0;
							hspeed = 0.0f;
						}
					}

					// The spin follows the speed: each frame the angle grows by
					// Geometry.Rad(hspeed) times 2, so a faster ball turns faster.
					self.angle += Geometry.Rad(hspeed) * 2.0f;
					break;

				case Status.Fall:
					if (grav.CheckBottom(self))
					{
						status = Status.Roll;
						jumpedThisFall = false;
						AudioManager.PlaySound("RollFrogRoll", "crush");
						level.cam.SetWildShake(3, 0.5f);
						ReuseSprite landingDust = level.effects.CreateLandingDust(self.X, self.Y + 40, self.Layer);
						if (landingDust != null)
						{
							landingDust.zOrder = int.MaxValue;
						}

						// After a fall the frog turns toward the hero before it rolls again.
						self.IsFlipped = self.X < hero.X;
						if (self.IsFlipped)
						{
							hspeed = 1.0f;
						}
						else
						{
							hspeed = -1.0f;
						}
					}

					break;

				case Status.Dead:
					attackDelay--;
					// Using == makes the explosion fire once, because the counter set to 30 on
					// death keeps going down past zero.
					if (attackDelay == 0)
					{
						level.cam.SetWildShake(3, 0.5f);
						level.effects.CreateExplosionCentered(parent.CenterPos, self.Layer, Color.White, self, makeSound: true);
					}

					break;
			}
		}

		base.Update(parent);
	}

	private void CreateSpotEffect()
	{
		AudioManager.PlaySound("RollFrogSpotEffect", "spot");

		// The marker sits 22 pixels to the side the frog faces and 60 pixels above it, is drawn
		// just over the frog, and fades out.
		int markerX = self.X - 22;
		if (self.IsFlipped)
		{
			markerX = self.X + 22;
		}

		TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, markerX, self.Y - 60, self.Layer);
		textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 5, 0.1f, false, false));
		textureSprite.AddAnimator(new FadeOutAndDestroy(level, textureSprite, 0.05f, 30));
		textureSprite.IsFlipped = !self.IsFlipped;
		textureSprite.setOriginMiddle();
		textureSprite.zOrder = self.zOrder + 1;
	}

	private void UpdateSurpriseEffect()
	{
		if (spotFactor < 1.0f)
		{
			spotFactor += 0.05f;
			spotFactor = Utility.Clamp(spotFactor, 0, 1f);
			// Width runs on 1.2 times the progress, so its hop ends after about 17 of the 20
			// frames the height takes; the last call restores the normal bounds.
			int width = (int)Tween.ByFunction(self.Width, self.Width - 20, Utility.Clamp(spotFactor * 1.2f, 0, 1f), Tween.Hop);
			int height = (int)Tween.ByFunction(self.Height, self.Height + 20, spotFactor, Tween.Hop);
			self.SetDestinationRectBounds(width, height);
			if (spotFactor >= 1.0f)
			{
				self.SetDestinationRectBounds(self.Width, self.Height);
			}
		}
	}

	/// <summary>
	/// Curls up and jumps toward the hero with the given upward force.
	/// </summary>
	private void StartRoll(float force)
	{
		status = Status.Jump;
		// Y is shifted by the change in origin so that the position follows the new origin; the
		// collision box then grows to 64 tall, and the detectors are recalculated so gravity
		// checks use the curled box.
		float oldOriginY = self.origin.Y;
		self.SetOrigin(41, 37);
		float originShift = self.origin.Y - oldOriginY;
		self.Y += (int)originShift;
		grav.force = force;
		self.Animator.setAnimation("curl", true);
		self.IsFlipped = hero.X > self.X;
		self.SetCollisionDefinition(-32, -32, 64, 64);
		grav.RecalculateDetectors(self);
	}

	private void Jump(float xSpeed, float ySpeed)
	{
		status = Status.Jump;
		hspeed = xSpeed;
		grav.force = ySpeed;
	}

	public override void OnDestroy(Sprite parent)
	{
		if (status == Status.Dead)
		{
			// The three balls start at X+24, X and X-24 and are launched at 275, 270 and 265
			// degrees.
			float angle = Geometry.Rad(275);
			for (int i = 0; i < 3; i++)
			{
				TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Bullets\\spitBall_40x41_strip8", 40, 41, self.X + 24 - (24 * i), self.Y, self.Layer);
				textureSprite.AddAnimator(new SpitBall(level, textureSprite, 5.0f, angle - (i * Geometry.Rad(5))));
			}
		}

		base.OnDestroy(parent);
	}

	private bool Move(int step)
	{
		// Wall checks are refreshed before each pixel: collision[2] blocks a step left and
		// collision[0] blocks a step right, and a blocked step returns false without moving.
		level.col.CheckLeft(self, grav);
		level.col.CheckRight(self, grav);
		if (step < 0 && !grav.collision[2])
		{
			self.X--;
			return true;
		}

		if (step > 0 && !grav.collision[0])
		{
			self.X++;
			return true;
		}

		return false;
	}

	private enum Status
	{
		Idle,
		Spot,
		Jump,
		Roll,
		Fall,
		Dead
	}
}
