/*
 * A flying bee enemy driven by the Status state machine in Update. A bee given a beehive first
 * plays "emerge", then idles. Its hive is warned whenever the hero is within 150 pixels of the
 * patrol area centre. A bee without a hive starts chasing at once. In Chase it steers toward a
 * random point around the hero and sometimes starts an attack. An attack charges in place until
 * frame 4 of "attack", then dashes and slows back into Chase. Bullet hits can warn the hive, halve
 * velocity or kill it. Death explodes after 60 frames.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyBee : BaseEnemyMovement
	{
		public EnemyBee(Level level, TextureSprite self, BeehiveInterval beehive = null) : base(level, self)
		{
			self.AddTextures(level, "Enemies\\Bee\\", new string[]
			{
				"attack_strip5",
				"hitWall_strip4",
				"death",
				"emerge_strip2"
			});
			self.setOriginMiddle();
			pos = new Vector2(self.X, self.Y);
			velocity = new Vector2(0f, 0f);
			self.UpdateOffscreen = false;
			enemyDamage = 35;
			health = 8;
			canBeTangled = true;
			self.CreateAnimations(level, 5, true, null);
			self.DefineAnimation(8, -1, 0, 0.05f, -1, "idle", null);
			self.DefineAnimation(5, 0, 0, 0.12f, -1, "attack", null);
			self.DefineAnimation(4, 0, 0, 0.12f, -1, "hitWall", null);
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "death", null);
			self.DefineAnimation(2, 0, 0, 0.06f, -1, "emerge", null);
			if (beehive != null)
			{
				this.beehive = beehive;
				patrolArea = self.definedRectangles[0];
				status = EnemyBee.Status.Emerge;
				self.Animator.setAnimation("emerge", false, 0);
			}
			else
			{
				// status is still its default, Idle, here, so StartChase goes through and sets a
				// speed-4 velocity pointing away from origPos.
				StartChase();
				self.Animator.setAnimation("idle", false, 0);
			}
			self.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			self.TexRenderer.shader.LoadEffect();
			maxSpeed = 4f;
			rumbleAngle = 0f;
			KnockOutHero = true;
			grav = MovementCreator.CreateGravityMovement(level, self, 0);
			grav.active = false;
			self.AddAnimator(grav);
			// Chase aims at the hero plus this offset: 32 plus a random amount of pixels, at a
			// random angle. Both are re-rolled whenever a chase starts again.
			targetOffset = 32 + Utility.Randomize(32);
			offsetAngle = Utility.ToRadians(Utility.Randomize(360));
			self.spriteID = "thrownBee" + GameInfo.UniqueSpriteId;
			level.AddToEnemyList(self);
		}

		public void WarnBeehive()
		{
			beehive.StartHiveChase();
		}

		public void StartChase()
		{
			if (status == EnemyBee.Status.Idle)
			{
				AudioManager.PlaySound("EnemyBeeStartChase", "sndBeeSpawn");
				float direction = Geometry.PointDirection(self.Pos, origPos);
				velocity = Geometry.ToVector(4f, direction + Utility.ToRadians(180));
				status = EnemyBee.Status.Chase;
				targetOffset = 32 + Utility.Randomize(32);
				offsetAngle = Utility.ToRadians(Utility.Randomize(360));
			}
		}

		public void SetOrigPos(Vector2 newOrigPos)
		{
			origPos = newOrigPos;
			targetPos = origPos;
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// The health check makes a dead bee ignore further hits. The base handler runs even
			// during the invulnerable frames, which only skip health loss.
			if (health > 0 && damage > 0)
			{
				base.bulletDamage(bullet, parent, damage, isProjectile, null);
				// invalnurableTimer starts at 5 and counts down in Update, so hits in a bee's
				// first 5 updates take no health.
				if (invalnurableTimer <= 0)
				{
					if (bullet.fireDamage > 0)
					{
						// Integer division: fireDamage 5 removes 1 health and fireDamage 2 removes
						// none.
						health -= bullet.fireDamage / 3;
					}
					else
					{
						health -= damage;
					}
					// With 7, the flash effect stays on for 6 updates, because it is switched off
					// when the decremented value reaches 0.
					flashDelay = 7;
					if (health <= 0)
					{
						AudioManager.PlaySound("EnemyBeeDeath", "sndEnemyDeath");
						SetShakeAmount(6f, 0f, true);
						CreateWhiteCircleEffect(self.X, self.Y, 1f);
						CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 5, 4, null, 99999, -1f);
						FullColorShader fullColorShader = self.SpriteRenderer.shader as FullColorShader;
						fullColorShader.SetColor(Color.Red);
						deathTimer = 60;
						enemyDamage = 0;
						// velocity is zeroed and Death never steers, so the bee stays still until
						// the 60-frame timer calls Destroy.
						status = EnemyBee.Status.Death;
						self.Animator.setAnimation("death", false, 0);
						velocity = Vector2.Zero;
						bulletCollision = BulletCollisionType.Nothing;
						return;
					}
					// Only an Idle or chasing bee with a hive reacts to a hit by warning the hive
					// and starting its own attack.
					if (status == EnemyBee.Status.Idle || status == EnemyBee.Status.Chase)
					{
						if (beehive != null)
						{
							WarnBeehive();
							StartAttack();
						}
					}
					velocity /= 2f;
					AudioManager.PlaySound("EnemyBeeHit", "sndHit");
					SetShakeAmount(3f, 0f, true);
					CreateHitSteamEffect(self.X, self.Y, bullet.Angle, 180f, 2, 4, null, 99999, -1f);
				}
			}
		}

		public void Destroy()
		{
			level.effects.CreateExplosionCentered(self.Pos, self.Layer, new Color?(Color.White), self, true);
		}

		public void SetTargetPos(Vector2 newTargetPos)
		{
			targetPos = newTargetPos;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active || !level.CheckEnemyEnabled(self))
			{
				return;
			}
			// Both timers count down to zero. returnTimer holds back new attacks after a dash.
			invalnurableTimer = Utility.StepTowards(invalnurableTimer, 1, 0);
			returnTimer = Utility.StepTowards(returnTimer, 1, 0);
			if (flashDelay > 0)
			{
				flashDelay--;
				parent.SpriteRenderer.SetUseEffect(flashDelay > 0);
			}
			TextureSprite hero = level.hero;
			Vector2 patrolCenter = new Vector2(patrolArea.Center.X, patrolArea.Center.Y);
			float heroDistFromPatrol = Geometry.PointDistance(hero.Pos, patrolCenter);
			// Runs every frame the hero is near the patrol centre, and also raises the steering
			// speed cap from 4 to 5.
			if (beehive != null && heroDistFromPatrol < 150f)
			{
				WarnBeehive();
				maxSpeed = 5f;
			}
			switch (status)
			{
			case EnemyBee.Status.Chase:
				targetPos = hero.Pos + Geometry.ToVector(targetOffset, offsetAngle);
				accel = 0.2f;
				// Attacks start on a random roll, and only when the hero is closer than 150
				// pixels.
				if (returnTimer <= 0 && Utility.Randomize(20) == 0)
				{
					float heroDistance = Geometry.PointDistance(self.Pos, hero.Pos);
					if (heroDistance < 150f)
					{
						StartAttack();
					}
				}
				break;
			case EnemyBee.Status.Emerge:
				if (self.Animator.AnimationPlaying == "emerge" && self.Animator.AnimationFinished)
				{
					self.Animator.setAnimation("idle", false, 0);
					status = EnemyBee.Status.Idle;
				}
				break;
			case EnemyBee.Status.Idle:
				// Idle does not change targetPos, so the bee steers toward the point set by
				// SetOrigPos or SetTargetPos. accel is only set here when the hero is far, because
				// a near hero starts an attack instead.
				if (returnTimer <= 0)
				{
					if (heroDistFromPatrol < 150f)
					{
						StartAttack();
					}
					else
					{
						accel = 0.2f;
					}
				}
				break;
			case EnemyBee.Status.ChargeAttack:
				// direction was fixed by StartAttack. The unflipped sprite adds 180 degrees so it
				// faces the same way as the flipped one.
				if (self.IsFlipped)
				{
					self.angle = direction;
				}
				else
				{
					self.angle = direction + Utility.ToRadians(180);
				}
				if (self.Animator.AnimationPlaying == "attack" && self.Animator.CurrentFrame == 4)
				{
					AudioManager.PlaySound("EnemyBeeCharge", "sndBeeCharge");
					status = EnemyBee.Status.Attack;
					targetPos = Utility.AsVector2(self.Position);
					// targetPos is moved 600 pixels from the bee toward the hero. The dash itself
					// moves along direction.
					float chargeAngle = Geometry.PointDirection(targetPos, Utility.AsVector2(level.hero.Center));
					Geometry.MoveInDirection(ref targetPos, 600f, chargeAngle);
					speed = 12f;
					slowDownTimer = 5;
				}
				break;
			case EnemyBee.Status.Attack:
				velocity = Geometry.ToVector(speed, direction);
				if (self.IsFlipped)
				{
					self.angle = direction;
				}
				else
				{
					self.angle = direction + Utility.ToRadians(180);
				}
				slowDownTimer = Utility.StepTowards(slowDownTimer, 1, 0);
				// Full speed 12 for the first frames. Once slowDownTimer hits 0, speed drops 0.25
				// per frame; with maxSpeed 4 the dash ends at speed 2, 40 frames later.
				if (slowDownTimer <= 0)
				{
					speed -= 0.25f;
					if (speed <= maxSpeed / 2f)
					{
						status = EnemyBee.Status.Chase;
						maxSpeed = 4f;
						targetOffset = 32 + Utility.Randomize(32);
						offsetAngle = Utility.ToRadians(Utility.Randomize(360));
						self.Animator.setAnimation("idle", false, 0);
						velocity = Geometry.ToVector(speed, direction);
						// Each non-zero velocity component is pushed out to at least 3 in its own
						// sign, for example (1.2, -0.5) becomes (3, -3). A component of exactly 0
						// stays 0.
						if (velocity.X > 0f && velocity.X < 3f)
						{
							velocity.X = 3f;
						}
						if (velocity.X < 0f && velocity.X > -3f)
						{
							velocity.X = -3f;
						}
						if (velocity.Y > 0f && velocity.Y < 3f)
						{
							velocity.Y = 3f;
						}
						if (velocity.Y < 0f && velocity.Y > -3f)
						{
							velocity.Y = -3f;
						}
						self.angle = 0f;
						// When the hero is near the patrol area, the bee waits 60 frames before it
						// can attack again; otherwise it waits 1 frame.
						if (heroDistFromPatrol < 150f)
						{
							returnTimer = 60;
						}
						else
						{
							returnTimer = 1;
						}
						targetPos = self.Pos;
					}
				}
				break;
			case EnemyBee.Status.Death:
				if (deathTimer > 0)
				{
					deathTimer--;
					if (deathTimer <= 0)
					{
						Destroy();
					}
				}
				break;
			}
			if (status != EnemyBee.Status.Emerge)
			{
				// Steering only happens in Idle and Chase. Each axis gains or loses accel toward
				// targetPos, then is clamped to ±maxSpeed, giving a swaying approach.
				if (status == EnemyBee.Status.Idle || status == EnemyBee.Status.Chase)
				{
					if (pos.X < targetPos.X)
					{
						velocity.X += accel;
					}
					else
					{
						velocity.X -= accel;
					}
					if (pos.Y < targetPos.Y)
					{
						velocity.Y += accel;
					}
					else
					{
						velocity.Y -= accel;
					}
					velocity.X = Utility.Clamp(velocity.X, -maxSpeed, maxSpeed);
					velocity.Y = Utility.Clamp(velocity.Y, -maxSpeed, maxSpeed);
					self.IsFlipped = (velocity.X > 0f);
				}
				// pos is the bee's real position and is written to the sprite each frame, so
				// moving the sprite from elsewhere is overwritten.
				pos += velocity;
				self.SetPosition(pos);
			}
		}

		public void StartAttack()
		{
			status = EnemyBee.Status.ChargeAttack;
			self.Animator.setAnimation("attack", false, 0);
			speed = 0f;
			// direction is fixed here for the charge and the dash, so the dash does not follow a
			// hero who moves away.
			direction = Geometry.PointDirection(Utility.AsVector2(self.Position), Utility.AsVector2(level.hero.Center));
			velocity = new Vector2(0f, 0f);
			float directionDeg = Geometry.ToDegrees(direction);
			// The bee is left unflipped when the hero lies to its left side: for example, a hero
			// straight left gives 180 degrees and no flip, and a hero straight right gives 0 and a
			// flip.
			if ((directionDeg > 90f && directionDeg <= 270f) || directionDeg < -90f)
			{
				self.IsFlipped = false;
				return;
			}
			self.IsFlipped = true;
		}

		public Vector2 velocity;

		public Vector2 pos;

		public Vector2 targetPos;

		public Vector2 origPos;

		private Gravity grav;

		private EnemyBee.Status status;

		private int deathTimer;

		private int slowDownTimer;

		private int invalnurableTimer = 5;

		private int returnTimer;

		private float maxSpeed;

		private float speed;

		private float direction;

		private float rumbleAngle;

		private float targetOffset;

		private float offsetAngle;

		private float accel;

		private Rectangle patrolArea;

		private BeehiveInterval beehive;

		private enum Status
		{
			Idle,
			ChargeAttack,
			Attack,
			HitWall,
			Death,
			Emerge,
			Chase
		}
	}
}
