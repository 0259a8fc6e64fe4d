/*
 * Controls a floating fuse bomb. It drifts around a patrol rectangle, can be lit by fire bullets
 * and doused by water bullets. Dousing lets it lunge at the hero, and when the lunge meets a wall
 * it drops as a pickup with a countdown. Update treats the current animation index as its state:
 * 0, 7 and 9 patrol and aim, 1 winds up, 2 lunges, and 4 is grounded or carried. While a scripted
 * path is set, Update ticks that path instead of the free movement. Explode ends every path by
 * burning nearby grass and vines, breaking boulders, showing a pooled explosion and destroying the
 * sprite.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyFuseMovement2 : BaseEnemyMovement, Owlboy.GameMovements.Movements.IAnimationController
	{
		/// <summary>
		/// Explode draws its explosion sprite from this pool. PlaceParticle can come back empty,
		/// and Explode checks for that.
		/// </summary>
		private readonly Pool<ReuseSprite> explosions;
		private PickUpItem pickup;
		public TextureSpriteAnimator animations;
		private float velocityX;
		private float velocityY = -1f;
		private int alarm;
		private bool thrown;
		private Gravity gravity;
		/// <summary>
		/// The spawn point. reset and Explode return here, and the offscreen reset check tests
		/// whether it is in view.
		/// </summary>
		private Vector2 originalPos;
		private int resetTimer;
		/// <summary>
		/// Float copy of the position that drives p.X and p.Y during patrol and lunge. The sprite
		/// coordinates are ints, so a step like 13.7 * cos(angle) would otherwise be truncated
		/// every update instead of accumulating.
		/// </summary>
		private Vector2 position;
		private float attackAngle;
		private float attackSpeed;
		private bool willResetWhenOffscreen;
		/// <summary>
		/// Set to willExplodeTimer (400) when a lunge hits a wall. The fuse sound and blinking
		/// start when it reaches fuseLength (180), so about 220 quiet updates come before 180
		/// blinking ones.
		/// </summary>
		private int explodeTimer;
		private int willExplodeTimer = 400;
		public int targetX;
		public int targetY;
		/// <summary>
		/// After reaching the target X, patrol pauses for this many updates, then picks a new
		/// random target.
		/// </summary>
		private int searchCooldown;
		/// <summary>
		/// Only counts down, and only while willAttack is set, so it delays the first aim check by
		/// 60 updates.
		/// </summary>
		private int searchForHeroCooldown = 60;
		/// <summary>
		/// The solid-colour shader stays enabled while this is above zero and switches off when it
		/// reaches zero.
		/// </summary>
		private int flashDelay;
		private int fuseLength;
		/// <summary>
		/// Holds the ignite or douse animation for 120 updates. It then switches to 9 if ignited
		/// and 7 otherwise, and scripted movement waits for it to expire.
		/// </summary>
		private int hurtDelay;
		private bool ignited;
		private Rectangle patrolArea;
		private ScriptedMovement scriptMove;
		public PulseLight lightSource;
		private string event_distinguish;
		private string event_ignite;
		/// <summary>
		/// Set only by a water hit. It enables the aim-and-lunge branch of patrol.
		/// </summary>
		private bool willAttack;
		/// <summary>
		/// A douse sets steamCount to 10 and steamTimer to 1. Dust puffs then appear 10 updates
		/// apart, and the last one gives control and the camera back to the hero.
		/// </summary>
		private int steamTimer;
		private int steamCount;

		/// <summary>
		/// Gravity is zeroed so the fuse hovers, and pickup is disabled until a lunge lands it. The
		/// white solid-colour shader is later recoloured and toggled for hit flashes.
		/// </summary>
		public EnemyFuseMovement2(Level level, TextureSpriteAnimator anims, PickUpItem pickup, Gravity gravity, TextureSprite self) : base (level, self)
		{
			this.pickup = pickup;
			this.pickup.CanBePickedUp = false;
			this.gravity = gravity;
			this.gravity.gravity = 0f;
			this.explosions = Pool.Populate<SteambombExplosionMovement> (level, 1, "Effects\\explosionCloud_104x128_strip18", 104, 128);
			this.active = true;
			this.animations = anims;
			anims.setAnimation (7, false, 0);
			this.health = 5;
			this.enemyDamage = 25;
			this.heroCollisionSoundEffect = "strike2";
			this.AlwaysPush = false;
			this.InvulnerableToPunch = true;
			this.IgnoreCollision = false;
			this.originalPos = new Vector2 (self.X, self.Y);
			this.position = this.originalPos;
			this.bulletCollision = BulletCollisionType.Reflect;
			this.fuseLength = 180;
			self.zOrder = int.MaxValue;
			if (self.spriteID == "FuseLight1") {
				this.event_ignite = "Dungeon2Jungle\\igniteFuse1";
				LevelCreator.AddEvent(level, this.event_ignite);
			}
			self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			self.SpriteRenderer.shader.LoadEffect();
		}

		/// <summary>
		/// Gravity is turned off. While scriptMove is set, Update advances the script only when
		/// animation 9 is showing and hurtDelay has expired.
		/// </summary>
		public void SetScriptedMovement(List<string> scriptArgs) {
			this.scriptMove = new ScriptedMovement(this.level, this.self, scriptArgs.ToArray());
			this.gravity.active = false;
		}
		/// <summary>
		/// Random.Next(n) returns 0 to n-1, so targets lie within X to X+Width-1 and Y to
		/// Y+Height-1. A zero width or height pins that axis to the edge.
		/// </summary>
		public void SetPatrolArea(Rectangle patrolArea) {
			this.patrolArea = patrolArea;
			this.targetX = patrolArea.X + GameInfo.random.Next(patrolArea.Width);
			this.targetY = patrolArea.Y + GameInfo.random.Next(patrolArea.Height);
		}

		/// <summary>
		/// Restores the spawn coordinates, visibility, animation 7 and the pickup flags. It does
		/// not touch the float position field.
		/// </summary>
		public void reset(){
			this.self.X = (int)this.originalPos.X;
			this.self.Y = (int)this.originalPos.Y;
			this.self.Visible = true;
			this.self.flipped = SpriteEffects.None;
			this.velocityX = -1f;
			this.velocityY = -1f;
			this.animations.setAnimation (7, false, 0);
			this.IgnoreCollision = false;
			this.thrown = false;
			this.pickup.CanBePickedUp = false;
			this.pickup.ResetThrow ();
			this.pickup.Bounced = false;
			this.pickup.IsPickedUp = false;
		}

		/// <summary>
		/// Update copies the fuse sprite's position onto this light on every active update.
		/// </summary>
		public void SetLightSource(PulseLight light) {
			this.lightSource = light;
			this.self.AddAnimator (this.lightSource);
		}

		/// <summary>
		/// The branch chooses bulletCollision before base.bulletDamage runs. Fire needs a light
		/// source and only ignites from radius 0, so a second fire hit just destroys the bullet.
		/// Water always clears ignited, but its effects need a light source. Any other bullet
		/// reflects with a gold flash.
		/// </summary>
		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null){
			if (this.lightSource != null && bullet.fireDamage > 0) {
				if (this.lightSource.GetRadius () == 0f) {
					this.ignited = true;
					this.lightSource.AddRadius (128f);
					this.animations.setAnimation(8, false, 0);
					this.hurtDelay = 120;
					if (this.event_ignite != null) {
						StartEvent (this.event_ignite);
					}
				}
				this.bulletCollision = BulletCollisionType.Destroy;
				AudioManager.PlaySound ("EnemyFuse2Ignite", "Flame");
			} else if (bullet.waterDamage > 0) {
				this.ignited = false;
				if (this.lightSource != null) {
					// Dousing ends the scripted path. Copying the sprite position into the float
					// position lets free movement continue from where the script left the fuse.
					if (this.scriptMove != null) {
						this.scriptMove = null;
						this.position = GamedevUtility.Utility.AsVector2 (this.self.Position);
					}
					this.lightSource.SetTargetRadius (0);
					this.hurtDelay = 120;
					this.animations.setAnimation(6, false, 0);
					this.willAttack = true;
					this.steamCount = 10;
					this.steamTimer = 1;
					this.flashDelay = 7;
					((FullColorShader)this.self.SpriteRenderer.shader).SetColor (Color.Red);
					this.SetShakeAmount (3f, 0f, true);
					this.level.effects.CreateSteamSpreadingEffect (this.self.X, this.self.Y, (NonNull<SpriteList>)this.level.spriteLayer, 0.75f, 1f, 10);
					List<Color> colorChoice = new List<Color> {
						new Color(79, 114, 153, 255),
						new Color(121, 175, 219, 255),
						new Color(60, 89, 119, 255)
					};
					this.level.effects.CreatePixelParticleEffect(this.self.X, this.self.Y, 25, 0, 360, 16, colorChoice, 3f, 6f, 0.2f, 0.025f, 0.05f, 0, 2f, 0f);
					// Hero movement, cutscene bars and the camera stay on the fuse until the steam
					// countdown in Update releases them.
					this.level.heroMove.DisableMovement ("fuse");
					this.level.CutsceneManager.RequestCutsceneBars ("fuse2");
					this.level.cam.setTarget (this.self);
				}
				this.bulletCollision = BulletCollisionType.Destroy;
				AudioManager.PlaySound ("EnemyFuse2Douse", "splash");
				AudioManager.PlaySound ("EnemyFuse2Douse", "steam");
			} else {
				this.bulletCollision = BulletCollisionType.Reflect;
				AudioManager.PlaySound ("EnemyFuse2Ricochet", "ricochet");
				this.flashDelay = 7;
				((FullColorShader)this.self.SpriteRenderer.shader).SetColor (Color.Gold);
			}
			base.bulletDamage (bullet, parent, damage, isProjectile);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			TextureSprite p = parent as TextureSprite;
			if (this.flashDelay > 0) {
				this.flashDelay--;
				parent.SpriteRenderer.SetUseEffect (this.flashDelay > 0);
			}
			if (this.hurtDelay > 0) {
				this.hurtDelay--;
				if (this.hurtDelay <= 0) {
					if (this.ignited) {
						this.animations.setAnimation (9, false, 0);
					} else {
						this.animations.setAnimation (7, false, 0);
					}
				}
			}
			// Animation 8 plays once after ignition, then hands over to animation 9.
			if (this.animations.AnimationFinished && this.animations.CurrentAnimation == 8) {
				this.animations.setAnimation (9, false, 0);
			}
			if (this.steamCount > 0) {
				this.steamTimer--;
				if (this.steamTimer <= 0) {
					this.steamCount--;
					this.steamTimer = 10;
					this.level.effects.CreateDustEffect (this.self.X, this.self.Y, 32, (NonNull<SpriteList>)this.level.spriteLayer, 0.005f);
					if (this.steamCount <= 0) {
						this.level.heroMove.EnableMovement ("fuse", false);
						this.level.CutsceneManager.CancelCutsceneBarRequest ("fuse2");
						this.level.cam.setTarget (this.level.hero);
						this.self.Tint = new Color (255, 128, 128);
					}
				}
			}
			if (this.active) {
				if (this.scriptMove != null) {
					if (this.animations.CurrentAnimation == 9 && this.hurtDelay <= 0) {
						this.scriptMove.Tick ();
					}
				} else {
					// If the fuse overlaps the gunner sprite, the gunner is teleported away.
					if (this.level.sprGunner != null && parent.collisionRect.Intersects(this.level.sprGunner.collisionRect)){
						this.level.CurrentGunnerMovement.TeleportOutOfDanger();
					}
					if (this.gravity.active) {
						this.level.col.CheckLeft (p, this.gravity, null);
						this.level.col.CheckRight (p, this.gravity, null);
						this.level.col.CheckTop (p, this.gravity, null);
						this.level.col.CheckBottom (p, this.gravity, null);
					}
					if (this.pickup.PlayerThrown) {
						// On the first update after a throw, the origin moves once, to the centre
						// plus 30 pixels down.
						if (!this.thrown) {
							this.thrown = true;
							MoveHelper.SafeChangeOrigin (this.self, this.self.Width / 2, this.self.Height / 2 + 30);
						}
					} else if (this.pickup.IsPickedUp) {
						// While carried, the float position follows the sprite, so patrol resumes
						// from the drop point. The countdown keeps running, and it explodes in
						// hand at zero.
						this.position.X = p.X;
						this.position.Y = p.Y;
						if (this.animations.CurrentAnimation != 4) {
							this.animations.setAnimation (4, false, 0);
						}
						if (this.explodeTimer > 0) {
							this.explodeTimer--;
							if (this.explodeTimer == this.fuseLength) {
								AudioManager.PlaySound ("EnemyFuse2Fuse", "sndFuse");
							}
							if (this.explodeTimer <= this.fuseLength) {
								this.tintTimer--;
								if (this.tintTimer <= 0) {
									// The integer formula makes blinking speed up. At explodeTimer
									// 180 the interval is 2 + 1440 / 180 = 10 updates, at 90 it is
									// 6, and below 23 it is 2.
									this.tintTimer = 2 + (8 * this.explodeTimer) / this.fuseLength;
									if (p.Tint.G != 128) {
										p.SetTintG (128);
										p.SetTintB (128);
									} else {
										p.SetTintG (255);
										p.SetTintB (255);
									}
								}
							}
							if (this.explodeTimer <= 0) {
								this.Explode (p);
								p.SetTintG (255);
								p.SetTintB (255);
								parent.destroy ();
							}
						}
					}
					if (this.resetTimer > 0) {
						this.resetTimer--;
						if (this.resetTimer <= 0) {
							this.willResetWhenOffscreen = true;
						}
					}
					// The reset waits until the spawn point is no longer near the view, so the
					// fuse never visibly pops back.
					if (this.willResetWhenOffscreen && !this.level.cam.IsCloseWithinView ((int)this.originalPos.X, (int)this.originalPos.Y)) {
						this.reset ();
					}
					if (this.thrown && p.Visible) {
						// A thrown fuse explodes on any of the four collision flags or on a
						// bounce.
						if (this.gravity.collision [0] || this.gravity.collision [1] || this.gravity.collision [2] || this.gravity.collision [3] || this.pickup.Bounced) {
							this.Explode (p);
						}
					}
					// Bounced is cleared after the check, so each bounce is seen only once.
					if (this.pickup.Bounced) {
						this.pickup.Bounced = false;
					}
					// The animation index is the state, and this machine only runs while the fuse
					// is neither thrown nor carried.
					if (!this.thrown && !this.pickup.IsPickedUp) {
						if (this.alarm > 0) {
							this.alarm--;
						} else {
							switch (this.animations.CurrentAnimation) {
								case 0:
								case 7:
								case 9:
									this.gravity.gravity = 0f;
									if (this.searchCooldown > 0) {
										this.searchCooldown--;
										if (this.searchCooldown <= 0) {
											this.targetX = this.patrolArea.X + GameInfo.random.Next (this.patrolArea.Width);
											this.targetY = this.patrolArea.Y + GameInfo.random.Next (this.patrolArea.Height);
										}
									} else {
										// Each axis moves one pixel per update. Only reaching the
										// target X starts the 60-update pause, and the sprite
										// faces its travel direction.
										if (this.position.X < this.targetX) {
											p.flipped = SpriteEffects.FlipHorizontally;
											this.position.X++;
											if (this.position.X >= this.targetX) {
												this.position.X = this.targetX;
												this.searchCooldown = 60;
											}
										} else if (this.position.X > this.targetX) {
											p.flipped = SpriteEffects.None;
											this.position.X--;
											if (this.position.X <= this.targetX) {
												this.position.X = this.targetX;
												this.searchCooldown = 60;
											}
										}
										if (this.position.Y < this.targetY) {
											this.position.Y++;
											if (this.position.Y > this.targetY) {
												this.position.Y = this.targetY;
											}
										} else if (this.position.Y > this.targetY) {
											this.position.Y--;
											if (this.position.Y < this.targetY) {
												this.position.Y = this.targetY;
											}
										}
										p.X = (int)this.position.X;
										p.Y = (int)this.position.Y;
									}
									if (this.willAttack) { 
										if (this.searchForHeroCooldown > 0) {
											this.searchForHeroCooldown--;
										} else if (Vector2.Distance (this.position, new Vector2 (this.level.hero.X, this.level.hero.Y)) < 192) {
											this.attackAngle = (float)Math.Atan2 (this.level.hero.Y - 32 - this.self.Y, this.level.hero.X - this.self.X) % 6.28318548f;
											this.self.angle = this.attackAngle + 3.14159274f;
											this.animations.setAnimation (1, false, 0);
											if (this.level.hero.X < p.X) {
												p.angle = this.attackAngle + 3.14159274f;
												p.flipped = SpriteEffects.None;
											} else {
												p.angle = this.attackAngle;
												p.flipped = SpriteEffects.FlipHorizontally;
											}
										}
									}
									break;
								case 1:
									this.gravity.gravity = 0f;
									// attackSpeed is reset to 14 on every update of the wind-up,
									// then the lunge starts once the animation finishes.
									this.attackSpeed = 14f;
									if (this.animations.AnimationFinished) {
										this.animations.setAnimation (2, false, 0);
									}
									break;
								case 2:
									this.gravity.gravity = 0f;
									// Speed falls by 0.3 per update, so from 14 a lunge lasts
									// about 47 updates and covers roughly 330 pixels. If no wall
									// is met, the fuse returns to animation 0 and patrol.
									this.position.X += this.attackSpeed * (float)Math.Cos (this.attackAngle);
									this.position.Y += this.attackSpeed * (float)Math.Sin (this.attackAngle);
									this.level.col.CheckLeft (this.self, this.gravity, null);
									this.level.col.CheckRight (this.self, this.gravity, null);
									this.level.col.CheckTop (this.self, this.gravity, null);
									this.level.col.CheckBottom (this.self, this.gravity, null);
									// On a wall hit it becomes a pickup under 0.5 gravity, starts
									// the 400-update countdown, and bounces away with a horizontal
									// velocity of 4 or a vertical force of 3, depending on which
									// flag is set.
									if (this.gravity.collision [0] || this.gravity.collision [2] || this.gravity.collision [1] || this.gravity.collision [3]) {
										this.animations.setAnimation (4, false, 0);
										this.pickup.CanBePickedUp = true;
										this.self.angle = 0f;
										this.gravity.gravity = 0.5f;
										this.gravity.ActiveOffScreen = true;
										this.gravity.active = true;
										this.explodeTimer = this.willExplodeTimer;
										AudioManager.PlaySound ("EnemyFuse2CollideWithWall", "ricochet");
										if (this.gravity.collision [0]) {
											this.velocityX = -4f;
										} else if (this.gravity.collision[2]) {
											this.velocityX = 4f;
										}
										if (this.gravity.collision [3]) {
											this.gravity.force = -3f;
										}
										if (this.gravity.collision[1]) {
											this.gravity.force = 3f;
										}
									}
									if (this.attackSpeed > 0f) {
										this.attackSpeed -= 0.3f;
									} else {
										this.animations.setAnimation (0, false, 0);
										this.self.angle = 0f;
									}
									p.X = (int)this.position.X;
									p.Y = (int)this.position.Y;
									break;
								case 4:
									// A grounded fuse deals no contact damage. Explode restores
									// the damage to 25.
									this.enemyDamage = 0;
									this.level.col.CheckLeft (parent, this.gravity, null);
									this.level.col.CheckRight (parent, this.gravity, null);
									// velocityX is truncated and walked one pixel at a time with a
									// collision check per step, so the fuse stops at walls. At -4
									// it takes four left steps, and below 1 it does not move at
									// all.
									for (int i = (int)this.velocityX; i != 0; ) {
										if (i < 0) {
											i++;
											this.level.col.CheckLeft (parent, this.gravity, null);
											if (!this.gravity.collision [2]) {
												p.X--;
											}
										} else {
											i--;
											this.level.col.CheckRight (parent, this.gravity, null);
											if (!this.gravity.collision [0]) {
												p.X++;
											}
										}
									}
									// A friction of 0.05 per update brings 4 down under the 0.1
									// snap in about 80 updates.
									if (this.velocityX > 0f) {
										this.velocityX -= 0.05f;
									}
									if (this.velocityX < 0f) {
										this.velocityX += 0.05f;
									}
									if (Math.Abs (this.velocityX) < 0.1) {
										this.velocityX = 0f;
									}
									if (this.explodeTimer > 0) {
										this.explodeTimer--;
										if (this.explodeTimer == this.fuseLength) {
											AudioManager.PlaySound ("EnemyFuse2FuseEnd", "sndFuse");
										}
										if (this.explodeTimer <= this.fuseLength) {
											this.tintTimer--;
											if (this.tintTimer <= 0) {
												this.tintTimer = 2 + (8 * this.explodeTimer) / this.fuseLength;
												if (p.Tint.G != 128) {
													p.SetTintG (128);
													p.SetTintB (128);
												} else {
													p.SetTintG (255);
													p.SetTintB (255);
												}
											}
										}
										if (this.explodeTimer <= 0) {
											this.Explode (p);
										}
									}
									break;
							}
						}
					}
				}
				if (this.lightSource != null) {
					this.lightSource.self.X = this.self.X;
					this.lightSource.self.Y = this.self.Y;
				}
			}
		}

		/// <summary>
		/// Grass within 64 pixels and vines within 128 pixels of p catch fire. Boulders within 128
		/// pixels of self break.
		/// </summary>
		public void Explode(TextureSprite p) {
			AudioManager.PlaySound ("EnemyFuse2Explode", "sndExplosionSmall");
			p.Visible = false;
			pickup.SetVelocity(0f, 0f);
			pickup.Bounced = false;
			velocityX = 0f;
			velocityY = 0f;
			thrown = false;
			explodeTimer = 0;
			pickup.DropNow(false);
			pickup.CanBePickedUp = false;
			p.SetTintG (255);
			p.SetTintB (255);
			IgnoreCollision = true;
			this.enemyDamage = 25;
			foreach (GrassDryMovement gd in level.grassList) {
				if (Vector2.Distance (new Vector2 (p.X, p.Y), new Vector2 (gd.self.X, gd.self.Y)) < 64f) {
					gd.CatchFire ();
				}
			}
			foreach (VineMovement vine in level.vineList) {
				if (Vector2.Distance (new Vector2 (p.X, p.Y), new Vector2 (vine.self.X, vine.self.Y)) < 128f) {
					vine.CatchFire ();
				}
			}
			// The boulder scan stops at each Break and starts over, so the list is never
			// enumerated further after a Break call. The broken flag keeps a boulder from being
			// counted twice, and the loop ends after a pass that breaks nothing.
			bool boulderBroken = true;
			while (boulderBroken) {
				boulderBroken = false;
				foreach (SpriteAnimator interactiveObject in level.interactiveObjectList) {
					if (interactiveObject is BoulderBlockMovement boulderBlockMovement) {
						if (!boulderBlockMovement.broken && Vector2.Distance (new Vector2 (this.self.X, this.self.Y), new Vector2 (boulderBlockMovement.self.X, boulderBlockMovement.self.Y)) < 128f) {
							this.createBoulderCrashEffect (boulderBlockMovement.self.X, boulderBlockMovement.self.Y);
							boulderBlockMovement.Break (this.self);
							boulderBroken = true;
							break;
						}
					}
				}
			}
			Option<ReuseSprite> particle = this.explosions.PlaceParticle(this.self.Pos, (NonNull<SpriteList>)this.self.Layer);
			// An empty Option means no explosion sprite is shown, but the rest of Explode still
			// runs.
			if (particle.HasValue)
			{
				ReuseSprite model = particle.Value;
				model.MustGetAnimator<SteambombExplosionMovement>().Explode(true, true);
			}
			this.self.UpdateOffscreen = true;
			this.position.X = (int)this.originalPos.X;
			this.position.Y = (int)this.originalPos.Y;
			this.self.destroy ();
		}

		public void RestoreAnimation(){
			this.animations.setAnimation (7, false, 0);
		}
		public void PlayWalkingAnimation(){
			this.animations.setAnimation (7, false, 0);
		}

		/// <summary>
		/// Only runs when the fuse is close to the view. It shakes the camera and adds a one-off
		/// sprite with two 9-frame animations, which fades out and destroys itself.
		/// </summary>
		public void createBoulderCrashEffect(int x, int y){
			if (this.level.cam.IsCloseWithinView (this.self.X, this.self.Y)) {
				this.level.cam.SetShakeAmount (6f, 0.5f);
				TextureSprite nuke = new TextureSprite (this._spriteHandler, "steambomb-explode", 130, 114);
				nuke.setOriginMiddle ();
				nuke.SpriteRenderer.loadTexture ();
				nuke.Y -= 16;
				TextureSpriteAnimator anim = new TextureSpriteAnimator (this._spriteHandler, 2);
				anim.active = true;
				anim.setAnimationDetails (0, 9, 0, 0, 0.06f, -1, "", 0, null);
				anim.setAnimationDetails (1, 9, 0, 0, 0.06f, -1, "", 0, null);
				nuke.AddAnimator (anim);
				nuke.zOrder = int.MaxValue;
				FadeOutAndDestroy fadeAway = new FadeOutAndDestroy (this._spriteHandler, 0.025f, nuke);
				nuke.AddAnimator (fadeAway);
				this.level.spriteLayer.AddSprite (nuke);
				nuke.X = x;
				nuke.Y = y;
			}
		}

	}
}
