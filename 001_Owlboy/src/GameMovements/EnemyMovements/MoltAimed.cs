/*
 * Runs a fire-spitting enemy that is mounted on a floor, ceiling or wall, patrols along that
 * surface, turns to face the hero, charges and sprays aimed flame particles. The constructor reads
 * the mounting angle from args[0], snaps the sprite onto the nearest surface and defines the
 * animations, in an order that Update, SpewFire and AimForOtus rely on by index. Update runs every
 * frame: it moves the front reflect box and the rear hit box, handles death, webbing and dousing,
 * and then steps a state machine over Status. Bullet and melee hits arrive through bulletDamage
 * and HurtEnemy, which change health and status, and the shared waterChecker feeds the douse
 * factor that can petrify the enemy into a falling or throwable rock.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements {
	public class MoltAimed: BaseEnemyMovement, ILockOn {
		float moltFireAmount = 1f;
		float moltFireRate = 0.01f;
		#region Fields
		/// <summary>
		/// States of the Update switch; Webbed and death are handled before the switch, and
		/// Petrified is entered only from the douse check.
		/// </summary>
		enum Status {
			Patrol = 0,
			Spotted = 1,
			Charge = 2,
			SpewFire = 3,
			Doused = 4,
			Stunned = 5,
			Petrified = 6,
			Webbed = 7
		}
		/// <summary>
		/// Indexes of the animations the constructor defines, in the order it defines them.
		/// </summary>
		enum AnimationNames {
			/// <summary>
			/// With the constructor's define order, spew1 to spew6 sit at indexes 4 to 9, which is
			/// why the aiming code uses 9 minus a band number and treats any index above 3 as a
			/// spewing pose.
			/// </summary>
			step1 = 11,
			step2 = 12,
			petrifiedFall = 15
		}
		readonly Sprite hero;
		readonly Gravity gravity;
		/// <summary>
		/// Aim relative to the facing surface, in radians, clamped to 0..π: 0 is straight forward
		/// along baseDirectionSpeed, π/2 is straight out from the surface and π is straight
		/// backward.
		/// </summary>
		float aimAngle = 0;
		/// <summary>
		/// Mounting angle in degrees from args[0]; the code treats 0 and 180 as floor and ceiling,
		/// 90 as one wall and any other value as the opposite wall.
		/// </summary>
		readonly int angle;

		/// <summary>
		/// Sign (+1 or -1) set by the mounting angle; it gives both the default walking direction
		/// and which side of the body the supporting surface lies on.
		/// </summary>
		readonly int baseDirectionSpeed;
		/// <summary>
		/// Current walking sign, always baseDirectionSpeed or its negation; it is flipped together
		/// with the sprite so movement and facing stay in step.
		/// </summary>
		int currentDirection;
		int waitToWalk;
		int fireDelay;

		readonly bool isVertical;
        bool isShooting;
        int flashingDelay;
        /// <summary>
        /// Copy of the unrotated collision box, taken before a wall mount swaps its axes, so foot
        /// and edge offsets are always measured in the body's own frame.
        /// </summary>
        Rectangle realRect;
        /// <summary>
        /// Amount pulled back from the foot offset when probing for ground; zero for angle 0 and
        /// three quarters of a tile for every other angle.
        /// </summary>
        readonly int collisionModifier;
        private readonly TextureSpriteAnimator anims;
		int stunDelay;
		int deathTimer;
		FlameParticleController flameParticles;
		int turnTimer;
		int stepTimer;
		int spotTimer;
		int idleTimer;
		int spewTimer;
		/// <summary>
		/// Progress of the squash-and-hop "surprise" tween, from 0 to 1 in steps of 0.08, so the
		/// tween lasts 13 frames.
		/// </summary>
		float surpriseRatio;
		bool chargeStopped;
		Status status = Status.Patrol;
		/// <summary>
		/// Depth counter for flame particles; it is reset to 1 when spewing starts and grows by one
		/// per flame, so each flame is passed a lower z than the last.
		/// </summary>
		int currentFlameZ;
		int moltFireRechargeDelay;
		MoltWaterCheker waterChecker;
		Pool<ReuseSprite> cloudParticles;
		PickUpItem pickup;
        /// <summary>
        /// 32x32 world-space box in front of the body; bullets that hit only this box are
        /// reflected.
        /// </summary>
        Rectangle reflectBox;
        /// <summary>
        /// 32x32 world-space box behind the body; bullets that hit it are destroyed and deal
        /// damage, and the lock-on point is its center.
        /// </summary>
        Rectangle hitBox;
		#endregion

		#region Constructors
		/// <summary>
		/// Expects args[0] to be empty or a parsable integer angle; a missing or empty argument
		/// leaves the molt on a floor at angle 0.
		/// </summary>
		public MoltAimed(Level level, TextureSprite self, string[] args): base(level, self) {
			flameParticles = level.GetFlameParticles();
			self.SetNewTexture(112, 112, new string[] { "Enemies\\Molt\\spr_MoltIdle_112x112" });
			self.SetOrigin(48, 68);
			self.SetCollisionDefinition(-29, -18, 68, 40);
			reflectBox = new Rectangle(-16, -16, 32, 32);
			hitBox = new Rectangle(-16, -16, 32, 32);
			// 17 slots match the 17 DefineAnimation calls below; their order fixes the indexes
			// that AnimationNames and the spew index arithmetic depend on.
			self.CreateAnimations(level, 17);
            self.DefineAnimation(1, -1, 0, 0.15f, -1, "idle");
            self.DefineAnimation(5, 0, 0, 0.15f, -1, "turn");
            self.DefineAnimation(12, -1, 0, 0.06f, -1, "move");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "startSpew");
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "spew1");
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "spew2");
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "spew3");
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "spew4");
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "spew5");
            self.DefineAnimation(3, -1, 1, 0.12f, -1, "spew6");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "hurt");
            self.DefineAnimation(6, 0, 0, 0.06f, -1, "step1");
            self.DefineAnimation(6, 0, 0, 0.06f, -1, "step2");
            self.DefineAnimation(1, 0, 0, 0.12f, -1, "spot");
            self.DefineAnimation(1, 0, 0, 0.12f, -1, "petrified");
            self.DefineAnimation(1, 0, 0, 0.12f, -1, "petrifiedFall");
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "webbed");
			// The flash shader is assigned to the sprite on each hit so the body flashes white;
			// Defeat and PetrifiedBreakEffect later recolor it red.
			flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			flashEffect.LoadEffect();
            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, 0.3f);
            reflectShader.Ticks = 35;
			anims = self.Animator;
			anims.setAnimation("step1", false, 0);
			int moltAngle = 0;
			if (args.Length >= 1 && args[0] != "") {
				moltAngle = Parse.AsInt(args[0]);
			}
			// Gravity is created inactive; it is only switched on when the molt is petrified or
			// when a petrified rock is picked up.
			gravity = MovementCreator.CreateGravityMovement(self, level);
			gravity.active = false;
			flashingDelay = 0;
			bulletCollision = BulletCollisionType.Reflect;
			health = 3;
			active = true;
			waitToWalk = 0;
			fireDelay = 0;
			InvulnerableToPunch = true;
			enemyDamage = 10;
			KnockOutHero = KnockOutGeddy = true;
			stepTimer = 30;
			hero = level.hero;


			angle = moltAngle;
			self.angle = MathHelper.ToRadians(moltAngle);
			// Rectangle is a struct, so this keeps the original box even after the vertical branch
			// swaps the fields of collisionDefinition.
			realRect = self.collisionDefinition;
			collisionModifier = (int) (Tile.tileHeight * 0.75);
			status = Status.Patrol;
			// Example for angle 0: collisionModifier is 0 and the foot offset is -18 + 40 = 22, so
			// the loop probes 22 pixels below Y and moves down one pixel at a time, at most 100
			// times, until a tile is found there.
			if (moltAngle == 0 || moltAngle == 180) {
				isVertical = false;
				if (moltAngle == 0) {
					collisionModifier = 0;
					baseDirectionSpeed = 1;
				} else {
					baseDirectionSpeed = -1;
				}

				for (int loop = 0; loop < 100; loop++) {
					if (level.col.IsObstacleOrPlatformTile(self.X, self.Y + baseDirectionSpeed * (realRect.Y + realRect.Height - collisionModifier), gravity)) {
						break;
					} else {
						self.Y += baseDirectionSpeed;
					}
				}
			} else {
				isVertical = true;
				if (moltAngle == 90) {
					baseDirectionSpeed = 1;
				} else {
					baseDirectionSpeed = -1;
				}
				// On walls the box is turned a quarter turn by swapping axes: (-29, -18, 68, 40)
				// becomes (-18, -29, 40, 68).
				int tempInt = self.collisionDefinition.X;
				int tempWidth = self.collisionDefinition.Width;
				self.collisionDefinition.X = self.collisionDefinition.Y;
				self.collisionDefinition.Width = self.collisionDefinition.Height;
				self.collisionDefinition.Y = tempInt;
				self.collisionDefinition.Height = tempWidth;

				// Slides sideways one pixel at a time, away from the side the wall is on, until a
				// tile lies at the foot offset; this loop has no step limit.
				while (level.col.IsObstacleOrPlatformTile(self.X - baseDirectionSpeed * (realRect.Y + realRect.Height - collisionModifier), self.Y, gravity) == false) {
					self.X -= baseDirectionSpeed;
				}
			}
			currentDirection = baseDirectionSpeed;
			dropChance = 25;
			itemName = "RED_ISH";
			AudioManager.PreloadSounds(new string[] {
				"sndGnomeStep01",
				"sndGnomeStep02",
				"sndGnomeStep03",
				"sndGnomeStep04",
				"spot",
				"flameSpark"
			});
			// The water checker is attached both as an animator and as a level interactor, and
			// Update reads its douse factor and calls its Tick every frame unless petrified.
			waterChecker = new MoltWaterCheker(level, self);
			self.AddAnimator(waterChecker);
			level.AddToInteractors(waterChecker);
			// Pool of 75 reusable cloud sprites used for every steam plume this enemy emits.
			cloudParticles = new Pool<ReuseSprite>(75, level.effects.PremakeCloudParticle);

		}
		#endregion
		#region MethodsInt
		/// <summary>
		/// Take a step
		/// </summary>
		/// <param name="parent">the parent</param>
		/// <returns></returns>
		bool TryWalk(Sprite parent) {
			// Pixels to move this frame depend on the step animation's current frame; either cycle
			// adds up to 13 pixels, and a frame outside 0..5 gives 0 steps and a false result.
			bool result = false;
			int stepCount = 0;
			if (anims.AnimationPlaying == "step1") {
				switch (anims.CurrentFrame) {
					case 0:
					case 1:
					case 2:
					case 4:
					case 5:
						stepCount = 2;
						break;
					case 3:
						stepCount = 3;
						break;
				}
			} else {
				switch (anims.CurrentFrame) {
					case 5:
						stepCount = 1;
						break;
					case 0:
					case 1:
					case 2:
						stepCount = 2;
						break;
					case 3:
					case 4:
						stepCount = 3;
						break;
				}
			}
			// Each pixel step needs ground under the leading edge at the foot offset and no
			// obstacle at the leading edge itself; walls use the same test with X and Y swapped.
			while (stepCount > 0) {
				stepCount--;
				if (isVertical) {
					if (level.col.IsObstacleOrPlatformTile(parent.X - baseDirectionSpeed * (realRect.Y + realRect.Height - collisionModifier), parent.Y + currentDirection * realRect.Width / 2, gravity) && !level.col.IsObstacle(parent.X, parent.Y + currentDirection * realRect.Width / 2, self, gravity)) {
						parent.Y += currentDirection;
						result = true;
					}
				} else if (level.col.IsObstacleOrPlatformTile(parent.X + currentDirection * realRect.Width / 2, parent.Y + baseDirectionSpeed * (realRect.Y + realRect.Height - collisionModifier), gravity) && !level.col.IsObstacle(parent.X + currentDirection * realRect.Width / 2, parent.Y, self, gravity)) {
					parent.X += currentDirection;
					result = true;
				}

				// Stops at the first blocked pixel only if no pixel has moved yet; once one step
				// succeeds the loop goes on trying the rest, so true means at least one pixel of
				// progress.
				if (result == false) {
					stepCount = 0;
				}
			}
			return result;
		}
		/// <summary>
		/// Wrap the angle
		/// </summary>
		/// <param name="angle">the angle in radians</param>
		/// <returns>a float</returns>
		float WrapAngle(float angle) {
			// Brings any angle into 0..2π by adding full turns while it is negative and taking the
			// remainder when it is above 2π; for example -π/2 becomes 3π/2.
			while (angle < 0) {
				angle += MathHelper.TwoPi;
			}
			if (angle > MathHelper.TwoPi) {
				angle %= MathHelper.TwoPi;
			}
			return angle;
		}
		#endregion
		/// <summary>
		/// Handles non-bullet hits only when an attacker movement is given and the molt is alive;
		/// unmatched actions, and stun hits on a molt that is already stunned, fall through to the
		/// base handler.
		/// </summary>
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
            if (otherMovement != null)
            {
                if (health > 0)
                {
                    // Ward Gawk deals with Breakable Rock
                    if (action == "ward" || action == "breakablerock") Defeat();
                    // A thrown-creature or fruit hit stuns for 120 frames and costs one health; it
                    // is ignored while the molt is already stunned, so a stun cannot be stacked.
                    if (action == "thrownGawk" || action.StartsWith("fruit")) { 
                        if (status != Status.Stunned)
                        {
                            status = Status.Stunned;
                            stunDelay = 120;
                            anims.setAnimation("hurt", false, 0);
                            AudioManager.PlaySound("moltStun", "moltSquack", -3);
                            flashDelay = 7;
                            health--;
                            self.Shader = flashEffect;
                            if (health <= 0)
                            {
                                Defeat();
                            }
                            else
                            {
                                AudioManager.PlaySound("MoltAimedHit", "sndHit");
                                // Floor and ceiling molts shake along X and wall molts along Y, so
                                // the shake always runs along the supporting surface.
                                if (angle == 0 || angle == 180)
                                {
                                    SetShakeAmount(6, 0, true);
                                }
                                else
                                {
                                    SetShakeAmount(0, 6, true);
                                }
                                CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 2);
                            }
                            return true;
                        }
                    }

                    // allow external Molt defeat action: explosion
                    if (action == "explode") Defeat();

                    //twigWeb
                    if (action == "twigWeb" || (action == "twigSwish" && status != Status.Webbed))
                    {
                        self.Animator.setAnimation("webbed", false, 0);
                        flashDelay = 12;
                        enemyDamage = 0;
                        AudioManager.PlaySound("MoltAimedWebbed", "gawkBigflap");
                        AudioManager.PlaySound("MoltAimedWebbed2", "hitWall1");
                        SetShakeAmount(3, 3, true);
                        CreateHitSteamEffect(self.X, self.Y, 0, 180, 3);
                        level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                        status = Status.Webbed;
                        self.Animator.active = false;
                        turnTimer = 120;
                        return true;
                    }
                }
            }
            return base.HurtEnemy(damage, action, otherMovement);
		}

		/// <summary>
		/// Lighter bullets are ignored completely, including the base handler; otherwise this
		/// chooses how the bullet collides and how much damage it deals.
		/// </summary>
		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
			if (bullet.GetBulletType == BulletType.AlphonseLighter) return;
			if (health > 0 ) {
				// A petrified molt has 2 health: a spin attack shatters it at once, and any other
				// damaging bullet chips one point with rubble, so two hits destroy it. The base
				// handler is skipped here.
				if (status == Status.Petrified) {
					if (bullet.bulletType == BulletType.HeroSpinAttack) {
						PetrifiedBreakEffect();
						// destroy the entity
						self.destroy();
						return;
					}
					if (bullet.GetDamage(DamageResistance.None) > 0) {
						flashDelay = 7;
						SetShakeAmount(3, 3, true);
						CreateRubble(3);

						AudioManager.PlaySound("MoltAimedHit", "sndHit");
						CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3);
						health--;
						if (health <= 0) {
							PetrifiedBreakEffect();
							// destroy the entity
							self.destroy();
						}
					}
					return;
				}
				bulletCollision = BulletCollisionType.Reflect;
				// Projectiles, fire or explosive damage above 1, and hits while stunned or hurt
				// always go through; otherwise the rear box takes damage, the front box reflects,
				// and a bullet touching neither box does nothing.
				if (isProjectile || status == Status.Stunned || bullet.fireDamage > 1 || anims.AnimationPlaying == "hurt" || bullet.explosiveDamage > 1) {
					bulletCollision = BulletCollisionType.Destroy;
				} else if (bullet.self.CollidesWith(hitBox)) {
					bulletCollision = BulletCollisionType.Destroy;
                } else if (bullet.self.CollidesWith(reflectBox))
                {
                    bulletCollision = BulletCollisionType.Reflect;
                } else
                {
                    bulletCollision = BulletCollisionType.Nothing;
                }
				// Heavy water adds to the douse amount and takes one health point on top of any
				// bullet damage below.
				if (bullet.waterDamage > 9) {
					waterChecker.AddDouse(1f);
					AudioManager.PlaySound("MoltAimedShriek", "moltSquack");
					health--;
				}
				if (bulletCollision == BulletCollisionType.Destroy) {
					flashDelay = 7;
					health -= bullet.GetDamage(this);
					self.Shader = flashEffect;
					if (health <= 0) {
						Defeat();
					} else {
						AudioManager.PlaySound("MoltAimedHit", "sndHit");
						if (angle == 0 || angle == 180)
							SetShakeAmount(3, 0, true);
						else
							SetShakeAmount(0, 3, true);
						CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2);
					}
				}
				// A molt that survives a hit while patrolling turns to face the hero at once.
				if (health >0 && status == Status.Patrol) {
					SpotOtus();
				}
			} else {
				bulletCollision = BulletCollisionType.Nothing;
			}
			base.bulletDamage(bullet, parent, damage, isProjectile);
		}

		/// <summary>
		/// Puts the molt into its dying state; Update sees health at zero, plays the fall animation
		/// and explodes once deathTimer's 45 frames have passed.
		/// </summary>
		private void Defeat() {
			AudioManager.PlaySound("MoltAimedDefeat", "sndEnemyDeath");
			if (angle == 0 || angle == 180)
				SetShakeAmount(6, 0, true);
			else
				SetShakeAmount(0, 6, true);
			CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1);
			CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 5);
			// Recolors only when the current shader is a FullColorShader, which is the flash
			// shader after a recent hit.
			FullColorShader f = this.self.SpriteRenderer.shader as FullColorShader;
			if (f != null) {
				f.SetColor(Color.Red);
			}
			deathTimer = 45;
			enemyDamage = 0;
			health = 0;
		}

        /// <summary>
        /// Updates the enemy
        /// </summary>
        /// <param name="parent">the parent of this movement</param>
        public override void Update(Sprite parent)
        {
            // The base update runs first; an inactive molt skips everything else, including its
            // hit and reflect boxes.
            base.Update(parent);
            if (!active)
            {
                return;
            }
            
            UpdateFlashEffect();
            // Update the reflect boxes!
            if (self.IsFlipped)
            {
                // Both boxes sit 24 pixels from the center along the body's rotation: unflipped,
                // the reflect box is in front (angle + 0) and the hit box behind (angle + 180),
                // and flipping swaps them.
                Vector2 reflectCenter = self.CenterPos + Geometry.ToVector(24f, self.angle + Geometry.Rad(180));
                reflectBox.X = (int)reflectCenter.X - 16;
                reflectBox.Y = (int)reflectCenter.Y - 16;
                Vector2 hitCenter = self.CenterPos + Geometry.ToVector(24f, self.angle + Geometry.Rad(0));
                hitBox.X = (int)hitCenter.X - 16;
                hitBox.Y = (int)hitCenter.Y - 16;
            } else
            {
                Vector2 reflectCenter = self.CenterPos + Geometry.ToVector(24f, self.angle + Geometry.Rad(0));
                reflectBox.X = (int)reflectCenter.X - 16;
                reflectBox.Y = (int)reflectCenter.Y - 16;
                Vector2 hitCenter = self.CenterPos + Geometry.ToVector(24f, self.angle + Geometry.Rad(180));
                hitBox.X = (int)hitCenter.X - 16;
                hitBox.Y = (int)hitCenter.Y - 16;
            }

            // While gravity pulls a petrified molt that is not being carried, it rotates it by a
            // quarter of the fall force in degrees each frame, in opposite directions for angle 90
            // and for all other angles.
            if (gravity.active && pickup == null) {
				// fix angle when mag is on
				if (angle == 90) {
					self.angle += GamedevUtility.Utility.ToRadians(gravity.force / 4);
				} else {
					self.angle -= GamedevUtility.Utility.ToRadians(gravity.force / 4);
				}
			}
			// The death branch sets petrifiedFall only once, because after that the current
			// animation already matches; the explosion fires on the single frame deathTimer
			// reaches zero, which needs Defeat to have set it.
			if (health <= 0) {
				if (anims.CurrentAnimation != (int)AnimationNames.petrifiedFall) {
					flashDelay = 7;
					IgnoreCollision = true;
					anims.setAnimation((int)AnimationNames.petrifiedFall, false, 0);
					gravity.active = false;
				}
				if (deathTimer > 0) {
					deathTimer--;
					if (deathTimer <= 0) {
						level.effects.CreateExplosionCentered(
							Utility.AsVector2(self.Center),
							self.Layer, Color.OrangeRed, self, true
						);
					}
				}
			} else {
				// A webbed molt only plays a reaction every 120 frames: a sound when on screen, a
				// random frame and a random flip, followed by the surprise hop. The early return
				// skips the state machine and the water checker tick.
				if (status == Status.Webbed) {
					turnTimer--;
					if (turnTimer <= 0) {
						turnTimer = 120;
						if (self.IsInsideView(level)) {
							AudioManager.PlaySound("MoltAimedWebbed", "spot", 6f);
						}
						surpriseRatio = 0;
						self.Animator.CurrentFrame = Utility.Randomize(6);
						self.IsFlipped = Utility.Randomize(100) < 50;
					}
					// The width hop runs on the ratio times 1.2 clamped to 1, so it ends near
					// ratio 0.83, before the height hop; at 1 both return to the exact sprite
					// size.
					if (surpriseRatio < 1) {
						surpriseRatio += 0.08f;
						if (surpriseRatio >= 1) {
							self.SetDestinationRectWidth(self.Width);
							self.SetDestinationRectHeight(self.Height);
						} else {
							self.SetDestinationRectWidth((int)Tween.ByFunction(
								self.Width,
								self.Width - 10,
								Utility.Clamp(surpriseRatio * 1.2f, 0, 1),
								Tween.Hop
							));
							self.SetDestinationRectHeight((int)Tween.ByFunction(
								self.Height,
								self.Height + 10,
								surpriseRatio,
								Tween.Hop
							));
						}
					}
					return;
				}

				// While alive and not petrified, the molt pushes the gunner sprite away whenever
				// their collision boxes overlap.
				if (level.sprGunner != null && status != Status.Petrified && parent.collisionRect.Intersects(level.sprGunner.collisionRect)) {
					level.CurrentGunnerMovement.TeleportOutOfDanger();
				}

				// Default zones are radii around the hero: 300 pixels to notice and 200 to start
				// spewing. Defined rectangles replace them: the first replaces the notice zone and
				// the second, if present, the spew zone.
				float distance = Geometry.PointDistance(self.Position, hero.Position);
				bool checkDistance = distance < 300;
				bool shootDistance = distance < 200;
				if (self.definedRectangles != null) {
					Rectangle zone = self.definedRectangles[0];
					checkDistance = zone.Intersects(hero.collisionRect);
					if (self.definedRectangles.Count > 1) {
						zone = self.definedRectangles[1];
						shootDistance = zone.Intersects(hero.collisionRect);
					}
				}

				// The tint from before this frame's douse recoloring; it is white only if the molt
				// was not tinted last frame, which decides the extinguish sound below.
				Color tint = self.Tint;
				float douseFactor = waterChecker.GetDouseFactor();
				// Douse handling never runs again once the molt is petrified, so the petrify block
				// below happens at most once.
				if (douseFactor > 0 && status != Status.Petrified) {
					// Blue tint grows with douse; tintLevel goes from 1 down to 0.5 as the factor
					// goes from 0 to 1.
					float tintLevel = 1f - (waterChecker.GetDouseFactor() * 0.5f);
					self.Tint = new Color(tintLevel, tintLevel, 1);
					// Entering the doused state happens once per dousing and releases 5 steam
					// plumes rising at 270 degrees, which is upward on screen.
					if (status != Status.Doused && status != Status.Stunned) {
						SetShakeAmount(3, 0);
						AudioManager.PlaySound("MoltAimedDoused", "sndHit");
						AudioManager.PlaySound("MoltAimedDoused2", "moltSquack", -3);
                        status = Status.Doused;
                        for (int loop2 = 0; loop2 < 5; loop2++)
                        {
                            Option<ReuseSprite> plume = cloudParticles.PlaceParticle(self.collisionRect, self.Layer);
                            if (plume.HasValue)
                            {
                                CloudParticle cp = plume.Value.MustGetAnimator<CloudParticle>();
                                float steamSpeed = 0.1f + Utility.Randomize(0.5f);
                                float steamAngle = Geometry.Rad(270);
                                cp.SetVelocity(steamSpeed, steamAngle);
                            }

                        }
					}
					// Above 0.9 the molt petrifies: wall and ceiling molts drop with slow gravity,
					// while floor molts (angle 0) become a throwable pickup carrying an inactive
					// bullet movement.
					if (douseFactor > 0.9f) {
						if (angle != 0) {
							gravity.active = true;
							gravity.MaxFallSpeed = 12;
							gravity.MaxPull = gravity.PullDelay = 0.04f;
							gravity.ActiveDelay = 15;
							gravity.RecalculateDetectors(self);
							self.AddAnimator(gravity);
							self.Animator.setAnimation("petrifiedFall", false, 0);
							// Wall molts are first pushed out of the wall pixel by pixel so the
							// falling rock does not start inside it.
							if (angle == 90) {
								while (gravity.CheckLeft(self)) {
									self.X++;
								}
							}
							if (angle == 270) {
								while (gravity.CheckRight(self)) {
									self.X--;
								}
							}
							gravity.IgnoreTop = true;
						} else {
							self.Animator.setAnimation("petrified", false, 0);
							// The pickup, bullet movement and gravity are added together and the
							// sprite is registered in both the pickup and bullet lists, so it can
							// be carried and thrown at other things.
							pickup = new PickUpItem(level, self, gravity, 0, -24, 0, false, 0);
							pickup.AdjustAngleOnGrab = true;
							pickup.SpeedMax = 6;
							pickup.IsThrowable = true;
							BulletMovements.BulletMovement animator = new BulletMovements.BulletMovement(level, self);
							animator.DoActualDestroy = true;
							animator.active = false;
							animator.ignoreEnemy = false;
							self.AddAnimator(animator);
							self.AddAnimator(gravity);
							self.AddAnimator(pickup);
							level.AddToPickupList(self);
							level.AddToBulletList(self);
						}
						for (int loop2 = 0; loop2 < 30; loop2++){
							Option<ReuseSprite> plume = cloudParticles.PlaceParticle(self.collisionRect, self.Layer);
							if (plume.HasValue) {
								CloudParticle cp = plume.Value.MustGetAnimator<CloudParticle>();
								float steamSpeed = 0.1f + Utility.Randomize(0.5f);
								float steamAngle = Geometry.Rad(270);
								cp.SetVelocity(steamSpeed, steamAngle);
							}
							
						}
						self.Tint = Color.White;
						if (tint != Color.White) {
							AudioManager.PlaySound("MoltAimedPetrified", "moltExtinguish", -3f);
						}
						status = Status.Petrified;
						InvulnerableToPunch = false;
						enemyDamage = 0;
						// Health is reset to 2 for the petrified rock, which bulletDamage then
						// reduces one hit at a time.
						health = 2;
						AudioManager.PlaySound("MoltAimedPetrified2", "sndSand");
						SetShakeAmount(3, 3, true);
					}
				}
				// States change only through this switch, SpotOtus and the hit handlers; each case
				// runs once per frame.
				switch (status) {
					case Status.Doused:
						// The molt stays doused until the douse factor drops to zero, then resumes
						// by spotting the hero.
						if (douseFactor <= 0) {
							SpotOtus();
						}
						// In water the level tick paces the effects: steam every 5 ticks, a sound
						// every 15 and a shake with squawk every 30, so on tick 30 all three
						// happen.
						if (waterChecker.IsInWater) {
							uint tick = level.ticks;
							if (tick % 5 == 0) {
								Option<ReuseSprite> plume = cloudParticles.PlaceParticle(self.collisionRect, self.Layer);
								if (plume.HasValue) {
									CloudParticle cp = plume.Value.MustGetAnimator<CloudParticle>();
									float steamSpeed = 0.5f + Utility.Randomize(0.5f);
									float steamAngle = Geometry.Rad(270);
									cp.SetVelocity(steamSpeed, steamAngle);
								}
							}
							if (tick % 15 == 0) {
								AudioManager.PlaySound("MoltAimedInWaterTick", "throw");
							}
							if (tick % 30 == 0) {
								SetShakeAmount(3, 0);
								AudioManager.PlaySound("MoltAimedDoused", "sndHit");
								AudioManager.PlaySound("MoltAimedDoused2", "moltSquack", -3);
							}
						}
						break;
					case Status.Petrified:
						// A carried rock gets stronger gravity with top checks back on, and it
						// shatters when the pickup reports a wall hit.
						if (pickup != null) {
							if (pickup.IsHeroPickedUp) {
								gravity.active = true;
								gravity.MaxPull = gravity.PullDelay = 0.2f;
								gravity.IgnoreTop = false;
							}
							if (pickup.collisionWithWall) {
								PetrifiedBreakEffect();
								// destroy the entity
								self.destroy();
							}
						}
						if (gravity.active && pickup == null) {
							// An uncarried falling rock speeds up its pull by 0.002 per frame up
							// to 0.2; starting from 0.04 that takes 80 frames. It shatters on
							// touching ground below.
							if (gravity.MaxPull < 0.2f) {
								gravity.PullDelay += 0.002f;
								gravity.MaxPull = gravity.PullDelay;
							}
							if (gravity.CheckBottom(self)) {
								PetrifiedBreakEffect();
								// destroy the entity
								self.destroy();
							}
						}
						
						break;
					case Status.Patrol:
						// When turnTimer runs out the turn animation starts; the flip itself
						// happens once that animation finishes.
						if (turnTimer > 0) {
							turnTimer--;
							if (turnTimer <= 0) {
								anims.setAnimation("turn", false, 0);
							}

						}
						if (waitToWalk > 0) {
							waitToWalk--;
							anims.setAnimation("idle", false, 0);
						} else {

							// Finishing the turn flips the sprite and reverses currentDirection
							// together, then walking restarts with step1.
							if (anims.AnimationPlaying == "turn" && anims.AnimationFinished) {
								parent.IsFlipped = !parent.IsFlipped;
								currentDirection *= -1;
								anims.setAnimation("step1", false, 0);
							}
							if (anims.AnimationPlaying == "step1" || anims.AnimationPlaying == "step2") {
								if (anims.AnimationFinished == false) {
									// Movement happens only on frames where the animation frame
									// has changed, so TryWalk runs once per animation frame and
									// not once per game frame.
									if (anims.CurrentFrame != anims.LastFrame) {
										if (anims.CurrentFrame == 5 && self.IsInsideView(level)) {
											AudioManager.PlayRandomSound(
												"sndGnomeStep01",
												new string[] {
													"sndGnomeStep02",
													"sndGnomeStep03",
													"sndGnomeStep04"
												}
											);
										}
										bool go = TryWalk(parent);
										// A blocked step starts a 45-frame idle, after which the
										// turn begins; the turnTimer check keeps a pending turn
										// from being restarted.
										if (go == false && turnTimer <= 0) {
											turnTimer = 45;
											anims.setAnimation("idle", false, 0);
										}
									}
								} else {
									//at the end of the animation check to see if we need to pause or keep going
									stepTimer--;
									if (stepTimer <= 0) {
										anims.setAnimation(anims.AnimationPlaying == "step1" ? "step2" : "step1", false, 0);
										stepTimer = anims.AnimationPlaying == "step1" ? 12 : 5;
										TryWalk(parent);
									}
								}
							}
						}
						// The hero is spotted only inside the notice zone and only when fully in
						// front of the body; on angle 0 unflipped, for example, the hero's X must
						// be past the collision box's right edge, so a hero overlapping or behind
						// is missed.
						if (anims.AnimationPlaying != "turn" && checkDistance) {
							bool lookingAtOtus = true;
							switch (angle) {
								case 0:
									if (parent.flipped == SpriteEffects.FlipHorizontally) {
										if (hero.X > parent.collisionRect.Left) {
											lookingAtOtus = false;
										}
									} else if (hero.X < parent.collisionRect.Right) {
										lookingAtOtus = false;
									}
									break;
								case 90:
									if (parent.flipped == SpriteEffects.FlipHorizontally) {
										if (hero.CenterY > parent.collisionRect.Top) {
											lookingAtOtus = false;
										}
									} else if (hero.CenterY < parent.collisionRect.Bottom) {
										lookingAtOtus = false;
									}
									break;
								case 180:
									if (parent.flipped == SpriteEffects.FlipHorizontally) {
										if (hero.X < parent.collisionRect.Right) {
											lookingAtOtus = false;
										}
									} else if (hero.X > parent.collisionRect.Left) {
										lookingAtOtus = false;
									}
									break;
								case 270:
									if (parent.flipped == SpriteEffects.FlipHorizontally) {
										if (hero.CenterY < parent.collisionRect.Bottom) {
											lookingAtOtus = false;
										}
									} else if (hero.CenterY > parent.collisionRect.Top) {
										lookingAtOtus = false;
									}
									break;
							}
							if (lookingAtOtus) {
								SpotOtus();
							}
						}
						break;
					case Status.Spotted:
						// The surprise hop plays first, then spotTimer's 45 frames count down
						// before charging; stepTimer 1 makes the charge step on its first finished
						// frame.
						if (surpriseRatio < 1) {
							surpriseRatio += 0.08f;
							if (surpriseRatio >= 1) {
								self.SetDestinationRectWidth(self.Width);
								self.SetDestinationRectHeight(self.Height);
							} else {
								self.SetDestinationRectWidth((int)Tween.ByFunction(
									self.Width,
									self.Width - 10,
									Utility.Clamp(surpriseRatio * 1.2f, 0, 1),
									Tween.Hop
								));
								self.SetDestinationRectHeight((int)Tween.ByFunction(
									self.Height,
									self.Height + 10,
									surpriseRatio,
									Tween.Hop
								));
							}
						} else {
							spotTimer--;
							if (spotTimer <= 0) {
								status = Status.Charge;
								stepTimer = 1;
							}
						}
						// Entering the spew zone jumps straight to spewing, even mid-hop, and
						// applies the current hop size once.
						if (shootDistance) {
							status = Status.SpewFire;
							currentFlameZ = 1;
							spewTimer = 45;
							self.SetDestinationRectWidth((int)Tween.ByFunction(
								self.Width,
								self.Width - 10,
								Utility.Clamp(surpriseRatio * 1.2f, 0, 1),
								Tween.Hop
							));
							self.SetDestinationRectHeight((int)Tween.ByFunction(
								self.Height,
								self.Height + 10,
								surpriseRatio,
								Tween.Hop
							));
						}
						break;
					case Status.Charge:
						// Charging walks like patrol but never turns: the pause between step
						// animations is 3 frames, and the first blocked step stops the charge with
						// a 60-frame idle.
						if (chargeStopped == false) {
							if (anims.AnimationFinished == false) {
								if (anims.CurrentFrame != anims.LastFrame) {
									if (anims.CurrentFrame == 5) {
										AudioManager.PlayRandomSound(
											"sndGnomeStep01",
											new string[] {
												"sndGnomeStep02",
												"sndGnomeStep03",
												"sndGnomeStep04"
											}
										);
									}
									bool go = TryWalk(parent);
									if (go == false) {
										chargeStopped = true;
										idleTimer = 60;
										anims.setAnimation("idle", false, 0);
									}
								}
							} else {
								stepTimer--;
								if (stepTimer <= 0) {
									stepTimer = 3;
									anims.setAnimation(anims.AnimationPlaying == "step1" ? "step2" : "step1", false, 0);
									bool go = TryWalk(parent);
									if (go == false) {
										chargeStopped = true;
										idleTimer = 60;
										anims.setAnimation("idle", false, 0);
									}
								}
							}
						} else {
							// After a stopped charge, the molt keeps aiming while the hero stays
							// in the notice zone; once the hero leaves, it waits out idleTimer,
							// restores the normal step speed and goes back to patrol.
							if (checkDistance) {
								idleTimer = 30;
								AimForOtus();
							} else {
								anims.CurrentFrame = 0;
								idleTimer--;
								if (idleTimer <= 0) {
									anims.setAnimationSpeed((int)AnimationNames.step1, 0.06f);
									anims.setAnimationSpeed((int)AnimationNames.step2, 0.06f);
									bool go = TryWalk(parent);
									if (go == false) {
										turnTimer = 30;
										anims.setAnimation("idle", false, 0);
									} else {
										anims.setAnimation("step1", false, 0);
									}
									status = Status.Patrol;
									chargeStopped = false;
								}
							}
						}
						// Checked after the charge logic, so being in the spew zone overrides any
						// change made above on the same frame.
						if (shootDistance) {
							status = Status.SpewFire;
							currentFlameZ = 1;
							spewTimer = 45;
						}
						break;
					case Status.Stunned:
						// The stun lasts stunDelay frames (120 from HurtEnemy), then the molt
						// spots the hero again.
						stunDelay--;
						if (stunDelay <= 0) {
							SpotOtus();
						}
						break;
					case Status.SpewFire:
						// Spewing alternates 45 frames of flames with 120 frames of aiming; after
						// the aim pause the molt spews again if the hero is still in the notice
						// zone, otherwise it patrols.
						if (spewTimer > 0) {
							SpewFire();
							spewTimer--;
							if (spewTimer <= 0) {
								idleTimer = 120;
							}
						} else if (idleTimer > 0) {
							idleTimer--;
							if (idleTimer <= 0) {
								if (checkDistance) {
									spewTimer = 45;
								} else {
									anims.setAnimationSpeed((int)AnimationNames.step1, 0.06f);
									anims.setAnimationSpeed((int)AnimationNames.step2, 0.06f);
									bool go = TryWalk(parent);
									if (go == false) {
										turnTimer = 30;
										anims.setAnimation("idle", false, 0);
									} else {
										anims.setAnimation("step1", false, 0);
									}
									status = Status.Patrol;
								}
							} else {
								AimForOtus();
							}
						}
						break;
				}
			}
			// Petrified molts stop ticking the water checker, so the douse factor no longer
			// changes after petrification.
			if (status != Status.Petrified) {
				waterChecker.Tick(self);
			}
		}
        #region MethodsVoid
        /// <summary>
        /// Spot Otus
        /// </summary>
        private void SpotOtus() {
			// Turns the molt toward the hero along its surface axis and starts the surprise hop
			// with a 45-frame spot timer. currentDirection is negated only if the flip changed,
			// keeping walking and facing together.
			status = Status.Spotted;
			anims.setAnimation("spot", false, 0);
			AudioManager.PlaySound("MoltAimedSpotOtus", "spot");
			surpriseRatio = 0;
			spotTimer = 45;
			// Both step animations get speed value 0.015 here; every path back to patrol sets them
			// to 0.06 again.
			anims.setAnimationSpeed((int)AnimationNames.step1, 0.015f);
			anims.setAnimationSpeed((int)AnimationNames.step2, 0.015f);
            bool flipped = self.IsFlipped;
            switch (angle) {
				case 0:
					self.IsFlipped = hero.X < self.X;
					if (flipped != self.IsFlipped)
						currentDirection *= -1;
					break;
				case 90:
					self.IsFlipped = hero.CenterY < self.CenterY;
					if (flipped != self.IsFlipped)
						currentDirection *= -1;
					break;
				case 180:
					self.IsFlipped = hero.X > self.X;
					if (flipped != self.IsFlipped)
						currentDirection *= -1;
					break;
				case 270:
					self.IsFlipped = hero.CenterY > self.CenterY;
					if (flipped != self.IsFlipped)
						currentDirection *= -1;
					break;
			}
		}
		/// <summary>
		/// Spew fire
		/// </summary>
		private void SpewFire() {
			// Uses its own fixed 200-pixel radius instead of the defined rectangles. The first
			// call in range plays startSpew; when that ends, spew1 starts with the aim set
			// straight forward or backward from the walking direction.
			float distance = Geometry.PointDistance(self.Position, hero.Position);
			bool shootDistance = distance < 200;
			string animation = anims.AnimationPlaying;
			if (isShooting == false && shootDistance) {
				isShooting = true;
				anims.setAnimation("startSpew", false, 0);
			}
			else if (animation == "startSpew") {
				if (anims.AnimationFinished) {
					AudioManager.PlaySound("MoltAimedSpewFire", "flameSpark");
					anims.setAnimation("spew1", false, 0);
					fireDelay = 0;
					aimAngle = currentDirection != baseDirectionSpeed ? (float)Math.PI : 0;
				}
			} else {
				// The aim is the angle to the hero's collision center, turned into the body's
				// frame by subtracting the mounting angle, then limited to the half-plane in front
				// of the surface.
				float dx = hero.collisionRect.Center.X - self.X;
				float dy = hero.collisionRect.Center.Y - self.Y;
				if (isVertical) {
					aimAngle = WrapAngle(-1 * ((float)Math.Atan2(dy, dx) + (float)Math.PI));
				} else {
					aimAngle = WrapAngle((float)Math.Atan2(-dy, dx));
				}
				//trying to make it so the molt accounts for the direction it's facing, should make it possible to have its angle the same, but its direction go the opposite way, which should make it possible to jump over it as it spews fire
                aimAngle = WrapAngle(aimAngle - WrapAngle(MathHelper.ToRadians(angle)));
				// Angles past 1.5π (below the surface, ahead) are wrapped to negative and clamp to
				// 0, and those between π and 1.5π clamp to π, so a hero below the surface is aimed
				// at along the surface on the nearer side.
				if (aimAngle > (Math.PI * 1.5f)) {
					aimAngle = MathHelper.WrapAngle(aimAngle);
				}
                aimAngle = MathHelper.Clamp(aimAngle, 0, (float)Math.PI);
				// Aims past π/2 point backward, so the molt faces and walks the other way.
				if (aimAngle > (Math.PI / 2)) {
					currentDirection = -1 * baseDirectionSpeed;
					self.flipped = SpriteEffects.FlipHorizontally;
				} else {
					currentDirection = baseDirectionSpeed;
					self.flipped = SpriteEffects.None;
				}
				// Bands are π/10 wide measured from straight out; for an aim of π/4 the offset is
				// π/4, giving band 2 and animation 9 - 2 = 7, the spew4 pose.
				float cai = Math.Abs((float)(Math.PI / 2) - aimAngle);
				float aas = (float)(Math.PI / 10);
				int number = (int)(cai / aas);
				int holdAnimation = anims.CurrentAnimation;
				anims.setAnimation(9 - number, false, 0);
				// A changed pose starts at frame 1, because frame 0 is the non-firing aim frame,
				// so the flames keep coming as the aim moves between bands.
				if (anims.CurrentAnimation != holdAnimation) {
					anims.CurrentFrame = 1;
				}
				if (anims.CurrentAnimation > 3 && anims.CurrentFrame > 0 && fireDelay <= 0) {
					// The flame heads along the mounting angle minus the aim, offset by 5 degrees
					// minus a random amount, and starts 24 pixels from the body position.
					float trueAngle = Utility.ToRadians(angle) - aimAngle + Utility.ToRadians(5 - Utility.Randomize(10));
					float range = 4 + Utility.Randomize(1f);
					Vector2 flameOffset = self.Pos + Geometry.ToVector(24, trueAngle);
					flameParticles.CreateNewParticle((int)flameOffset.X, (int)flameOffset.Y, trueAngle, range, -currentFlameZ);
					currentFlameZ++;
				}
			}
		}

		/// <summary>
		/// Puts the Molt in Aim mode, will not be firing fire
		/// </summary>
		private void AimForOtus() {
			// Same aim and pose selection as SpewFire but pinned to frame 0 with isShooting
			// cleared, so the next spew starts again with startSpew.
			isShooting = false;
			float dx = hero.collisionRect.Center.X - self.X;
			float dy = hero.collisionRect.Center.Y - self.Y;
			float da;
			if (isVertical) {
				da = WrapAngle(-1 * ((float)Math.Atan2(dy, dx) + (float)Math.PI));
			} else {
				da = WrapAngle((float)Math.Atan2(-dy, dx));
			}
			da = WrapAngle(da - WrapAngle(MathHelper.ToRadians(angle)));
			if (da > (Math.PI * 1.5f)) {
				da = MathHelper.WrapAngle(da);
			}
            da = MathHelper.Clamp(da, 0, (float)Math.PI);
			aimAngle = da;
			if (aimAngle > (Math.PI / 2)) {
				currentDirection = -1 * baseDirectionSpeed;
				self.flipped = SpriteEffects.FlipHorizontally;
			} else {
				currentDirection = baseDirectionSpeed;
				self.flipped = SpriteEffects.None;
			}
			float aimOffset = Math.Abs((float)(Math.PI / 2) - aimAngle);
			float angleStep = (float)(Math.PI / 10);
			int number = (int)(aimOffset / angleStep);
			anims.setAnimation(9 - number, false, 0);
			anims.CurrentFrame = 0;
		}
		/// <summary>
		/// Break the petrified effect
		/// </summary>
		private void PetrifiedBreakEffect() {
			// Visual and audio break for a petrified molt; bullets stop colliding with it, and the
			// callers destroy the sprite right after.
			AudioManager.PlaySound("MoltAimedPetrifiedBreak", "sndCrack");
			FullColorShader f = this.self.SpriteRenderer.shader as FullColorShader;
			if (f != null) {
				f.SetColor(Color.Red);
			}
			bulletCollision = BulletCollisionType.Nothing;
			level.effects.CreateSmallExplosion(
				Utility.AsVector2(self.Center), self.Layer
			);
			CreateRubble(6);
		}
		/// <summary>
		/// Creates the rubble for when the molt breaks
		/// </summary>
		/// <param name="number">the number of rubble peices</param>
		/// <param name="other">the other textures sprite</param>
		private void CreateRubble(int number, TextureSprite other = null) {
			// Each piece starts at a random point inside the collision box and randomly uses
			// either frame of the two-frame strip, with a speed of 3 plus Randomize(1f).
			for (int loop = 0; loop < number; loop++) {
				int cen = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
				int mid = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);
				TextureSprite rubble = TextureSprite.CreateSprite(level, "Enemies\\Molt\\debris_19x19_strip2", 19, 19, cen, mid, self.Layer, true);
				rubble.setOriginMiddle();
				rubble.SetCollisionDefinition(-6, -6, 12, 12);
				if (Utility.Randomize(1f) >= 0.5f) {
					rubble.SetSourceRect(19, 0, 19, 19);
				}
				float angle = Geometry.Rad(Utility.Randomize(360));
				// With another sprite given, pieces fly up to 45 degrees from 190 or from 305
				// degrees, picked by which side that sprite is on; otherwise the direction is
				// random over 360 degrees.
				if (other != null) {
					angle = Utility.ToRadians(190 + Utility.Randomize(45));
					if (other.CenterX < self.CenterX) {
						angle = Utility.ToRadians(305 + Utility.Randomize(45));
					}
				}
				Vector2 moment = Geometry.ToVector(3 + Utility.Randomize(1f), angle);
				ParticleMovement pm = new ParticleMovement(level, rubble, true, moment.X, moment.Y, Utility.Randomize(0.5f), 0.12f);
				pm.bounceFromGround = true;
				pm.grav.active = true;
				pm.grav.PullDelay = pm.grav.MaxPull = 0.3f;
				pm.grav.force = pm.vspeed;
				pm.grav.FloatingPointPrecision = true;
				pm.grav.Bounce = true;
				pm.grav.RecalculateDetectors(rubble);
				pm.grav.DisableShadow = true;
				pm.IgnoreObstacles = true;
				pm.rotateSpeed = -10 + Utility.Randomize(20f);
				pm.frictionX = 0.02f;
				pm.PlaySound = false;
				rubble.AddAnimator(pm);
				// When the moltGather flag is above zero, pieces are drawn to the hero as stone
				// items; otherwise they fade out after 30 steps.
				if (level.Flags["moltGather"] > 0) {
					rubble.AddAnimator(new ParticleMagnetItem(level, rubble, pm, "stone"));
				} else {
					rubble.AddAnimator(new FadeOutAndDestroy(level, rubble, 0.05f, 0, false) { delaySteps = 30 });
				}

			}
		}
		#endregion
		/// <summary>
		/// Lock-on targets the center of the rear hit box, the side where bullets do damage instead
		/// of being reflected.
		/// </summary>
		public Vector2 GetLockOnPoint()
		{
			return new Vector2(hitBox.Center.X, hitBox.Center.Y);
		}
	}
}
