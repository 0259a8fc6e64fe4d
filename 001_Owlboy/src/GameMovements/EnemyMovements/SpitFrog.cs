/*
 * Drives a frog that, while on screen, jumps in place and turns to face the other way each time,
 * lands curled up, and rolls until Move refuses a step. It then uncurls and spits a ball at 225 or
 * 315 degrees. Status cycles from Idle through Jump and Roll back to Idle, and bullets can switch
 * it to Dead, which explodes after 30 frames. Gravity handles vertical motion, hspeed is applied
 * one pixel per loop step, and every destruction releases three spit balls.
 */
namespace Owlboy.GameMovements.EnemyMovements;

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

public class SpitFrog : BaseEnemyMovement
{
	private int attackDelay;
	private float hspeed;
	private Status status;
	private Gravity grav;
	private float spotFactor;

	public SpitFrog(Level level, TextureSprite self)
		: base(level, self)
	{
		self.AddTextures(level, "Enemies\\Frog\\", "curlUp_strip2", "mouthOpen_strip3", "mouthClose_strip3");
		self.SetCollisionDefinition(-32, -32, 64, 64);
		self.CreateAnimations(level, 4, true);
		self.DefineAnimation(6, "idle");
		self.DefineAnimation(2, "curl", 0, 0, 0.06f);
		self.DefineAnimation(3, "openMouth", 0, 0, 0.1f, 3);
		self.DefineAnimation(3, "closeMouth", 0, 0, 0.1f, 0);
		grav = MovementCreator.CreateGravityMovement(level, self, 0);
		grav.MaxPull = grav.PullDelay = 0.4f;
		grav.MaxFallSpeed = 12f;
		self.AddAnimator(grav);
		// A random first delay spreads out the first jumps.
		attackDelay = Utility.Randomize(60);
		enemyDamage = 25;
		KnockOutHero = true;
		health = 6;
		flashEffect = new FullColorShader(_spriteHandler, Color.White);
		flashEffect.LoadEffect();
	}

	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		if (health > 0 && bullet.GetDamage(DamageResistance.None) > 0)
		{
			health -= damage;

			flashDelay = 7;

			if (health <= 0)
			{
				AudioManager.PlaySound("SpitFrogDeath", "sndEnemyDeath");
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
				AudioManager.PlaySound("SpitFrogHit", "sndHit");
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
			switch (status)
			{
				case Status.Idle:
					// An idle frog off screen doesn't count down, so its attacks begin only once
					// it is visible.
					if (!self.IsInsideView(level))
					{
						break;
					}

					attackDelay--;
					if (attackDelay <= 0)
					{
						status = Status.Jump;
						grav.force = -(6 + Utility.Randomize(2f));
						self.Animator.setAnimation("curl", true, 1);
						// Each jump flips the facing, so the frog rolls in alternating directions.
						self.IsFlipped = !self.IsFlipped;
					}

					break;

				case Status.Jump:
					if (self.IsFlipped)
					{
						self.angle += Geometry.Rad(7.0f);
					}
					else
					{
						self.angle -= Geometry.Rad(7);
					}

					if (grav.CheckBottom(self))
					{
						status = Status.Roll;
						AudioManager.PlaySound("SpitFrogRoll", "crush");
						SetShakeAmount(0f, 4f);
						ReuseSprite reuseSprite = level.effects.CreateLandingDust(self.X, self.Y + 40, self.Layer);
						if (reuseSprite != null)
						{
							reuseSprite.zOrder = int.MaxValue;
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
					if (self.IsFlipped)
					{
						// Speed grows by 0.15 per frame toward 6 in the facing direction; from 1
						// it takes 34 frames to reach full speed.
						hspeed = Utility.StepTowards(hspeed, 0.15f, 6f);
					}
					else
					{
						hspeed = Utility.StepTowards(hspeed, 0.15f, -6f);
					}

					int rollSteps;
					for (rollSteps = (int)hspeed; Utility.Abs(rollSteps) > 0; rollSteps = Utility.StepTowards(rollSteps, 1))
					{
						// When a step is refused, the frog stops, resets its angle, spits, and
						// waits 60 frames plus a random extra before the next jump.
						if (Move(rollSteps))
						{
							continue;
						}

						status = Status.Idle;
						self.angle = 0f;
						self.Animator.setAnimation("closeMouth");
						AudioManager.PlaySoundPitched("SpitFrogSpit", "squawk3", 0.2f + Utility.Randomize(0.1f), -4f, true);
						SetShakeAmount(3.0f, 0f, true);
						attackDelay = 60 + Utility.Randomize(30);
						rollSteps = 0;
						hspeed = 0f;
						// The spit goes at 225 degrees when the frog is not flipped and at 315
						// when it is, at speed 5 plus a random extra.
						float spitAngle = Geometry.Rad(225);
						if (self.IsFlipped)
						{
							spitAngle = Geometry.Rad(315);
						}

						TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Bullets\\spitBall_40x41_strip8", 40, 41, self.X, self.Y, self.Layer);
						textureSprite.AddAnimator(new SpitBall(level, textureSprite, 5.0f + Utility.Randomize(2f), spitAngle));
					}

					self.angle += Geometry.Rad(hspeed) * 2.0f;
					break;

				case Status.Dead:
					attackDelay--;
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

	public override void OnDestroy(Sprite parent)
	{
		// Balls are released whatever the status: three of them, at X+24, X and X-24, aimed at
		// 275, 270 and 265 degrees.
		float angle = Geometry.Rad(275);
		for (int i = 0; i < 3; i++)
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Bullets\\spitBall_40x41_strip8", 40, 41, self.X + 24 - (24 * i), self.Y, self.Layer);
			textureSprite.AddAnimator(new SpitBall(level, textureSprite, 5.0f, angle - (i * Geometry.Rad(5))));
		}

		base.OnDestroy(parent);
	}

	private bool Move(int step)
	{
		level.col.CheckLeft(self, grav);
		level.col.CheckRight(self, grav);
		// Besides the wall flags, each step needs the matching tile query to pass; a refused step
		// ends the roll.
		if (step < 0 && !grav.collision[2] && level.col.IsLeftTileNotEmpty(self, grav, 0))
		{
			self.X--;
			return true;
		}

		if (step > 0 && !grav.collision[0] && level.col.IsRightTileNotEmpty(self, grav, 0))
		{
			self.X++;
			return true;
		}

		return false;
	}

	private enum Status
	{
		Idle,
		Jump,
		Roll,
		Dead
	}
}
