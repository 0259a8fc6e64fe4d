/*
 * Runs one gawk enemy, which perches or hangs at its start point until the hero enters its patrol
 * rectangle, touches it or is seen. It then flaps toward a target point, or toward the hero when
 * no target is set, and gives up and flies home after a countdown. The constructor finds or
 * creates a GawkManager and registers with it, and OnDestroy removes it again. Bullets and named
 * actions reach the gawk through bulletDamage and HurtEnemy. These adjust health, stunHp,
 * knockback and effects, and once stunHp is zero the GawkPickup and Gravity animators turn the
 * gawk into an object that can be carried and thrown. Each frame Update runs the death countdown
 * and calls CheckCurrentAnimation, which chooses between flight, the pickup state and knockback
 * drift, and then calls CheckAnimationEnd. Fellow gawks are looked up by name in
 * LoadAdditionalContent and share wake-up and return-home signals; spawned peeks follow the gawk's
 * hurtability and wake-up.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyGawkMovement : BaseEnemyMovement, IReactToTerrain, IGunnerDescribable
	{
		public EnemyGawkMovement(Level level, TextureSprite self) : base(level, self)
		{
			// Reuses the GawkManager animator on the level's stored "GawkManager" sprite when
			// there is one; otherwise a new manager is built on a new sprite. Either way this gawk
			// registers with the manager it ends up holding.
			var storedManager = Option.GetMaybe<string, Sprite>(level.storedSprites, "GawkManager");
			if (storedManager.HasValue)
			{
				manager = storedManager.Value.MustGetAnimator<GawkManager>();
			}
			else
			{
				var managerSprite = new TextureSprite(_spriteHandler);
				manager = new GawkManager(level, managerSprite);
				managerSprite.AddAnimator(manager);
			}
			manager.RegisterGawk(this);
			origPos = self.Pos;
			KnockOutHero = true;
			stunHp = 3;
			dropChance = 75;
			itemName = "GREEN_ISH";
			canBeTangled = true;
			health = 3;
			accelX = 0.1f;
			// Both prefixes are compared in lower case. Any texture that does not start with the
			// upright prefix counts as starting upside down, and a texture that matches neither
			// prefix keeps its own texture list and colours.
			var startsUpsideDown = !self.Texture.StartsWith("enemies\\gawk\\spr_gawk_81x70");
			if (self.Texture.StartsWith("enemies\\gawk\\spr_gawkupsidedown_81x70_strip2") || self.Texture.StartsWith("enemies\\gawk\\spr_gawk_81x70"))
			{
				self.SetNewTexture("Enemies\\Gawk\\", 81, 70, new[]
				{
					"spr_Gawk_81x70",
					"upsideDown_strip2",
					"spread_strip5",
					"fall_strip6",
					"sprGawkHurt_81x70",
					"gawkGreenTrapped_strip2",
					"Mask\\fly_strip6"
				});
				// A negative ColorSwap means no recolour; any other value is used as an index into
				// level.ColorSwaps.
				if (self.ColorSwap >= 0)
				{
					var swap = level.ColorSwaps[self.ColorSwap];
					self.Recolor(swap);
				}
			}
			self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			enemyDamage = 25;
			origDamage = enemyDamage;
			heroCollisionSoundEffect = "strike2";
			// The default hit box is used only when the level data left the collision definition
			// empty.
			if (self.collisionDefinition == Rectangle.Empty)
			{
				self.SetCollisionDefinition(new Rectangle(-10, -46, 28, 27));
			}
			// Gravity starts switched off. Knockouts, web traps and throws switch it on, and it
			// stays off during normal flight, where movement comes from velocity and pos.
			grav = MovementCreator.CreateGravityMovement(level, self, 0);
			grav.active = false;
			grav.PullDelay = 0.12f;
			grav.MaxPull = 0.12f;
			grav.FloatingPointPrecision = true;
			grav.OnlyFloors = true;
			self.AddAnimator(grav);
			// Animations are built only when the sprite has no animator yet. Only in that case
			// does an upside-down texture choose the "upsideDown" animation.
			if (self.Animator == null)
			{
				AnimationCreator.CreateNewGawkAnims(level, self);
				if (startsUpsideDown)
				{
					self.Animator.setAnimation("upsideDown", true, 0);
				}
			}
			// The first defined rectangle becomes the area that wakes the perched gawk. Without
			// defined rectangles, patrolRect keeps its default value.
			if (self.definedRectangles != null)
			{
				patrolRect = self.definedRectangles[0];
			}
			pos = new Vector2(self.X, self.Y);
			// Adds a random term to the fall speed cap and to the grip-release delay, so each gawk
			// gets its own values.
			maxDecentSpeed = 4f + Utility.Randomize(4f);
			looseGripCooldown = 15 + Utility.Randomize(15);
			// The pickup shares the same Gravity instance, so its launches and velocity changes
			// act on the same pull that this class switches on and off.
			pickup = new GawkPickup(level, self, this, grav);
			self.AddAnimator(pickup);
			level.AddToPickupList(self);
			AudioManager.PreloadSounds("squawk1", "squawk2", "gawkBigflap", "gawkFlap", "kickoff");
			knockBackAmount = 1.5f;
			surpriseEffect = new StretchTweenEffect(level, self);
			surpriseEffect.AddTo(self);
			// The surprise pool holds 5 shared sprites. CreateSurpriseEffect places nothing when
			// none is free.
			surprisePool = Pool.SharedSprites<SurpriseEffect>("surprise", level, 5, "Effects\\surpriseEffect_39x30_strip5", 39, 30);
			var star = TextureSprite.CreateSprite(level, "Effects\\DazeStar\\dazeStar_25x17", 25, 17, self.X, self.Y, self.Layer);
			// The daze star is a separate sprite. Update shows it while dazeDelay counts down and
			// makes it face the same way as the gawk.
			dazeEffect = new DazeStarEffect(level, star, self, 12, -64);
			dazeEffect.SetOffset(-6, -52);
			dazeEffect.AddTo(star);
			patrolDelay = 180;
		}

		public string[] FellowGawkNames
		{
			get
			{
				return fellowGawkNames;
			}
			set
			{
				fellowGawkNames = value;
			}
		}

		public Option<Point> Target
		{
			get
			{
				return m_target;
			}
			set
			{
				m_target = value;
			}
		}

		public void SetVelocity(Vector2 newVelocity)
		{
			velocity = newVelocity;
		}

		public void StopKnockback()
		{
			knockBackSpeed = 0f;
		}

		protected void SetStats(int hp = 5, float maxVelocity = 2f, int maxHurtDelay = 12, bool autoFlap = true, float newAccelX = 0.1f)
		{
			health = hp;
			maxVelocityX = maxVelocity;
			flapAutomaticly = autoFlap;
			accelX = newAccelX;
		}

		public void SetPos(Vector2 newPos)
		{
			pos = newPos;
		}

		public void SetTarget(int x, int y)
		{
			Target = new Point(x, y);
		}

		public void DontChaseOtus()
		{
			dontChaseOtus = true;
		}

		/// <summary>
		/// Sends the gawk home. PerformMovement clears goBackToStart once the gawk is within 128 px
		/// of origPos.
		/// </summary>
		public void ForgetTarget()
		{
			Target = origPos.AsPoint();
			goBackToStart = true;
		}

		/// <summary>
		/// Clearing Target makes PerformMovement steer toward the hero's position. backToStartDelay
		/// gives 180 chase frames before the gawk turns home, unless it sees the hero again first.
		/// Gawks marked with DontChaseOtus ignore this call.
		/// </summary>
		public void SpotHero()
		{
			if (dontChaseOtus)
			{
				return;
			}
			heroSpotted = true;
			backToStartDelay = 180;
			goBackToStart = false;
			Target = Option<Point>.None;
		}

		/// <summary>
		/// Stunned here means hurtDelay is still running. This is separate from stunHp, which
		/// controls the pickup state.
		/// </summary>
		public bool IsStunned()
		{
			return hurtDelay > 0;
		}

		/// <summary>
		/// Places the surprise sprite 22 px ahead of the gawk on the side it faces, 12 px above it,
		/// and one zOrder in front.
		/// </summary>
		private void CreateSurpriseEffect()
		{
			var effectX = self.X - 22;
			if (!self.IsFlipped)
			{
				effectX = self.X + 22;
			}
			var maybe = surprisePool.PlaceParticle(effectX, self.Y - 12, level.spriteLayer);
			if (maybe.HasValue)
			{
				var value = maybe.Value;
				value.IsFlipped = self.IsFlipped;
				value.zOrder = self.zOrder + 1;
			}
		}

		public void SignalTerrainChange()
		{
			SetFlyAnim();
		}

		/// <summary>
		/// Each fellow gets SpotHero, so a fellow that was told not to chase stays put.
		/// </summary>
		private void WakeFellowGawks()
		{
			if (fellowGawks == null || fellowGawks.Count <= 0)
			{
				return;
			}
			foreach (var current in fellowGawks)
			{
				current.SpotHero();
			}
		}

		/// <summary>
		/// Passes the flag on to every spawned peek, so the brood shares the gawk's hurtability.
		/// </summary>
		public void SetCanBeHurt(bool canBeHurt)
		{
			this.canBeHurt = canBeHurt;
			if (peekList == null)
			{
				return;
			}
			foreach (var peek in peekList)
			{
				peek.SetCanBeHurt(canBeHurt);
			}
		}

		/// <summary>
		/// Damage is handled only while the gawk is alive, hurtable and active, and only for
		/// bullets other than AlphonseLighter; otherwise the bullet passes through. In every case
		/// the base handler runs afterwards with the chosen bulletCollision.
		/// </summary>
		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (health > 0 && canBeHurt && active && bullet.bulletType != BulletType.AlphonseLighter)
			{
				WakeFellowGawks();
				WakePeeks();
				if (bullet.bulletType == BulletType.HeroSpinAttack)
				{
					// A gawk caught in a web is only jiggled. This casts webController to
					// BendyTwigWebController with no null check, so it assumes a web controller is
					// present.
					if (stunned)
					{
						stunHp = 4;
						var bendyTwigWebController = webController as BendyTwigWebController;
						bendyTwigWebController.Wiggle(16f, bullet.Angle);
						SetShakeAmount(3f);
						AudioManager.PlaySound("EnemyGawkHit", "sndHit");
						CreateHitSteamEffect(self.X, self.CenterY, bullet.Angle, 180f, 2, 8);
						flashDelay = 7;
					}
					else
					{
						if (isMasked)
						{
							KnockOffMask(bullet.self);
						}
						// stunHp of zero or less means the gawk is already a pickup. A spin hit
						// relaunches it instead of hurting it, and the flashDelay guard allows one
						// relaunch per flash.
						if (stunHp <= 0)
						{
							if (flashDelay <= 0)
							{
								flashDelay = 12;
								var reflectSprite = EffectCreator.CreateSpriteAnimationEffect(level, "Bullets\\sprReflect_36x52_strip4", self.CenterX, self.CenterY, 0.06f, level.spriteLayer, 0f, false, 0f, true);
								reflectSprite.setOriginMiddle();
								reflectSprite.flipped = ((bullet.self.X > parent.X) ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
								reflectSprite.zOrder = 10000000;
								grav.active = true;
								// When grav.collision[3] is set, the gawk also gets an upward
								// force of 1 to 1.5 so it leaves that contact.
								if (grav.collision[3])
								{
									grav.force = -(1f + Utility.Randomize(0.5f));
								}
								pickup.active = true;
								// The launch angle is 315 or 225 degrees, depending on which side
								// of the gawk the bullet is on, plus 2.5 degrees minus a random
								// amount of up to 5.
								float launchAngle = (bullet.self.X < self.X) ? Geometry.Rad(315) : Geometry.Rad(225);
								launchAngle += Geometry.Rad(2.5f - Utility.Randomize(5f));
								pickup.Launch(launchAngle, 1.25f + Utility.Randomize(0.25f));
								grav.MaxPull = 0.25f;
								grav.PullDelay = 0.25f;
								knockBackAmount = 0.25f;
								enemyDamage = 0;
								stunCooldown = 360;
								// Freezes play for 8 frames as hit-stop.
								GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 8));
							}
						}
						else
						{
							// An ordinary spin hit dazes the gawk for 180 frames and starts a
							// knockback at speed 8 along the line from the bullet's centre to the
							// gawk's. The first step is applied at once. CheckCurrentAnimation
							// then lowers the speed by 0.3 per frame, so the drift lasts about 27
							// frames before PerformMovement takes over again.
							tintTimer = 12;
							self.Tint = new Color(173, 230, 255);
							hurtDelay = 180;
							dazeDelay = 180;
							self.Animator.setAnimation("hurt");
							knockBackAmount = 2f;
							var reflectSprite = EffectCreator.CreateSpriteAnimationEffect(level, "Bullets\\sprReflect_36x52_strip4", self.CenterX, self.CenterY, 0.06f, level.spriteLayer, 0f, false, 0f, true);
							reflectSprite.setOriginMiddle();
							reflectSprite.flipped = ((bullet.self.X > parent.X) ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
							reflectSprite.zOrder = 10000000;
							knockBackSpeed = 8f;
							knockBackAngle = Geometry.PointDirection(bullet.self.CenterX, bullet.self.CenterY, self.CenterX, self.CenterY);
							Geometry.MoveInDirection(ref pos, knockBackSpeed, knockBackAngle);
						}
					}
				}
				else
				{
					// Hammer hits and any explosive damage kill the gawk outright, whatever its
					// health, after knocking off a mask.
					if (bullet.bulletType == BulletType.GeddyHammer || bullet.explosiveDamage > 0)
					{
						if (isMasked)
						{
							KnockOffMask(bullet.self);
						}
						hurtDelay = maxHurtDelay;
						self.Animator.setAnimation("hurt");
						Kill();
						return;
					}
					// A masked gawk reflects the bullet and takes no damage. If it was not yet
					// alerted, looseGripCooldown 1 makes it let go of its perch on the next
					// CheckCurrentAnimation tick.
					if (isMasked)
					{
						velocity.X *= 0.25f;
						bulletCollision = BulletCollisionType.Reflect;
						reflectDelay = reflectShader.Ticks.Value;
						SetShakeAmount(0f, 2f);
						if (!heroSpotted)
						{
							heroSpotted = true;
							looseGripCooldown = 1;
						}
					}
					else
					{
						bulletCollision = BulletCollisionType.Destroy;
						health -= damage;
						flashDelay = 7;
						hurtDelay = maxHurtDelay;
						SpotHero();
						if (!stunned && stunHp > 0)
						{
							self.Animator.setAnimation("hurt");
							// Each hit while not web-stunned sets stunHp back to 4; nothing in
							// this method lowers it.
							stunHp = 4;
						}
						if (stunHp <= 0)
						{
							// This local shadows the velocity field, which is why the field is
							// written as this.velocity below.
							var velocity = 2f + Utility.Randomize(1f);
							int bulletDir = 315;
							if (bullet.self.X > self.X)
							{
								bulletDir = 225;
							}
							// A killing hit throws the pickup at 4 to 5 instead of 2 to 3, so a
							// dead gawk flies further.
							if (health <= 0)
							{
								velocity = 4f + Utility.Randomize(1f);
							}
							pickup.SetVelocity(velocity, Geometry.Rad(bulletDir));
							pickup.thrown = true;
							hurtDelay = 0;
						}
						// Zeroing the vertical velocity cuts off the current flap or fall on every
						// hit.
						this.velocity.Y = 0f;
						if (health <= 0)
						{
							Kill();
							// The web is shaken harder on a kill (16) than on a hit that leaves
							// the gawk alive (9).
							if (stunned)
							{
								var bendyTwigWebController = webController as BendyTwigWebController;
								bendyTwigWebController.Wiggle(16f, bullet.Angle);
							}
						}
						else
						{
							if (stunned)
							{
								var bendyTwigWebController = webController as BendyTwigWebController;
								bendyTwigWebController.Wiggle(9f, bullet.Angle);
							}
							SetShakeAmount(3f);
							AudioManager.PlaySound("EnemyGawkHit", "sndHit");
							CreateHitSteamEffect(self.X, self.CenterY, bullet.Angle, 180f, 2, 8);
						}
					}
				}
			}
			else
			{
				bulletCollision = BulletCollisionType.Nothing;
			}
			base.bulletDamage(bullet, parent, damage, isProjectile);
		}

		/// <summary>
		/// isMasked is cleared first so that later SetFlyAnim calls choose "fly" rather than
		/// "flyMask".
		/// </summary>
		private void KnockOffMask(TextureSprite sprOther)
		{
			isMasked = false;
			var textureSprite = TextureSprite.CreateSprite(level, "sprMaskGawk_32x32", 32, 32, self.X, self.CenterY, self.Layer);
			textureSprite.setOriginBottom();
			var particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
			particleMovement.gravity = 0.12f;
			particleMovement.frictionX = 0.03f;
			particleMovement.vspeed = -(2f + Utility.Randomize(2f));
			// The mask's sideways speed and spin take the sign of the side sprOther is on.
			if (sprOther.X > self.X)
			{
				particleMovement.hspeed = 2f + Utility.Randomize(1f);
				particleMovement.rotateSpeed = 15f + Utility.Randomize(20f);
			}
			else
			{
				particleMovement.hspeed = -(2f + Utility.Randomize(1f));
				particleMovement.rotateSpeed = -(15f + Utility.Randomize(20f));
			}
			textureSprite.AddAnimator(particleMovement);
			// The mask fragment waits 30 steps, then fades by 0.025 per step and is destroyed.
			var fadeOutAndDestroy = new FadeOutAndDestroy(_spriteHandler, 0.025f, textureSprite);
			fadeOutAndDestroy.delaySteps = 30;
			textureSprite.AddAnimator(fadeOutAndDestroy);
			AudioManager.PlaySound("EnemyGawkLoseMask", "sndCrack");
			AudioManager.PlaySound("EnemyGawkLoseMask", "sndEnemyDeath");
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
			CreateHitSteamEffect(self.X, self.CenterY, 0f, 180f, 8, 8, null, 99999, -1f);
			SetShakeAmount(0f, 6f);
			GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7));
			// Dropping the shader and effect ends the reflect look. From now on the white
			// FullColorShader is used for hit flashes.
			self.Shader = null;
			self.UseEffect = false;
			reflectDelay = 0;
			flashEffect = new FullColorShader(_spriteHandler, Color.White);
		}

		/// <summary>
		/// Hitting a wall stops the gawk dead. If the player threw it, the impact also sets health
		/// to zero, so the check below kills it.
		/// </summary>
		public override void HitWall()
		{
			SetVelocity(Vector2.Zero);
			flashDelay = 7;
			SetShakeAmount(0f, 3f);
			AudioManager.PlaySound("EnemyGawkHitWall", "sndHit");
			if (pickup.PlayerThrown)
			{
				level.cam.SetWildShake(6, 0.25f, 3);
				health = 0;
				CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 360f, 3, 8);
			}
			if (health <= 0)
			{
				Kill();
				grav.active = false;
			}
		}

		/// <summary>
		/// Kill does not remove the sprite. It zeroes health and damage, disables collisions and
		/// pickup, and starts a 60-frame deathTimer that Update counts down before dropping the
		/// item and destroying the sprite.
		/// </summary>
		public void Kill()
		{
			health = 0;
			SetShakeAmount(6f, 0f);
			AudioManager.PlaySound("EnemyGawkKill", "sndEnemyDeath");
			CreateWhiteCircleEffect(self.X, self.CenterY, 1f);
			CreateHitSteamEffect(self.X, self.CenterY, Utility.Randomize(Utility.ToRadians(360f)), 180f, 5, 8);
			// The death flash turns red only when the renderer's shader is a FullColorShader.
			var fullColorShader = self.SpriteRenderer.shader as FullColorShader;
			if (fullColorShader != null)
			{
				fullColorShader.SetColor(Color.Red);
			}
			enemyDamage = 0;
			deathTimer = 60;
			bulletCollision = BulletCollisionType.Nothing;
			velocity = Vector2.Zero;
			pickup.CanBePickedUp = false;
			AudioManager.PlayRandomSound("squawk1", "squawk2");
			// Runs the event in deathEventName, if one is set, when the gawk dies.
			if (!Utility.IsNull(deathEventName))
			{
				StartEvent(deathEventName);
			}
		}

		public void SetFellowGawks(string[] gawkNames)
		{
			fellowGawkNames = gawkNames;
		}

		/// <summary>
		/// Turns the names set through SetFellowGawks or FellowGawkNames into movement references.
		/// Names missing from level.enemyList are skipped, and so is this gawk's own ID. A named
		/// sprite must carry an EnemyGawkMovement for MustGetAnimator.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if (fellowGawkNames != null)
			{
				if (fellowGawks == null)
				{
					fellowGawks = new List<EnemyGawkMovement>();
				}
				foreach (var text in fellowGawkNames)
				{
					if (level.enemyList.ContainsKey(text) && text != self.spriteID)
					{
						var instance = level.enemyList[text];
						var item = instance.MustGetAnimator<EnemyGawkMovement>();
						fellowGawks.Add(item);
					}
				}
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			UpdateFlashEffect();
			// The daze star is updated before the active check, so it keeps following the gawk and
			// keeps counting down even when the gawk is disabled.
			dazeEffect.self.IsFlipped = self.IsFlipped;
			if (dazeDelay > 0)
			{
				dazeDelay--;
				dazeEffect.Show();
			}
			else
			{
				dazeEffect.Hide();
			}
			if (!active || !level.CheckEnemyEnabled(parent))
			{
				return;
			}
			// Counts down from the 60 frames set by Kill. At zero the gawk drops its item, spawns
			// an explosion at its centre and destroys itself.
			if (deathTimer > 0)
			{
				deathTimer--;
				if (deathTimer <= 0)
				{
					DropItem(self);
					var textureSprite = level.effects.CreateExplosionCentered(Utility.AsVector2(self.Center), self.Layer, null);
					self.destroy();
				}
			}
			CheckCurrentAnimation();
			CheckAnimationEnd();
		}

		public override void CollisionWithPlayer(TextureSprite sprHero)
		{
			// Touching a gawk that is on animation index 1 and not yet alerted wakes it and its
			// fellows before the normal contact damage runs.
			if (self.Animator.CurrentAnimation == 1 && !heroSpotted)
			{
				SpotHero();
				WakeFellowGawks();
			}
			base.CollisionWithPlayer(sprHero);
		}

		private void CheckCurrentAnimation()
		{
			var hero = level.hero;
			// Animation index 1 is the perched state checked here. An unalerted gawk wakes when
			// the hero's box meets patrolRect; an alerted one counts down looseGripCooldown and
			// then lets go.
			if (self.Animator.CurrentAnimation == 1)
			{
				if (!heroSpotted)
				{
					if (hero.collisionRect.Intersects(patrolRect))
					{
						SpotHero();
						WakeFellowGawks();
					}
				}
				else if (looseGripCooldown > 0)
				{
					looseGripCooldown--;
					if (looseGripCooldown <= 0)
					{
						// Lowers the home point by 64 px, so later returns aim below the original
						// perch. The spread animation lasts 30 to 45 frames of flapTimer before
						// PerformMovement switches it to "fall".
						origPos += new Vector2(0f, 64f);
						CreateWingSpreadEffect();
						self.Animator.setAnimation("spread");
						flapTimer = 30 + Utility.Randomize(15);
						WakePeeks();
					}
				}
			}
			// The fall animation moves the gawk here rather than in PerformMovement. During frames
			// 0 to 3 it speeds up by maxDecentSpeed/25 per frame, capped at maxDecentSpeed; for
			// example, with a cap of 6 that is 0.24 per frame, reaching the cap after 25 frames.
			// While on frame 4 the gawk is lifted by 0.5 per tick.
			if (self.Animator.AnimationPlaying == "fall")
			{
				if (self.Animator.CurrentFrame < 4)
				{
					velocity.Y += maxDecentSpeed / 25f;
					if (velocity.Y > maxDecentSpeed)
					{
						velocity.Y = maxDecentSpeed;
					}
				}
				else
				{
					var changedFrame = self.Animator.CurrentChangedFrame();
					if (changedFrame == 4 && self.IsInsideView(level))
					{
						AudioManager.PlaySound("EnemyGawkBigFlap", "gawkBigflap");
					}
					if (self.Animator.CurrentFrame == 4)
					{
						velocity.Y -= 0.5f;
					}
				}
				pos += velocity;
				self.SetPosition(pos);
			}
			// Chooses one of three modes: normal flight when there is no knockback and stunHp is
			// positive, the pickup state when stunHp is zero or less, and otherwise knockback
			// drift.
			if (knockBackSpeed <= 0f && stunHp > 0)
			{
				PerformMovement();
			}
			else if (stunHp <= 0)
			{
				if (pickup.isPickedUp)
				{
					// While carried, the squirm countdown is held at 240 and the gawk faces the
					// same way as the hero.
					stunCooldown = 240;
					self.IsFlipped = level.hero.IsFlipped;
				}
				else
				{
					if (pickup.PlayerThrown)
					{
						// A thrown gawk that overlaps another enemy which accepts "thrownGawk"
						// bounces off. It goes up with force 4 to 5 and sideways at 335 or 205
						// degrees, depending on the side, at speed 2 to 3, or 6 to 8 if already
						// dead. Each enemy that accepts the hit sets this velocity again.
						var closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
						foreach (var sprite in closeSprites)
						{
							if (sprite != self && sprite.CollidesWith(self))
							{
								var baseEnemyMovement = sprite.TryGetAnimator<BaseEnemyMovement>();
								if (baseEnemyMovement.HasValue && baseEnemyMovement.Value.HurtEnemy(0, "thrownGawk", this))
								{
									grav.force = -(4f + Utility.Randomize(1f));
									var throwSpeed = 2f + Utility.Randomize(1f);
									var bulletDir = 335;
									if (sprite.X > self.X)
									{
										bulletDir = 205;
									}
									if (health <= 0)
									{
										throwSpeed = 6f + Utility.Randomize(2f);
									}
									pickup.SetVelocity(throwSpeed, Geometry.Rad(bulletDir));
									pickup.thrown = true;
									hurtDelay = 0;
								}
							}
						}
					}
					// While grav.collision[3] is clear and the gawk is alive, it spins by 4
					// degrees per unit of horizontal speed each frame. Otherwise it is set
					// upright.
					if (!grav.collision[3] && health > 0)
					{
						self.angle -= Geometry.Rad(velocity.X * 4f);
					}
					else
					{
						self.angle = 0f;
					}
					// The cycle repeats: from 240 the gawk squirms at 180, 120 and 60, reaches 0,
					// restarts at 61 and squirms again one tick later at 60. So a grounded,
					// visible, uncarried gawk squirms every 60 frames.
					if (stunCooldown > 0)
					{
						stunCooldown--;
						if (stunCooldown <= 0)
						{
							stunCooldown = 61;
						}
						else if (stunCooldown % 60 == 0 && grav.collision[3] && self.IsInsideView(level))
						{
							SetShakeAmount(3f);
							AudioManager.PlaySound("EnemyGawkSquirm", "kickoff");
							// The two dust puffs sit 8 px either side of the centre and mirror
							// each other.
							var textureSprite = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\feetDust_21x12_strip9", self.CenterX - 8, self.Y + 6, 0.12f, level.spriteLayer, 0f, self.IsFlipped, 0f, true);
							textureSprite.SetOriginX(16);
							textureSprite.IsFlipped = false;
							textureSprite = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\feetDust_21x12_strip9", self.CenterX + 8, self.Y + 6, 0.12f, level.spriteLayer, 0f, self.IsFlipped, 0f, true);
							textureSprite.SetOriginX(16);
							textureSprite.IsFlipped = true;
						}
					}
				}
			}
			else
			{
				if (knockBackSpeed > 0f)
				{
					knockBackSpeed -= 0.3f;
				}
				Geometry.MoveInDirection(ref pos, knockBackSpeed, knockBackAngle);
				self.SetPosition(pos);
			}
			// A webbed gawk that falls more than 128 px below the camera view is destroyed
			// outright, without Kill or an item drop.
			if (self.Animator.IsAnimationPlaying("webbed") && self.Y > level.cam.ViewRect.Bottom + 128)
			{
				self.destroy();
			}
		}

		/// <summary>
		/// Empty hook, called when the gawk lets go of its perch; subclasses may override it.
		/// </summary>
		protected virtual void CreateWingSpreadEffect()
		{
		}

		protected void SetFlyAnim(int frame = 0)
		{
			var animation = isMasked ? "flyMask" : "fly";
			self.Animator.setAnimation(animation, true, frame);
		}

		/// <summary>
		/// Staggers the peeks' drops at 15, 30, 45 and so on, in the order they were added.
		/// </summary>
		public void WakePeeks()
		{
			if (peekList == null)
			{
				return;
			}
			var dropDelay = 15;
			foreach (var peek in peekList)
			{
				peek.SetDropDelay(dropDelay);
				dropDelay += 15;
			}
		}

		/// <summary>
		/// Handles each action string in its own branch and returns true when that branch takes the
		/// hit. Actions that reach the end, or whose conditions fail, go to the base handler.
		/// </summary>
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (action == "waterfall")
			{
				velocity += new Vector2(0f, 1f);
				velocity.Y = Utility.Max(velocity.Y, 7f);
				SetShakeAmount(2f, 2f);
				return true;
			}
			// A web or swish hit on a gawk that is not yet a pickup picks a random sideways speed
			// of 1 to 2 in either direction and an upward force. It passes them to the pickup as a
			// speed and angle, then calls Trap. For example, velocity.X 1.5 and force -2.5 give a
			// launch speed of about 2.92.
			if ((action == "twigWeb" || action == "twigSwish") && stunHp > 0)
			{
				var twigWebBullet = otherMovement as TwigWebBullet;
				if (twigWebBullet != null)
				{
					twigWebBullet.DestroyWithEffect();
				}
				if (stunHp > 0)
				{
					grav.active = true;
					grav.force = -2f - Utility.Randomize(1f);
					velocity.X = 1f + Utility.Randomize(1f);
					if (Utility.Randomize(2) == 0)
					{
						velocity.X = -velocity.X;
					}
					var v = new Vector2(velocity.X, grav.force);
					var magnitude = v.Length();
					var angle = Geometry.GetAngle(v);
					pickup.SetVelocity(magnitude, angle);
					pickup.thrown = true;
					Trap(otherMovement);
					level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
					return true;
				}
			}
			if (action == "explode" && health > 0)
			{
				if (isMasked)
				{
					KnockOffMask(otherMovement.self);
				}
				hurtDelay = maxHurtDelay;
				self.Animator.setAnimation("hurt");
				Kill();
				return true;
			}
			// Kill runs first, so the visuals below play over a gawk that is already dying. The
			// local self is the hitter's sprite, which is why this gawk's own sprite is written as
			// this.self.
			if ((action == "thrownGawk" || action == "Guardian1") && health > 0)
			{
				Kill();
				var self = otherMovement.self;
				flashDelay = 12;
				tintTimer = 12;
				this.self.Tint = new Color(173, 230, 255);
				hurtDelay = 30;
				if (stunHp > 0)
				{
					this.self.Animator.setAnimation("hurt");
				}
				knockBackAmount = 2f;
				knockBackSpeed = 4f + Utility.Randomize(2f);
				// When grav.collision[3] is set and the gawk is a pickup, it is relaunched through
				// the pickup at 315 or 225 degrees plus or minus about 5. Otherwise it is knocked
				// straight away from the hitter.
				if (grav.collision[3] && stunHp <= 0)
				{
					knockBackAngle = 315f;
					if (self.X > this.self.X)
					{
						knockBackAngle = 225f;
					}
					knockBackAngle += 5f - Utility.Randomize(10f);
					knockBackAngle = Geometry.Rad(knockBackAngle);
					knockBackSpeed = 2f + Utility.Randomize(1f);
					grav.MaxPull = 0.25f;
					grav.PullDelay = 0.25f;
					pickup.Launch(knockBackAngle, 1f + Utility.Randomize(0.25f));
				}
				else
				{
					knockBackAngle = Geometry.PointDirection(self.CenterX, self.CenterY, this.self.CenterX, this.self.CenterY);
					knockBackSpeed = 4f + Utility.Randomize(2f);
				}
				return true;
			}
			if ((action == "fruit" || action == "heroRoll") && health > 0 && stunHp > 0)
			{
				if (action == "fruit")
				{
					// Fruit does 2 damage, or 6 when its throw damage is above 3. With the
					// starting health of 3, a weak fruit leaves 1 health and a strong one kills.
					var fruitDamage = 2;
					var fruit = otherMovement as Fruit;
					if (fruit != null && fruit.GetThrowDamage() > 3)
					{
						fruitDamage = 6;
					}
					health -= fruitDamage;
					if (health <= 0)
					{
						Kill();
					}
				}
				flashDelay = 12;
				CreateHitSteamEffect(self.CenterX, self.CenterY);
				flashDelay--;
				hurtDelay = 180;
				dazeDelay = 180;
				if (stunHp > 0)
				{
					self.Animator.setAnimation("hurt");
				}
				if (isMasked)
				{
					KnockOffMask(otherMovement.self);
				}
				// A hero roll pushes the gawk 8 px along angle 0, or along 180 when the gawk is
				// left of the hero. The same speed then keeps it drifting.
				if (action == "heroRoll")
				{
					knockBackSpeed = 8f;
					knockBackAngle = Geometry.Rad(0f);
					if (self.X < level.hero.X)
					{
						knockBackAngle = Geometry.Rad(180f);
					}
					Geometry.MoveInDirection(ref pos, knockBackSpeed, knockBackAngle);
				}
				var hitFruit = otherMovement as Fruit;
				if (hitFruit != null)
				{
					knockBackAmount = 2f;
					knockBackSpeed = 4f + Utility.Randomize(2f);
					if (grav.collision[3] && stunHp <= 0)
					{
						knockBackAngle = 315f;
						if (hitFruit.self.X > self.X)
						{
							knockBackAngle = 225f;
						}
						knockBackAngle += 5f - Utility.Randomize(10f);
						knockBackAngle = Geometry.Rad(knockBackAngle);
						knockBackSpeed = 2f + Utility.Randomize(1f);
						grav.MaxPull = 0.25f;
						grav.PullDelay = 0.25f;
						pickup.Launch(knockBackAngle, 1f + Utility.Randomize(0.25f));
					}
					else
					{
						knockBackAngle = Geometry.PointDirection(hitFruit.self.Center, self.Center);
						knockBackSpeed = 4f + Utility.Randomize(2f);
					}
				}
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}

		/// <summary>
		/// Does anything only while stunHp is positive. Setting stunHp to 0 puts
		/// CheckCurrentAnimation into its pickup branch from the next frame.
		/// </summary>
		public void Trap(SpriteAnimator otherMovement)
		{
			if (stunHp > 0)
			{
				stunHp = 0;
				flashDelay = 12;
				self.Animator.setAnimation("webbed");
				pickup.active = true;
				if (isMasked)
				{
					KnockOffMask(otherMovement.self);
				}
				// Moves the origin to the middle and shifts Y by the change in origin.Y, so the
				// sprite does not jump on screen. For example, if origin.Y went from 70 to 35, Y
				// would drop by 35.
				var y = self.origin.Y;
				self.setOriginMiddle();
				self.Y -= (int) (y - self.origin.Y);
				self.SetCollisionDefinition(-16, -16, 32, 32);
				// The collision box has changed, so the gravity detectors must be rebuilt from it.
				grav.RecalculateDetectors(self);
				grav.MaxPull = grav.PullDelay = 0.3f;
				enemyDamage = 0;
				stunCooldown = 240;
				AudioManager.PlaySound("EnemyGawkTrap", "gawkBigflap");
				AudioManager.PlaySound("EnemyGawkTrap", "hitWall1");
				CreateHitSteamEffect(self.X, self.Y);
			}
		}

		/// <summary>
		/// The local named hero is the point being steered to: the Target when one is set,
		/// otherwise the hero's position.
		/// </summary>
		protected virtual void PerformMovement()
		{
			var mybe = Target;
			var hero = mybe.OrElse(level.hero.Position);
			horizontalFlightTimer = Utility.StepTowards(horizontalFlightTimer, 1);
			var animationPlaying = self.Animator.AnimationPlaying;
			if (animationPlaying == "spread")
			{
				flapTimer--;
				if (flapTimer <= 0)
				{
					self.Animator.setAnimation("fall");
					flapTimer = 15 + Utility.Randomize(15);
				}
			}
			// Steering runs only while "fly" or "flyMask" is playing. The spread and fall phases
			// are handled above and in CheckCurrentAnimation.
			if (animationPlaying == "fly" || animationPlaying == "flyMask")
			{
				var dist = Geometry.PointDistance(origPos, self.Pos);
				// The hero's distance is measured from the home point, not from the gawk. The gawk
				// therefore reacts only when the hero comes within 300 px of its home and it is
				// facing the hero while visible.
				var distHero = Geometry.PointDistance(origPos, level.hero.Pos);
				if (!goBackToStart)
				{
					if (distHero < 300f && self.IsInsideView(level))
					{
						bool facingHero;
						if (self.X < level.hero.X)
						{
							facingHero = !self.IsFlipped;
						}
						else
						{
							facingHero = self.IsFlipped;
						}
						if (!dontChaseOtus && facingHero)
						{
							// The surprise stretch and sound play only on a switch away from a set
							// target, not on every frame in which the hero is seen.
							if (Target != Option<Point>.None)
							{
								surpriseEffect.PerformStretch(0.05f);
								AudioManager.PlaySound("GawkSpot", "spot");
								CreateSurpriseEffect();
							}
							Target = Option<Point>.None;
							backToStartDelay = 180;
							patrolDelay = 30;
						}
					}
					// backToStartDelay counts down on every flight frame and is reset to 180
					// whenever the hero is seen. If the hero goes unseen for 180 frames, the gawk
					// turns home, unless it chases persistently.
					if (!dontChaseOtus && !ChasesPersistently)
					{
						backToStartDelay--;
						if (backToStartDelay <= 0)
						{
							goBackToStart = true;
							Target = origPos.AsPoint();
						}
					}
				}
				else
				{
					if (Target == Option<Point>.None && !ChasesPersistently)
					{
						Target = origPos.AsPoint();
					}
					if (dist < 128f)
					{
						goBackToStart = false;
					}
				}
				if (startMovingHorizontally)
				{
					// When heading home, the gawk aims for the home X plus patrolOffsetX and slows
					// toward zero at half acceleration once past it. After lingering for
					// patrolDelay frames at 0.25 speed or less, it picks a new offset of 8 to 40
					// px on the side it faces and turns toward it.
					if (Target == origPos.AsPoint())
					{
						if (self.IsFlipped)
						{
							if (self.X < hero.X + patrolOffsetX)
							{
								velocity.X = Utility.StepTowards(velocity.X, accelX * 0.5f, 0f);
							}
							else
							{
								velocity.X = Utility.StepTowards(velocity.X, accelX, -maxVelocityX);
							}
						}
						else if (self.X > hero.X + patrolOffsetX)
						{
							velocity.X = Utility.StepTowards(velocity.X, accelX * 0.5f, 0f);
						}
						else
						{
							velocity.X = Utility.StepTowards(velocity.X, accelX, maxVelocityX);
						}
						if (Utility.Abs(velocity.X) <= 0.25f)
						{
							patrolDelay--;
							if (patrolDelay <= 0)
							{
								patrolDelay = 180;
								if (self.IsFlipped)
								{
									patrolOffsetX = 8 + Utility.Randomize(32);
								}
								else
								{
									patrolOffsetX = -(8 + Utility.Randomize(32));
								}
								self.IsFlipped = self.X >= hero.X + patrolOffsetX;
							}
						}
					}
					else if (hero.X > self.X)
					{
						velocity.X = Utility.StepTowards(velocity.X, accelX, maxVelocityX);
					}
					else if (hero.X < self.X)
					{
						velocity.X = Utility.StepTowards(velocity.X, accelX, -maxVelocityX);
					}
				}
				CheckFlipped();
				// The flap animation runs twice as fast when the gawk is at or above the target.
				var animationSpeed = (self.Y <= hero.Y) ? 0.12f : 0.06f;
				self.Animator.setAnimationSpeed("fly", animationSpeed);
				self.Animator.setAnimationSpeed("flyMask", animationSpeed);
				flapTimer--;
				// A flap starts only when the current animation has ended, and only if the target
				// is above or the automatic flap timer has run out. The lift is 3 to 7 when the
				// target is more than 256 px above, 1 to 2 when it is more than 32 px below, and 3
				// to 4 otherwise.
				if (hero.Y < self.Y || (flapTimer <= 0 && flapAutomaticly))
				{
					if (self.Animator.AnimationFinished)
					{
						SetFlyAnim();
						if (hero.Y < self.Y - 256)
						{
							velocity.Y = -(3f + Utility.Randomize(4f));
						}
						else if (hero.Y > self.Y + 32)
						{
							velocity.Y = -(1f + Utility.Randomize(1f));
						}
						else
						{
							velocity.Y = -(3f + Utility.Randomize(1f));
						}
						flapTimer = 60 + Utility.Randomize(30);
						if (self.IsInsideView(level))
						{
							AudioManager.PlaySound("EnemyGawkFlap", "gawkFlap");
						}
						// The first flap after horizontalFlightTimer reaches zero allows
						// horizontal steering and lowers the fall cap to 3.
						if (!startMovingHorizontally && horizontalFlightTimer <= 0)
						{
							startMovingHorizontally = true;
							maxDecentSpeed = 3f;
						}
					}
				}
				// Gravity adds maxDecentSpeed/20 per frame, capped at maxDecentSpeed. With a cap
				// of 3, that is 0.15 per frame, so the cap is reached 20 frames after reaching
				// zero.
				if (hero.Y > self.Y)
				{
					velocity.Y += maxDecentSpeed / 20f;
				}
				else
				{
					velocity.Y += maxDecentSpeed / 20f;
				}
				if (velocity.Y > maxDecentSpeed)
				{
					velocity.Y = maxDecentSpeed;
				}
				pos += velocity;
				self.SetPosition(pos);
			}
		}

		/// <summary>
		/// After hurting the hero the gawk heads home at once. Unless it chases persistently, its
		/// target is set to its home point and every fellow gawk is sent home too.
		/// </summary>
		public override void OnHurtHero()
		{
			backToStartDelay = 0;
			goBackToStart = true;
			if (!ChasesPersistently)
			{
				Target = origPos.AsPoint();
				if (fellowGawks != null)
				{
					foreach (var enemyGawkMovement in fellowGawks)
					{
						enemyGawkMovement.ReturnHome();
					}
				}
			}
			base.OnHurtHero();
		}

		public void ReturnHome()
		{
			backToStartDelay = 0;
			goBackToStart = true;
			Target = origPos.AsPoint();
		}

		public void SetLooseGripCooldown(int c)
		{
			looseGripCooldown = c;
		}

		/// <summary>
		/// A velocity of exactly zero leaves the facing unchanged.
		/// </summary>
		protected void CheckFlipped()
		{
			if (velocity.X > 0f)
			{
				self.IsFlipped = false;
			}
			if (velocity.X < 0f)
			{
				self.IsFlipped = true;
			}
		}

		/// <summary>
		/// When "fall" ends, flight resumes at frame 5 with a flap sound. When "hurt" ends,
		/// hurtDelay counts down from here, with a shake every 30 frames.
		/// </summary>
		protected void CheckAnimationEnd()
		{
			if (!self.Animator.AnimationFinished)
			{
				return;
			}
			var animationPlaying = self.Animator.AnimationPlaying;
			if (!(animationPlaying == "fall"))
			{
				if (!(animationPlaying == "hurt"))
				{
					return;
				}
			}
			else
			{
				SetFlyAnim(5);
				self.Animator.CurrentFrame = 5;
				AudioManager.PlaySound("EnemyGawkFlap", "gawkFlap");
				return;
			}
			if (hurtDelay <= 0)
			{
				return;
			}
			hurtDelay--;
			if (hurtDelay % 30 == 0)
			{
				SetShakeAmount(3f);
			}
			if (hurtDelay > 0)
			{
				return;
			}
			// While knockback is still moving the gawk, hurtDelay is held at 1, so recovery waits
			// until the drift has stopped.
			if (knockBackSpeed > 0f)
			{
				hurtDelay = 1;
				return;
			}
			if (health > 0)
			{
				self.Animator.setAnimation("fly");
				self.Animator.CurrentFrame = 5;
			}
		}

		/// <summary>
		/// Peeks alternate sides of the gawk at a growing distance. The first is at +32 px;
		/// peekOffset then grows by 12 to 20, so the second might be at -44 and the third at about
		/// +58. Each is 44 to 52 px above the gawk.
		/// </summary>
		public EnemyPeekMovement AddPeek()
		{
			peeksSpawned++;
			var textureSprite = new TextureSprite(_spriteHandler, 27, 20, new[]
			{
				"Enemies\\Peek\\spr_Peek_27x20_strip2"
			});
			textureSprite.SpriteRenderer.loadTexture();
			textureSprite.X = self.X + peekOffset * peekOffsetScale;
			textureSprite.Y = self.Y - (44 + Utility.Randomize(8));
			peekOffsetScale = -peekOffsetScale;
			peekOffset += 12 + Utility.Randomize(8);
			var enemyPeekMovement = new EnemyPeekMovement(level, textureSprite, 1);
			// The exact-match red texture makes sturdier peeks, with 3 health and a random max
			// speed.
			if (self.Texture == "enemies\\gawk\\spr_gawkred_81x70")
			{
				enemyPeekMovement.health = 3;
				enemyPeekMovement.maxVelocity = 2 + Utility.Randomize(3);
			}
			enemyPeekMovement.SetGawkMother(this);
			textureSprite.AddAnimator(enemyPeekMovement);
			textureSprite.AddToLayer(level.spriteLayer);
			// The ID joins this gawk's ID, "Peek" and the running count, so every peek of one gawk
			// gets its own name in the enemy list.
			textureSprite.spriteID = self.spriteID + "Peek" + peeksSpawned;
			level.AddToEnemyList(textureSprite);
			if (peekList == null)
			{
				peekList = new List<EnemyPeekMovement>();
			}
			peekList.Add(enemyPeekMovement);
			return enemyPeekMovement;
		}

		public override void TangleInWeb(TwigWebController webController, TextureSprite parent, out bool endSearch, ref Vector2 pos, out bool searchForEnemy)
		{
			// Switches to the "webbed" animation and raises the zOrder so the tangled gawk draws
			// in front. The web is given extra pull before the base tangling logic runs.
			self.Animator.setAnimation("webbed");
			self.zOrder = 100000;
			webController.ApplyPullForce(2.5f);
			base.TangleInWeb(webController, parent, out endSearch, ref pos, out searchForEnemy);
		}

		/// <summary>
		/// Returns to flight. stunHp 4 ends the pickup state, gravity and pickup are switched off,
		/// and pos is synced from the sprite. Horizontal steering is suspended until
		/// horizontalFlightTimer has run down and the next flap starts it again.
		/// </summary>
		public override void UntangleFromWeb()
		{
			base.UntangleFromWeb();
			AudioManager.PlaySound("EnemyGawkFlap", "gawkFlap");
			SetFlyAnim(5);
			stunHp = 4;
			pos = self.Position.AsVector2();
			grav.active = false;
			grav.force = 0f;
			horizontalFlightTimer = 30;
			startMovingHorizontally = false;
			velocity.X = 0f;
			pickup.active = false;
		}

		public override void OnDestroy(Sprite parent)
		{
			// Removes this gawk from the shared manager that registered it in the constructor.
			base.OnDestroy(parent);
			manager.RemoveGawk(this);
		}

		/// <summary>
		/// Returns two lines of description for the two gunners listed; every other gunner gets
		/// None.
		/// </summary>
		public Option<string[]> GetDescription(Gunner gunner)
		{
			switch (gunner)
			{
			case Gunner.Mechanic:
				return new[]
				{
					"That's a gawk! I don't like them. They slam into you",
					"and hurt you. Better stay away from it!"
				};
			case Gunner.Alphonse:
				return new[]
				{
					"I guess that's some weak little creature?",
					"Probably best to just blast it."
				};
			case Gunner.Twig:
			default:
				return Option<string[]>.None;
			}
		}

		private readonly GawkManager manager;

		/// <summary>
		/// A positive value means the gawk flies normally; zero or less means it is a carriable
		/// pickup. Trap sets it to 0, and hits and untangling set it back to 4.
		/// </summary>
		protected int stunHp;

		/// <summary>
		/// Frames until the next squirm while the gawk lies as a pickup; it is held at 240 while
		/// carried.
		/// </summary>
		protected int stunCooldown;

		public Gravity grav;

		private Rectangle patrolRect;

		protected Vector2 velocity;

		/// <summary>
		/// Float position that drives the sprite. Movement code changes it and then copies it into
		/// the sprite with SetPosition.
		/// </summary>
		protected Vector2 pos;

		private int deathTimer;

		/// <summary>
		/// Frames an alerted perched gawk waits before letting go and spreading its wings.
		/// </summary>
		private int looseGripCooldown;

		private bool startMovingHorizontally;

		/// <summary>
		/// While positive, the gawk counts as stunned. It is counted down only once the "hurt"
		/// animation has finished.
		/// </summary>
		protected int hurtDelay;

		protected int flapTimer;

		protected float knockBackSpeed;

		protected float knockBackAngle;

		private DazeStarEffect dazeEffect;

		private int dazeDelay;

		/// <summary>
		/// Must reach zero before a flap can allow horizontal steering again; UntangleFromWeb sets
		/// it to 30.
		/// </summary>
		private int horizontalFlightTimer;

		private bool dontChaseOtus;

		private int origDamage;

		private float accelX;

		private List<EnemyGawkMovement> fellowGawks;

		private string[] fellowGawkNames;

		private List<EnemyPeekMovement> peekList;

		private int peeksSpawned;

		protected GawkPickup pickup;

		public bool heroSpotted;

		/// <summary>
		/// When set, the gawk never gives up a chase through the backToStartDelay countdown, and
		/// OnHurtHero does not send it or its fellows home.
		/// </summary>
		public bool ChasesPersistently;

		/// <summary>
		/// None means chase the hero's current position; a value is a fixed point to fly to, such
		/// as home.
		/// </summary>
		private Option<Point> m_target;

		protected bool isMasked;

		/// <summary>
		/// Home point taken from the starting position; it is lowered by 64 px when the gawk lets
		/// go of its perch.
		/// </summary>
		protected Vector2 origPos;

		protected bool goBackToStart;

		/// <summary>
		/// Flight frames left before an unsuccessful chase turns home.
		/// </summary>
		protected int backToStartDelay;

		/// <summary>
		/// Cap on downward speed, also used as the scale for per-frame gravity in flight and in
		/// falls.
		/// </summary>
		private float maxDecentSpeed = 7f;

		private float maxVelocityX = 2f;

		private int maxHurtDelay = 12;

		protected bool canBeHurt = true;

		private bool flapAutomaticly = true;

		/// <summary>
		/// The distance and side sign used for the next spawned peek; the sign flips on each spawn.
		/// </summary>
		private int peekOffset = 32;

		private int peekOffsetScale = 1;

		private StretchTweenEffect surpriseEffect;

		private Pool<ReuseSprite> surprisePool;

		/// <summary>
		/// Frames of near stillness before the home-patrol offset is re-picked; the new offset is
		/// stored in patrolOffsetX.
		/// </summary>
		private int patrolDelay;

		private int patrolOffsetX;

		private int patrolOffsetY;
	}
}
