/*
 * Runs a boss that patrols a rectangle on the ground in a mask, charges, and fires volleys of
 * paired fire bolts. Spin attacks, rolls, fruit and thrown weights knock the mask off as a pickup,
 * and the boss then walks or flies back to put it on again. Ordinary bullets ricochet while the
 * mask is worn and deal damage only while it is off. Reaching zero health on the ground leads to a
 * jump into a flying phase with 15 health; reaching zero while flying starts a timed run of
 * explosions. Update ticks shared timers, then CheckAnimation runs the behaviour of the current
 * animation and CheckAnimationEnd chains finished ones. The fields maskMove, pos, velocity and the
 * timers carry state between these paths.
 */
using System;
using System.Linq;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement.SpriteClasses;
using GamedevUtility;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// Whether the mask is worn is encoded only by maskMove being null, so any change to mask
	/// handling must keep that field in step with the mask pickup sprite.
	/// </summary>
	public class EnemyMaskedTortoise : BaseEnemyMovement
	{
		/// <summary>
		/// Indices 0 to 20 into the 21 slots created for anims; the constructor lists the 21
		/// texture names in the same order.
		/// </summary>
		const int AnimationBase = 0;
		const int AnimationLightup = 1;
		const int AnimationIdle = 2;
		const int AnimationMove = 3;
		const int AnimationMoveShoot = 4;
		const int AnimationMoveNoMask = 5;
		const int AnimationHurt = 6;
		const int AnimationEquipMask = 7;
		const int AnimationJumpToSpawnWings = 8;
		const int AnimationSpawnWings = 9;
		const int AnimationFly = 10;
		const int AnimationFlyNoMask = 11;
		const int AnimationFlyEquipMask = 12;
		const int AnimationFlyHurt = 13;
		const int AnimationFlyDefeat = 14;
		const int AnimationFlyShoot = 15;
		const int AnimationMoveNoBlink = 16;
		const int AnimationIdleMask = 17;
		const int AnimationIdleNoMask = 18;
		const int AnimationTurnMask = 19;
		const int AnimationTurnNoMask = 20;

		/// <summary>
		/// Index of the 13-frame strip defined second on both charge sprites; index 0 is the
		/// 9-frame strip.
		/// </summary>
		const int ChargeAnimationFinished = 1;

		/// <summary>
		/// Two glow sprites shown while a charge completes. UpdateChargeEffect places them every
		/// frame, and they stay hidden until chargeBulletTimer runs out.
		/// </summary>
		readonly TextureSprite sprCharge;
		readonly TextureSprite sprCharge2;
		readonly TextureSpriteAnimator anims;
		/// <summary>
		/// Gravity on the tortoise. Its CheckLeft and CheckRight also serve as wall probes for
		/// pixel stepping, and its pull is set to zero once flight begins.
		/// </summary>
		readonly Gravity grav;
		readonly HealthBarBoss HPBar;

		/// <summary>
		/// Null while the mask is worn. It is set by CreateMask when the mask is knocked loose, and
		/// cleared again when the tortoise overlaps the mask or is defeated in the air.
		/// </summary>
		TortoiseMaskMovement maskMove;
		/// <summary>
		/// Frames until the next pair of bolts; it is set to 1 when a charge ends so that the
		/// volley starts on the next frame.
		/// </summary>
		int shootTimer;
		/// <summary>
		/// Frames until the charge glow appears. It starts at 90 and is reset to 90 after each full
		/// volley or hit.
		/// </summary>
		int chargeBulletTimer = 90;
		/// <summary>
		/// Taken from definedRectangles[0]. On the ground its left and right edges are the turn
		/// points; in flight, being inside it selects the gentler steering constants.
		/// </summary>
		Rectangle patrolRect;
		int patrolTimer;
		/// <summary>
		/// Frames to hold the shoot animation before returning to the plain move or fly animation
		/// at the same frame.
		/// </summary>
		int shootFrameTimer;
		/// <summary>
		/// Pairs fired in the current volley; the volley ends at 5 on the ground and at 3 in the
		/// air.
		/// </summary>
		int bulletsShot;
		/// <summary>
		/// Set at the top of the wings jump and by InstaKill; nothing in this class clears it.
		/// </summary>
		bool isFlying;
		/// <summary>
		/// Latch so the jump impulse is applied once, even though frame 1 of the jump animation may
		/// last several updates.
		/// </summary>
		bool isJumpingToSpawnWings;
		/// <summary>
		/// Countdown to the next death explosion, and deathExplosions counts how many have gone
		/// off.
		/// </summary>
		int deathEffectTimer;
		int deathExplosions;
		/// <summary>
		/// When this reaches zero, the tortoise turns to the hero and starts the jump that leads
		/// into flight.
		/// </summary>
		int spawnWingsTimer;
		/// <summary>
		/// Stun time after a hit: the sprite flickers, is harmless, slides on the ground, and then
		/// goes for the mask.
		/// </summary>
		int recoveryTimer;
		/// <summary>
		/// Delay after putting the mask back on before walking, or before jumping if health is
		/// already zero.
		/// </summary>
		int startWalkingTimer;
		/// <summary>
		/// Makes the flap sound play once per visit to fly frame 3; it is re-armed on frame 7.
		/// </summary>
		bool flapSoundPlayed;
		/// <summary>
		/// Extra frames spent on the finished turn animation before walking resumes.
		/// </summary>
		int moveDelay;
		/// <summary>
		/// While true, the boss health bar is kept from hiding and overlap with the Mechanic NPC is
		/// reported to it.
		/// </summary>
		bool isBattleStarted;
		int phase2MusicDelay;
		/// <summary>
		/// Float position used for flight. The ground code keeps pos.X equal to self.X so that
		/// flight starts from the current spot.
		/// </summary>
		Vector2 pos;
		/// <summary>
		/// Pixels per frame. On the ground X carries the knockback slide; in flight X and Y drive
		/// MoveByVelocity.
		/// </summary>
		Vector2 velocity;
		/// <summary>
		/// Frames after the wings appear before steering starts; when it runs out, the cutscene
		/// bars and hero input lock are released.
		/// </summary>
		int flyDelay;
		/// <summary>
		/// Frames to keep the sprite fully transparent; recovery uses it to flicker.
		/// </summary>
		int blinkDelay;
		/// <summary>
		/// Starts with 20 health and a 20-point boss bar. It sets up the tortoise, charge sprites
		/// and animations, and if the defeat flag is already saved it leaves only a mask behind.
		/// </summary>
		public EnemyMaskedTortoise(Level level, TextureSprite self) : base(level, self)
		{
			this.health = 20;
			this.self.UpdateOffscreen = true;
			this.self.ObstacleEnabled = false;

			// The 21 texture names are in the same order as the Animation constants.
			this.self.SetNewTexture(@"Enemies\MaskedTortoise\", 129, 124,
				"spr_MaskedTortoise_129x124",
				"sprLightup_strip5",
				"sprIdle",
				"sprMoveBlinkEye_strip8",
				"sprMoveShoot_strip8",
				"sprMoveNoMask_strip8",
				"sprHit_strip3",
				"sprEquipMask_strip8",
				"sprJump_strip2",
				"sprSpawnWings_strip7",
				"sprFly_strip8",
				"sprFlyNoMask_strip8",
				"sprFlyEquipMask_strip8",
				"sprFlyHit_strip3",
				"sprFlyDeath",
				"sprFlyShoot_strip8",
				"sprMove_strip8",
				"idleMask",
				"idleNoMask",
				"turnMask_strip5",
				"turnNoMask_strip5");

			this.self.SpriteRenderer.loadTexture();

			// Registers level events; the two added further down are started from bulletDamage
			// when health runs out.
			LevelCreator.AddEvent(level, @"DungeonVellie\geddyWebDoomed");
			LevelCreator.AddEvent(level, @"DungeonVellie\geddyWebComments");
			LevelCreator.AddEvent(level, @"DungeonVellie\otusBrokeFreeFromWeb");
			LevelCreator.AddEvent(level, @"DungeonVellie\GeddyBrokeFreeFromWebs");

			// The two charge sprites have identical setups. Animation 0 is the 9-frame strip and
			// animation 1 is the 13-frame strip, whose end CheckAnimation waits for before firing.
			sprCharge = new TextureSprite(this._spriteHandler);
			sprCharge.SetNewTexture(@"Bullets\", 74, 74,
				"sprChargeLoop_74x74_strip9",
				"sprChargeFinished_74x74_strip13");
			sprCharge.CreateAnimations(level, 2, true);
			sprCharge.DefineAnimation(9, -1, 0, 0.12f, -1, "");
			sprCharge.DefineAnimation(13, 0, 0, 0.06f, -1, "");
			sprCharge.AddToLayer(this.level.spriteLayer);
			sprCharge.setOriginMiddle();
			sprCharge.Visible = false;
			sprCharge2 = new TextureSprite(this._spriteHandler);
			sprCharge2.SetNewTexture(@"Bullets\", 74, 74,
				"sprChargeLoop_74x74_strip9",
				"sprChargeFinished_74x74_strip13");
			sprCharge2.CreateAnimations(level, 2, true);
			sprCharge2.DefineAnimation(9, -1, 0, 0.12f, -1, "");
			sprCharge2.DefineAnimation(13, 0, 0, 0.06f, -1, "");
			sprCharge2.AddToLayer(this.level.spriteLayer);
			sprCharge2.setOriginMiddle();
			sprCharge2.Visible = false;
			// With the origin at the bottom, self.Y is the feet, which is why bolts, glows and
			// effects use upward offsets such as Y - 68, Y - 74 and Y - 32.
			this.self.setOriginBottom();
			ScareGeddy = false;

			// Entries given a string name can also be started by that name, as CheckAnimation does
			// with "turnMask" and "moveMask". EquipMask and FlyEquipMask pass Idle and Fly as an
			// extra argument.
			anims = new TextureSpriteAnimator(level, this.self, 21);
			anims.setAnimationDetails(AnimationBase, 1, -1, 0, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationLightup, 5, 0, 0, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationIdle, 1, -1, 0, 0.12f, "idle");
			anims.setAnimationDetails(AnimationMove, 8, -1, 0, 0.12f, "moveMask");
			anims.setAnimationDetails(AnimationMoveShoot, 8, -1, 0, 0.12f, "moveMaskShoot");
			anims.setAnimationDetails(AnimationMoveNoMask, 8, -1, 0, 0.12f, "moveNoMask");
			anims.setAnimationDetails(AnimationHurt, 3, -1, 1, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationEquipMask, 8, 0, 0, 0.12f, AnimationIdle, "equipMask");
			anims.setAnimationDetails(AnimationJumpToSpawnWings, 2, 0, 0, 1f, -1, "");
			anims.setAnimationDetails(AnimationSpawnWings, 7, 0, 0, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationFly, 8, -1, 0, 0.12f, "fly");
			anims.setAnimationDetails(AnimationFlyNoMask, 8, -1, 0, 0.12f, "flyNoMask");
			anims.setAnimationDetails(AnimationFlyEquipMask, 8, 0, 0, 0.12f, AnimationFly, "");
			anims.setAnimationDetails(AnimationFlyHurt, 3, -1, 1, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationFlyDefeat, 1, 0, 0, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationFlyShoot, 8, -1, 0, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationMoveNoBlink, 8, -1, 0, 0.12f, -1, "");
			anims.setAnimationDetails(AnimationIdleMask, 1, 0, 0, 0.1f, -1, "idleMask");
			anims.setAnimationDetails(AnimationIdleNoMask, 1, 0, 0, 0.1f, -1, "idleNoMask");
			anims.setAnimationDetails(AnimationTurnMask, 5, 0, 0, 0.16f, -1, "turnMask");
			anims.setAnimationDetails(AnimationTurnNoMask, 5, 0, 0, 0.16f, -1, "turnNoMask");
			anims.active = true;
			anims.Loop = true;
			this.self.AddAnimator(anims);

			flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			reflectShader = new ReflectShader(_spriteHandler, self, .04f, 0.02f);

			grav = MovementCreator.CreateGravityMovement(this.self, level);
			self.AddAnimator(grav);

			// The patrol bounds come from the sprite's first defined rectangle, so the placed
			// sprite must define one; the no-mask walk uses definedRectangles[1].
			patrolRect = this.self.definedRectangles[0];
			LevelCreator.AddEvent(level, @"DungeonVellie\defeatGuardian");
			LevelCreator.AddEvent(level, @"DungeonVellie\guardianSpawnWings");

			this.self.AddAnimator(new FocusPointMovement(_spriteHandler, self, 600, false));

			enemyDamage = 15;
			KnockOutHero = true;
			HPBar = level.guiUpdater.CreateHealthBarBoss(health);

			// CreateMask must run before the sprite is moved away, because it places the mask at
			// the tortoise's current X and Y; the mask pickup stays in the level after the
			// tortoise is destroyed.
			if(level.CurrentPlayerInfo.gameFlags.ContainsKey("guardianTortoiseDefeated"))
			{
				this.CreateMask(self.X);
				this.self.SetPosition(-1000, -1000);
				this.self.destroy();
			}
		}

		/// <summary>
		/// Lets outside code start or stop the battle-only per-frame work in Update.
		/// </summary>
		public void SetBattleStarted(bool b)
		{
			isBattleStarted = b;
		}

		/// <summary>
		/// A spin attack only knocks the mask; it is passed the bullet sprite, whose X picks the
		/// mask's landing side. A thrown weight knocks the mask off first, so it falls through to
		/// the damage branch in the same call. If the mask is still on, the bullet is reflected and
		/// the bar shakes. If the mask is off, damage is applied, and reaching zero health either
		/// starts the ground-to-air change or the final death run. At zero health bullets pass
		/// through, and the base class is always called last.
		/// </summary>
		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (this.health > 0)
			{
				if (bullet.bulletType == BulletType.HeroSpinAttack) AttackedByHero(bullet.self);
				else
				{
					// This runs before the mask test, so a weight hit can create the mask and make
					// the check below see it as off.
					if (isProjectile && bullet.self != null && bullet.self.TryGetAnimator<WeightBigMovement>().HasValue)
					{
						AttackedByHero(level.hero);
					}

					if(this.maskMove == null)
					{
						bulletCollision = BulletCollisionType.Reflect;
						tintTimer = 7;
						self.Tint = DefinedColors.ReflectColor;
						AudioManager.PlaySound("EnemyMaskedTortoiseRicochet", "ricochet");
						HPBar.ErrorShake();
					}
					else
					{
						this.flashEffect.SetColor(Color.White);
						this.bulletCollision = BulletCollisionType.Destroy;
						string hurtSound = "guardianHurt1";
						// Picks between the two hurt sounds by a roll under 50 out of 100.
						if (Utility.Randomize(100) < 50) hurtSound = "guardianHurt2";
						AudioManager.PlaySound("TortoiseDamage", hurtSound);
						this.health -= damage;
						level.guiUpdater.HealthBarBoss.DecreaseHp(damage);
						flashDelay = 7;
						level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3, 16, self.Layer);
						SetShakeAmount(4f, 0, true);

						// The grounded defeat path still needs the tortoise to reach its mask: the
						// recovery leads into MoveNoMask, equipping sets startWalkingTimer, and
						// that timer then sets spawnWingsTimer because health is zero.
						if (this.health <= 0)
						{
							isBattleStarted = false;
							if (!isFlying)
							{
								SetShakeAmount(6f, 0, true);
								this.anims.setAnimation(AnimationHurt);
								recoveryTimer = 120;
								AudioManager.PlaySound("EnemyMaskedTortoiseSpawnWings", "sndEnemyDeath");
								flashDelay = 12;
								// This slow frame speed is replaced with 0.12 when the recovery
								// ends.
								this.anims.setAnimationSpeed(AnimationMoveNoMask, 0.06f);
								level.CutsceneManager.RequestCutsceneBars("maskedtortoise");
								// The hero is locked and the bars stay up until flyDelay runs out
								// after the wings appear.
								level.heroMove.InputDisabled.AddRequest("maskedtortoise");
								level.heroMove.horizontalSpeed = 0;

								if(level.heroMove.IsFlying)
								{
									level.heroMove.gravity.force = 0;
								}

								StartEvent(@"DungeonVellie\guardianSpawnWings");
								CreateWhiteCircleEffect(this.self.X, this.self.Y - 32, 1);
								CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180, 5, 8, null);
							}
							else
							{
								this.anims.setAnimation(AnimationFlyDefeat);
								SetShakeAmount(6f, 0, true);
								deathEffectTimer = 30;
								AudioManager.stopSound("tortoisePhase2");
								StartEvent(@"DungeonVellie\defeatGuardian");
								AudioManager.PlaySound("EnemyMaskedTortoiseDefeat", "sndEnemyDeath");
								// Only the reference is dropped; the mask sprite stays in the
								// level, and the no-mask flight code stops chasing it.
								if(maskMove != null)
								{
									maskMove = null;
								}
								CreateWhiteCircleEffect(this.self.X, this.self.Y - 32, 1);
								CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180, 5, 8, null);
							}
						}
						else
						{
							AudioManager.PlaySound("EnemyMaskedTortoiseHit", "sndHit");
							CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180, 1, 8, null);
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
		/// Both flashDelay and tintTimer must be zero, so hits during the 7-frame flash or the
		/// ricochet tint are ignored. Either branch stuns the tortoise for 90 frames, makes it
		/// harmless, and cancels any charge. If the mask is on, it is thrown to a fixed X chosen by
		/// the hero's side, and on the ground the tortoise hops toward the other fixed X. If the
		/// mask is already off, the tortoise is pushed 1 to 1.5 pixels per frame away from the
		/// hero.
		/// </summary>
		private void AttackedByHero(TextureSprite hero)
		{
			if (flashDelay <= 0 && tintTimer <= 0)
			{
				if (this.maskMove == null)
				{
					this.anims.setAnimation(isFlying ? AnimationFlyHurt : AnimationHurt);
					this.sprCharge.Visible = false;
					this.sprCharge2.Visible = false;
					this.chargeBulletTimer = 90;
					AudioManager.PlaySound("EnemyMaskedTortoiseLoseMask", "sndEnemyDeath");
					SetShakeAmount(4f, 0, true);
					flashDelay = 7;
					recoveryTimer = 90;
					flashEffect.SetColor(Color.White);
					self.Shader = flashEffect;
					enemyDamage = 0;
					HPBar.SetShake(5, 5);

					// A hero left of 7245 sends the mask to 7424 and the tortoise toward 7070;
					// otherwise the two targets swap.
					if (hero.X < 7245)
					{
						this.CreateMask(7424);
						
						if (!isFlying)
						{
							this.pos.X = this.self.X;
							int distance = 7070 - this.self.X;
							// Integer division truncates toward zero. For self.X = 7300, the
							// distance is -230 and the velocity is -4, so the slide in Update
							// moves 4 pixels left per frame until it lands.
							velocity.X = distance / 56;
							grav.force = -4;
						}
						
					}
					else
					{
						CreateMask(7070);
						if (!isFlying)
						{
							this.pos.X = this.self.X;
							int distance = 7424 - this.self.X;
							this.velocity.X = distance / 56;
							this.grav.force = -4;
						}
					}
				}
				else
				{
					this.anims.setAnimation(isFlying ? AnimationFlyHurt : AnimationHurt);
					this.sprCharge.Visible = false;
					this.sprCharge2.Visible = false;
					this.chargeBulletTimer = 90;
					AudioManager.PlaySound("EnemyMaskedTortoiseLoseMask", "sndEnemyDeath");
					SetShakeAmount(4f, 0, true);
					flashDelay = 7;
					recoveryTimer = 90;
					flashEffect.SetColor(Color.White);
					self.Shader = flashEffect;
					enemyDamage = 0;
					HPBar.SetShake(5, 5);
					if (!isFlying)
					{
						this.pos.X = this.self.X;
						if (this.self.X < level.hero.X)
						{
							// The tortoise moves away from the hero. Update's stepping truncates
							// this 1 to 1.5 to a whole pixel per frame.
							this.velocity.X = -(1 + Utility.Randomize(0.5f));
						}
						else
						{
							this.velocity.X = 1 + Utility.Randomize(0.5f);
						}
						// The hop applies only below Y 5000; above it, the tortoise just slides.
						if (self.Y > 5000) grav.force = -4;
					}
				}
			}
		}


		/// <summary>
		/// A roll or fruit knocks the mask or stuns the tortoise without reducing health, and
		/// reports the hit as handled.
		/// </summary>
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (action == "heroRoll")
			{
				AttackedByHero(level.hero);
				return true;
			}
			else if (action == "fruit")
			{
				AttackedByHero(level.hero);
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}

		/// <summary>
		/// Builds a mask pickup 60 pixels above the feet on the ground, or 20 when flying, and
		/// launches it upward with force -4. The horizontal speed uses the same divisor of 56 as
		/// the tortoise's own hop: landX 7424 from X 7200 gives 224 / 56 = 4. Assigning maskMove
		/// here is what marks the tortoise as unmasked everywhere else.
		/// </summary>
		private void CreateMask(int landX)
		{
			TextureSprite mask = new TextureSprite(this._spriteHandler, 129, 124, @"Enemies\MaskedTortoise\Mask\sprMask_129x124_strip8");
			mask.SetNewTexture(@"Enemies\MaskedTortoise\Mask\", 129, 124, "sprMask_129x124_strip8", "sprLand_strip9");
			mask.SpriteRenderer.loadTexture();
			mask.spriteID = "maskTortoise" + GameInfo.UniqueSpriteId;
			mask.X = this.self.X;
			if (isFlying) mask.Y = this.self.Y - 20;
			else mask.Y = this.self.Y - 60;
			mask.SetCollisionDefinition(-16, -32, 32, 58);
			mask.setOriginMiddle();
			int distance = landX - self.X;
			int moveSpeed = (int)((double)distance / 56);
			Gravity g = MovementCreator.CreateGravityMovement(mask, level);
			g.force = -4;
			g.ShadowRender = level.shadowRender;
			mask.AddAnimator(g);

			TortoiseMaskMovement mm = new TortoiseMaskMovement(level, mask, this.self, moveSpeed, g);
			mm.destroyEffect = DestroyEffectType.TortoiseMask;
			mask.AddAnimator(mm);
			this.maskMove = mm;
			mask.AddToLayer(this.level.spriteLayer);
			// Registered as a pickup, so the hero can carry it; while IsPickedUp is true, the
			// tortoise cannot put it back on.
			level.AddToPickupList(mask);
		}

		/// <summary>
		/// While masked, this returns the hero's X. While unmasked, it returns a point 150 pixels
		/// from the stored SecondPhaseHeroTarget sprite, on the side away from the mask. With the
		/// marker at 7200 and the mask at 7100, it returns 7350.
		/// </summary>
		public int HeroTargetPosition()
		{
			if(this.maskMove == null)
			{
				return level.hero.X;
			}
			else
			{
				int mapPos = level.storedSprites["SecondPhaseHeroTarget"].X;
				if (this.maskMove.self.X < mapPos)
				{
					return mapPos + 150;
				}
				else
				{
					return mapPos - 150;
				}
			}
		}

		/// <summary>
		/// Spawns the given number of small explosions at random points between (x, y) and (x2, y2)
		/// on the front layer.
		/// </summary>
		public void CreateAreaExplosion(int amount, int x, int y, int x2, int y2)
		{
			SpriteList explosionLayer = this.level.layerDictionary["frontlayer"];
			for (int i = 0; i < amount; ++i)
			{
				int ex = x + Utility.Randomize(x2 - x);
				int ey = y + Utility.Randomize(y2 - y);
				Vector2 pos = new Vector2(ex, ey);
				level.effects.CreateSmallExplosion(pos, explosionLayer, 0, -1);
			}
		}

		/// <summary>
		/// When active, it runs in a fixed order: flash and flicker, the wings jump and the switch
		/// into flight, the animation-driven behaviour, the timers for walking, recovery and death,
		/// charge placement, and the cheat key. The base update runs even when inactive.
		/// </summary>
		public override void Update(Sprite parent)
		{
			if (active)
			{
				UpdateFlashEffect();
				if (blinkDelay > 0)
				{
					self.Alpha = 0;
					blinkDelay--;
					if (blinkDelay <= 0)
					{
						self.Alpha = 1;
					}
				}

				if(spawnWingsTimer > 0)
				{
					spawnWingsTimer--;
					if(spawnWingsTimer <= 0)
					{
						// The tortoise faces left when standing at or right of the hero.
						self.IsFlipped = self.X >= level.hero.X;
						this.anims.setAnimation(AnimationJumpToSpawnWings);
						AudioManager.PlaySound("EnemyMaskedTortoiseSpawnWingsJump", "sndGuardianReadyJump");
					}
				}

				if (this.anims.CurrentAnimation == AnimationJumpToSpawnWings && this.anims.CurrentFrame == 1 && !isJumpingToSpawnWings)
				{
					isJumpingToSpawnWings = true;
					grav.force = -6;
					AudioManager.PlaySound("EnemyMaskedTortoiseJump", "sndGuardianJump");
				}

				// Becomes true once the -6 impulse has been used up and grav.force is no longer
				// negative. Gravity is then switched off, pos takes over, health is refilled to
				// 15, and the tortoise drifts 3 pixels per frame in its facing direction.
				if(!isFlying && isJumpingToSpawnWings && grav.force >= 0)
				{
					this.pos = new Vector2(self.X, self.Y);
					isFlying = true;
					grav.MaxPull = 0;
					grav.PullDelay = 0;
					grav.force = 0;
					this.anims.setAnimation(AnimationSpawnWings);
					Rectangle r = self.collisionDefinition;
					// Makes the collision box 6 pixels taller for the winged sprite.
					r.Height += 6;
					self.SetCollisionDefinition(r);
					health = 15;
					HPBar.SetMaxHealth(15, 15);
					if (self.flipped == SpriteEffects.None) this.velocity.X = 3;
					else this.velocity.X = -3;
				}

				CheckAnimation();
				CheckAnimationEnd();

				if (isBattleStarted)
				{
					HPBar.ResetHideDelay();
					
					if(level.npcList.ContainsKey("Mechanic"))
					{
						Sprite mechanic = level.npcList["Mechanic"];
						IGunner mechanicData = mechanic.MustGetAnimator<IGunner>();
						if (self.CollidesWith(mechanic))
						{
							mechanicData.EnemyCollisionAction("tortoise", self);
						}
					}
				}	
				
				if(startWalkingTimer > 0)
				{
					startWalkingTimer--;
					if(startWalkingTimer <= 0)
					{
						// Health at or below zero on the ground means the mask was just put back
						// on after the grounded defeat, so the wings jump starts on the next
						// frame.
						if(health <= 0 && !isFlying)
						{
							spawnWingsTimer = 1;
						}
						else if(maskMove == null)
						{
							shootTimer = 90;
							bulletsShot = 0;
							this.anims.setAnimation(AnimationMove, false, 0);
						}
					}
				}

				if(this.recoveryTimer > 0)
				{
					// Every 6th tick the sprite hides for 3 frames, giving a 3-off, 3-on flicker.
					if(level.ticks % 6 == 0) blinkDelay = 3;
					if (!isFlying)
					{
						// Moves one pixel at a time so walls are found exactly. On a wall hit, the
						// step is undone and the velocity reverses at half strength; -4 becomes
						// +2.
						int stepX = (int)velocity.X;
						while(stepX != 0)
						{
							if(stepX > 0)
							{
								stepX--;
								self.X++;
								if(grav.CheckRight(self))
								{
									self.X--;
									stepX = 0;
									this.velocity.X = -(this.velocity.X / 2);
								}
							}
							else
							{
								stepX++;
								self.X--;
								if (grav.CheckLeft(self))
								{
									self.X++;
									stepX = 0;
									this.velocity.X = -(this.velocity.X / 2);
								}
							}
						}

						this.pos.X = self.X;
						this.level.col.CheckBottom(self, grav);
						// grav.collision[3] is filled by the CheckBottom call just before.
						// Touching the floor stops the slide, and recovery only counts down while
						// grounded.
						if (grav.collision[3]) this.velocity.X = 0;

						if (grav.collision[3]) this.recoveryTimer -= 1;
					}
					else
					{
						this.recoveryTimer -= 1;
					}
					if (this.recoveryTimer <= 0)
					{
						if(isFlying)
						{
							anims.setAnimation(AnimationFlyNoMask);
							this.enemyDamage = 20;
						}
						else
						{
							this.anims.setAnimation(AnimationMoveNoMask);
							// Faces the mask before the no-mask walk; every path in this class
							// that sets recoveryTimer leaves maskMove set.
							self.IsFlipped = self.X >= maskMove.self.X;
							anims.setAnimationSpeed(AnimationMoveNoMask, 0.12f);
							this.enemyDamage = 20;
						}
						
					}
				}


				if(deathEffectTimer > 0)
				{
					deathEffectTimer--;
					if(deathEffectTimer <= 0)
					{
						// The timer starts at 30 and then repeats every 20 frames. Six single
						// explosions go off, and the seventh expiry makes 15 small explosions
						// within 48 pixels and hides the sprite, about 150 frames after the
						// killing hit. The timer is not restarted after that.
						deathExplosions++;

						if(deathExplosions == 7)
						{
							for (int i = 0; i < 15; ++i)
							{
								float ex = self.Pos.X + 48 - Utility.Randomize(48 * 2);
								float ey = self.Pos.Y + 48 - Utility.Randomize(48 * 2);
								Vector2 pos = new Vector2(ex, ey);
								level.effects.CreateSmallExplosion(pos, self.Layer, 0, -1);
							}

							AudioManager.PlaySound("EnemyMaskedTortoiseFinalExplosion", "sndExplosionSmall2");
							level.cam.SetShakeAmount(4, 0.2f);
							self.Visible = false;
						}
						else
						{
							level.effects.CreateExplosionEffect(self.CenterX + 32 - Utility.Randomize(32 * 2), self.CenterY + 32 - Utility.Randomize(32 * 2), this.level.spriteLayer);
							flashDelay = 7;
							SetShakeAmount(3, 3, true);
							deathEffectTimer = 20;
							AudioManager.PlaySound("EnemyMaskedTortoiseExplosion", "explode");
						}
					}
				}

				UpdateChargeEffect();

				// Debug shortcut: P runs the flying defeat at once.
				if (level.heroMove.cheats || GameInfo.CheatsEnabled)
				{
					if (health > 0 && Input.State.KeyPressed(Keys.P))
					{
						InstaKill();
					}
				}
			}

			base.Update(parent);
		}

		/// <summary>
		/// Ensures a mask exists so bulletDamage takes the damage branch. Health 1 and isFlying
		/// make the dummy 20-damage hit take the flying defeat path directly.
		/// </summary>
		private void InstaKill()
		{
			if (maskMove == null)
			{
				CreateMask(self.X);
			}
			health = 1;
			HPBar.SetHealth(health);
			isFlying = true;
			bulletDamage(new BulletMovements.BulletMovement(level, self, 100, 1, 0, 0), self, 20, false);
		}

		/// <summary>
		/// A small shake with 5 shell pieces at speed 4; BreakFree below is the larger version with
		/// 20 pieces at speed 8, and it also returns the tortoise to idle.
		/// </summary>
		public void Shake()
		{
			flashDelay = 7;
			SetShakeAmount(4, 0, true);
			level.cam.SetShakeAmount(3, 0.5f);
			AudioManager.PlaySound("EnemyMaskedTortoiseSmallShake", "sndRockSmash2");
			CreateTortoisePieces(5, 4);
			CreateHitSteamEffect(self.X, self.Y - 32, Utility.Randomize(360), 0, 3, 32, null);
		}

		public void BreakFree()
		{
			flashDelay = 7;
			anims.setAnimation(AnimationIdle);
			level.cam.SetShakeAmount(4, 0.25f);
			AudioManager.PlaySound("EnemyMaskedTortoiseShake", "sndRockSmash3");
			CreateTortoisePieces(20, 8);
			CreateHitSteamEffect(self.X, self.Y - 32, Utility.Randomize(360), 0, 5, 32, null);
		}


		/// <summary>
		/// Throws a steel ingot pickup from mid-body at 3 to 5 speed and an angle from 190 plus a
		/// roll up to 160 degrees. It does not break on impact, and debris and smoke are sprayed 64
		/// pixels below the origin.
		/// </summary>
		public void CreateRock()
		{
			TextureSprite pickup = TextureSprite.CreateSprite(level, @"Pickups\steelIngot_23x21", 23, 21, self.X, self.CenterY, level.spriteLayer, true);
			pickup.spriteID = self.spriteID + "Rock" + GameInfo.UniqueSpriteId;
			pickup.setOriginMiddle();
			pickup.SetCollisionDefinition(-10, -10, 20, 23);
			ThrowableRockMovement r = MovementCreator.CreateRockMovement2(pickup, false, null, level);
			float angle = Utility.ToRadians(190 + Utility.Randomize(160));
			r.pickup.thrown = true;
			r.pickup.SetVelocity(3 + Utility.Randomize(2f), angle);
			r.pickup.destroyOnImpact = false;
			r.pickup.destroyEffect = DestroyEffectType.None;
			r.pickup.collisionEffect = CollisionEffectType.Heavy;
			r.pickup.collisionSound = "sndBoulderLand";

			EffectCreator.CreateSpriteSprayEffect(level, @"Effects\sprBrownWallDebris_8x7_strip4", self.X, self.Y + 64,
				5, 0.05f, 0, 64, 8, 2, 4, 0.2f, level.spriteLayer);

			level.effects.CreateSmokeEffect(self.X, self.Y + 64, 3, 8, level.spriteLayer);
			level.AddToPickupList(pickup);
		}

		/// <summary>
		/// Keeps one glow at the tortoise's X and the other 24 pixels toward its facing side, both
		/// 74 pixels above the feet and drawn just above the tortoise.
		/// </summary>
		private void UpdateChargeEffect()
		{
			if (!isFlying)
			{
				this.sprCharge.X = self.X;
				this.sprCharge.Y = self.Y - 74;
				this.sprCharge.zOrder = self.zOrder + 1;
				if (self.flipped == SpriteEffects.None)
				{
					this.sprCharge2.X = self.X + 24;
				}
				else
				{
					this.sprCharge2.X = self.X - 24;
				}
				this.sprCharge2.Y = this.self.Y - 74;
				this.sprCharge2.zOrder = self.zOrder + 1;
			}
			else
			{
				this.sprCharge.X = self.X;
				this.sprCharge.Y = self.Y - 74;
				this.sprCharge.zOrder = self.zOrder + 1;
				if (self.flipped == SpriteEffects.None)
				{
					this.sprCharge2.X = self.X + 24;
				}
				else
				{
					this.sprCharge2.X = self.X - 24;
				}
				this.sprCharge2.Y = this.self.Y - 74;
				this.sprCharge2.zOrder = self.zOrder + 1;
			}
		}

		/// <summary>
		/// Scatters shell pieces within 64 by 32 pixels of the body, each using one of 2 frames, 11
		/// pixels apart. Each piece flies away from the body centre at between half and one and a
		/// half times speedOffset; 8 gives 4 to 12. Its vertical part seeds the particle's gravity
		/// force, and it starts fading after 60 frames.
		/// </summary>
		private void CreateTortoisePieces(int numberOfPieces, float speedOffset)
		{
			for (int i = 0; i < numberOfPieces; ++i)
			{
				TextureSprite piece = TextureSprite.CreateSprite(level, @"Effects\sprTortoisePiece_11x17_strip2", 11, 17, self.X - 32 + Utility.Randomize(64), self.CenterY - 32 + Utility.Randomize(32), level.spriteLayer, true);
				piece.setOriginMiddle();
				piece.zOrder = 10000;
				piece.angle = Utility.ToRadians(Utility.Randomize(360));
				int frame = 11 * Utility.Round(Utility.Randomize(1));
				piece.SetSourceRect(frame, 0, 11, 17);
				FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, 0.01f, piece);
				fade.delaySteps = 60;
				piece.AddAnimator(fade);
				float speed = speedOffset / 2 + Utility.Randomize(speedOffset);
				float dir = GamedevUtility.Geometry.PointDirection(piece.Position, self.Center) + Utility.ToRadians(180);
				Vector2 vel = GamedevUtility.Geometry.ToVector(speed, dir);
				ParticleMovement pm = new ParticleMovement(level, piece);
				pm.hspeed = vel.X;
				pm.grav.active = true;
				pm.grav.force = vel.Y;
				pm.rotateSpeed = -(2 + Utility.Randomize(3));
				pm.frictionX = 0.1f;
				piece.AddAnimator(pm);
			}
		}

		/// <summary>
		/// Returns the bolt so the caller can raise its draw order. The muzzle is 18 + xOffset
		/// pixels in front and 68 above the feet.
		/// </summary>
		TextureSprite CreateBulletGround(int xOffset, float angleOffset)
		{
			TextureSprite bullet = TextureSprite.FromTextureName(level, @"Bullets\fireBolt_26x24_strip7", 26, 24, level.spriteLayer);
			bullet.setOriginMiddle();
			bullet.collisionDefinition = new Rectangle(-12, -12, 24, 24);
			bullet.spriteID = this.self.spriteID + "Bullet" + GameInfo.UniqueSpriteId;
			bullet.CreateAnimations(level, 1, true);
			bullet.DefineAnimation(7, -1, 0, 0.06f, -1, "");

			Vector2 p = new Vector2(self.X + (18 + xOffset), self.Y - 68);
			if (self.IsFlipped)
			{
				p = new Vector2(self.X - (18 + xOffset), self.Y - 68);
			}

			bullet.SetPosition(p);

			// dd is d in degrees, wrapped into 0 to 360 so the range tests below work. The target
			// point is 48 pixels above hero.Y.
			float d = GamedevUtility.Geometry.PointDirection(level.hero.X, (float)level.hero.Y - 48, bullet.X, bullet.Y); if (d < 0) d += (float)(Math.PI * 2); float dd = GamedevUtility.Geometry.ToDegrees(d);
			d += Utility.ToRadians(180);
			float dir = 0;
			// The bolt aims at d + 180 degrees with 5 degrees of spread only while dd is inside
			// the range for the facing side; otherwise it fires at a fixed 45-degree direction.
			// With the caller's offsets, that gives -35 and -45 degrees facing right, or 215 and
			// 225 degrees when flipped.
			if (!self.IsFlipped)
			{
				if (dd > 90 && dd < 225)
				{
					dir = d + Utility.ToRadians(5 - Utility.Randomize(10));
				}
				else
				{
					dir = -Utility.ToRadians(45) - angleOffset;
				}
			}
			else
			{
				if ((dd > 0 && dd < 90) || dd > 315)
				{
					dir = d + Utility.ToRadians(5 - Utility.Randomize(10));
				}
				else
				{
					dir = Utility.ToRadians(225) + angleOffset;
				}
			}

			Vector2 vel = GamedevUtility.Geometry.ToVector(4, dir);

			BulletTortoiseGuardian btm = new BulletTortoiseGuardian(level, bullet, vel, 0);
			bullet.AddAnimator(btm);
			return bullet;
		}

		/// <summary>
		/// The airborne version always aims with 5 degrees of spread and has no fixed fallback. It
		/// passes 30 rather than 0 to BulletTortoiseGuardian and is drawn on top of everything.
		/// </summary>
		void CreateBulletAir(int xOffset, float angleOffset)
		{
			TextureSprite bullet = TextureSprite.FromTextureName(level, @"Bullets\fireBolt_26x24_strip7", 26, 24, level.spriteLayer);
			bullet.setOriginMiddle();
			bullet.collisionDefinition = new Rectangle(-12, -12, 24, 24);
			bullet.spriteID = this.self.spriteID + "Bullet" + GameInfo.UniqueSpriteId;
			bullet.CreateAnimations(level, 1, true);
			bullet.DefineAnimation(7, -1, 0, 0.06f, -1, "");
			if (self.IsFlipped)
			{
				bullet.SetPosition(self.X - (18 + xOffset), self.Y - 68);
			}
			else
			{
				bullet.SetPosition(self.X + (18 + xOffset), self.Y - 68);
			}

			float d = GamedevUtility.Geometry.PointDirection(level.hero.X, (float)level.hero.Y - 48, bullet.X, bullet.Y);
			if (d < 0) d += (float)(Math.PI * 2);
			d += Utility.ToRadians(180);
			Vector2 vel = GamedevUtility.Geometry.ToVector(4, d + Utility.ToRadians(5 - Utility.Randomize(10)));
			BulletTortoiseGuardian btm = new BulletTortoiseGuardian(level, bullet, vel, 30);
			bullet.AddAnimator(btm);
			bullet.zOrder = Int32.MaxValue;
		}

		/// <summary>
		/// Per-frame behaviour chosen by the current animation: patrol, turning, walking and
		/// shooting, the no-mask walk, flight and shooting, and the no-mask flight. Several cases
		/// change the animation, and that change takes effect on the next update.
		/// </summary>
		private void CheckAnimation()
		{
			switch (this.anims.CurrentAnimation)
			{
				case AnimationIdle:
				{
					// After 60 idle frames at a patrol edge, the turn starts, unless health is
					// gone.
					if (patrolTimer > 0)
					{
						patrolTimer--;
						if (patrolTimer <= 0 && health > 0)
						{
							this.anims.setAnimation("turnMask", false, 0);
						}
					}

					this.sprCharge.Visible = false;
					this.sprCharge2.Visible = false;
					// Idle rearms a 30-frame charge and clears the volley, so a new charge starts
					// soon after walking resumes.
					this.chargeBulletTimer = 30;
					this.bulletsShot = 0;
					this.shootTimer = 0;
					break;
				}
				case AnimationTurnMask:
				case AnimationTurnNoMask:
				{
					// The facing flips mid-turn, on the frame change to frame 2.
					if (this.anims.ChangedFrameTo(2)) self.IsFlipped = !self.IsFlipped;
					return;
				}
				case AnimationMove:
				case AnimationMoveShoot:
				case AnimationMoveNoBlink:
				{
					if (health > 0)
					{
						if (shootFrameTimer > 0)
						{
							shootFrameTimer--;
							if (shootFrameTimer <= 0)
							{
								// Returns to the plain walk at the same frame so the walk cycle
								// does not restart.
								this.anims.setAnimation(AnimationMove, false, this.anims.CurrentFrame);
							}
						}

						if (chargeBulletTimer > 0)
						{
							chargeBulletTimer--;

							if (chargeBulletTimer <= 0)
							{
								float distanceToLeft = GamedevUtility.Geometry.Distance(self.X, patrolRect.Left);
								float distanceToRight = GamedevUtility.Geometry.Distance(self.X, patrolRect.Right);
								// The charge only starts more than 48 pixels from both patrol
								// edges; otherwise it retries on the next frame.
								if (distanceToLeft > 48 && distanceToRight > 48)
								{
									sprCharge.Animator.setAnimation(ChargeAnimationFinished, true);
									sprCharge2.Animator.setAnimation(ChargeAnimationFinished, true);
									sprCharge.Visible = true;
									sprCharge2.Visible = true;
									AudioManager.PlaySound("EnemyMaskedTortoiseCharge", "sndChargeShort2");
								}
								else
								{
									chargeBulletTimer = 1;
								}
							}
						}
						else
						{
							// Fires one frame after the 13-frame strip ends. The Visible check
							// stops a finished strip from triggering a second volley.
							if (this.sprCharge.Animator.CurrentAnimation == ChargeAnimationFinished && this.sprCharge.Animator.AnimationFinished)
							{
								if (this.sprCharge.Visible)
								{
									this.shootTimer = 1;
									this.sprCharge.Visible = false;
									this.sprCharge2.Visible = false;
								}
							}
						}

						if (this.shootTimer > 0)
						{
							this.shootTimer--;
							if (this.shootTimer <= 0)
							{
								CreateBulletGround(0, -Utility.ToRadians(10));
								TextureSprite bullet = CreateBulletGround(-24, 0);
								bullet.zOrder = Int32.MaxValue;
								AudioManager.PlaySound("EnemyMaskedTortoiseShoot", "sndLaser01");
								// Pairs go out 12 frames apart. After the 5th pair, a new 90-frame
								// charge starts.
								this.shootTimer = 12;
								this.shootFrameTimer = 10;
								this.anims.setAnimation(AnimationMoveShoot, false, this.anims.CurrentFrame);
								this.bulletsShot++;
								if (this.bulletsShot >= 5)
								{
									chargeBulletTimer = 90;
									this.bulletsShot = 0;
									this.shootTimer = 0;
								}
							}
						}

						int anFrame = this.anims.CurrentFrame;
						// The tortoise advances 3 pixels only on the update where the animation
						// frame changes, so walking speed follows the animation speed. Splashes
						// appear on frames 0 and 3.
						if (anims.LastFrame != anFrame)
						{
							if (anFrame == 0)
							{
								int xof = -16;
								if (self.IsFlipped) xof = 16;
								TextureSprite waterSplash = TextureSprite.CreateSprite(level, @"Effects\waterSplash_34x20_strip4", 34, 20, self.X + xof, self.Y - 38, level.spriteLayer, true);
								waterSplash.AddAnimator(new LightweightAnimator(level, waterSplash, 4, 0.16f, true, true));
								waterSplash.zOrder = 100000;
								waterSplash.IsFlipped = !self.IsFlipped;
								AudioManager.PlaySound("EnemyMaskedTortoiseSplash", "splashShort");
							}

							if (anFrame == 3)
							{
								int xof = 10;
								if (self.IsFlipped) xof = -10;
								TextureSprite waterSplash = TextureSprite.CreateSprite(level, @"Effects\waterSplash_34x20_strip4", 34, 20, self.X + xof, self.Y - 38, level.spriteLayer, true);
								waterSplash.AddAnimator(new LightweightAnimator(level, waterSplash, 4, 0.16f, true, true));
								waterSplash.zOrder = 100000;
								waterSplash.IsFlipped = !self.IsFlipped;
								AudioManager.PlaySound("EnemyMaskedTortoiseSplash", "splashShort");
							}

							if (self.IsFlipped)
							{
								self.X -= 3;
								// Reaching a patrol edge switches to idle for 60 frames before
								// turning.
								if (self.X <= patrolRect.Left)
								{
									patrolTimer = 60;
									anims.setAnimation(AnimationIdle);
									shootTimer = 90;
									this.bulletsShot = 0;
								}
							}
							else
							{
								self.X += 3;
								if (self.X >= patrolRect.Right)
								{
									patrolTimer = 60;
									anims.setAnimation(AnimationIdle);
									shootTimer = 90;
									this.bulletsShot = 0;
								}
							}

							this.pos.X = self.X;
						}
						
					}
					break;
				}
				case AnimationMoveNoMask:
				{
					// Facing away from the mask, the frame speed rises by 0.001 per frame up to
					// 0.12 and then the tortoise turns; 0.06 takes 60 frames to get there. Facing
					// toward the mask, it eases down to no less than 0.03.
					float speed = this.anims.GetAnimationSpeed(AnimationMoveNoMask);

					if (this.self.X < this.maskMove.self.X)
					{
						if (this.self.IsFlipped)
						{
							if (speed < 0.12f)
							{
								speed += 0.001f;
								this.anims.setAnimationSpeed(AnimationMoveNoMask, speed);
							}
							else
							{
								if (this.self.X <= maskMove.self.X)
								{
									this.anims.setAnimation("turnNoMask", false, 0);
								}
							}
						}
						else
						{
							if (speed > 0.03f)
							{
								speed -= 0.001f;
								this.anims.setAnimationSpeed(AnimationMoveNoMask, speed);
							}
						}
					}
					else
					{
						if (!this.self.IsFlipped)
						{
							if (speed < 0.12f)
							{
								speed += 0.001f;
								this.anims.setAnimationSpeed(AnimationMoveNoMask, speed);
							}
							else
							{
								if (this.self.X >= maskMove.self.X)
								{
									this.anims.setAnimation("turnNoMask", false, 0);
								}
							}
								
						}
						else
						{
							if (speed > 0.03f)
							{
								speed -= 0.001f;
								this.anims.setAnimationSpeed(AnimationMoveNoMask, speed);
							}
						}
					}

					int anFrame = this.anims.CurrentFrame;
					if (this.anims.LastFrame != anFrame)
					{
						if (anFrame == 0)
						{
							int xof = -16;
							if (self.IsFlipped) xof = 16;
							TextureSprite waterSplash = TextureSprite.CreateSprite(level, @"Effects\waterSplash_34x20_strip4", 34, 20, self.X + xof, self.Y - 38, level.spriteLayer, true);
							waterSplash.AddAnimator(new LightweightAnimator(level, waterSplash, 4, 0.12f, true, true));
							waterSplash.zOrder = 100000;
							waterSplash.IsFlipped = !self.IsFlipped;
							AudioManager.PlaySound("EnemyMaskedTortoiseSplash", "splashShort");
						}

						if (anFrame == 3)
						{
							int xof = 10;
							if (self.IsFlipped) xof = -10;
							TextureSprite waterSplash = TextureSprite.CreateSprite(level, @"Effects\waterSplash_34x20_strip4", 34, 20, self.X + xof, self.Y - 38, level.spriteLayer, true);
							waterSplash.AddAnimator(new LightweightAnimator(level, waterSplash, 4, 0.12f, true, true));
							waterSplash.zOrder = 100000;
							waterSplash.IsFlipped = !self.IsFlipped;
							AudioManager.PlaySound("EnemyMaskedTortoiseSplash", "splashShort");
						}

						if (this.self.IsFlipped)
						{
							self.X -= 3;
						}
						else
						{
							self.X += 3;
						}
					}

					// Limited to the sprite's second defined rectangle while unmasked.
					self.X = Utility.Clamp(self.X, self.definedRectangles[1].Left, self.definedRectangles[1].Right);
					this.pos.X = self.X;

					// Putting the mask on destroys the pickup without an effect, restores contact
					// damage, and waits 90 frames in the equip animation before walking.
					if (!maskMove.IsPickedUp && self.collisionRect.Intersects(maskMove.self.collisionRect))
					{
						this.anims.setAnimation(AnimationEquipMask);
						this.startWalkingTimer = 90;
						maskMove.destroyEffect = DestroyEffectType.None;
						maskMove.self.destroy();
						this.maskMove = null;
						enemyDamage = 20;
					}
					return;
				}
				case AnimationFly:
				case AnimationFlyShoot:
				{
					// Steering waits the 60 frames set when the wings finish; when they run out,
					// the hero is given control back.
					if(flyDelay > 0)
					{
						flyDelay--;
						if(flyDelay <= 0)
						{
							level.CutsceneManager.CancelCutsceneBarRequest("maskedtortoise");
							level.heroMove.InputDisabled.CancelRequest("maskedtortoise");
						}
						return;
					}
					TextureSprite targetUpdate = level.hero;

					
					// Flap frames 3 and 7 give upward lift only while the hero is higher and the
					// climb is not already faster than 1. Steady gravity and a horizontal pull
					// toward the hero apply every frame, with weaker constants inside patrolRect.
					bool inArea = patrolRect.Contains(Utility.Floor(this.pos.X), Utility.Floor(this.pos.Y));
					if (this.anims.CurrentFrame == 3 || this.anims.CurrentFrame == 7)
					{
						if (targetUpdate.Y < pos.Y && velocity.Y > -1f)
						{
							if (inArea)
							{
								velocity.Y -= 0.2f;
							}
							else
							{
								velocity.Y -= 0.4f;
							}
						}

						if (anims.CurrentFrame == 3)
						{
							if (!flapSoundPlayed)
							{
								AudioManager.PlaySound("EnemyMaskedTortoiseHeavyFlap", "sndHeavyFlap01");
								flapSoundPlayed = true;
							}
						}
						else
						{
							flapSoundPlayed = false;
						}
					}

					if (inArea)
					{
						velocity.Y += 0.02f;
						if (pos.X < targetUpdate.X)
						{
							this.velocity.X += 0.02f;
						}
						else
						{
							this.velocity.X -= 0.02f;
						}
					}
					else
					{
						velocity.Y += 0.04f;
						if (pos.X < targetUpdate.X)
						{
							this.velocity.X += 0.05f;
						}
						else
						{
							this.velocity.X -= 0.05f;
						}
					}

					// Velocity is limited to 2 pixels per frame horizontally, 12 up and 3 down.
					// The body tilt in degrees equals velocity.X, so at most 2 degrees.
					this.velocity.X = Utility.Clamp(this.velocity.X, -2, 2);
					this.velocity.Y = Utility.Clamp(this.velocity.Y, -12, 3);

					MoveByVelocity();
					self.angle = Utility.ToRadians(this.velocity.X);
					self.SetPosition(pos);

					// Facing follows the sign of velocity.X; zero counts as facing left.
					if (this.velocity.X > 0)
					{
						self.flipped = SpriteEffects.None;
					}
					else
					{
						self.flipped = SpriteEffects.FlipHorizontally;
					}

					if (health > 0)
					{
						if (shootFrameTimer > 0)
						{
							shootFrameTimer--;
							if (shootFrameTimer <= 0)
							{
								this.anims.setAnimation(AnimationFly, false, this.anims.CurrentFrame);
							}
						}

						// Unlike the ground case, the charge here has no distance-to-edge test,
						// and each volley is 3 pairs.
						if (chargeBulletTimer > 0)
						{
							chargeBulletTimer--;

							if (chargeBulletTimer <= 0)
							{
								sprCharge.Animator.setAnimation(ChargeAnimationFinished, true);
								sprCharge2.Animator.setAnimation(ChargeAnimationFinished, true);
								sprCharge.Visible = true;
								sprCharge2.Visible = true;
								AudioManager.PlaySound("EnemyMaskedTortoiseChargeBullet", "sndChargeShort2");
							}
						}
						else
						{
							if (this.sprCharge.Animator.CurrentAnimation == ChargeAnimationFinished && this.sprCharge.Animator.AnimationFinished)
							{
								if (this.sprCharge.Visible)
								{
									this.shootTimer = 1;
									this.sprCharge.Visible = false;
									this.sprCharge2.Visible = false;
								}
							}
						}

						if (this.shootTimer > 0)
						{
							this.shootTimer--;
							if (this.shootTimer <= 0)
							{
								CreateBulletAir(0, -Utility.ToRadians(10));
								CreateBulletAir(-24, 0);
								AudioManager.PlaySound("EnemyMaskedTortoiseShootBullet", "sndLaser01");

								this.shootTimer = 12;
								this.shootFrameTimer = 5;
								this.anims.setAnimation(AnimationFlyShoot, false, this.anims.CurrentFrame);
								this.bulletsShot++;
								if (this.bulletsShot >= 3)
								{
									this.chargeBulletTimer = 90;
									this.bulletsShot = 0;
									this.shootTimer = 0;
								}
							}
						}
					}
					
					break;
				}
				case AnimationFlyNoMask:
				{
					// Waits for the hit flash to end, then chases the mask with a stronger 0.1
					// horizontal pull. On overlap it stops dead and plays the airborne equip
					// animation.
					if (flashDelay <= 0 && this.maskMove != null)
					{
						if (this.anims.CurrentFrame == 3 || this.anims.CurrentFrame == 7)
						{
							if (this.maskMove.self.Y < pos.Y && velocity.Y > -1f)
							{
								velocity.Y -= 0.2f;
							}
						}

						
						velocity.Y += 0.02f;
						if (pos.X < this.maskMove.self.X)
						{
							this.velocity.X += 0.1f;
						}
						else
						{
							this.velocity.X -= 0.1f;
						}

						this.velocity.X = Utility.Clamp(this.velocity.X, -2, 2);
						this.velocity.Y = Utility.Clamp(this.velocity.Y, -12, 3);

						MoveByVelocity();
						self.angle = Utility.ToRadians(this.velocity.X);
						self.SetPosition(pos);

						if (this.velocity.X > 0)
						{
							self.flipped = SpriteEffects.None;
						}
						else
						{
							self.flipped = SpriteEffects.FlipHorizontally;
						}

						if (!maskMove.IsPickedUp && self.collisionRect.Intersects(maskMove.self.collisionRect))
						{
							this.anims.setAnimation(AnimationFlyEquipMask);
							this.velocity.X = 0;
							this.velocity.Y = 0;
							maskMove.destroyEffect = DestroyEffectType.None;
							maskMove.self.destroy();
							this.maskMove = null;
							enemyDamage = 20;
						}
						
					}
						
					break;
				}
				case AnimationSpawnWings:
				{
					// On the frame change to frame 4, the music switches, the screen flashes
					// white, and the battle flag is set.
					if (anims.ChangedFrameTo(4))
					{
						AudioManager.PlaySound("EnemyMaskedTortoiseFlash", "flash");
						AudioManager.stopSound("tortoisePhase1");
			
						AudioManager.SetTimedSound("TortoisePhase2", "tortoisePhase2", 60);
						
						level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
						isBattleStarted = true;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Horizontal movement is stepped one pixel at a time, and a wall stops it dead. Casting to
		/// int truncates, so 1.9 moves 1 pixel and anything between -1 and 1 moves none. Vertical
		/// movement is applied to pos and undone, with velocity.Y zeroed, when grav reports a hit.
		/// </summary>
		private void MoveByVelocity()
		{
			int stepX = (int)velocity.X;
			while (stepX != 0)
			{
				if (stepX > 0)
				{
					stepX--;
					self.X++;
					if (grav.CheckRight(self))
					{
						self.X--;
						stepX = 0;
						this.velocity.X = 0;
					}
				}
				else
				{
					stepX++;
					self.X--;
					if (grav.CheckLeft(self))
					{
						self.X++;
						stepX = 0;
						this.velocity.X = 0;
					}
				}
			}

			this.pos.X = self.X;

			if (velocity.Y > 0)
			{
				if (!grav.CheckBottom(null))
				{
					pos.Y += velocity.Y;
					if (grav.CheckBottom(null))
					{
						pos.Y -= velocity.Y;
						velocity.Y = 0;
					}
				}
			}
			else if (velocity.Y < 0)
			{
				if (!grav.CheckTop(null))
				{
					pos.Y += velocity.Y;
					if (grav.CheckTop(null))
					{
						pos.Y -= velocity.Y;
						velocity.Y = 0;
					}
				}
			}
		}

		/// <summary>
		/// Maps walk frames 0 to 7 to a step of 2 or 3 pixels; any other frame gives 0.
		/// </summary>
		private int MakeStep()
		{
			int step = 0;
			switch (this.anims.CurrentFrame)
			{
				case 0:
					step = 2;
					break;
				case 1:
					step = 3;
					break;
				case 2:
					step = 2;
					break;
				case 3:
					step = 3;
					break;
				case 4:
					step = 3;
					break;
				case 5:
					step = 3;
					break;
				case 6:
					step = 2;
					break;
				case 7:
					step = 3;
					break;
			}
			return step;
		}

		/// <summary>
		/// Chains animations that have finished. The wings animation leads to flight with a
		/// 60-frame delay. A finished turn is held: moveDelay is set to 30 on the first finished
		/// frame, counted down on later ones, and on reaching zero the matching walk starts at
		/// frame 0.
		/// </summary>
		private void CheckAnimationEnd()
		{
			if (this.anims.AnimationFinished)
			{
				switch (this.anims.CurrentAnimation)
				{
					case AnimationLightup:
					{
						break;
					}
					case AnimationSpawnWings:
					{
						this.anims.setAnimation(AnimationFly);
						flyDelay = 60;
						break;
					}

					case AnimationTurnMask:
					case AnimationTurnNoMask:
					{
						if (moveDelay <= 0)
						{
							moveDelay = 30;
						}
						else
						{
							moveDelay--;
							if (moveDelay <= 0)
							{
								if (this.anims.CurrentAnimation == AnimationTurnMask)
								{
									this.anims.setAnimation("moveMask", false, 0);
								}
								else
								{
									this.anims.setAnimation("moveNoMask", false, 0);
								}
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Always returns zero for any argument.
		/// </summary>
		public int GetCrushDamage(SpriteAnimator sa)
		{
			int damage = 0;
			return damage;
		}
	}
}
