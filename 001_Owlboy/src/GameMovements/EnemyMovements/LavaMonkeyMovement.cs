/*
 * Drives one lava-dwelling enemy as a state machine keyed by the string in status, stepped once
 * per frame by Update. The constructor picks the starting state from the sprite's original texture
 * name: standing on the floor, hidden in the ceiling, or waiting on a ladder.
 * LoadAdditionalContent must run after the level's sprite lists are filled, because it looks up
 * the ladder manager and any named fellow enemies. Helpers such as DropFromCeiling, WallKick,
 * JumpOffLadder, MoveLadder and CheckClimbMove switch status and set the shared pos, velocity,
 * gravity.force and actionCooldown. Horizontal motion lives in pos.X and is written back to the
 * sprite at the end of each enabled Update, while gravity moves the sprite's Y. Damage comes in
 * through HurtEnemy, which never lowers health, and bulletDamage, which does.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using GamedevUtility;
	using Microsoft.Xna.Framework;

	using Owlboy.ScreenManagement;
	using Owlboy.ScreenManagement.SpriteClasses;
	using Owlboy.ScreenManagement.Animators;

	using Shaders;

	using ItemMovements;
	using Movements;
	using PlayerMovements;
	using BulletMovements;

	/// <summary>
	/// Each status owns its own use of actionCooldown, so a helper that changes status also resets
	/// that countdown for the new state.
	/// </summary>
	public class LavaMonkeyMovement : BaseEnemyMovement
	{
		/// <summary>
		/// Indices follow the order of the strip names given to SetNewTexture and of the
		/// DefineAnimation calls. The code calls setAnimation with either these indices or the
		/// animation names.
		/// </summary>
		static class Animations
		{
			public const int climbCeiling = 0;
			public const int grab = 1;
			public const int hurt = 2;
			public const int fall = 3;
			public const int land = 4;
			public const int appear = 5;
			public const int grabWall = 6;
			public const int chargeJump = 7;
			public const int grabCeiling = 8;
			public const int climb = 9;
			public const int climbDown = 10;
			public const int fallBlock = 11;
			public const int idleBlock = 12;
			public const int webbedFall = 13;
			public const int webbedIdle = 14;
		}

		/// <summary>
		/// Index into the hero's animator, not this one. CheckGrabHero compares against it so a
		/// hero who is already being held is not grabbed again.
		/// </summary>
		const int HeroGrabbedAnimation = 17;

		Gravity gravity;
		Sprite hero;
		PlatformMovement heroMovement;
		/// <summary>
		/// Frames until the ceiling climber re-checks its distance to the hero. Starts at 30, is
		/// reset to 60 after each check, and is set to 120 when CheckClimbMove turns the climber
		/// around.
		/// </summary>
		int aiAlarm = 30;

		KaboonLadderManager ladderManager;
		/// <summary>
		/// Rectangle.Empty means no ladder. The ladder grab in the jumping state skips this
		/// rectangle, so the ladder just left is not grabbed again at once. It is cleared only
		/// after actionCooldown runs out and the enemy no longer overlaps it.
		/// </summary>
		Rectangle currentLadder;

		List<LavaMonkeyMovement> fellowMonkies;
		string[] fellowMonkeyNames;

		/// <summary>
		/// Climbing direction used by MoveLadder. It is set when the ladder is grabbed, from the
		/// enemy's height relative to the hero.
		/// </summary>
		bool climbUp;
		/// <summary>
		/// Last animator frame seen by MoveLadder and CheckClimbMove, which share it. Both move
		/// only when the frame changes, so distance per second follows the animation speed.
		/// </summary>
		int oldFrame;

		/// <summary>
		/// -1 means no target. Any other value is an x position the ceiling climber faces toward
		/// and drops at once it is within 4 px.
		/// </summary>
		int climbingTargetX = -1;

		/// <summary>
		/// Horizontal pixels per frame added to pos.X. A negative value moves left.
		/// </summary>
		float velocity = 1.0f;

		/// <summary>
		/// Frame countdown whose meaning depends on status. It covers the pause after grabbing the
		/// ceiling, the guard against re-grabbing a ladder, the wait on the floor before the next
		/// jump, the cling time on a wall and the bounce interval while webbed.
		/// </summary>
		int actionCooldown;
		/// <summary>
		/// While above zero, jumps from the floor aim horizontally at the hero even when the hero
		/// is out of range. Counted down every enabled frame.
		/// </summary>
		int chaseCooldown;

		/// <summary>
		/// Float position. X is the source of truth and is copied into the sprite every frame. Y is
		/// copied from the sprite at the start of each active frame because gravity moves the
		/// sprite.
		/// </summary>
		Vector2 pos;
		string status;

		/// <summary>
		/// Ramps by 0.01 per frame up to MaxSpeedFactor while climbing the ceiling, and scales the
		/// climb animation speed. For example, going from 0.2 to 1.0 takes 80 frames.
		/// </summary>
		float speedFactor = 1.0f;

		public float MaxSpeedFactor = 1.0f;

		public TextureSpriteAnimator animations;

		/// <summary>
		/// When true, the appear state ends in a drop instead of ceiling climbing. bulletDamage
		/// sets it on fellow enemies when this one is shot.
		/// </summary>
		public bool DropDownAfterAppear;

		/// <summary>
		/// Frames spent on a ladder before trying to leap to a neighbouring one. It is 120 plus a
		/// random extra from 60.Randomize(), and is re-rolled after each try.
		/// </summary>
		int jumpLadderCooldown;
		int ladderHits;

		/// <summary>
		/// Number of hero button presses still needed to break out of a grab. GrabHero resets it to
		/// 5.
		/// </summary>
		int grabHp;

		bool isHeroGrabbed;

		/// <summary>
		/// Set by HurtEnemy and never cleared in this class. A webbed enemy only falls, bounces in
		/// place, or dies on a hazard.
		/// </summary>
		bool isWebbed;

		/// <summary>
		/// Swaps in this enemy's texture strips and animations, sets combat values, and picks the
		/// start state from the texture the sprite was placed with.
		/// </summary>
		public LavaMonkeyMovement ( Level level, TextureSprite self) : base (level, self)
		{
			speedFactor = 0.1f;
			active = true;
			
			// Captured before SetNewTexture replaces the texture, because the switch below needs
			// the placed texture's name to choose the start state.
			string newTex = self.Texture;
			self.SetNewTexture(@"Enemies\Kaboon\", 120, 120, new string[]{ "climbCeiling_strip8", "grab_strip5", "hurt_strip2", "fall", "land_strip3", 
					"appear_strip7", "grabWall", "chargeJump_strip3", "grabCeiling_strip2", "climb_strip6", "climbDown_strip6", "fallBlock_strip2", "idleBlock_strip2", "webbedFall", "webbedIdle"});

			// With a bottom origin, Y is the feet. The collision box then spans x -18 to 8 and y
			// -111 to -38 relative to that point.
			self.setOriginBottom();

			self.collisionDefinition = new Rectangle(-18, -111, 26, 73);
			// 15 slots, one for each strip loaded above and each DefineAnimation below.
			animations = self.CreateAnimations(level, 15, true);
            self.DefineAnimation(8, -1, 0, 0.15f, -1, "climbCeiling");	
            self.DefineAnimation(5, 0, 0, 0.05f, -1, "grab");	
            self.DefineAnimation(2, 5, 0, 0.1f, -1, "hurt");
            self.DefineAnimation(1, 0, 0, 0f , -1, "fall");
            self.DefineAnimation(3, -1, 2, 0.1f, -1, "land");
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "appear");
            self.DefineAnimation(1, 0, 0, 0f , -1, "grabWall");
            self.DefineAnimation(3, 0, 0, 0.08f, -1, "chargeJump");
            self.DefineAnimation(2, 0, 0, 0.1f, -1, "grabCeiling");
			// The two ladder climb speeds get a per-instance random offset.
			self.DefineAnimation(6, -1, 0, 0.08f + Utility.Randomize(0.02f) , -1, "climb");
			self.DefineAnimation(6, -1, 0, 0.08f + Utility.Randomize(0.02f) , -1, "climbDown");
			self.DefineAnimation(2, 0, 0, 0.06f, -1, "fallBlock");
			self.DefineAnimation(2, 0, 0, 0.06f, -1, "idleBlock");
			self.DefineAnimation(1, "webbedFall", -1, 0, 0.12f, -1);
			self.DefineAnimation(1, "webbedIdle", -1, 0, 0.12f, -1);
			self.Animator.setAnimation(Animations.appear);

			hero = level.hero;
			heroMovement = level.heroMove;

			// enemyDamage is lowered to 20 when the enemy starts climbing the ceiling and to 0
			// when it dies from a bullet.
			health = 7;
			enemyDamage = 30;

			heroCollisionSoundEffect = "strike2";

			AlwaysPush = false;
			InvulnerableToPunch = false;
			KnockOutHero = true;

			// gravity
			gravity = MovementCreator.CreateGravityMovement (self, level);
			// jumpToCeiling zeroes these values. DropFromCeiling, bulletDamage and the grabHero
			// state put them back to 0.3.
			gravity.MaxPull = gravity.PullDelay = 0.3f;
			// Exact lower-case match. Any other texture leaves status null, and then no case in
			// Update runs.
			switch (newTex)
			{
				// Floor type: it plays the landing animation, and Update turns idle into jumping
				// on the first active frame.
				case "enemies\\kaboon\\spr_kaboon_120x120":
                	gravity.active = true;
					self.Animator.setAnimation("land", false, 0);
					status = "idle";
				break;
				
				// Ceiling type: invisible with gravity off until the hero enters its trigger
				// rectangle.
				case "enemies\\kaboon\\spr_kaboonceiling_120x120":
                	gravity.active = false;
					status = "hidden";
					self.Visible = false;
				break;

				// Ladder type: LoadAdditionalContent snaps it to the ladder it overlaps, and it
				// stays invisible until the hero enters its trigger rectangle.
				case "enemies\\kaboon\\spr_kaboonclimb_120x120":
					self.Animator.setAnimation("climbDown", false, 0);
					status = "waitOnLadder";
                	gravity.active = false;
					self.Visible = false;
				break;
			}
			self.AddAnimator (gravity);
			pos = new Vector2 (self.X, self.Y);

			// movement
			bulletCollision = BulletCollisionType.Destroy;

            flashEffect = new FullColorShader(_spriteHandler);
            flashEffect.LoadEffect();
			
			// timers
			jumpLadderCooldown = 120 + 60.Randomize();
			grabHp = 5;
		}

		/// <summary>
		/// args[0] enables the enemy unless it is exactly "false". The remaining args are names
		/// that LoadAdditionalContent resolves.
		/// </summary>
		public LavaMonkeyMovement ( Level level, TextureSprite self, string[] args ) : this(level, self)
		{
			// args[ 0 ] is start enabled or not (set to "false" to disable)
			// args[ 1 -> ? ] are fellow monkey enemies to awaken when attacked

			if (args.Length > 0) active = args[0] != "false";
			if (args.Length > 1) fellowMonkeyNames = args.Skip(1).ToArray();
		}

		/// <summary>
		/// Needs the level's npc and enemy lists to be filled.
		/// </summary>
		public override void LoadAdditionalContent ()
		{
			// get kaboon ladder climb manager
			Sprite npc = level.npcList["KaboonLadderManager"];
			if (npc != null)
			{
				ladderManager = npc.GetAnimator<KaboonLadderManager>();
			}

			// hidden type: check if on ladder
			if (status == "waitOnLadder")
			{
				// Centres the waiting enemy on the ladder it overlaps, so climbing starts aligned.
				// The first matching ladder wins.
				foreach (Rectangle ladder in ladderManager.self.definedRectangles)
				{
					if (self.collisionRect.Intersects(ladder) && currentLadder != ladder)
					{
						pos = new Vector2 (ladder.Center.X, self.Y);
						self.SetPosition(pos);
						actionCooldown = 30;
						ladderHits = 0;
						climbUp = false;
						gravity.force = 0;
						gravity.active = false;
						currentLadder = ladder;
                    	self.Visible = false;
						break;
					}
				}
			}

			// look for fellow monkies
			if (fellowMonkeyNames != null)
			{
				// Names are looked up once and then dropped, so a second call does not rebuild the
				// list.
				fellowMonkies = new List<LavaMonkeyMovement>();
				for (int i = 0; i < fellowMonkeyNames.Length; i++)
				{
					fellowMonkies.Add(level.enemyList[fellowMonkeyNames[i]].GetAnimator<LavaMonkeyMovement>());
				}
				fellowMonkeyNames = null;
			}

			base.LoadAdditionalContent ();
		}

		/// <summary>
		/// Handles non-bullet hits. It returns true when the action was handled, but no branch
		/// lowers health. Every branch requires health above zero.
		/// </summary>
		public override bool HurtEnemy (int damage, string action, SpriteAnimator otherMovement)
		{
			if (health > 0)
			{
				// A screw hit knocks a held pickup away at speed 4, along the angle from this
				// enemy to that pickup.
				if (action == "screw" && otherMovement != null)
				{
					if (status == "climbCeiling") DropFromCeiling();

					flashDelay = 7;
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 2, 8, null, 99999);
                	AudioManager.PlaySound("LavaMonkeyScrewHit", "sndHit");

					SetShakeAmount(3, 0f, true);
			
					float angle = self.PointDirection(otherMovement.self);

                    if (otherMovement is PickUpItem pickup)
					{
						pickup.SetVelocity(4, angle);
					}
					return true;
				}

				else if ((action == "thrownGawk" || action.StartsWith("fruit")))
				{
					if (status == "climbCeiling") DropFromCeiling();

					flashDelay = 7;
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 2, 8, null, 99999);
                	AudioManager.PlaySound("LavaMonkeyScrewHit", "sndHit");

					SetShakeAmount(3, 0f, true);
					return true;
				}

				// monkey gets webbed by twig
				else if (action == "twigWeb" || 
					(action == "twigSwish" && !isWebbed && self.Visible))
				{
					isWebbed = true;

					// if on ceiling or ladder, drop
					if (status == "climbCeiling" || status == "climbLadder" || status == "appear") DropFromCeiling();
					else if (self.Animator.AnimationPlaying == "fall")
					{
						self.Animator.setAnimation("webbedFall");
					}
					else
					{
						self.Animator.setAnimation("webbedIdle");
					}

					flashDelay = 12;
					// 180 frames before a webbed enemy on the floor makes its first bounce.
					actionCooldown = 60 * 3;

					AudioManager.PlaySound("LavaMonkeyWebbed", "sndLavaMonkeyJump2");
					AudioManager.PlaySound("LavaMonkeyWebbed", "hitWall1");
					SetShakeAmount(3, 3f, true);
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3, 8, null, 99999);
					level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);

					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Builds its own animated dust sprite at a floor point: 8 frames at 0.12 speed, faded by
		/// FadeOutAndDestroy. The other dust calls use level.effects.CreateLandingDust instead.
		/// </summary>
		public void CreateLandingDust (int x, int y)
		{
			TextureSprite dustSprite = new TextureSprite(_spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
			dustSprite.SpriteRenderer.loadTexture();
			dustSprite.setOriginBottom();
			level.spriteLayer.AddSprite(dustSprite);

			dustSprite.X = x;
			dustSprite.Y = y;

			TextureSpriteAnimator dust = new TextureSpriteAnimator(_spriteHandler, 1);
			dust.setAnimationDetails(0, 8, 0, 0, 0.12f, -1);
			dust.active = true;
			dust.setAnimation(0, true);
            dustSprite.AddAnimator(dust);

			float fadeSpeed = 0.015f;
            FadeOutAndDestroy fadeOut = new FadeOutAndDestroy(_spriteHandler, fadeSpeed, dustSprite);
			dustSprite.AddAnimator(fadeOut);
		}

		/// <summary>
		/// Invisible enemies ignore bullets entirely. Spin attacks and the lighter bullet leave the
		/// bullet alive (Nothing). Other bullets are destroyed, take health, and wake the fellow
		/// enemies.
		/// </summary>
		public override void bulletDamage (BulletMovements.BulletMovement bullet, Sprite parent, 
				int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (parent.Visible)
			{
				gravity.MaxPull = gravity.PullDelay = 0.3f;
				if (bullet.bulletType != BulletType.HeroSpinAttack)
				{
					BulletType bulletType = bullet.GetBulletType;
					if (health > 0 && bulletType != BulletType.AlphonseLighter)
					{
						bool grabbedGawkBubble = false;

						if (grabbedGawkBubble == false)
						{
							// reset this to destroy
							bulletCollision = BulletCollisionType.Destroy;

							// A webbed enemy never hops toward the hero, so a hit starts the chase
							// timer only when it is not webbed.
							if (!isWebbed)
							{
								chaseCooldown = 60;
							}

							health -= bullet.GetDamage(DamageResistance.None);
							flashDelay = 7;

							// Appear affects only fellows still hidden. The drop flag and the
							// 60-frame chase are set on every fellow not marked for deletion.
							if (fellowMonkies != null)
							{
								foreach (LavaMonkeyMovement monkey in fellowMonkies)
								{
									if (!monkey.self.ShouldDelete())
									{
										monkey.Appear();
										monkey.DropDownAfterAppear = true;
										monkey.SetChaseCooldown(60);
									}
								}
							}

							// Lets go of a held hero and sends this enemy off horizontally at 3
							// per frame. Update's health check then switches to the die state.
							if (health <= 0)
							{
								// release hero if grabbing
								if (isHeroGrabbed)
								{
									isHeroGrabbed = false;
									ReleaseHero(Input.State);
									velocity = self.FlipValue * 3;
								}

								AudioManager.PlaySound("LavaMonkeyDeath", "sndEnemyDeath");

								SetShakeAmount(6, 0f, true);

								CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1f);

                            	flashEffect.SetColor(Color.Red);
								gravity.active = false;
								enemyDamage = 0;

								bulletCollision = BulletCollisionType.Nothing;
							}
							else
							{
								AudioManager.PlaySound("LavaMonkeyHit", "sndHit");

								SetShakeAmount(3, 0f, true);
								// A surviving hit knocks a ceiling climber down.
								if (status == "climbCeiling") DropFromCeiling();

								CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8, null, 99999);
							}
						}
					}
					else
					{
						bulletCollision = BulletCollisionType.Nothing;
					}
				}
				// for hero punch
				else if (bullet.bulletType == BulletType.HeroSpinAttack)
				{
					bulletCollision = BulletCollisionType.Nothing;
				}

					
				base.bulletDamage (bullet, parent, damage, isProjectile);
			}
		}

		public void SetChaseCooldown (int newChaseCooldown)
		{
			chaseCooldown = newChaseCooldown;
		}

		/// <summary>
		/// Runs base logic, then one step of the status state machine, then the flash effect, and
		/// finally writes pos.X to the sprite.
		/// </summary>
		public override void Update (Sprite parent)
		{
			base.Update (parent);

			// A disabled enemy keeps its gravity paused and returns early, so its X is not
			// rewritten either.
			if (!level.CheckEnemyEnabled(self))
			{
				gravity.TemporarilyDisabled = true;
				return;
			}
			else
			{
				gravity.TemporarilyDisabled = false;
			}

			var sprite = parent as TextureSprite;
			// Counts the chase timer down toward 0 every enabled frame, even while the enemy is
			// inactive.
			chaseCooldown = chaseCooldown.StepTowards(1, 0);

			// game started
			if (active)
			{
				// Gravity moves the sprite's Y, so pos.Y is resynced before any state changes it.
				pos.Y = parent.Y;

				switch (status)
				{
					// Starts the floor cycle with no motion. The jumping state then lands it into
					// onFloor.
					case "idle":
						status = "jumping";
						velocity = 0;
						gravity.force = 0f;
						break;

					// hidden in ceiling type
					case "hidden":
						// Trigger area is the first defined rectangle on this sprite.
						if (self.definedRectangles != null && hero.collisionRect.Intersects(self.definedRectangles[0]))
						{
							Appear();
						}
						break;

					// appear coming out of ceiling
					case "appear":
						// Waits for frame 6, the last of the 7 appear frames.
						if (animations.CurrentFrame < 6) break;
						// for special monkeys that drop to grab gawk bubble and are taught the behaviors by a teacher
						if (DropDownAfterAppear)
						{
							DropFromCeiling();
						}
						// climb on ceiling
						else
						{
							status = "climbCeiling";
							animations.setAnimation(Animations.climbCeiling, false, 0);
							enemyDamage = 20;
							sprite.IsFlipped = hero.X > sprite.X;
						}
						break;
							
					// climb ceiling until hero passes below
					case "climbCeiling":
						// Pause after grabbing the ceiling. When it ends, climbing resumes at
						// frame 2, with speedFactor 0.2, facing the hero.
						if (actionCooldown > 0)
						{
							actionCooldown--;
							if (actionCooldown <= 0)
							{
								self.Animator.setAnimation("climbCeiling", false, 0);
								self.Animator.CurrentFrame = 2;
                        		speedFactor = 0.2f;
								self.IsFlipped = hero.X >= self.X;
							}
							break;
						}

						// acceleration
						if (speedFactor < MaxSpeedFactor) speedFactor += 0.01f;

						if (climbingTargetX == -1)
						{
							aiAlarm--;
							if (aiAlarm <= 0)        
							{
								aiAlarm = 60;
								
								// Facing the hero is updated only on this 60-frame check, and only
								// when the hero is within 200 px.
								bool nearEnoughToHero = hero.Position.AsVector2().PointDistance(self.Position.AsVector2()) < 200;

								if (nearEnoughToHero)
								{
									animations.setAnimationSpeed(0, 0.25f - 0.08f * speedFactor);
									self.IsFlipped = hero.X > sprite.X;
								}
								else
								{
									animations.setAnimationSpeed(0, 0.25f - 0.1f * speedFactor);
								}	
							}
							// Runs every frame. For example, with speedFactor 1.0 the climb plays
							// at 0.2 - 0.1 = 0.1, and with 0.2 it plays at 0.18.
							animations.setAnimationSpeed(0, 0.2f - 0.1f * speedFactor);
							CheckClimbMove();
						}
						// move to target but cancel target in time (to prevent choosing an unreachable target)
						else
						{
							animations.setAnimationSpeed(0, 0.15f - 0.075f * speedFactor);
							// A hero less than 32 px below (or above) the climber cancels the
							// target. Otherwise the climber faces the target.
							if (hero.Y < self.Y + 32)
							{
								climbingTargetX = -1;
							}
							else
							{
								sprite.IsFlipped = climbingTargetX > sprite.X;
							}
							CheckClimbMove();
						}

						// drop down
						if (climbingTargetX == -1)
						{
							// With no target, it drops once within 32 px of the hero horizontally.
							if (Geometry.Distance(self.X, hero.X) < 32) DropFromCeiling();
						}
						else
						{
							if (Geometry.Distance(self.X, climbingTargetX) < 4 || 
								(Geometry.Distance(self.X, hero.X) < 8 && self.Y < hero.Y))
							{
								DropFromCeiling();
							}
						}
						break;

					// JUMPING
					case "jumping":
						// die if is webbed
						if (isWebbed)
						{
							if (gravity.collision[3])
							{
								if (CheckForHazard(parent))
								{
									animations.setAnimation(Animations.hurt, true);
									velocity = 0;
									status = "die";
									CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2 (6, 0));
								}
								else
								{
									animations.setAnimation("webbedIdle", true);
									status = "onFloor";
									velocity = 0;
									actionCooldown = 60 * 2;
									// landing dust effect
									if (self.IsInsideView(level))
									{
										CreateLandingDust(self.X, self.collisionRect.Bottom);
										AudioManager.PlaySound("LavaMonkeyWebbedHitFloor", "sndOtusLand");
									}
								}
							}

							if (CheckForHazard(parent))
							{
								animations.setAnimation(Animations.hurt, true);
								status = "die";
								velocity = 0;
								CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2 (6, 0));
								gravity.active = false;
							}
						}
						else
						{
							actionCooldown = actionCooldown.StepTowards(1, 0);
							// The ladder just left stays blocked from re-grabbing until the
							// cooldown is over and the enemy no longer overlaps it.
							if (actionCooldown <= 0 && currentLadder != Rectangle.Empty)
							{
								if (!self.collisionRect.Intersects(currentLadder))
								{
									currentLadder = Rectangle.Empty;
								}
							}

							// not webbed
							// when hit and pushed, switch back to fall anim
							if (flashDelay <= 0)
							{
								gravity.active = true;
								if (animations.AnimationPlaying != "fallBlock")
								{
									animations.setAnimation("fall", false, 0);
								}
							}

							// on hazard
							if (CheckForHazard(parent))
							{
								animations.setAnimation(Animations.hurt, true);
								status = "die";
								velocity = 0;
								gravity.active = false;
								CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2 (6, 0));
							}

							// collision
							level.col.CheckLeft(sprite, gravity);
							level.col.CheckRight(sprite, gravity);
							level.col.CheckBottom(sprite, gravity);
							level.col.CheckTop(sprite, gravity);

							// Moves one step and, on touching a wall, bounces off it with
							// WallKick. The side flags were checked first, so an enemy already
							// against a wall does not move into it.
							if (velocity < 0 && !gravity.collision[2])
							{
								pos.X += velocity;
								sprite.X = (int) pos.X;

								level.col.CheckLeft(sprite, gravity);
								
								if (gravity.collision[2])
								{
									WallKick(-Utility.ToRadians(90));
								}
							}
							if (velocity > 0 && !gravity.collision[0])
							{
								pos.X += velocity;
								sprite.X = (int) pos.X;

								level.col.CheckRight(sprite, gravity);

								if (gravity.collision[0])
								{
									WallKick(Utility.ToRadians(90));
								}
							}
							
							// hit ceiling when falling after jump to ceiling
							if (gravity.force < 0 && gravity.collision[1])
							{
								gravity.active = false;
								self.Animator.setAnimation("grabCeiling", false, 0);
								status = "climbCeiling";
                        	    actionCooldown = 15;

								// landing dust effect
								if (self.IsInsideView(level))
								{
									ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.Y - 98, self.Layer);
									if (dust != null) dust.angle = Utility.ToRadians(180);
									AudioManager.PlaySound("LavaMonkeyGrabCeiling", "sndOtusLand");
								}
							}

							// grab the ladder when falling on ladder (and not just grabbed the wall)
							if (status != "grabWall" && status != "climbCeiling")
							{
								if (ladderManager != null)
								{
									foreach (Rectangle ladder in ladderManager.self.definedRectangles)
									{
										if (self.collisionRect.Intersects(ladder) && currentLadder != ladder)
										{
											pos = new Vector2 (ladder.Center.X, self.Y);
											self.SetPosition(pos);
											actionCooldown = 30;
											status = "climbLadder";
											ladderHits = 0;
											// Y grows downward, so an enemy above the hero climbs
											// down toward it and one below climbs up.
											if (self.Y < hero.Y)
											{
												climbUp = false;
												self.Animator.setAnimation("climbDown", false, 0);
											}
											else
											{
												climbUp = true;
												self.Animator.setAnimation("climb", false, 0);
											}
											gravity.force = 0;
											gravity.active = false;
											currentLadder = ladder;
											break;
										}
									}
								}



								// if back on floor
								if (gravity.collision[3])
								{
									// back on floor
									if (CheckForHazard(parent))
									{
										animations.setAnimation(Animations.hurt, true);
										velocity = 0;
										status = "die";
										CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2 (6, 0));
									}
									else
									{
										// With a cooldown of 1, onFloor counts to 0 on the next
										// frame and starts charging the next jump.
										actionCooldown = 1;
										animations.setAnimation(Animations.land, true);
										
										status = "onFloor";
										velocity = 0;
										// landing dust effect
										if (self.IsInsideView(level))
										{
											CreateLandingDust(self.X, self.collisionRect.Bottom);
											AudioManager.PlaySound("LavaMonkeyLand", "sndOtusLand");
										}
									}
								}
								// when jumping and not about to hit ceiling, check chase mode
								else
								{
									CheckGrabHero();
								}
							}
						}
						break;

					/// grab on ladder
					case "waitOnLadder":
						if (!hero.collisionRect.Intersects(self.definedRectangles[0])) break;

						self.Visible = true;
						status = "climbLadder";

                       	AudioManager.PlaySound("LavaMonkeyClimbLadder", "sndLavaMonkeyJumpDown");
						break;

					// climb ladder (with !actionCooldown)
                	case "climbLadder":
						MoveLadder();

						actionCooldown = actionCooldown.StepTowards(1, 0);

						if (self.collisionRect.Intersects(currentLadder))
						{
							if (actionCooldown <= 0)
							{
								// jump off ladder at top of scene
								if (jumpLadderCooldown > 0)
								{
									jumpLadderCooldown--;
									if (jumpLadderCooldown <= 0)
									{
										bool found = false;
										// Scans from 200 px left to 200 px right in steps of 16
										// for another ladder at this height. The leftmost hit
										// wins. For example, a ladder 64 px to the left is found
										// at i = X - 64, which gives JumpOffLadder(-5, -4).
										for (int i = self.X - 200; i < self.X + 200; i += 16)
										{
											foreach (Rectangle ladder in ladderManager.self.definedRectangles)
											{
												if (ladder == currentLadder || !ladder.Contains(i, self.Y)) continue;
												found = true;
												if (i < self.X)
												{
													JumpOffLadder(-5, -4);
												}
												else
												{
													JumpOffLadder(-5, 4);
												}
												break;
											}
											if (found) break;
										}
										jumpLadderCooldown = 120 + 60.Randomize();
									}
								}

								// jump off ladder near hero
								if (climbUp)
								{
									if (self.CenterY < hero.CenterY)
									{
										JumpOffLadder(-5);
									}
								}
								else
								{
									if (self.CenterY > hero.CenterY)
									{
										JumpOffLadder(-5);
									}
								}
							}
						}
						else
						{
							// Leaving the ladder's rectangle, at either end, also makes it jump
							// off.
							JumpOffLadder(-5);
						}

						CheckGrabHero();
						break;

					// holding the hero
					case "grabHero":
						gravity.MaxPull = gravity.PullDelay = 0.3f;
						velocity = 0;

						bool released = false;
						Input input = Input.State;
						if (input.RightPressed || input.LeftPressed || input.UpPressed || input.DownPressed ||
							input.APressed || input.XPressed || input.BPressed)
						{
							grabHp--;
							if (grabHp <= 0)
							{
								animations.setAnimation("fall", false, 0);
								ReleaseHero(input);
								released = true;
								gravity.force = -3;
								status = "jumping";
								velocity = 3 * self.FlipValue;
							}
							else
							{
								CreateHitSteamEffect(self.CenterX, self.CenterY, Utility.ToRadians(360.Randomize()), 0, 5, 8, null, 99999);
								SetShakeAmount(3, 0f, true);
								flashDelay = 7;
								if (gravity.force > 0) gravity.force = 0;
								flashEffect.SetColor(Color.White);
								heroMovement.ShaderFlashDelay = 7;
								heroMovement.SetShakeAmount(3, 0f, true);
								AudioManager.PlaySound("LavaMonkeyGrabHero", "sndHit");
							}
						}

						// carry the hero along
						if (!released)
						{
							// Holds the hero 24 px above its own Y, offset 24 px horizontally
							// against the sign of FlipValue.
							hero.X = (int) pos.X - 24 * self.FlipValue;
							hero.IsFlipped = self.IsFlipped;
							hero.Y = sprite.Y - 24;
							heroMovement.animator.setAnimation(HeroGrabbedAnimation, true, 0);
						}

						if (CheckForHazard(parent))
						{
							animations.setAnimation(Animations.hurt, true);
							status = "die";
							velocity = 0;
							gravity.active = false;
							CreateDeathEffect("sndEnemyDeath", 8, 8, new Vector2 (6, 0));
							// Landing on a hazard while holding the hero hurts the hero for 1000
							// and gives input back.
							if (!released)
							{
								heroMovement.InputDisabled.CancelRequest("lavamonkey");
								heroMovement.gravity.active = true;
								heroMovement.HurtPlayer(1000, true, true, true, 30);
							}
						}
						else if (!released && !(bool)heroMovement.InputDisabled)
						{
							heroMovement.InputDisabled.AddRequest("lavamonkey");
							heroMovement.gravity.active = false;
						}

						level.col.CheckBottom(sprite, gravity);
						if (!gravity.collision[3]) break;

						// landed with the hero
						if (!released && level.CurrentPlayerInfo.currentHealth > 0)
						{
							heroMovement.InputDisabled.CancelRequest("lavamonkey");
							heroMovement.gravity.active = true;
							AudioManager.PlaySound("LavaMonkeyGrabbedHeroLand", "sndHit");
							heroMovement.HurtPlayer(10, true, true, true, 30, self);
							heroMovement.DisableOnlyMovement = false;
						}
						isHeroGrabbed = false;
						// Faster climbers wait less on the floor. speedFactor 1.0 gives 45 - 20 =
						// 25 frames, and 0.1 gives 45 - 2 = 43. The result is clamped to 15..45.
						actionCooldown = 45 - Utility.Floor(speedFactor * 20f);
						actionCooldown = Utility.Clamp(actionCooldown, 15, 45);
						status = "onFloor";
						velocity = 0;
						animations.setAnimation(Animations.land, true);
						break;

					// on floor
					case "onFloor":
						actionCooldown = actionCooldown.StepTowards(1, 0);
						if (actionCooldown <= 0)
						{
							// make web-bounce animation
							if (isWebbed)
							{
								// Reuses an existing stretch effect when the sprite already has
								// one, otherwise adds a new one. It then flips facing and waits
								// another 120 frames.
								var stretchEffect = self.TryGetAnimator<StretchTweenEffect>();
								if (stretchEffect.HasValue)
								{
									stretchEffect.Value.PerformStretch(0.05f);
								}
								else
								{
									var effect = new StretchTweenEffect(level, self);
									effect.AddTo(self);
									effect.PerformStretch(0.05f);
								}
								actionCooldown = 60 * 2;

								AudioManager.PlaySound("LavaMonkeyWebbedOnGround", "sndLavaMonkeyJumpDown");

								self.IsFlipped = !self.IsFlipped;
							}
							else
							{
								// go towards hero
								self.Animator.setAnimation("chargeJump", false, 0);
								status = "jumpTowardsOtus";
							}
						}
						
						break;
						
					// jump towards otus
					case "jumpTowardsOtus":
						// Jumps only once the charge animation has finished.
						if (self.Animator.AnimationFinished)
						{
							// Lifts the sprite one pixel, so the first jumping frame does not
							// count the floor under it as a landing.
							sprite.Y -= 1;
							// IsFlipped true means facing right, as set below when the hero is to
							// the right.
							bool isChasingHero = (self.IsFlipped && hero.X > self.X) || (!self.IsFlipped && hero.X < self.X);

							bool heroInAltitudeMirror = false;
							if (self.definedRectangles != null)
							{
								heroInAltitudeMirror = level.hero.Intersects(self.definedRectangles[0])
									& isChasingHero;
							}

							// chase hero a bit longer even if out of range
							if (heroInAltitudeMirror || chaseCooldown > 0)
							{
								chaseCooldown = 60;
								if (hero.X < self.X)
								{
									velocity = -3;
									self.IsFlipped = false;
								}
								else
								{
									velocity = 3;
									self.IsFlipped = true;
								}
								gravity.force = -(7 + 2.Randomize());
							}
							// normal jump
							else
							{
								gravity.force = -(6 + 3.Randomize());
							}
							animations.setAnimation("fall", false, 0);
							status = "jumping";

							if (sprite.IsInsideView(level))
							{
								AudioManager.PlaySound("", "sndLavaMonkeyJump" + (1 + 1.Randomize()).ToString());
							}
						}
						break;

					// jump towards ceiling
					case "jumpToCeiling":
						// Launches with force -10 and zeroed pull settings once the charge
						// animation finishes.
						if (self.Animator.AnimationPlaying == "chargeJump" && self.Animator.AnimationFinished)
						{
							gravity.force = -10;
							gravity.MaxPull = gravity.PullDelay = 0f;
							self.Animator.setAnimation("fall", false, 0);
							sprite.Y -= 1;

							if (sprite.IsInsideView(level))
							{
								AudioManager.PlaySound("LavaMonkeyJumpToCeiling", "sndLavaMonkeyJump" + (1 + 1.Randomize()).ToString());
							}
						}
						// Touching the ceiling while falling turns into climbing after a 45-frame
						// pause.
						if (self.Animator.AnimationPlaying == "fall" && gravity.force <= 0 && gravity.collision[1])
						{
							gravity.active = false;
							self.Animator.setAnimation("grabCeiling", false, 0);
							status = "climbCeiling";
                            actionCooldown = 45;

							// landing dust effect
							if (sprite.IsInsideView(level))
							{
								ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.Y - 98, self.Layer);
								if (dust != null) dust.angle = Utility.ToRadians(180);
								AudioManager.PlaySound("LavaMonkeyGrabCeiling", "sndOtusLand");
							}
						}
						break;

					// Clings until actionCooldown runs out, then kicks off the wall. Entered
					// through GrabWall.
					case "grabWall":
						actionCooldown--;
						if (actionCooldown <= 0)
						{
							actionCooldown = 5;
							WallKick();
						}
						break;

					case "die":
						velocity = 0;
						gravity.active = false;

						// death explosion
						if (animations.CurrentAnimation == Animations.hurt && 
								animations.justLooped && animations.CurrentLoop == 3)
						{
							level.effects.CreateExplosionCentered(new Vector2 (self.CenterX, self.CenterY), 
								self.Layer, Color.Purple, self);
						}
						break;
				}

				// health checks
				if (health <= 0)
				{
					if (animations.CurrentAnimation != Animations.hurt)
					{
						status = "die";
						AudioManager.PlaySound("LavaMonkeyDie", "strike");
						animations.setAnimation(Animations.hurt, true);
					}

					// check grab release
					if (isHeroGrabbed)
					{
						isHeroGrabbed = false;
						ReleaseHero(Input.State);
					}
				}
			}

			UpdateFlashEffect();

            // The fallBlock pose slows horizontal speed toward 0 by 0.1 per frame.
            if (animations.AnimationPlaying == "fallBlock")
            {
                velocity = velocity.StepTowards(0.1f, 0);
            }

			sprite.X = (int) pos.X;
		}

		/// <summary>
		/// Hands the hero to its stun movement, pushed 7 px per frame away according to this
		/// enemy's facing, and restores the hero's input, gravity, visibility and shader.
		/// </summary>
		void ReleaseHero (Input input)
		{
			isHeroGrabbed = false;
			HeroStunned stun = heroMovement.StunMove;
			heroMovement.InputDisabled.CancelRequest("lavamonkey");
			heroMovement.active = false;
			stun.active = true;
			if (self.IsFlipped)
				stun.SetVelocity(self, -7);
			else
				stun.SetVelocity(self, 7);
			heroMovement.gravity.active = true;
			stun.PerformRecover(input);
			
			heroMovement.self.Visible = true;
			heroMovement.ShaderFlashDelay = 0;
			heroMovement.self.TexRenderer.SetUseEffect(false);
			heroMovement.DisableOnlyMovement = false;
		}

		/// <summary>
		/// Moves 8 px per animation frame change along the ladder. Touching the floor backs up 8 px
		/// and hops off with force -3. Touching the ceiling backs down 8 px and drops off with
		/// force 0.
		/// </summary>
		void MoveLadder ()
		{
			int frame = self.Animator.CurrentFrame;
			if (frame != oldFrame)
			{
				if (climbUp)
				{
					pos.Y -= 8; 
				}
				else
				{
					pos.Y += 8;
				}

				self.Y = (int) pos.Y;

				if (level.col.CheckBottom(self, gravity))
				{
					self.Y -= 8;
					JumpOffLadder(-3);
				}
				else if (level.col.CheckTop(self, gravity))
				{
					self.Y += 8;
					JumpOffLadder(0);
				}
			}
			oldFrame = self.Animator.CurrentFrame;
		}

		/// <summary>
		/// Only a hidden enemy reacts, so calling it again while appearing or later does nothing.
		/// </summary>
		public void Appear ()
		{
			if (status == "hidden")
			{
				AudioManager.PlaySound("LavaMonkeyAppear", "sndLavaMonkeyJumpDown");

                status = "appear";
                self.Visible = true;
                animations.setAnimation(Animations.appear, true);
				animations.active = true;
				actionCooldown = 0;
			}
		}

		/// <summary>
		/// Steps the ceiling climber per animation frame change. Over the 8 frames the strides are
		/// 17, 12, 12, 9, 16, 12, 12, 12, which is 102 px per cycle. When the upper tile check
		/// ahead fails, it turns around, steps back, and resets speedFactor to 0.25 and aiAlarm to
		/// 120.
		/// </summary>
		void CheckClimbMove ()
		{
			int frame = self.Animator.CurrentFrame;
			if (frame != oldFrame)
			{
				int climbSpeed = 0;
						switch (frame)
						{
							case 0:
								climbSpeed = 17;
								break;
							case 3:
								climbSpeed = 9;
								break;
							case 4:
								climbSpeed = 16;
								break;
							default:
								climbSpeed = 12;
								break;
						}

                if (self.IsFlipped)
                {
                    if (level.col.IsRightTileNotEmptyUpper(self, gravity, 32))
                    {
                        pos.X += climbSpeed;
                    }
                    else
                    {
                        self.IsFlipped = false;
                        speedFactor = 0.25f;
                        pos.X -= climbSpeed;
						aiAlarm = 120;
                    }
                }
                else
                {
                    if (level.col.IsLeftTileNotEmptyUpper(self, gravity, -32))
                    {
                        pos.X -= climbSpeed;
                    }
                    else
                    {
                        self.IsFlipped = true;
                        speedFactor = 0.25f;
                        pos.X += climbSpeed;
						aiAlarm = 120;
                    }
                }
			}
			oldFrame = self.Animator.CurrentFrame;
		}	

		/// <summary>
		/// Puts the enemy into a plain fall with no sideways motion and restores normal gravity
		/// pull. The 30-frame cooldown here also guards the ladder re-grab.
		/// </summary>
		void DropFromCeiling ()
		{
			actionCooldown = 30;
			climbingTargetX = -1;
			gravity.MaxPull = gravity.PullDelay = 0.3f;
			gravity.force = 0;
			velocity = 0;
			gravity.active = true;
			status = "jumping";
			if (isWebbed)
			{
				animations.setAnimation("webbedFall", true);
			}
			else
			{
				animations.setAnimation(Animations.fall, true);
			}
			AudioManager.PlaySound("LavaMonkeyDropFromCeiling", "sndLavaMonkeyJumpDown");
		}

		/// <summary>
		/// Kicks away from a wall the enemy clings to, in its facing direction. It kicks high
		/// (force -8, 5 px per frame) when the hero is above, and low (-1, 3 px) otherwise.
		/// </summary>
		void WallKick ()
		{
			status = "jumping";
			animations.setAnimation("fall", false, 0);
			gravity.active = true;
			
			float height;
			if (hero.Y < self.Y)
			{
				gravity.force = -8;
				height = 5;
			}
			else
			{
				gravity.force = -1;
				height = 3;
			}
			velocity = height;

			ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
			if (dust != null) dust.angle = -Utility.ToRadians(90);

			if (!self.IsFlipped)
			{
				velocity = -height;
				if (dust != null) dust.angle = Utility.ToRadians(90);
			}

			if (self.IsInsideView(level))
			{
				AudioManager.PlaySound("LavaMonkeyWallKick", "jumpHard");
				AudioManager.PlaySound("LavaMonkeyWallKick2", "sndLavaMonkeyJump" + (1 + 1.Randomize()).ToString());
			}

			pos.X += velocity;
			self.X = (int) pos.X;
		}

		/// <summary>
		/// Bounces off a wall just hit. It undoes the last step, reverses to 4 px per frame, and
		/// flips facing. For example, velocity 3 into a wall becomes -4 with force -6 if the hero
		/// is above. If the hero is not above, it becomes -2 with force -2.
		/// </summary>
		void WallKick (float dustAngle)
		{
			pos.X -= velocity;
			self.X = (int) pos.X;

			// get force for other direction
			if (velocity > 0)
			{
				velocity = -4;
			}
			else
			{
				velocity = 4;
			}

			// force up
			if (hero.Y < self.Y)
			{
				gravity.force = -6;
			}
			else
			{
				gravity.force = -2;
				velocity /= 2;
			}
			
			// get position for other direction
			pos.X += velocity;

			AudioManager.PlaySound("LavaMonkeyWallKick", "jumpHard");
			animations.setAnimation("fall", false, 0);

			ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.CenterY, self.Layer);
			if (dust != null) dust.angle = dustAngle;

			self.IsFlipped = !self.IsFlipped;
		}

		/// <summary>
		/// Leaves the ladder toward the hero at 3 plus a random extra per frame, with the given
		/// vertical force.
		/// </summary>
		void JumpOffLadder(float jumpForce)
		{
			status = "jumping";
			animations.setAnimation("fall", false, 0);
			gravity.active = true;
			gravity.force = jumpForce;

			if (self.X < hero.X)
			{
				self.IsFlipped = true;
				velocity = 3 + 2.Randomize();
			}
			else
			{
				self.IsFlipped = false;
				velocity = -(3 + 2.Randomize());
			}

			ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.CenterY, self.Layer);
			if (dust != null)
			{
				dust.angle = -Utility.ToRadians(90);
				if (!self.IsFlipped) dust.angle = Utility.ToRadians(90);
			}

			if (self.IsInsideView(level))
			{
				AudioManager.PlaySound("LavaMonkeyJumpOffLadder", "jumpHard");
				AudioManager.PlaySound("LavaMonkeyJumpOffLadder2", "sndLavaMonkeyJump" + (1 + 1.Randomize()).ToString());
			}

			pos.X += velocity;
			self.X = (int) pos.X;
			actionCooldown = 10;
			
		}

		/// <summary>
		/// Same as the other overload, but with a fixed horizontal speed whose sign sets facing.
		/// </summary>
		void JumpOffLadder(float jumpForce, float newVelocity)
		{
			status = "jumping";
			animations.setAnimation("fall", false, 0);
			gravity.active = true;
			gravity.force = jumpForce;

			velocity = newVelocity;
			if (velocity > 0)
				self.IsFlipped = true;
			else
				self.IsFlipped = false;

			ReuseSprite dust = level.effects.CreateLandingDust(self.X, self.CenterY, self.Layer);
			if (dust != null)
			{
				dust.angle = -Utility.ToRadians(90);
				if (!self.IsFlipped) dust.angle = Utility.ToRadians(90);
			}

			if (self.IsInsideView(level))
			{
				AudioManager.PlaySound("LavaMonkeyJumpOffLadder", "jumpHard");
				AudioManager.PlaySound("LavaMonkeyJumpOffLadder2", "sndLavaMonkeyJump" + (1 + 1.Randomize()).ToString());
			}

			pos.X += velocity;
			self.X = (int) pos.X;
			actionCooldown = 10;
			
		}		

		/// <summary>
		/// Also enables an inactive enemy. The jump happens once the charge animation finishes.
		/// </summary>
		public void JumpToCeiling ()
		{
			active = true;

			self.Animator.setAnimation("chargeJump", false, 0);
			status = "jumpToCeiling";
		}

		void CheckGrabHero ()
		{
			// Grabs are considered only for a hero who is active, not flashing, not in hurt delay
			// and not already held.
			if (heroMovement.animator.CurrentAnimation != HeroGrabbedAnimation && heroMovement.flashingDelay <= 0 && heroMovement.active
				&& heroMovement.hurtDelay <= 0)
			{
				float dist = self.Center.AsVector2().PointDistance(hero.Center.AsVector2());
			}
		}

		/// <summary>
		/// Hurts the hero for 20, blocks their input and movement, and launches upward with force
		/// -6, ignoring platforms. The grabHero state then carries the hero.
		/// </summary>
		void GrabHero ()
		{
			isHeroGrabbed = true;
			heroMovement.HurtPlayer(20, false, false);
			heroMovement.InputDisabled.AddRequest("lavamonkey");
			heroMovement.DisableOnlyMovement = true;
			grabHp = 5;

			gravity.active = true;
			gravity.IgnorePlatforms = true;
			gravity.force = -6;
			velocity = 0;
			status = "grabHero";

			heroMovement.TeleportGunnerOut();
			AudioManager.PlaySound("LavaMonkeyGrabHero", "sndGrab");
			CreateWhiteCircleEffect(hero.collisionRect.Center.X, hero.collisionRect.Center.Y, 1);
			animations.setAnimation(Animations.grab, true);

		}

		/// <summary>
		/// Returns true on the first overlapping enemy sprite that has a spike, instant-death or
		/// lava animator. Lava also plays splash sounds and effects on each call that finds it.
		/// </summary>
		bool CheckForHazard (Sprite parent)
		{
			foreach (Sprite enemy in level.enemyList.Values)
			{
				if (parent.collisionRect.Intersects(enemy.collisionRect))
				{
					foreach (SpriteAnimator sa in enemy.SpriteAnimators)
					{
						if (sa is SpikeMovement) return true;
						else if (sa is InstaDeathArea) return true;
						else if (sa is LavaMovement) 
						{
							AudioManager.PlaySound("LavaMonkeyLandInLava", "Flame");
							AudioManager.PlaySound("LavaMonkeyLandInLava2", "splash");
							level.effects.CreateLavaSplash(new Vector2 (self.X, enemy.Y - 2), enemy.Layer);
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Undoes the last horizontal step, turns to face away from the wall, and hangs without
		/// gravity for 30 frames before the grabWall state kicks off.
		/// </summary>
		void GrabWall()
		{
			pos.X -= velocity;
			self.X = (int) pos.X;

			velocity = 0;
			status = "grabWall";
			animations.setAnimation(Animations.grabWall, true);
			actionCooldown = 30;

			self.IsFlipped = !self.IsFlipped;

			gravity.active = false;
		}
	}
}
