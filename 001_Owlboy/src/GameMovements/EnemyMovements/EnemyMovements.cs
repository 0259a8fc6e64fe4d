/*
 * Runs a burrowing enemy and a wall-digging dust effect. BarbBoomerang is a state machine that
 * CheckStatus steps once per active Update. It waits in its wall until it is in view, its emerge
 * timer has run out and the hero overlaps the patrol rectangle. The end of the emerge animation
 * launches it toward the hero, and a wall hit sends it back under to respawn on its start edge. A
 * spin attack or hero roll turns it into a stunned target whose weak-spot hits cost health, and
 * every loss is passed to an optional boss health bar. BarbWallEffect wanders a sprite along a
 * wall rectangle and scatters dust for a short while after the hero first enters that rectangle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
namespace Owlboy.GameMovements.EnemyMovements
{
	public class BarbBoomerang : BaseEnemyMovement
	{
		/// <summary>
		/// args[0] must be the exact text of a Direction member, or Enum.Parse throws. args[1]
		/// equal to "true" starts the enemy in Shuffling instead of Hidden. definedRectangles[0] is
		/// the wall it digs in, and definedRectangles[1], if present, is the patrol area the hero
		/// must enter before it emerges.
		/// </summary>
		public BarbBoomerang(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			self.setOriginMiddle();
			self.Y -= (int)self.origin.Y;
			self.SetCollisionDefinition(-16, -16, 32, 32);
			self.CreateAnimations(level, 7, true);
			// The seven indices match the seven animations created above. Only emerge and submerge
			// get end callbacks, and those callbacks are the only way out of the Emerging and
			// Submerging states, because CheckStatus does nothing in them.
			self.Animator.setAnimationDetails(0, 8, -1, 0, 0.1f, "fly", null);
			self.Animator.setAnimationDetails(1, 1, -1, 0, 0.1f, "hidden", null);
			self.Animator.setAnimationDetails(2, 16, 0, 0, 0.06f, "emerge", new Action(this.EmergeFinish));
			self.Animator.setAnimationDetails(3, 15, 0, 0, 0.06f, "submerge", new Action(this.SubmergeFinish));
			self.Animator.setAnimationDetails(4, 5, -1, 0, 0.1f, "burrow", null);
			self.Animator.setAnimationDetails(5, 4, -1, 0, 0.02f, "showWeakSpot", null);
			self.Animator.setAnimationDetails(6, 1, -1, 0, 0.12f, "webbed", null);
			self.Animator.setAnimation("hidden", false, 0);
			this.direction = (BarbBoomerang.Direction)Enum.Parse(typeof(BarbBoomerang.Direction), args[0]);
			this.status = BarbBoomerang.Status.Hidden;
			this.wallRect = self.definedRectangles[0];
			if (args.Length > 1 && args[1] == "true")
			{
				this.status = BarbBoomerang.Status.Shuffling;
				this.shuffleSpeed = new Vector2(2f, 2f);
				// The shuffle point starts at a random spot inside the wall rectangle and is moved
				// separately from the sprite until CheckStatus copies it over.
				this.shufflePos.X = this.wallRect.X + Utility.Randomize(this.wallRect.Width);
				this.shufflePos.Y = this.wallRect.Y + Utility.Randomize(this.wallRect.Height);
			}
			self.setOriginMiddle();
			// The gravity component stays inactive, so it never moves the sprite. CheckMovement
			// uses only its CheckLeft, CheckRight, CheckTop and CheckBottom wall tests.
			this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
			self.AddAnimator(this.grav);
			this.grav.active = false;
			this.grav.IgnorePlatforms = true;
			// Also sets launchAngle, which the shuffle dust and EmergeFinish read later.
			this.PlaceAtStart();
			this.reflectShader = new ReflectShader(base._spriteHandler, self, 0.05f, null);
			if (self.definedRectangles.Count > 1)
			{
				this.patrolRect = self.definedRectangles[1];
			}
			this.KnockOutHero = true;
			this.enemyDamage = 15;
			// The first emerge delay is 15 ticks plus a random amount. It counts down only while
			// the sprite is in view.
			this.emergeTimer = 15 + Utility.Randomize(60);
			this.checkWallTimer = 5;
			// This timer plays the dig callback repeatedly. CheckStatus and HitWallEffect swap it
			// between the emerge callback with 7 repeats and the submerge callback with 5.
			this.digSoundTimer = new RepeatTimer(level, 7, 0, new Action(this.DigEffectEmerge));
			self.AddAnimator(this.digSoundTimer);
			// The same white shader is applied on a deflect by ReflectEffect and turned red by
			// Kill.
			this.flashEffect = new FullColorShader(base._spriteHandler, Color.White);
			this.flashEffect.LoadEffect();
			this.health = 6;
			// The spot effect appears when a stun ends, and the daze stars show while deflectTimer
			// is above zero.
			TextureSprite spotSprite = TextureSprite.CreateSprite(level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, self.X, self.Y, self.Layer, true);
			this.spotEffect = new SpotEffect(level, spotSprite);
			this.spotEffect.AddTo(spotSprite);
			TextureSprite dazeSprite = TextureSprite.CreateSprite(level, "Effects\\DazeStar\\dazeStar_25x17", 25, 17, self.X, self.Y, self.Layer, true);
			this.dazeEffect = new DazeStarEffect(level, dazeSprite, self, 4, -26);
			this.dazeEffect.AddTo(dazeSprite);
		}

		public override void LoadAdditionalContent()
		{
			// CheckStatus reads hero for homing and the patrol test, so this has to run before the
			// first in-view Update.
			this.hero = this.level.hero;
			base.LoadAdditionalContent();
		}

		public void SetBossHp(HealthBarBoss bossHp)
		{
			// Optional. When set, Kill and bulletDamage report every health loss to this bar
			// through DecreaseHp.
			this.hpBarBoss = bossHp;
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// Hits on a dead enemy skip all handling, but they still reach base.bulletDamage at
			// the end.
			if (this.health > 0)
			{
				int healthBefore = this.health;
				// A spin attack counts only once the previous flash has run out. It turns the
				// enemy around at speed 6, removes its contact damage, shows the weak spot and
				// starts a 90-tick stun.
				if (bullet.bulletType == BulletType.HeroSpinAttack && this.flashDelay <= 0)
				{
					this.bulletCollision = BulletCollisionType.Destroy;
					this.self.UseEffect = true;
					this.flashDelay = 7;
					this.speed = 6f;
					this.rotateSpeed = 0f;
					this.angle += Utility.ToRadians(180);
					this.enemyDamage = 0;
					this.status = BarbBoomerang.Status.Deflected;
					this.deflectTimer = 90;
					this.self.Animator.setAnimation("showWeakSpot", false, 0);
					this.self.angle = this.angle;
					this.SetShakeAmount(0f, 4f, true);
					Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("barbSpun", "moltHit", 0f, 0f, true);
					// The enemy is paused while the shake screen plays, and that screen is given
					// ReflectEffect as its callback.
					this.active = false;
					GameInfo.ScreenManager.AddScreen(new ShakeObjectScreen(this.level, this.self, 3f, 0f, 0.5f, this, new System.Action(this.ReflectEffect)), -1);
					if (this.health <= 0)
					{
						this.health = 0;
						this.shader.SetColor(Color.Red);
						this.enemyDamage = 0;
					}
				}
				else if (bullet.bulletType != BulletType.HeroSpinAttack)
				{
					BulletType bulletType = bullet.bulletType;
					// These two bullet types kill outright whatever health is left. Returning here
					// skips base.bulletDamage.
					if (bulletType == BulletType.GeddyHammer || bulletType == BulletType.AlphonseShotgunBlast)
					{
						this.Kill();
						healthBefore = this.health;
						// Kill has already reported and zeroed health, so healthBefore equals health by now
						// and this block never adds a second decrease.
						if (this.hpBarBoss != null && healthBefore != this.health)
						{
							int amount = healthBefore - this.health;
							this.hpBarBoss.DecreaseHp(amount);
						}
						return;
					}
					if (this.self.Animator.AnimationPlaying == "showWeakSpot")
					{
						this.bulletCollision = BulletCollisionType.Destroy;
						// Starting from 6 health, the sixth weak-spot hit brings health to 0 and
						// takes the Kill path.
						this.health--;
						if (this.health <= 0)
						{
							this.Kill();
							// Kill found health already at 0 and reported nothing, so the final
							// point is reported here. For example, with healthBefore at 1 this
							// calls DecreaseHp(1).
							if (this.hpBarBoss != null && healthBefore != this.health)
							{
								int amount = healthBefore - this.health;
								this.hpBarBoss.DecreaseHp(amount);
							}
							healthBefore = this.health;
						}
						else
						{
							this.bulletCollision = BulletCollisionType.Destroy;
							this.flashDelay = 7;
							this.SetShakeAmount(3f, 3f, true);
							this.CreateHitSteamEffect(this.self.X, this.self.Y, 0f, 180f, 3, 6, null, 99999, -1f);
							Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangHurt", "sndHit");
						}
					}
					else
					{
						// While the weak spot is hidden, shots bounce off. A flying enemy is also
						// slowed to 3, and Flying then eases its speed back toward 6.
						this.bulletCollision = BulletCollisionType.Reflect;
						if (this.status == BarbBoomerang.Status.Flying)
						{
							this.speed = 3f;
							this.SetShakeAmount(3f, 3f, true);
						}
					}
				}
				// A single weak-spot hit lands here as a decrease of 1. On a weak-spot kill, the
				// block above has already reported it, so healthBefore equals health.
				if (this.hpBarBoss != null && healthBefore != this.health)
				{
					int amount = healthBefore - this.health;
					this.hpBarBoss.DecreaseHp(amount);
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override bool HurtEnemy(int damage, string action, Owlboy.ScreenManagement.Animators.SpriteAnimator otherMovement)
		{
			// A hero roll deflects the enemy like a spin attack does, but without the flashDelay
			// check, and it reports the hit as handled.
			if (action == "heroRoll")
			{
				this.bulletCollision = BulletCollisionType.Destroy;
				this.self.UseEffect = true;
				this.flashDelay = 7;
				this.speed = 6f;
				this.rotateSpeed = 0f;
				this.angle += Utility.ToRadians(180);
				this.status = BarbBoomerang.Status.Deflected;
				this.deflectTimer = 90;
				this.enemyDamage = 0;
				this.self.Animator.setAnimation("showWeakSpot", false, 0);
				this.self.angle = this.angle;
				this.SetShakeAmount(0f, 4f, true);
				Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("barbSpun", "squawk2", 0.75f, 0f, true);
				Owlboy.ScreenManagement.AudioManager.PlaySound("barbHit", "sndHit");
				this.active = false;
				GameInfo.ScreenManager.AddScreen(new ShakeObjectScreen(this.level, this.self, 3f, 0f, 0.5f, this, new System.Action(this.ReflectEffect)), -1);
				if (this.health <= 0 && this.shader != null)
				{
					this.shader.SetColor(Color.Red);
					this.enemyDamage = 0;
				}
				return true;
			}
			if (action == "explode")
			{
				// Kills the enemy but falls through to return false.
				this.Kill();
			}
			// A web hit applies once. It copies the sprite position into pos and throws the enemy
			// 1 to 2 px/tick sideways in a random direction and 2 to 3 px/tick upward, and Update
			// then runs this fall in place of the state machine.
			if (action == "twigWeb" && !this.isWebbed)
			{
				this.pos = this.self.Pos;
				this.self.Animator.setAnimation("webbed", false, 0);
				this.flashDelay = 12;
				this.enemyDamage = 0;
				Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangHitByWeb", "gawkBigflap");
				Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangHitByWeb", "hitWall1");
				this.SetShakeAmount(3f, 3f, true);
				this.CreateHitSteamEffect(this.self.X, this.self.Y, 0f, 180f, 3, 8, null, 99999, -1f);
				this.level.effects.CreateHitLines(this.self.CenterX, this.self.CenterY, 3);
				this.velocity.X = 1f + Utility.Randomize(1f);
				if (Utility.Randomize(100) < 50)
				{
					this.velocity.X = -this.velocity.X;
				}
				this.velocity.Y = -2f - Utility.Randomize(1f);
				this.isWebbed = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Zeroes health and reports whatever was left. For example, a hammer hit at 4 health calls
		/// DecreaseHp(4). It also freezes the animation on frame 0, stops bullet collision, turns
		/// the flash red and starts the 30-tick death countdown in Update. Status is left as it
		/// was.
		/// </summary>
		private void Kill()
		{
			this.bulletCollision = BulletCollisionType.Nothing;
			this.self.UseEffect = true;
			this.flashDelay = 12;
			this.speed = 0f;
			this.rotateSpeed = 0f;
			this.self.Animator.CurrentFrame = 0;
			this.self.Animator.active = false;
			int healthBefore = this.health;
			this.health = 0;
			if (this.hpBarBoss != null && healthBefore != this.health)
			{
				int amount = healthBefore - this.health;
				this.hpBarBoss.DecreaseHp(amount);
			}
			FullColorShader fullColorShader = this.flashEffect;
			if (fullColorShader != null)
			{
				fullColorShader.SetColor(Color.Red);
			}
			this.deathTimer = 30;
			this.enemyDamage = 0;
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangDeath", "sndEnemyDeath");
			this.SetShakeAmount(6f, 0f, true);
		}

		public void SetEmergeTimer(int newTime)
		{
			// Takes effect only while Hidden or Shuffling, and like the first delay it counts down
			// only while the sprite is in view.
			this.emergeTimer = newTime;
		}

		public override void Update(Sprite parent)
		{
			if (this.active)
			{
				this.UpdateFlashEffect();
				// A webbed enemy falls with its vertical speed easing toward 12 by 0.3 per tick
				// and spins by three times its horizontal speed in degrees. It is destroyed 64 px
				// below the camera view, or with an explosion once it is dead and its flash has
				// ended.
				if (this.isWebbed)
				{
					this.velocity.Y = Utility.StepTowards(this.velocity.Y, 0.3f, 12f);
					this.pos += this.velocity;
					Sprite sprite = this.self;
					sprite.angle += Geometry.Rad(this.velocity.X * 3f);
					this.self.SetPosition(this.pos);
					if (this.pos.Y > (this.level.cam.ViewRect.Bottom + 64))
					{
						this.self.destroy();
					}
					if (this.health <= 0 && this.flashDelay <= 0)
					{
						Owlboy.ScreenManagement.AudioManager.PlaySound("deathExplosion", "deathExplosionSmall");
						this.level.effects.CreateSmallColorfulExplosion(Utility.AsVector2(this.self.Center), this.level.spriteLayer);
						this.self.destroy();
					}
					// Returning here keeps CheckStatus and the death countdown from running while
					// webbed.
					return;
				}
				this.CheckStatus();
				if (this.deathTimer > 0)
				{
					// Counts the 30 ticks set by Kill or by a dead wall hit, then creates the
					// final explosion.
					this.deathTimer--;
					if (this.deathTimer <= 0)
					{
						this.level.effects.CreateExplosionCentered(Utility.AsVector2(this.self.Center), this.self.Layer, new Color?(Color.OrangeRed), this.self, true);
					}
				}
			}
			// Runs even while the enemy is paused by a shake screen.
			base.Update(parent);
		}

		/// <summary>
		/// Puts the sprite on the wall edge it will launch from: random X on the top edge for DOWN,
		/// random Y on the right edge for LEFT, random Y on the left edge for RIGHT, and random X
		/// on the bottom edge for UP. It also sets launchAngle to 90, 180, 0 or 270 degrees to
		/// match.
		/// </summary>
		private void PlaceAtStart()
		{
			Rectangle rectangle = this.self.definedRectangles[0];
			int x = 0;
			int y = 0;
			switch (this.direction)
			{
			case BarbBoomerang.Direction.DOWN:
				x = rectangle.X + Utility.Randomize(rectangle.Width);
				y = rectangle.Y;
				this.launchAngle = Utility.ToRadians(90f);
				break;
			case BarbBoomerang.Direction.LEFT:
				x = rectangle.Right;
				y = rectangle.Y + Utility.Randomize(rectangle.Height);
				this.launchAngle = Utility.ToRadians(180f);
				break;
			case BarbBoomerang.Direction.RIGHT:
				x = rectangle.Left;
				y = rectangle.Y + Utility.Randomize(rectangle.Height);
				this.launchAngle = Utility.ToRadians(0f);
				break;
			case BarbBoomerang.Direction.UP:
				x = rectangle.X + Utility.Randomize(rectangle.Width);
				y = rectangle.Bottom;
				this.launchAngle = Utility.ToRadians(270f);
				break;
			}
			this.self.SetPosition(x, y);
		}

		private void CheckStatus()
		{
			switch (this.status)
			{
			case BarbBoomerang.Status.Shuffling:
			case BarbBoomerang.Status.Hidden:
				// While out of view, neither the emerge timer nor the shuffle moves.
				if (!this.self.IsInsideView(this.level))
				{
					break;
				}
				// Starting from 15, the timer is decremented on 16 in-view ticks until it reaches
				// -1. Only after that is the hero tested against the patrol rectangle.
				if (this.emergeTimer >= 0)
				{
					this.emergeTimer--;
				}
				else if (this.patrolRect != Rectangle.Empty && this.hero.collisionRect.Intersects(this.patrolRect))
				{
					this.status = BarbBoomerang.Status.Emerging;
					this.self.Animator.setAnimation("emerge", false, 0);
					// Keeps the enemy updating once it flies outside the view.
					this.self.UpdateOffscreen = true;
					this.self.Visible = true;
					this.digSoundTimer.SetAction(new Action(this.DigEffectEmerge));
					this.digSoundTimer.SetRepeatTimes(7);
				}
				// After an emerge starts, status is Emerging, so the shuffle stops that same tick.
				if (this.status != BarbBoomerang.Status.Shuffling)
				{
					break;
				}
				// Random walk: each axis moves 2 px per tick, flips with a 1-in-6 chance each tick
				// and is clamped to the wall. The sprite stays invisible, so only the dust shows
				// where it is.
				this.shufflePos += this.shuffleSpeed;
				this.shufflePos.X = Utility.Clamp(this.shufflePos.X, this.wallRect.Left, this.wallRect.Right);
				this.shufflePos.Y = Utility.Clamp(this.shufflePos.Y, this.wallRect.Top, this.wallRect.Bottom);
				this.self.SetPosition(this.shufflePos);
				this.self.Visible = false;
				if (Utility.Randomize(6) == 0)
				{
					this.shuffleSpeed.X = -this.shuffleSpeed.X;
				}
				if (Utility.Randomize(6) == 0)
				{
					this.shuffleSpeed.Y = -this.shuffleSpeed.Y;
				}
				// Every seventh level tick plays a dig sound and leaves a dust puff rotated off
				// launchAngle. The puff is mirrored by vertical travel only for LEFT and RIGHT,
				// animates six frames, then fades and destroys itself.
				if (this.level.ticks % 7U == 0U)
				{
					Owlboy.ScreenManagement.AudioManager.PlaySound("barbDig", "digging");
					int dustIndex = 1 + Utility.Randomize(2);
					TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\directDust" + dustIndex.ToString() + "_40x26_strip6", 40, 26, this.shufflePos, this.self.Layer);
					textureSprite.angle = this.launchAngle + Geometry.Rad(90f);
					switch (this.direction)
					{
					case BarbBoomerang.Direction.LEFT:
						textureSprite.IsFlipped = (this.shuffleSpeed.Y > 0f);
						break;
					case BarbBoomerang.Direction.RIGHT:
						textureSprite.IsFlipped = (this.shuffleSpeed.Y < 0f);
						break;
					}
					textureSprite.SetOrigin(34, 8);
					textureSprite.AddAnimator(new LightweightAnimator(this.level, textureSprite, 6, 0.06f + Utility.Randomize(0.02f), false, false));
					textureSprite.AddAnimator(new FadeOutAndDestroy(this.level, textureSprite, 0.05f + Utility.Randomize(0.02f), 15 + Utility.Randomize(5), false));
				}
				break;
			case BarbBoomerang.Status.Emerging:
			case BarbBoomerang.Status.Submerging:
				break;
			case BarbBoomerang.Status.Flying:
			{
				// Homing turns the heading 2 degrees per tick toward the hero, based on the sign
				// of TurnDistance. It also eases speed toward 6 by 0.05, so a recovered speed of 9
				// returns to 6 in 60 ticks. A dead enemy keeps its last heading and speed.
				if (this.health > 0)
				{
					float angle = this.self.PointDirection(this.hero);
					if (Geometry.TurnDistance(angle, this.angle) > 0f)
					{
						this.angle -= Utility.ToRadians(2f);
					}
					else
					{
						this.angle += Utility.ToRadians(2f);
					}
					if (this.rotateSpeed > 15f)
					{
						this.rotateSpeed -= 0.1f;
					}
					else if (this.rotateSpeed < -15f)
					{
						this.rotateSpeed += 0.1f;
					}
					this.speed = Utility.StepTowards(this.speed, 0.05f, 6f);
				}
				this.velocity = Geometry.ToVector(this.speed, this.angle);
				// The sprite is drawn 270 degrees off its travel direction.
				this.self.angle = Geometry.GetAngle(this.velocity) + Geometry.Rad(270f);
				this.CheckMovement();
				break;
			}
			case BarbBoomerang.Status.Deflected:
				// A deflected enemy slides back and slows by 0.2 per tick, from 6 to 0 in 30
				// ticks. It still hits walls, and a wall hit ends the stun through HitWallEffect.
				if (this.speed > 0f)
				{
					this.speed = Utility.StepTowards(this.speed, 0.2f, 0f);
					this.velocity = Geometry.ToVector(this.speed, this.angle);
					this.CheckMovement();
				}
				else if (this.health > 0)
				{
					if (this.deflectTimer > 0)
					{
						// The 90-tick stun starts only after the slide has stopped. When it ends,
						// the spot effect appears, the fly animation resumes and contact damage
						// returns.
						this.deflectTimer--;
						if (this.deflectTimer <= 0)
						{
							this.spotEffect.self.IsFlipped = this.self.IsFlipped;
							if (this.self.IsFlipped)
							{
								this.spotEffect.Show(this.self.X - 16, this.self.Y - 54);
							}
							else
							{
								this.spotEffect.Show(this.self.X + 16, this.self.Y - 54);
							}
							this.self.Animator.setAnimation("fly", false, 0);
							this.rotateSpeed = 10f;
							Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangDeflect", "sndItemFull");
							this.SetShakeAmount(3f, 0f, true);
							this.flashDelay = 5;
							this.enemyDamage = 15;
						}
					}
					else
					{
						// After the stun, spin speed rises 0.2 per tick from 10 to 15, which takes
						// 25 ticks. The enemy then flies again at speed 9 with a random heading
						// change of up to 25 degrees either way.
						this.rotateSpeed = Utility.StepTowards(this.rotateSpeed, 0.2f, 15f);
						Sprite sprite = this.self;
						sprite.angle += Geometry.Rad(this.rotateSpeed);
						if (this.rotateSpeed >= 15f)
						{
							this.status = BarbBoomerang.Status.Flying;
							this.speed = 9f;
							this.angle += Geometry.Rad((float)(25 - Utility.Randomize(50)));
							Owlboy.ScreenManagement.AudioManager.PlaySound("barbRecover", "moltRecover");
							Owlboy.ScreenManagement.AudioManager.PlaySound("barbFly", "sndDashAttack");
							this.level.effects.CreateSmallExplosion(this.self.Pos, this.self.Layer, 0f, -1f);
						}
					}
				}
				break;
			case BarbBoomerang.Status.Dead:
				break;
			}
			// The daze stars face opposite to the sprite. They show through the whole deflect
			// slide and stun, because deflectTimer stays 90 until the slide stops.
			this.dazeEffect.self.IsFlipped = !this.self.IsFlipped;
			if (this.deflectTimer > 0)
			{
				this.dazeEffect.Show();
				return;
			}
			this.dazeEffect.Hide();
		}

		/// <summary>
		/// Runs when the emerge animation ends and launches along launchAngle at speed 6 with
		/// contact damage. Resetting checkWallTimer to 5 lets the first four movement ticks skip
		/// wall tests, so the enemy can leave the wall it came out of.
		/// </summary>
		private void EmergeFinish()
		{
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbEmergeCrack", "sndCrack");
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbEmergeDash", "sndDashAttack");
			Owlboy.ScreenManagement.AudioManager.PlaySoundPitched("barbEmergeSquak", "moltSquack", 0.5f, 0f, true);
			this.level.effects.CreateSmallExplosion(this.self.Pos, this.self.Layer, 0f, -1f);
			this.self.Animator.setAnimation("fly", false, 0);
			this.status = BarbBoomerang.Status.Flying;
			this.rotateSpeed = 15f;
			this.angle = this.launchAngle;
			this.checkWallTimer = 5;
			this.speed = 6f;
			this.enemyDamage = 15;
			this.EmergeEffect();
		}

		private void EmergeEffect()
		{
		}

		/// <summary>
		/// Runs when the submerge animation ends and returns the enemy to Hidden on its start edge,
		/// with a new delay of 60 ticks plus a random amount. An enemy that started out shuffling
		/// does not shuffle again after this.
		/// </summary>
		private void SubmergeFinish()
		{
			Rectangle rectangle = this.self.definedRectangles[0];
			int x = rectangle.X + Utility.Randomize(rectangle.Width);
			int y = rectangle.Y + Utility.Randomize(rectangle.Height);
			this.self.SetPosition(x, y);
			this.self.angle = this.launchAngle - Utility.ToRadians(90f);
			this.self.Visible = false;
			this.emergeTimer = 60 + Utility.Randomize(30);
			this.PlaceAtStart();
			this.status = BarbBoomerang.Status.Hidden;
			// Turns off offscreen updating, which was switched on when the emerge began.
			this.self.UpdateOffscreen = false;
		}

		private void CheckMovement()
		{
			// The countdown starts at 5 from EmergeFinish, so for values 4 through 1 the sprite
			// moves without any wall test.
			int num = this.checkWallTimer - 1;
			this.checkWallTimer = num;
			if (num > 0)
			{
				// Velocity is truncated to whole pixels, so a speed below 1 on an axis moves
				// nothing on that axis.
				this.self.X += (int)this.velocity.X;
				this.self.Y += (int)this.velocity.Y;
				return;
			}
			// Moves one pixel at a time and tests for a wall after each step. For example, a
			// velocity of (5.8, -2.3) gives 5 steps right, then 2 up. On a hit, the rest of that
			// axis is dropped and the sprite is turned to face the wall.
			for (int stepsX = (int)this.velocity.X; stepsX != 0; stepsX = Utility.StepTowards(stepsX, 1, 0))
			{
				if (stepsX > 0)
				{
					Sprite sprite = this.self;
					num = sprite.X;
					sprite.X = num + 1;
					if (this.grav.CheckRight(this.self))
					{
						this.HitWallEffect();
						stepsX = 0;
						this.self.angle = Utility.ToRadians(270f);
					}
				}
				else
				{
					Sprite sprite2 = this.self;
					num = sprite2.X;
					sprite2.X = num - 1;
					if (this.grav.CheckLeft(this.self))
					{
						this.HitWallEffect();
						stepsX = 0;
						this.self.angle = Utility.ToRadians(90f);
					}
				}
			}
			for (int stepsY = (int)this.velocity.Y; stepsY != 0; stepsY = Utility.StepTowards(stepsY, 1, 0))
			{
				if (stepsY > 0)
				{
					Sprite sprite3 = this.self;
					num = sprite3.Y;
					sprite3.Y = num + 1;
					if (this.grav.CheckBottom(this.self))
					{
						this.HitWallEffect();
						stepsY = 0;
						this.self.angle = Utility.ToRadians(0f);
					}
				}
				else
				{
					Sprite sprite4 = this.self;
					num = sprite4.Y;
					sprite4.Y = num - 1;
					if (this.grav.CheckTop(this.self))
					{
						this.HitWallEffect();
						stepsY = 0;
						this.self.angle = Utility.ToRadians(180f);
					}
				}
			}
		}

		private void DigEffectSubmerge()
		{
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangSubmerge", "throw");
		}

		/// <summary>
		/// Called by digSoundTimer during an emerge. It plays a sound and sends steam 270 degrees
		/// off the sprite's angle.
		/// </summary>
		private void DigEffectEmerge()
		{
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangDigEffectEmerge", "throw");
			this.level.effects.CreateHitSteamEffect(this.self.X, this.self.Y, this.self.angle + Geometry.Rad(270f), 35f, 1, 0, this.self.Layer, 99999, -1f);
		}

		/// <summary>
		/// Callback from the deflect shake screen. It puts the white flash shader on the sprite and
		/// adds a camera shake and a screen flash.
		/// </summary>
		private void ReflectEffect()
		{
			this.self.Shader = this.flashEffect;
			this.self.TexRenderer.SetUseEffect(true);
			this.level.cam.SetShakeAmount(3f, 0.5f);
			this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
		}

		private void HitWallEffect()
		{
			// Any wall hit ends a stun and hides the daze stars.
			this.deflectTimer = 0;
			if (this.dazeEffect != null)
			{
				this.dazeEffect.Hide();
			}
			// A living enemy starts its submerge animation and switches the dig timer to the
			// submerge sound, played 5 times. SubmergeFinish then re-hides it.
			if (this.health > 0)
			{
				Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangHitWall", "hitWall1");
				this.status = BarbBoomerang.Status.Submerging;
				this.self.Animator.setAnimation("submerge", false, 0);
				this.CreateWhiteCircleEffect(this.self.X, this.self.Y, 1f);
				this.digSoundTimer.SetAction(new Action(this.DigEffectSubmerge));
				this.digSoundTimer.SetRepeatTimes(5);
				return;
			}
			// A dead enemy stops on the wall, freezes and starts the 30-tick countdown that Update
			// turns into an explosion.
			this.rotateSpeed = 0f;
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangHitWallDead", "hitWall2");
			Owlboy.ScreenManagement.AudioManager.PlaySound("barbBoomerangHitWallDead", "sndEnemyDeath");
			this.self.Animator.CurrentFrame = 0;
			this.self.Animator.active = false;
			this.SetShakeAmount(0f, 5f, true);
			this.flashDelay = 12;
			this.status = BarbBoomerang.Status.Dead;
			this.deathTimer = 30;
		}

		private BarbBoomerang.Direction direction;

		private BarbBoomerang.Status status;

		private Rectangle wallRect;

		/// <summary>
		/// Stays Rectangle.Empty when no second rectangle is defined. In that case the emerge
		/// condition in CheckStatus never passes.
		/// </summary>
		private Rectangle patrolRect;

		/// <summary>
		/// Used both for flight, rebuilt from speed and angle each tick, and for the webbed fall.
		/// </summary>
		private Vector2 velocity;

		/// <summary>
		/// Read and written only while webbed.
		/// </summary>
		private Vector2 pos;

		private HealthBarBoss hpBarBoss;

		/// <summary>
		/// Pixels per tick along angle.
		/// </summary>
		private float speed;

		/// <summary>
		/// Travel heading in radians, kept apart from the sprite's drawn angle.
		/// </summary>
		private float angle;

		/// <summary>
		/// Degrees per tick. It is set to 10 when a stun ends and counts as recovered once it
		/// reaches 15.
		/// </summary>
		private float rotateSpeed;

		private float launchAngle;

		/// <summary>
		/// Decremented once per CheckMovement call. Wall tests run once it drops to 0 or below.
		/// </summary>
		private int checkWallTimer;

		private int emergeTimer;

		private int deathTimer;

		/// <summary>
		/// Above zero means stunned. It is also the signal that shows the daze stars.
		/// </summary>
		private int deflectTimer;

		private TextureSprite hero;

		private Gravity grav;

		private RepeatTimer digSoundTimer;

		private Vector2 shufflePos;

		private Vector2 shuffleSpeed;

		private FullColorShader shader;

		private SpotEffect spotEffect;

		private DazeStarEffect dazeEffect;

		private bool isWebbed;

		/// <summary>
		/// Member names are matched against the text of args[0].
		/// </summary>
		private enum Direction
		{
			RIGHT,
			DOWN,
			LEFT,
			UP
		}

		private enum Status
		{
			Shuffling,
			Hidden,
			Emerging,
			Flying,
			Deflected,
			Submerging,
			Dead
		}
	}
	/// <summary>
	/// Decoration that digs along a wall rectangle. It stays hidden until the hero first overlaps
	/// the rectangle, then wanders and drops dust while in view for 45 ticks plus a random amount.
	/// </summary>
	public class BarbWallEffect : SpriteAnimator
	{
		public BarbWallEffect(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// The "vertical" argument defaults to true. A vertical effect starts on the top or
			// bottom edge and wanders sideways, and any other effect starts on the left or right
			// edge and wanders up and down.
			this.vertical = args.GetMaybe<bool>("vertical").OrElse(true);
			this.hideTimer = Utility.Randomize(60);
			this.hide = true;
			this.wallRect = self.definedRectangles[0];
			if (this.vertical)
			{
				this.pos.X = this.wallRect.Left + Utility.Randomize(this.wallRect.Width);
				if (Utility.Randomize(2) == 0)
				{
					this.pos.Y = this.wallRect.Top;
					this.direction = BarbWallEffect.Direction.Down;
				}
				else
				{
					this.pos.Y = this.wallRect.Bottom;
					this.direction = BarbWallEffect.Direction.Up;
				}
				this.speed.X = 2f;
			}
			else
			{
				this.pos.Y = this.wallRect.Top + Utility.Randomize(this.wallRect.Height);
				if (Utility.Randomize(2) == 0)
				{
					this.pos.X = this.wallRect.Left;
					this.direction = BarbWallEffect.Direction.Right;
				}
				else
				{
					this.pos.X = this.wallRect.Right;
					this.direction = BarbWallEffect.Direction.Left;
				}
				this.speed.Y = 2f;
			}
			self.SetPosition(this.pos);
		}

		public override void Update(Sprite parent)
		{
			// wasInside makes this trigger only once. The start point and direction are picked
			// again at that moment.
			if (!this.wasInside && this.level.hero.Intersects(this.self.definedRectangles[0]))
			{
				this.hide = false;
				this.wasInside = true;
				this.hideTimer = 45 + Utility.Randomize(15);
				if (this.vertical)
				{
					this.pos.X = this.wallRect.Left + Utility.Randomize(this.wallRect.Width);
					if (Utility.Randomize(2) == 0)
					{
						this.pos.Y = this.wallRect.Top;
						this.direction = BarbWallEffect.Direction.Down;
					}
					else
					{
						this.pos.Y = this.wallRect.Bottom;
						this.direction = BarbWallEffect.Direction.Up;
					}
					this.speed.X = 2f;
				}
				else
				{
					this.pos.Y = this.wallRect.Top + Utility.Randomize(this.wallRect.Height);
					if (Utility.Randomize(2) == 0)
					{
						this.pos.X = this.wallRect.Left;
						this.direction = BarbWallEffect.Direction.Right;
					}
					else
					{
						this.pos.X = this.wallRect.Right;
						this.direction = BarbWallEffect.Direction.Left;
					}
					this.speed.Y = 2f;
				}
			}
			// The hide timer and base.Update advance only while the effect is shown and in view.
			if (!this.hide && this.self.IsInsideView(this.level))
			{
				this.pos += this.speed;
				// Clamping keeps the 2 px/tick random walk inside the wall rectangle. Each axis
				// flips with a 1-in-6 chance per tick.
				this.pos.X = Utility.Clamp(this.pos.X, this.wallRect.Left, this.wallRect.Right);
				this.pos.Y = Utility.Clamp(this.pos.Y, this.wallRect.Top, this.wallRect.Bottom);
				this.self.SetPosition(this.pos);
				if (Utility.Randomize(6) == 0)
				{
					this.speed.X = -this.speed.X;
				}
				if (Utility.Randomize(6) == 0)
				{
					this.speed.Y = -this.speed.Y;
				}
				// Every seventh level tick drops a dust puff. Its angle follows the travel
				// direction: Up 0, Left 90, Down 180 and Right 270 degrees. It is mirrored by the
				// sign of the sideways speed.
				if (this.level.ticks % 7U == 0U)
				{
					Owlboy.ScreenManagement.AudioManager.PlaySound("barbWallEffectDig", "digging");
					int dustIndex = 1 + Utility.Randomize(2);
					TextureSprite textureSprite = TextureSprite.CreateSprite(this.level, "Effects\\directDust" + dustIndex.ToString() + "_40x26_strip6", 40, 26, this.pos, this.self.Layer);
					switch (this.direction)
					{
					case BarbWallEffect.Direction.Left:
						textureSprite.IsFlipped = (this.speed.Y > 0f);
						textureSprite.angle = Geometry.Rad(90f);
						break;
					case BarbWallEffect.Direction.Right:
						textureSprite.IsFlipped = (this.speed.Y < 0f);
						textureSprite.angle = Geometry.Rad(270f);
						break;
					case BarbWallEffect.Direction.Up:
						textureSprite.IsFlipped = (this.speed.X < 0f);
						textureSprite.angle = 0f;
						break;
					case BarbWallEffect.Direction.Down:
						textureSprite.IsFlipped = (this.speed.X > 0f);
						textureSprite.angle = Geometry.Rad(180f);
						break;
					}
					textureSprite.SetOrigin(34, 26);
					textureSprite.AddAnimator(new LightweightAnimator(this.level, textureSprite, 6, 0.06f + Utility.Randomize(0.02f), false, false));
					textureSprite.AddAnimator(new FadeOutAndDestroy(this.level, textureSprite, 0.05f + Utility.Randomize(0.02f), 15 + Utility.Randomize(5), false));
				}
				this.hideTimer--;
				if (this.hideTimer <= 0)
				{
					this.hide = true;
				}
				base.Update(parent);
			}
		}

		private BarbWallEffect.Direction direction;

		/// <summary>
		/// True before the hero arrives and again after the timer runs out. Nothing sets it false a
		/// second time.
		/// </summary>
		private bool hide;

		private bool vertical;

		private int hideTimer;

		private Vector2 pos;

		private Vector2 speed;

		private Rectangle wallRect;

		private bool wasInside;

		private enum Direction
		{
			Right,
			Left,
			Up,
			Down
		}
	}
}
