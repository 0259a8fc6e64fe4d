/*
 * Runs a companion gunner character that is either carried and fired by the hero, steered and
 * aimed by a second player, or left alone to fall, land and idle. Each frame, Update picks one of
 * these modes and shows or hides the separate arm, leg, upper-body and jump sprites to suit it. At
 * the end of Update it moves those parts back onto the body. The main animator's frame number
 * controls when things happen: a shot restarts the animation, and the blast appears on frame 2.
 * Shared counters space out shots, the held flame stream and the shotgun-upgrade follow-up blasts.
 * LoadAdditionalContent must run before Update or MoveParts, because it creates the lighter
 * sprites and fetches the flame bar that these use.
 */
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
	public class GunnerAlphonseMovement : AnimationController, IGunner
	{
		/// <summary>
		/// Set while the held flame stream runs. It keeps the loop sound from restarting every
		/// frame and hides the charge glow.
		/// </summary>
		private bool flameThrowerActive;

		/// <summary>
		/// Edge flag so the flame bar is emptied once per shot animation rather than on every frame
		/// after frame 1.
		/// </summary>
		private bool shooting;

		/// <summary>
		/// False from the moment Shoot restarts the shot animation until Update creates that shot's
		/// blast on frame 2, so each trigger press gives one blast.
		/// </summary>
		private bool shotBullet;

		private bool spreadShot;

		/// <summary>
		/// While true, CheckShoot calls Shoot every frame and Shoot runs the flame-stream branch
		/// until the trigger is released or the gun cooldown runs out.
		/// </summary>
		private bool charged;

		/// <summary>
		/// Frames before another shot is allowed: 20 after a carried shot, 45 after a second-player
		/// shot. It counts down in CheckShoot or in the second-player block.
		/// </summary>
		private int shootDelay;

		/// <summary>
		/// Counts down inside the flame stream; a projectile spawns whenever it reaches zero, so
		/// one appears every third frame.
		/// </summary>
		private int flameThrowerDelay;

		/// <summary>
		/// Drives the charge glow as alpha = 1 - chargeCooldown / 120. At 120 the glow is
		/// invisible; at 60 it is half visible.
		/// </summary>
		private int chargeCooldown = 120;

		/// <summary>
		/// Upper-body origin Y for the current frame. Update resets it to originOffsetYOrg, and
		/// SetLegAnimation may lower it by one pixel before the end of Update applies it.
		/// </summary>
		private int originOffsetY;

		private int originOffsetYOrg;

		private float frozenCooldownAmount;

		/// <summary>
		/// Aim angle captured when a shot or stream starts; flame projectiles fly along it.
		/// </summary>
		private float shotAngle;

		private float lastAimAngle;

		private TextureSprite sprChargeEffect;

		private TextureSprite sprLighterFlame;

		private TextureSprite sprLighterLight;

		private TextureSprite sprArms;

		private TextureSprite sprLegs;

		private TextureSprite sprUpperBody;

		private TextureSprite sprJump;

		private TextureSpriteAnimator animArms;

		private TextureSpriteAnimator animLegs;
		
		private TextureSpriteAnimator animUpperBody;

		private TextureSpriteAnimator animJump;

		private Level level;

		private Gravity gravity;

		private Input currentInput;

		/// <summary>
		/// Main body animator. Update treats index 4 as idle, 5 as walk, 6 to 8 as the carried shot
		/// poses and 10 as the falling pose.
		/// </summary>
		private TextureSpriteAnimator anims;

		/// <summary>
		/// Holds the carried state, the aim angle, the horizontal velocity and the origins that are
		/// swapped while the character is held. The arm, leg and upper-body parts are registered
		/// with it.
		/// </summary>
		private AlphonsePickup pickupMove;

		private LightSource lighterMove;

		private ShakerMovement armShaker;

		/// <summary>
		/// Cleared at the start of each active Update and set by CreateSpreadShot, so
		/// JustFiredBullets reports only the blast created during this frame.
		/// </summary>
		private Option<Sprite> justFiredBullet;

		/// <summary>
		/// Layer for blasts and the lighter flame. It starts as the sprite layer and is swapped for
		/// the torch flame layer in LoadAdditionalContent when the level defines one.
		/// </summary>
		private SpriteList bulletLayer;

		private AlphonseFlameBarMovement guiFlameBar;

		private FruitEating eatingMove;

		private StretchTweenEffect stretchMove;

		/// <summary>
		/// Sine of 45 degrees. With Y growing downward, an aim sine above it chooses the down pose
		/// and one below its negative chooses the up pose; for example, an aim 60 degrees below
		/// horizontal has sine 0.866 and shoots down.
		/// </summary>
		private const float TURN_THRESHOLD = 0.707106f;

		public ShakerMovement shakeMove { get; private set; }

		public bool IsLighterActive { get; private set; }

		/// <summary>
		/// Running makes Update hand the whole frame to UpdateRunning.
		/// </summary>
		private Status status;

		/// <summary>
		/// Set in the constructor from a level flag. While set, each carried shot queues two
		/// follow-up blasts.
		/// </summary>
		public bool isShotgunUpgrade;

		/// <summary>
		/// Follow-up blasts still pending. CreateSpreadShot and CreateMuzzleEffect also read it, so
		/// the count at the moment a blast is made decides that blast's size.
		/// </summary>
		private int extraBlasts;
		/// <summary>
		/// Frames until the next follow-up blast, reloaded to 10 between blasts.
		/// </summary>
		private int extraBlastDelay;
		/// <summary>
		/// Muzzle position, arm angle and facing sign of the last primary blast, saved by
		/// CreateBullet; the follow-ups are placed relative to them.
		/// </summary>
		private Vector2 extraBlastPos;
		private float extraBlastAngle;
		private int extraBlastOffset;
		/// <summary>
		/// When set, the end of Update restarts the "pensiveTalk" animation each time it finishes.
		/// </summary>
		public bool loopPensiveTalk;

		/// <summary>
		/// When set, the airborne branch stops forcing the falling animation 10.
		/// </summary>
		public bool isUsingCustomFallAnimation;

		private enum Status
		{
			Normal,
			Running
		}

		/// <summary>
		/// Builds the main animator and the detachable part sprites. The parts are registered with
		/// pickupMove, and the legs, upper body and jump sprites are added to the sprite layer
		/// hidden, shown only while aiming. pickupMove is created first so the parts can be
		/// registered with it.
		/// </summary>
		public GunnerAlphonseMovement(Level level, Gravity gravity, TextureSpriteAnimator animations, TextureSprite self) : base(level.sprites, gravity, animations)
		{
			if(level.Flags["FireDriveUnlocked"] == 1)
			{
				isShotgunUpgrade = true;
			}
			
			this.self = self;
			this.level = level;
			this.self.TalkOffMap = false;
			this.gravity = gravity;
			pickupMove = new AlphonsePickup(level, self, this, gravity, animations, "", 32, -16);
			self.AddAnimator(pickupMove);
			anims = animations;
			anims.movementType = "GunnerAlphonseMovement";
			self.Animator = anims;
			active = true;
			shotBullet = false;
			shootDelay = 0;
			movementType = "GunnerMovement";
			shotAngle = 0f;
			sprArms = TextureSprite.CreateSprite(level, "Levels/Level2/sprAlphonseGun90x51", 90, 51, self.X, self.Y, level.spriteLayer, true);
			// Pivot the arm rotates around, so CalculateArmRotation turns the gun about the
			// shoulder.
			sprArms.origin = new Vector2(13f, 31f);
			sprArms.Visible = false;
			pickupMove.AddGunnerPart(sprArms);
			armShaker = new ShakerMovement(level, sprArms);
			sprArms.AddAnimator(armShaker);
			// Kept inactive. Update and AdjustAim copy its frame from the body or upper-body
			// animator each frame, so the gun stays in step with them.
			animArms = new TextureSpriteAnimator(level.sprites, 3);
			animArms.active = false;
			sprArms.AddAnimator(animArms);
			sprLegs = new TextureSprite(_spriteHandler, new string[]
			{
				"Levels//Level2//sprAlphLegsIdle_115x110",
				"Levels//Level2//sprAlphLegsForward_115x110_strip6",
				"Levels//Level2//sprAlphLegsBackwards_115x110_strip6"
			}, 115, 110);
			sprLegs.setOriginBottom();
			sprLegs.Visible = false;
			pickupMove.AddGunnerPart(sprLegs);
			animLegs = new TextureSpriteAnimator(_spriteHandler, 3);
			animLegs.setAnimationDetails(0, 0, -1, 0, 0.08f, -1);
			animLegs.setAnimationDetails(1, 6, -1, 0, 0.08f, -1);
			animLegs.setAnimationDetails(2, 6, -1, 0, 0.08f, -1);

			animLegs.active = true;
			sprLegs.AddAnimator(animLegs);
			level.spriteLayer.AddSprite(sprLegs);
			sprUpperBody = new TextureSprite(_spriteHandler, new string[]
			{
				"Levels//Level2//sprAlphUpperShootUp_115x110_strip7",
				"Levels//Level2//sprAlphUpperShootStraight_115x110_strip7",
				"Levels//Level2//sprAlphUpperShootDown_115x110_strip7"
			}, 115, 110);
			sprUpperBody.SpriteRenderer.loadTexture();
			sprUpperBody.setOriginBottom();
			animUpperBody = new TextureSpriteAnimator(_spriteHandler, 3);
			animUpperBody.setAnimationDetails(0, 7, 0, 0, 0.1f, -1);
			animUpperBody.setAnimationDetails(1, 7, 0, 0, 0.1f, -1);
			animUpperBody.setAnimationDetails(2, 7, 0, 0, 0.1f, -1);

			animUpperBody.active = true;
			sprUpperBody.AddAnimator(animUpperBody);
			level.spriteLayer.AddSprite(sprUpperBody);
			sprUpperBody.Visible = false;
			pickupMove.AddGunnerPart(sprUpperBody);
			sprJump = new TextureSprite(_spriteHandler, "Levels//Level2//sprAlphJump_115x110", 115, 110);
			sprJump.SpriteRenderer.loadTexture();
			sprJump.setOriginBottom();
			animJump = new TextureSpriteAnimator(_spriteHandler, 3);
			animJump.setAnimationDetails(0, 7, 0, 0, 0.1f, -1);
			animJump.setAnimationDetails(1, 7, 0, 0, 0.1f, -1);
			animJump.setAnimationDetails(2, 7, 0, 0, 0.1f, -1);
			animJump.active = true;
			sprJump.AddAnimator(animJump);
			level.spriteLayer.AddSprite(sprJump);
			sprJump.Visible = false;
			// Captured after setOriginBottom, so the one-pixel leg bob is measured from the bottom
			// origin.
			originOffsetYOrg = (int)sprUpperBody.origin.Y;
			sprChargeEffect = new TextureSprite(_spriteHandler, 64, 64, new string[]
			{
				"sprChargeEffect_Alphonse_64x64"
			});
			sprChargeEffect.SpriteRenderer.loadTexture();
			sprChargeEffect.setOriginMiddle();
			// Starts invisible. Update recomputes the glow's alpha every frame from
			// chargeCooldown.
			sprChargeEffect.Alpha = 0f;
			level.spriteLayer.AddSprite(sprChargeEffect);
			// pickupMove swaps in this origin while the character is carried and keeps the
			// original origin and collision box so it can restore them.
			pickupMove.PickupOrigin = new Vector2(57f, 56f);
			pickupMove.OrigOrigin = self.origin;
			pickupMove.OrigCollisionDefinition = self.collisionDefinition;
			bulletLayer = level.spriteLayer;
			stretchMove = new StretchTweenEffect(level, self);
			self.AddAnimator(stretchMove);
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);
		}
		/// <summary>
		/// The bullet layer is chosen before CreateLighterFlame so the lighter flame goes on the
		/// torch layer when there is one. EnablePickup creates the flame bar and fetches it again,
		/// so guiFlameBar points at the new bar.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			guiFlameBar = level.guiUpdater.FlameBar;
			if (level.layerDictionary.ContainsKey("torchFlameLayer"))
			{
				bulletLayer = level.layerDictionary["torchFlameLayer"];
			}
			if(level.IsGunnerUnlocked("Alphonse")){
				EnablePickup();
			}
			
			CreateLighterFlame();
			base.LoadAdditionalContent();
		}

		/// <summary>
		/// Plays a short stretch on the body.
		/// </summary>
		public void Surprise()
		{
			stretchMove.PerformStretch(0.1f);
		}

		/// <summary>
		/// With isAutoWalkAnim left true this also sets Running, so the next Update moves the body
		/// by UpdateRunning's strides instead of pickupMove velocity. With it false, only walk
		/// animation 5 plays.
		/// </summary>
		public override void PlayWalkingAnimation()
		{
			base.PlayWalkingAnimation();
			if (isAutoWalkAnim)
			{
				status = Status.Running;
			}
			anims.setAnimation(5, false);
		}

		bool isAutoWalkAnim = true;

		public void SetAutoWalkAnim(bool b)
		{
			isAutoWalkAnim = b;
		}

		/// <summary>
		/// Clears the bob offsets that UpdateRunning leaves on the body and drops out of Running
		/// mode.
		/// </summary>
		public override void RestoreAnimation()
		{
			base.RestoreAnimation();
			self.offsetY = 0;
			self.offsetX = 0;
			status = Status.Normal;
			// 4 is idle animation
			anims.setAnimation(4, false);
		}
		public void EnablePickup()
		{
			level.guiUpdater.CreateAlphonseFlameBar();
			SetGuiFlameBar();
		}
		/// <summary>
		/// Moves only the arm sprite and parks the lighter offscreen; it needs the lighter sprites
		/// from LoadAdditionalContent to exist.
		/// </summary>
		public override void MoveParts(int x, int y)
		{
			sprArms.SetPosition(x, y);
			DeactivateLighter();
		}
		/// <summary>
		/// Scripted run. The "run" animation plays at speed 0.07, and UpdateRunning moves the body
		/// one stride per animation frame.
		/// </summary>
		public void StartRunning()
		{
			status = Status.Running;
			anims.setAnimationSpeed("run", 0.07f);
			anims.setAnimation("run", false);
		}
		public void ResetStatus()
		{
			status = Status.Normal;	
		}
		/// <summary>
		/// Passes straight to the GUI flame bar, which is only fetched in LoadAdditionalContent or
		/// SetGuiFlameBar.
		/// </summary>
		public void AddFlameBar(int numberOffBarsToAdd)
		{
			guiFlameBar.AddCharge(numberOffBarsToAdd);
		}
		public override void Update(Sprite parent)
		{	
			if (active)
			{
				justFiredBullet = Option<Sprite>.None;
				currentInput = Input.State;
				// Sine of the aim angle as it stood at the start of the frame. Pose choices this
				// frame use it even after AdjustAim sets a new angle.
				float aimSine = Geometry.Sin(pickupMove.AimAngle);

				originOffsetY = originOffsetYOrg;
				
				// Running returns at once, which also skips the charge glow and the part
				// positioning at the end of the method.
				switch (status)
				{
				case Status.Running:
					UpdateRunning();
					return;
				case Status.Normal:
					break;
				}
				// Follow-up blast schedule. For example, a shot sets extraBlasts to 2 and the
				// delay to 10. Ten frames later a blast appears 48 px out along the aim plus 15
				// degrees, at pitch 0.1. Ten frames after that a second blast appears 96 px out
				// along the aim minus 20 degrees, at pitch 0.2, with a heavier shake.
				if (extraBlastDelay > 0)
				{
					extraBlastDelay--;
					if (extraBlastDelay <= 0)
					{
						if (extraBlasts == 2)
						{
							float dir = extraBlastAngle + Geometry.Rad(15);
							// extraBlastOffset is the saved facing sign of plus or minus one, so
							// the offset mirrors with the gun.
							Vector2 position = extraBlastPos + Geometry.ToVector(48 * extraBlastOffset, dir);
							CreateExtraBullet(position, dir, 0.1f);
							AudioManager.PlaySoundPitched("AlphonseBlastUpgrade", "flameSpark", 0.5f);
						}
						if (extraBlasts == 1)
						{
							float dir = extraBlastAngle - Geometry.Rad(20);
							Vector2 position = extraBlastPos + Geometry.ToVector(96 * extraBlastOffset, dir);
							CreateExtraBullet(position, dir, 0.2f);
							AudioManager.PlaySoundPitched("AlphonseBlastUpgrade2", "impact");
							level.cam.SetWildShake(24, 0.5f, 3);
						}
						extraBlasts--;
						if (extraBlasts <= 0)
						{
							// Offscreen updating was turned on when the blasts were queued so the
							// countdown keeps running offscreen; it goes off once the last blast
							// has fired.
							self.UpdateOffscreen = false;
						}
						if (extraBlasts > 0)
						{
							extraBlastDelay = 10;
						}
					}
				}
				if (pickupMove.IsPickedUp && pickupMove.active)
				{
					// Control hints depend on the input device. On a pad, the left-trigger hint
					// reads throw when the right stick is pushed past 0.5 and drop otherwise.
					if (Input.mouseControl)
					{
						level.guiUpdater.SetTooltipRight("throw", "mouseRight", string.Empty, false, false);
						level.guiUpdater.SetTooltipLeftTop("lighter-(hold)", "mouseLeft", string.Empty);
						level.guiUpdater.SetTooltipLeft("blast", "mouseLeft", string.Empty, false, false);
					}
					else
					{
						level.guiUpdater.SetTooltipRight("blast", "RT", string.Empty, false, false);
						level.guiUpdater.SetTooltipRightTop("lighter-(hold)", "RT", string.Empty, false, false);
						if (currentInput.RightThumbstick.Length() > 0.5f)
						{
							level.guiUpdater.SetTooltipLeft("throw", "LT", string.Empty, false, false);
						}
						else
						{
							level.guiUpdater.SetTooltipLeft("drop", "LT", string.Empty, false, false);
						}
					}
					sprArms.Visible = true;
					sprLegs.Visible = false;
					sprUpperBody.Visible = false;
					sprJump.Visible = false;
					self.Visible = true;
					self.origin = pickupMove.PickupOrigin;
					// A character picked up while in falling pose 10 switches to the straight shot
					// pose.
					if (anims.CurrentAnimation == 10)
					{
						anims.setAnimation(7, true, 0);
					}
					// When the shot animation has ended or the animator is stopped, the body stays
					// on frame 0 and the pose follows the aim every frame. While a shot pose from
					// 6 to 8 is still running, the pose is left alone so the shot finishes facing
					// its original direction.
					if (anims.AnimationFinished || !anims.active)
					{
						anims.CurrentFrame = 0;
						anims.active = false;
						SetAimAnimation(aimSine);
						CalculateArmRotation();
					}
					else if (anims.CurrentAnimation != 6 && anims.CurrentAnimation != 7 && anims.CurrentAnimation != 8)
					{
						SetAimAnimation(aimSine);
					}
					// The arm uses animation 0 only with the shoot-down pose and animation 1
					// otherwise, and it copies the body frame.
					animArms.setAnimation((anims.CurrentAnimation != 8) ? 1 : 0, true, 0);
					animArms.CurrentFrame = anims.CurrentFrame;
					sprArms.flipped = parent.flipped;
					// Shoulder offset of 7 px from the parent. When unflipped the fixed 240
					// degrees gives X 7*sin = -6.06 and Y 7*cos = -3.5, which the int casts
					// truncate to -6 and -3.
					float radians = Geometry.Rad(self.angle + 120f);
					if (!self.IsFlipped)
					{
						radians = Utility.ToRadians(240);
					}
					sprArms.X = parent.X + parent.offsetX + (int)(7f * Geometry.Sin(radians));
					sprArms.Y = parent.Y + parent.offsetY + (int)(7f * Geometry.Cos(radians));
					pickupMove.SetActionPoint(sprArms.Pos);
					// Draws the gun well above the carrier.
					sprArms.zOrder = parent.zOrder + 10000;
					if (anims.AnimationFinished && anims.active)
					{
						anims.CurrentFrame = 0;
						anims.active = false;
					}
					if (!(bool)level.heroMove.InputDisabled)
					{
						CheckShoot();
						// The blast is created once, when the restarted shot animation reaches
						// frame 2, unless body animation 2 is playing. The upgrade is queued
						// before CreateBullet, so the primary blast already sees extraBlasts of 2
						// and is drawn at 1.25 scale.
						if (!shotBullet && anims.CurrentFrame == 2 && anims.CurrentAnimation != 2)
						{
							if (isShotgunUpgrade)
							{
								extraBlasts = 2;
								extraBlastDelay = 10;
								self.UpdateOffscreen = true;
							}
							CreateBullet();
						}
					}
				}
				else
				{
					// Not carried: the parts are hidden, the body is drawn behind other sprites
					// and its animator runs again.
					sprArms.Visible = false;
					sprLegs.Visible = false;
					sprUpperBody.Visible = false;
					sprJump.Visible = false;

					self.zOrder = -1;
					anims.active = true;

					// A finished upper-body or jump animation stops on frame 0.
					// SetAimAnimationOnGround only starts a new pose when these animators are
					// inactive.
					if (animUpperBody.active && animUpperBody.AnimationFinished)
					{
						animUpperBody.CurrentFrame = 0;
						animUpperBody.active = false;
					}
					if (animJump.active && animJump.AnimationFinished)
					{
						animJump.CurrentFrame = 0;
						animJump.active = false;
					}
					// Second-player control needs all four conditions: this is the level's current
					// gunner, pickup is active, player two is active and hero input is enabled.
					if (level.sprGunner == self && pickupMove.active && Input.P2active && !(bool)level.heroMove.InputDisabled)
					{
						self.Visible = true;

						// This makes Alphonse controllable by p2
						if (shootDelay > 0)
						{
							shootDelay--;
						}
						// Any right-stick deflection counts as aiming; AdjustAim then takes the
						// angle from the adjusted mouse position.
						bool isAiming = currentInput.RightThumbstickP2 != Vector2.Zero;
						if (isAiming)
						{
							AdjustAim(aimSine);
						}
						else if (level.sprGunner == self)
						{
							level.cam.SetCursorAnimation(CrossHairType.Arrow);
						}
						// Grounded branch, taken when gravity's collision flag at index 3 is set.
						if (gravity.collision[3])
						{
							// Landing from falling pose 10 with the left stick centred: with aim
							// held an aim pose starts; without aim the landing dust, sound and
							// shake play and the body stops.
							if (anims.CurrentAnimation == 10)
							{
								if (currentInput.LeftThumbstickP2.X == 0f)
								{
									if (isAiming)
									{
										if (!animUpperBody.active)
										{
											SetAimAnimationOnGround(aimSine);
										}
									}
									else
									{
										level.dustParticles.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Bottom, 0f);
										AudioManager.PlaySound("GunnerAlphonseLand", "sndOtusLand");
										level.cam.SetWildShake(6, 0.5f, 3);
										pickupMove.velocityX = 0f;
									}
								}
							}
							else
							{
								// The stick must pass 0.5 either way. While aiming, walking toward
								// the facing plays the forward legs at speed 4, and walking away
								// plays the backward legs at the slower speed 3. Without aim, the
								// body turns and plays the walk animation.
								if (currentInput.LeftThumbstickP2.X > 0.5f)
								{
									pickupMove.velocityX = 4f;
									if (isAiming)
									{
										if (!animUpperBody.active)
										{
											SetAimAnimationOnGround(aimSine);
										}
										if (parent.flipped == SpriteEffects.None)
										{
											SetLegAnimation(1);
										}
										else
										{
											// 2 is "backwards" animation
											SetLegAnimation(2);
											pickupMove.velocityX = 3f;
										}
									}
									else
									{ 
										parent.flipped = SpriteEffects.None;
										PlayWalkingAnimation();
									}
								}
								else if (currentInput.LeftThumbstickP2.X < -0.5f)
								{
									pickupMove.velocityX = -4f;
									if (isAiming)
									{
										if (!animUpperBody.active)
										{
											SetAimAnimationOnGround(aimSine);
										}
										if (parent.flipped == SpriteEffects.FlipHorizontally)
										{
											SetLegAnimation(1);
										}
										else
										{
											// 2 is "backwards" animation
											SetLegAnimation(2);
											pickupMove.velocityX = -3f;
										}
									}
									else
									{
										parent.flipped = SpriteEffects.FlipHorizontally;
										PlayWalkingAnimation();
									}
								}
								else
								{
									pickupMove.velocityX = 0f;
									if (isAiming)
									{
										if (!animUpperBody.active)
										{
											SetAimAnimationOnGround(aimSine);
										}
										animLegs.setAnimation(0, false);
									}
									else
									{
										RestoreAnimation();
									}
								}
								// A or left trigger jumps from the ground with force -5.7.
								if (Input.buttonsP2.A == ButtonState.Pressed || Input.buttonsP2.LT == ButtonState.Pressed)
								{
									Jump(-5.7f);
								}
							}
						}
						else
						{
							// Air steering adds or removes 0.25 per frame up to plus or minus 4,
							// and the facing flips only once velocity crosses zero. From -2 with
							// the stick right, velocity reaches 0 after 8 frames and the body
							// turns on the 9th.
							if (currentInput.LeftThumbstickP2.X > 0.5f)
							{
								if (pickupMove.velocityX < 4f)
								{
									pickupMove.velocityX += 0.25f;
									if (pickupMove.velocityX > 0f)
									{
										parent.flipped = SpriteEffects.None;
									}
								}
							}
							else if (currentInput.LeftThumbstickP2.X < -0.5f && pickupMove.velocityX > -4f)
							{
								pickupMove.velocityX -= 0.25f;
								if (pickupMove.velocityX < 0f)
								{
									parent.flipped = SpriteEffects.FlipHorizontally;
								}
							}
							// Holding jump halves the gravity pull, from 0.32 to 0.16, for a
							// floatier fall.
							if (Input.buttonsP2.A == ButtonState.Pressed || Input.buttonsP2.LT == ButtonState.Pressed)
							{
								gravity.MaxPull = 0.16f;
								gravity.PullDelay = 0.16f;
							}
							else
							{
								gravity.MaxPull = 0.32f;
								gravity.PullDelay = 0.32f;
							}
						}
						// The gun frame follows the upper body while the second player controls
						// the character.
						animArms.CurrentFrame = animUpperBody.CurrentFrame;
					}
					else if (anims.AnimationPlaying == "running")
					{
						UpdateRunning();
						return;
					}
					else if (anims.CurrentAnimation == 5)
					{
						RestoreAnimation();
					}
					// Airborne: with aim held, only the jump and arm sprites are drawn; otherwise
					// the whole body is drawn in its falling pose.
					if (!gravity.CheckBottom(null))
					{
						bool isAiming = currentInput.RightThumbstickP2 != Vector2.Zero;

						self.Visible = false;
						sprJump.Visible = false;
						sprArms.Visible = false;
						sprLegs.Visible = false;
						sprUpperBody.Visible = false;

						if (isAiming)
						{
							sprArms.Visible = true;
							sprJump.Visible = true;
							level.cam.SetCursorAnimation(CrossHairType.Gunner);
							// Mid-air aiming points from the gunner's center toward the mouse
							// position, in the same order as AdjustAim's Atan2.
							pickupMove.aimAngle = Geometry.PointDirection(self.CenterPos, Input.adjustedMousePos);
							CalculateArmRotation();
							if (!animJump.active)
							{
								SetAimAnimationOnGround(aimSine);
							}
						}
						else
						{
							self.Visible = true;

							// alphonse is just hanging in the air - no input
							if (!isUsingCustomFallAnimation)
							{
								anims.setAnimation(10, false, 0);
							}
							if (level.sprGunner == self)
							{
								level.cam.SetCursorAnimation(CrossHairType.Arrow);
							}
						}
						// Runs after the second-player block in the same frame, so when both
						// checks find the character airborne these values replace the pull set
						// there.
						gravity.MaxPull = (gravity.PullDelay = 0.3f);
						gravity.MaxFallSpeed = 20f;
					}
					else
					{
						// When a fruit-eating animator is present, it is updated only while
						// grounded.
						if (eatingMove != null)
						{
							eatingMove.Update(parent);
						}
						if (Input.P2active && !(bool)level.heroMove.InputDisabled)
						{

							if (currentInput.LeftThumbstickP2.X < -0.5f || currentInput.LeftThumbstickP2.X > 0.5f)
							{
								PlayWalkingAnimation();
							}
							else
							{
								RestoreAnimation();
							}
						}
						else
						{

							// Landing from falling pose 10 without second-player control. The code
							// searches a strip 12 px tall under the feet, 32 px wider than the
							// body on each side. A body rect at X 100 that is 40 wide gives a
							// strip from X 68 that is 104 wide. Any dungeon brick touching the
							// strip breaks.
							bool brokeBrick = false;
							if (anims.CurrentAnimation == 10)
							{
								pickupMove.velocityX = 0f;
								Rectangle rectangle = new Rectangle(self.collisionRect.X - 32, self.collisionRect.Bottom, self.collisionRect.Width + 64, 12);
								FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(rectangle);
								foreach (Sprite current in closeSprites)
								{
									if (current.collisionRect.Intersects(rectangle))
									{
										Option<DungeonBrickMovement> option = current.TryGetAnimator<DungeonBrickMovement>();
										if (option.HasValue)
										{
											brokeBrick = true;
											option.Value.Break();
										}
									}
								}
								// A broken brick gives a white flash, a shake and a brief
								// StopTimeScreen; otherwise a lighter thud, shake and landing dust
								// play.
								if (brokeBrick)
								{
									AudioManager.PlaySound("GunnerAlphoneBrokeSomething", "impact");
									level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.025f);
									level.cam.SetShakeAmount(4f, 0.5f);
									GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 12), -1);
								}
								else
								{
									AudioManager.PlaySound("GunnerAlphoneDidntBreakSomething", "crush2");
									level.cam.SetWildShake(5, 0.5f, 3);
									level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
								}
							}

							// return to idle unless a cutscene is playing
							if (!level.CutsceneIsPlaying)
							{
								if (
									anims.CurrentAnimation != 0 &&
									anims.CurrentAnimation != 1 &&
									anims.CurrentAnimation != 2 && 
									anims.CurrentAnimation != 3 
								)
								{
									anims.setAnimation(4, false);
								}
							}
							else
							{
								if (anims.CurrentAnimation == 10)
								{
									// attempt to swap animations even when a cutscene is playing
									anims.setAnimation(4, false);
								}
							}
						}
					}
				}
			}
			else
			{
				// Inactive: the gun is parked far offscreen.
				sprArms.X = -1000;
				sprArms.Y = -1000;
			}
			#region CHARGED
			// The glow sits 64 px from the shoulder along the aim. It spins by alpha times 20
			// degrees per frame, using the previous frame's alpha, and its scale shrinks from 2 to
			// 0.5 as alpha rises from 0 to 1.
			sprChargeEffect.X = (int)(sprArms.X + Math.Cos(pickupMove.AimAngle) * 64.0);
			sprChargeEffect.Y = (int)(sprArms.Y + Math.Sin(pickupMove.AimAngle) * 64.0);
			sprChargeEffect.angle += Microsoft.Xna.Framework.MathHelper.ToRadians(sprChargeEffect.Alpha * 20f);
			sprChargeEffect.Alpha = 1f - chargeCooldown / 120f;
			if (sprChargeEffect.Alpha > 1f)
			{
				sprChargeEffect.Alpha = 1f;
			}
			sprChargeEffect.SetScale(2f - sprChargeEffect.Alpha * 1.5f);
			if (flameThrowerActive)
			{
				sprChargeEffect.Alpha = 0f;
			}
			// The part sprites follow the body every frame, and the upper body takes this frame's
			// bob offset.
			Vector2 pos = self.Pos;
			sprLegs.SetPosition(pos);
			sprUpperBody.SetPosition(pos);
			sprJump.SetPosition(pos);
			sprUpperBody.SetOriginY(originOffsetY);

			if(loopPensiveTalk && anims.AnimationPlaying == "pensiveTalk" && anims.AnimationFinished){
				anims.PlayAnimation("pensiveTalk", true, 0);
			}
			#endregion
		}

		/// <summary>
		/// On each animation frame change, the body moves one stride and bobs. Over the six-frame
		/// cycle the strides total 12+16+10+12+16+10 = 76 px. Frames 0 and 3 are footfalls with a
		/// step sound and dust, and any frame number above 5 moves nothing. Strides go right when
		/// unflipped and left when flipped.
		/// </summary>
		private void UpdateRunning()
		{
			if (anims.CheckFrameChange())
			{
				int stepDistance = 0;
				switch (anims.CurrentFrame)
				{
				case 0:
					stepDistance = 12;
					self.offsetY = 0;
					AudioManager.PlaySound("GunnerAlphonseStep", "stepGrass1");
					TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\feetDust_16x9_strip5", 16, 9, self.X, self.collisionRect.Bottom - 13, self.Layer, true);
					textureSprite.IsFlipped = self.IsFlipped;
					textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 5, 0.06f, true));
					break;
				case 1:
					stepDistance = 16;
					self.offsetY = -5;
					break;
				case 2:
					stepDistance = 10;
					self.offsetY = -4;
					break;
				case 3:
					stepDistance = 12;
					self.offsetY = 0;
					AudioManager.PlaySound("GunnerAlphonseStep", "stepGrass1");
					TextureSprite textureSprite2 = TextureSprite.CreateSprite(level, "Effects\\feetDust_16x9_strip5", 16, 9, self.X, self.collisionRect.Bottom - 13, self.Layer, true);
					textureSprite2.IsFlipped = self.IsFlipped;
					textureSprite2.AddAnimator(new LightweightAnimator(level, textureSprite2, 5, 0.06f, true));
					break;
				case 4:
					stepDistance = 16;
					self.offsetY = -5;
					break;
				case 5:
					stepDistance = 10;
					self.offsetY = -4;
					break;
				}
				if (!self.IsFlipped)
				{
					self.X += stepDistance;
					return;
				}
				
				self.X -= stepDistance;
			}
		}

		/// <summary>
		/// Impact feedback: two sounds, a white flash, a shake and a brief StopTimeScreen.
		/// </summary>
		private void StompEffect()
		{
			AudioManager.PlaySound("GunnerAlphonseStompEffect", "impact");
			AudioManager.PlaySound("GunnerAlphonseStompEffect2", "eggbreak");
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.025f);
			level.cam.SetShakeAmount(4f, 0.5f);
			GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 12), -1);
		}

		/// <summary>
		/// A negative force launches upward. The max fall speed and pull set here are overwritten
		/// on later airborne frames by Update.
		/// </summary>
		public void Jump(float force)
		{
			gravity.force = force;
			gravity.MaxFallSpeed = 16f;
			gravity.MaxPull = (gravity.PullDelay = 0.5f);
			AudioManager.PlaySound("GunnerAlphonseJump", "sndOtusJump");
			level.dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom, 0f);
		}

		public void JumpWithHSpeed(float force, float hspeed)
		{
			Jump(force);
			pickupMove.velocityX = hspeed;
		}

		/// <summary>
		/// On leg frames 0 and 3 the upper-body origin drops by one pixel, so the torso bobs with
		/// the stride.
		/// </summary>
		private void SetLegAnimation(int anim)
		{
			animLegs.setAnimation(anim, false);
			if (animLegs.CurrentFrame == 0 || animLegs.CurrentFrame == 3)
			{
				originOffsetY = originOffsetYOrg - 1;
			}
		}

		/// <summary>
		/// Chooses among carried poses 6, 7 and 8 using the same sine thresholds that
		/// SetAimAnimationOnGround uses.
		/// </summary>
		private void SetAimAnimation(float sinAngle)
		{
			if (sinAngle > TURN_THRESHOLD)
			{
				SetShootDownAnimation();
				return;
			}
			if (sinAngle < -0.707106f)
			{
				SetShootUpAnimation();
				return;
			}
			SetShootStraightAnimation();
		}

		public override void SetShootUpAnimation()
		{
			base.SetShootUpAnimation();
			anims.setAnimation(6, true, 0);
		}

		public override void SetShootStraightAnimation()
		{
			base.SetShootUpAnimation();
			anims.setAnimation(7, true, 0);
		}

		public override void SetShootDownAnimation()
		{
			base.SetShootUpAnimation();
			// 8 is shoot down
			anims.setAnimation(8, true, 0);
		}

		/// <summary>
		/// An aim strictly between -pi/2 and pi/2 faces right and uses the aim as the arm angle.
		/// Any other aim flips the body and adds pi, so the mirrored sprite still points along the
		/// aim. An aim of 2.5 rad, for example, flips and sets the arm angle to about 5.64. The arm
		/// X then snaps to the body X.
		/// </summary>
		public void CalculateArmRotation()
		{
			if (pickupMove.AimAngle < 1.5707963267948966 && pickupMove.AimAngle > -1.5707963267948966)
			{
				self.flipped = SpriteEffects.None;
				sprArms.angle = pickupMove.AimAngle;
			}
			else
			{
				self.flipped = SpriteEffects.FlipHorizontally;
				sprArms.angle = pickupMove.AimAngle + 3.1415927f;
			}
			sprArms.X = self.X;
		}

		/// <summary>
		/// The held-trigger test reads player two's buttons when player two is active. The fire
		/// press and the held flame test further down always read currentInput.
		/// </summary>
		private void CheckShoot()
		{
			bool isTriggerHeld;
			if (Input.P2active)
			{
				isTriggerHeld = (Input.buttonsP2.X == ButtonState.Pressed || Input.buttonsP2.RT == ButtonState.Pressed);
			}
			else
			{
				isTriggerHeld = (currentInput.X || currentInput.RT);
			}
			// A lit lighter follows the gun while the trigger is held and is parked offscreen as
			// soon as it is released.
			if (IsLighterActive)
			{
				if (!isTriggerHeld)
				{
					DeactivateLighter();
				}
				else
				{
					UpdateLighterFlame();
				}
			}
			if (shootDelay > 0)
			{
				shootDelay--;
			}
			bool isFirePressed = currentInput.XPressed || currentInput.RTPressed;
			if (isFirePressed || charged)
			{
				Shoot();
			}
			bool isFireHeld = currentInput.X || currentInput.RT;
			// Still holding fire on frame 5 of a shot pose lights the lighter after the blast.
			if (isFireHeld && anims.IsAnimationPlaying(6, 7, 8) && anims.CurrentFrame == 5)
			{
				ActivateLighter();
			}
			// The flame bar empties once as the shot pose passes frame 1. Leaving poses 6 to 8
			// re-arms the flag.
			if (anims.IsAnimationPlaying(6, 7, 8) && anims.CurrentFrame > 1)
			{
				if (!shooting)
				{
					shooting = true;
					guiFlameBar.DepleteFully();
				}
			}
			else
			{
				shooting = false;
			}
			// Moves the arm tint's green and blue channels back toward 255 each frame.
			sprArms.SetTintG(Utility.StepTowards(sprArms.Tint.G, (byte)5, (byte)255));
			sprArms.SetTintB(Utility.StepTowards(sprArms.Tint.B, (byte)5, (byte)255));
		}

		/// <summary>
		/// Two modes. The flame stream re-reads the aim each frame, holds the body on frame 4,
		/// spawns a projectile every third frame and drains the GUI gun cooldown by 0.01 per frame,
		/// so a full value of 1 lasts 100 frames; release or an empty cooldown ends it. A normal
		/// press restarts the shot animation if the flame bar is ready and the delay has elapsed.
		/// Otherwise it lights the lighter and shakes the arm and the bar.
		/// </summary>
		private void Shoot()
		{
			int armDirection = 1;
			if (sprArms.IsFlipped)
			{
				armDirection = -1;
			}
			if (charged)
			{
				shotAngle = pickupMove.aimAngle;
				anims.CurrentFrame = 4;
				if (!flameThrowerActive)
				{
					flameThrowerActive = true;
					AudioManager.PlaySound("GunnerAlphonseFlamethrowerLoop", "sndFlamethrowerLoop2");
				}
				flameThrowerDelay--;
				if (flameThrowerDelay <= 0)
				{
					flameThrowerDelay = 3;
					// The equipped hat chooses between the piercing flame bullet and the stronger
					// napalm particle.
					if (level.equippedHat != "HAT_SPIDERGUY")
					{
						CreateFlamethrowerBullet(armDirection);
					}
					else
					{
						CreateNapalmParticle(armDirection);
					}
				}
				armShaker.SetShakeAmount(1f, 1f, true);
				level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.05f);
				bool isFireReleased = !currentInput.X && !currentInput.RT;
				level.guiUpdater.AlphonseGunCooldown -= 0.01f;
				if (isFireReleased || level.guiUpdater.AlphonseGunCooldown <= 0f)
				{
					charged = false;
					anims.active = true;
					flameThrowerActive = false;
					AudioManager.stopSound("sndFlamethrowerLoop2");
					return;
				}
				return;
			}
			else
			{
				if (guiFlameBar != null && guiFlameBar.IsReady && shootDelay <= 0)
				{
					// Restarting at frame 0 with shotBullet false lets Update create the blast two
					// frames later; shootDelay 20 blocks the next shot.
					anims.CurrentFrame = 0;
					anims.active = true;
					shotBullet = false;
					shootDelay = 20;
					shotAngle = pickupMove.AimAngle;
					guiFlameBar.SetUsedShotgun();
					return;
				}
				ActivateLighter();
				armShaker.SetShakeAmount(3f, 3f, true);
				if (guiFlameBar != null)
				{
					guiFlameBar.ShakeBar();
					return;
				}
				return;
			}
		}

		public void SetGuiFlameBar()
		{
			guiFlameBar = level.guiUpdater.FlameBar;
		}

		/// <summary>
		/// Puts the flame and its light 64 px from the shoulder along the arm, mirrored by the
		/// facing sign, and gives the flame a centred 32 px hit box.
		/// </summary>
		private void UpdateLighterFlame()
		{
			int armDirection = 1;
			if (sprArms.IsFlipped)
			{
				armDirection = -1;
			}
			Vector2 pos = sprArms.Pos + Geometry.ToVector(armDirection * 64, sprArms.angle);
			sprLighterFlame.SetPosition(pos);
			sprLighterFlame.IsFlipped = sprArms.IsFlipped;
			sprLighterFlame.angle = sprArms.angle;
			sprLighterFlame.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			Vector2 pos2 = sprArms.Pos + Geometry.ToVector(armDirection * 64, sprArms.angle);
			sprLighterLight.SetPosition(pos2);
			lighterMove.SetRadius(32f);
		}

		/// <summary>
		/// Both sprites are created once at -1000, -1000. Activating and deactivating the lighter
		/// only moves them. The flame is registered as a bullet, and the invisible light sprite
		/// carries the light source.
		/// </summary>
		private void CreateLighterFlame()
		{
			sprLighterFlame = TextureSprite.CreateSprite(level, "Effects\\Lighter\\lighterLoop_23x22_strip5", 22, 22, -1000, -1000, bulletLayer, true);
			sprLighterFlame.setOriginMiddle();
			sprLighterFlame.AddAnimator(new LighterBullet(level, sprLighterFlame));
			sprLighterFlame.spriteID = "lighter" + GameInfo.UniqueSpriteId;
			level.AddToBulletList(sprLighterFlame);
			sprLighterLight = TextureSprite.CreateSprite(level, "Misc\\Lights\\light_150", 150, 150, -1000, -1000, self.Layer, true);
			sprLighterLight.setOriginMiddle();
			sprLighterLight.Visible = false;
			lighterMove = new Owlboy.LightSystem.LightSources.LightSource(level, sprLighterLight, true);
			sprLighterLight.AddAnimator(lighterMove);
		}

		private void ActivateLighter()
		{
			IsLighterActive = true;
			AudioManager.PlaySound("GunnerAlphonseActivateLighter", "piston");
			AudioManager.PlaySound("GunnerAlphonseActivateLighter2", "Flame");
			UpdateLighterFlame();
		}

		/// <summary>
		/// Hides the lighter by parking both sprites offscreen; they stay registered.
		/// </summary>
		public void DeactivateLighter()
		{
			IsLighterActive = false;
			sprLighterFlame.SetPosition(-1000, -1000);
			sprLighterLight.SetPosition(-1000, -1000);
		}

		/// <summary>
		/// The muzzle sits 92 px out along the arm, and the spread sprite is turned 180 degrees
		/// from it. The position, angle and facing are saved for follow-up blasts before the shell
		/// and muzzle effects are added.
		/// </summary>
		private void CreateBullet()
		{
			shotBullet = true;
			AudioManager.PlaySound("GunnerAlphonseCreateBullet", "shotgun");
			int armDirection = 1;
			if (sprArms.flipped == SpriteEffects.FlipHorizontally)
			{
				armDirection = -1;
			}
			level.MainGameFrame.BackBufferColor = Color.Red;
			level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.75f, 0.025f);
			level.cam.SetWildShake(24, 0.5f, 3);
			GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 7), -1);
			Vector2 position = sprArms.Pos + Geometry.ToVector(armDirection * 92, sprArms.angle);
			CreateSpreadShot(position, sprArms.angle + Geometry.Rad(180));
			extraBlastAngle = sprArms.angle;
			extraBlastPos = position;
			extraBlastOffset = armDirection;
			CreateBuckShotEffect(position);
			CreateMuzzleEffect(position);
		}

		/// <summary>
		/// Follow-up blast: a lighter shake than the primary, with no time stop, shell or muzzle
		/// flash.
		/// </summary>
		private void CreateExtraBullet(Vector2 pos, float angle, float sndPitch)
		{
			AudioManager.PlaySoundPitched("GunnerAlphonseCreateBullet", "shotgun", sndPitch);
			level.MainGameFrame.BackBufferColor = Color.Red;
			level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.75f, 0.025f);
			level.cam.SetWildShake(16, 0.5f, 3);
			CreateSpreadShot(pos, angle + Geometry.Rad(180));
		}

		/// <summary>
		/// Blast size follows the pending follow-up count: 0 gives scale 1 at frame speed 0.09, 2
		/// gives 1.25 at 0.1, and 1 gives 1.5 at 0.11. The sprite lives for its 8-frame animation.
		/// In dark levels a matching light uses the same scale and speed and is destroyed when its
		/// own animation ends.
		/// </summary>
		private void CreateSpreadShot(Vector2 effectPos, float angle)
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\fireSpread_56x114_strip8", 56, 114, effectPos, bulletLayer);
			textureSprite.angle = angle;
			textureSprite.setOriginMiddle();
			textureSprite.IsFlipped = !self.IsFlipped;
			textureSprite.zOrder = 20000;
			textureSprite.spriteID = "fireSpreadBullet" + GameInfo.UniqueSpriteId;
			level.AddToBulletList(textureSprite);
			justFiredBullet = textureSprite;
			float frameSpeed = 0.09f;
			float blastScale = 1f;
			if (extraBlasts == 2)
			{
				frameSpeed = 0.1f;
				blastScale = 1.25f;
			}
			if (extraBlasts == 1)
			{
				frameSpeed = 0.11f;
				blastScale = 1.5f;
			}
			textureSprite.SetScale(blastScale);
			LightweightAnimator anim = new LightweightAnimator(level, textureSprite, 8, frameSpeed, false);
			textureSprite.AddAnimator(anim);
			textureSprite.AddAnimator(new LightweightAnimatorDestroyer(level, textureSprite, anim, 8));

			textureSprite.AddAnimator(new SpreadFireBullet(level, textureSprite, anim));
			level.TooltipCheck("blast");
			if (level.darknessControl != null)
			{
				Vector2 pos = effectPos;
				TextureSprite lightSprite = TextureSprite.CreateSprite(level, "Misc\\Lights\\alphonseShotgun_200x289_strip9", 200, 289, pos, level.spriteLayer);
				lightSprite.setOriginMiddle();
				lightSprite.Visible = false;
				lightSprite.angle = angle;
				lightSprite.CreateAnimations(level, 1);
				lightSprite.DefineAnimation(9, 0, 0, frameSpeed, -1, "", null);
				lightSprite.IsFlipped = !self.IsFlipped;
				lightSprite.SetScale(blastScale);
				LightAnimated lightAnimated = new LightAnimated(level, lightSprite);
				lightSprite.AddAnimator(lightAnimated);
				lightSprite.AddAnimator(new DestroyAfterAnimation(_spriteHandler, lightSprite.Animator));
				lightSprite.UpdateOffscreen = true;
			}
		}

		/// <summary>
		/// Hit lines are added only while follow-up blasts are pending. The flash gets a random
		/// rotation, fades out and is drawn above almost everything.
		/// </summary>
		private void CreateMuzzleEffect(Vector2 effectPos)
		{
			if (extraBlasts > 0)
			{
				level.effects.CreateHitLines(effectPos.X, effectPos.Y, 4);
			}
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, effectPos, level.spriteLayer);
			textureSprite.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.33f, textureSprite));
			textureSprite.angle = Geometry.Rad(Utility.Randomize(360));
			textureSprite.setOriginMiddle();
			textureSprite.zOrder = 9999999;
		}

		/// <summary>
		/// Ejects a shell from 32 px along the arm at 240 degrees, or 300 degrees when flipped, so
		/// the two facings mirror each other. The shell bounces under gravity, spins in the facing
		/// direction and starts fading after a 120-step delay.
		/// </summary>
		private void CreateBuckShotEffect(Vector2 effectPos)
		{
			float radians = Utility.ToRadians(240f);
			int armDirection = 1;
			if (sprArms.IsFlipped)
			{
				armDirection = -1;
				radians = Utility.ToRadians(300f);
			}
			double x = sprArms.X + armDirection * 32 * Math.Cos(sprArms.angle);
			double y = sprArms.Y + armDirection * 32 * Math.Sin(sprArms.angle);
			Vector2 pos = new Vector2((float)x, (float)y);
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\buckShot_16x14_strip10", 16, 14, pos, self.Layer);
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(-4, -4, 8, 8);
			Vector2 vector = Geometry.ToVector(6f + Utility.Randomize(1f), radians);
			ParticleMovement particleMovement = new ParticleMovement(level, textureSprite, true, vector.X, vector.Y, Utility.Randomize(0.5f), 0.12f);
			particleMovement.bounceFromGround = true;
			particleMovement.grav.active = true;
			particleMovement.grav.PullDelay = (particleMovement.grav.MaxPull = 0.25f);
			particleMovement.grav.force = particleMovement.vspeed;
			particleMovement.grav.FloatingPointPrecision = false;
			particleMovement.grav.Bounce = true;
			particleMovement.grav.RecalculateDetectors(textureSprite, 0);
			particleMovement.IgnoreObstacles = true;
			particleMovement.rotateSpeed = 10f * armDirection;
			particleMovement.frictionX = 0.02f;
			particleMovement.PlaySound = false;
			textureSprite.AddAnimator(particleMovement);
			textureSprite.AddAnimator(new FadeOutAndDestroy(level, textureSprite, 0.05f, 0, false)
			{
				delaySteps = 120
			});
		}

		private void CreateFlamethrowerBullet(int xoffset)
		{
			// Spawns 64 px out along the arm. Speed is 2.5 plus a random amount up to 0.5, plus 1
			// with one particular hat. The angle is shotAngle with a small random offset in
			// degrees.
			Vector2 position = new Vector2(sprArms.X + (float)(xoffset * 64 * Math.Cos(sprArms.angle)), sprArms.Y + (float)(xoffset * 64 * Math.Sin(sprArms.angle)));
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "levels\\level2\\molt-fire", 55, 55, position, self.Layer);
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			textureSprite.angle = shotAngle;
			TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(level.sprites, 1);
			textureSpriteAnimator.setAnimationDetails(0, 9, 0, 0, 0.095f, -1);
			textureSpriteAnimator.active = true;
			textureSprite.AddAnimator(textureSpriteAnimator);
			textureSprite.IsFlipped = !self.IsFlipped;
			float bulletSpeed = (float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f + 2.5f;
			string equippedHat = level.equippedHat;
			if (equippedHat == "HAT_GEDDY")
			{
				bulletSpeed += 1f;
			}
			BulletMovements.BulletMovement bulletMove = new BulletMovements.BulletMovement(level, level.enemyList, 300, 1, bulletSpeed, shotAngle + Utility.ToRadians(5 - Utility.Randomize(10)), textureSprite, level.collisions);
			textureSprite.AddAnimator(bulletMove);
			bulletMove.DoActualDestroy = true;
			bulletMove.willCreateEffect = false;
			bulletMove.pierce = true;
			bulletMove.fireDamage = 1;
			FlameParticleMovement flameMove = new FlameParticleMovement(_spriteHandler, textureSpriteAnimator, bulletMove);
			textureSprite.AddAnimator(flameMove);
		}

		private void CreateNapalmParticle(int xoffset)
		{
			// Uses the same spawn point and speed rule as the flame bullet, but no angle offset
			// and 5 fire damage. A flipped body flips the sprite vertically. The sprite is built
			// with the constructor and added to the sprite layer at the end.
			TextureSprite textureSprite = new TextureSprite(_spriteHandler, 55, 55, new string[]
			{
				"levels\\level2\\molt-fire"
			});
			textureSprite.SpriteRenderer.loadTexture();
			textureSprite.X = sprArms.X + (int)((float)xoffset * 64 * Math.Cos(sprArms.angle));
			textureSprite.Y = sprArms.Y + (int)((float)xoffset * 64 * Math.Sin(sprArms.angle));
			textureSprite.setOriginMiddle();
			textureSprite.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			textureSprite.angle = shotAngle;
			TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(level.sprites, 1);
			textureSpriteAnimator.setAnimationDetails(0, 9, 0, 0, 0.095f, -1);
			textureSpriteAnimator.active = true;
			textureSprite.AddAnimator(textureSpriteAnimator);
			if (self.flipped == SpriteEffects.FlipHorizontally)
			{
				textureSprite.flipped = SpriteEffects.FlipVertically;
			}
			float bulletSpeed = (float)_spriteHandler.RandomGenerator.NextDouble() * 0.5f + 2.5f;
			string equippedHat = level.equippedHat;
			if (equippedHat == "HAT_GEDDY")
			{
				bulletSpeed += 1f;
			}
			BulletMovements.BulletMovement bulletMovement = new BulletMovements.BulletMovement(level, level.enemyList, 300, 5, bulletSpeed, shotAngle, textureSprite, level.collisions);
			textureSprite.AddAnimator(bulletMovement);
			bulletMovement.DoActualDestroy = true;
			bulletMovement.willCreateEffect = false;
			bulletMovement.pierce = true;
			bulletMovement.fireDamage = 5;
			NapalmParticleMovement animator = new NapalmParticleMovement(level, textureSprite, textureSpriteAnimator, bulletMovement);
			textureSprite.AddAnimator(animator);
			level.spriteLayer.AddSprite(textureSprite);
		}

		/// <summary>
		/// After the base teleport, pickupMove moves the gunner, the GUI starts a gunner cooldown
		/// and the lighter is parked.
		/// </summary>
		public override void TeleportOutOfDanger()
		{
			base.TeleportOutOfDanger();
			pickupMove.TeleportOutGunner(self);
			level.guiUpdater.StartGunnerCooldown(0.12f);
			DeactivateLighter();
		}

		/// <summary>
		/// Drives the upper-body and jump animators together, so the grounded and airborne part
		/// sprites always show the same aim pose.
		/// </summary>
		private void SetAimAnimationOnGround(float sinAngle)
		{
			if (sinAngle > TURN_THRESHOLD)
			{
				SetShootDownAnimationGround();
				return;
			}
			if (sinAngle < -0.707106f)
			{
				SetShootUpAnimationGround();
				return;
			}
			SetShootStraightAnimationGround();
		}

		public void SetShootUpAnimationGround()
		{
			base.SetShootUpAnimation();
			animUpperBody.setAnimation(0, true, 0);
			animJump.setAnimation(0, true, 0);
		}
		public void SetShootStraightAnimationGround()
		{
			base.SetShootStraightAnimation();
			animUpperBody.setAnimation(1, true, 0);
			animJump.setAnimation(1, true, 0);
		}

		public void SetShootDownAnimationGround()
		{
			base.SetShootDownAnimation();
			animUpperBody.setAnimation(2, true, 0);
			animJump.setAnimation(2, true, 0);
		}

		public bool IsCarried
		{
			get
			{
				return level.heroMove.CarryingSprite == self;
			}
		}

		public bool EnemyCollisionAction(string action, TextureSprite other)
		{
			return false;
		}

		/// <summary>
		/// Yields at most one sprite: the blast created during this frame's Update.
		/// </summary>
		public IEnumerable<Sprite> JustFiredBullets
		{
			get
			{
				return justFiredBullet.ToEnumerable();
			}
		}

		/// <summary>
		/// Keeps this controller and pickupMove switched on or off together.
		/// </summary>
		public void SetActive(bool isActive)
		{
			active = isActive;
			pickupMove.active = isActive;
		}

		public void StartEscapeDreadnaught()
		{
			AlphonseDreadnaughtEscape alphonseDreadnaughtEscape = new AlphonseDreadnaughtEscape(level, self, this);
			self.AddAnimator(alphonseDreadnaughtEscape);
			alphonseDreadnaughtEscape.StartRunning();
		}

		/// <summary>
		/// Second-player aim. The split body is shown with the gun 54 px above the feet, the legs
		/// drawn behind and the main sprite hidden. A shot here needs the hero's attack cooldown
		/// done, the trigger held and no delay. It fires immediately instead of on frame 2, and
		/// then waits 45 frames.
		/// </summary>
		private void AdjustAim(float sinAngle)
		{
			level.cam.SetCursorAnimation(CrossHairType.Gunner);
			float x = Input.adjustedMousePos.X - self.collisionRect.Center.X;
			float y = Input.adjustedMousePos.Y - self.collisionRect.Center.Y;
			pickupMove.aimAngle = (float)Math.Atan2(y, x);
			CalculateArmRotation();
			// The pose uses the sine from before this frame's new angle, and only starts when the
			// previous pose has stopped.
			if (!animUpperBody.active)
			{
				SetAimAnimationOnGround(sinAngle);
			}
			if (animUpperBody.CurrentAnimation == 2)
			{
				animArms.setAnimation(0, true, 0);
			}
			else
			{
				animArms.setAnimation(1, true, 0);
			}
			sprArms.Visible = true;
			sprArms.flipped = self.flipped;
			sprArms.Y = self.Y - 54;
			sprArms.zOrder = self.zOrder + 1;
			sprLegs.Visible = true;
			sprLegs.SetPosition(self.Pos);
			sprLegs.zOrder = self.zOrder - 1;
			sprLegs.flipped = self.flipped;
			sprUpperBody.Visible = true;
			sprUpperBody.SetPosition(self.Pos);
			sprUpperBody.zOrder = self.zOrder;
			sprUpperBody.flipped = self.flipped;
			sprJump.zOrder = self.zOrder;
			sprJump.flipped = self.flipped;
			self.Visible = false;
			bool isTriggerHeld;
			if (Input.P2active)
			{
				isTriggerHeld = (Input.buttonsP2.X == ButtonState.Pressed || Input.buttonsP2.RT == ButtonState.Pressed);
			}
			else
			{
				isTriggerHeld = (currentInput.X || currentInput.RT);
			}
			if (level.heroMove.attackCooldown <= 0 & isTriggerHeld && shootDelay <= 0)
			{
				animUpperBody.CurrentFrame = 0;
				animUpperBody.active = true;
				animJump.CurrentFrame = 0;
				animJump.active = true;
				shotAngle = pickupMove.AimAngle;
				CreateBullet();
				shootDelay = 45;
				shotBullet = false;
			}
		}

		/// <summary>
		/// Fruit handling in four steps. It grabs a touching fruit, pins it to the hand during the
		/// "idleToHand" frames and tosses it upward after 120 pinned frames. When the fruit falls
		/// back past 90 px above the feet it is eaten, with a 40-frame stretch, a green blend and a
		/// random line of speech.
		/// </summary>
		private class FruitEating : SpriteAnimator
		{
			private readonly TextureSpriteAnimator anims;

			/// <summary>
			/// Updated by hand from Update only while glompTime runs, rather than attached to the
			/// sprite.
			/// </summary>
			private readonly StretchTweenEffect glomp;

			private readonly BlendColorShader blend;

			private Option<Fruit> mGrabbedFruit;

			private Option<Fruit> mThrownFruit;

			/// <summary>
			/// Shader the sprite had before the green blend; it is put back once the stretch ends.
			/// </summary>
			private SpriteShader lastShader;

			private Speech speech;

			private readonly string[] delicious = new string[]
			{
				"Piquant yet tasteful!",
				"Mmmm! Quite delectable!",
				"Oh, that's quite heavenly!",
				"I am quite partial to these fruits.",
				"Master Otus, you should try one of these.",
				"How delicious!",
				"Ah, it melts in my mouth!",
				"How extraordinarily tasty!",
				"What an exquisite taste!",
				"BLARGH, THAT ONE WAS RANCID!"
			};

			private int fruitDelay;

			private int glompTime;

			public FruitEating(Level level, TextureSprite self, GunnerAlphonseMovement alphonse) : base(level, self)
			{
				anims = alphonse.anims;
				glomp = new StretchTweenEffect(level, self);
				blend = new BlendColorShader(_spriteHandler, Color.LightGreen, 0f);
			}

			public override void Update(Sprite parent)
			{
				if (!mThrownFruit.HasValue)
				{
					if (!mGrabbedFruit.HasValue)
					{
						mGrabbedFruit = CheckCollidingFruit();
						if (mGrabbedFruit.HasValue)
						{
							anims.PlayAnimation("idleToHand", false, 0);
							fruitDelay = 120;
						}
					}
					if (mGrabbedFruit.HasValue)
					{
						Fruit grabbedFruit = mGrabbedFruit.Value;
						Vector2 fruitOffset = GetFruitOffset();
						if (self.IsFlipped)
						{
							fruitOffset.X = -fruitOffset.X;
						}
						// The offset is zero outside frames 0 and 1 of "idleToHand". At those
						// times the fruit is not pinned and fruitDelay does not count down. Facing
						// left, the frame-0 offset of (28, -43) becomes (-28, -43).
						if (fruitOffset != Vector2.Zero)
						{
							Vector2 vector = self.Pos + fruitOffset;
							grabbedFruit.self.Animator.active = false;
							grabbedFruit.SetVelocity(0f, 0f);
							grabbedFruit.self.Layer = self.Layer;
							grabbedFruit.self.zOrder = self.zOrder + 1;
							grabbedFruit.posX = vector.X;
							grabbedFruit.self.SetPosition(vector);
							fruitDelay--;
							if (fruitDelay <= 0)
							{
								// The toss is 93 degrees above horizontal, or 87 when flipped, so
								// the fruit leans slightly and falls back near the hand.
								float tossAngle = self.IsFlipped ? (-Geometry.Rad(87)) : (-Geometry.Rad(93));
								grabbedFruit.SetVelocity(7f, tossAngle);
								grabbedFruit.grav.PullDelay = (grabbedFruit.grav.MaxPull = 0.2f);
								mThrownFruit = grabbedFruit;
								mGrabbedFruit = Option<Fruit>.None;
							}
						}
					}
				}
				else
				{
					Fruit thrownFruit = mThrownFruit.Value;
					float force = thrownFruit.grav.force;
					if (force > 0f && thrownFruit.self.Y > self.Y - 90)
					{
						mThrownFruit = Option<Fruit>.None;
						thrownFruit.self.destroy();
						glompTime = 40;
						glomp.PerformStretch(1f / glompTime);
						AudioManager.PlaySound("GunnerAlphonseEatFruit", "sndOtusHeal");
						anims.PlayAnimation("handToIdle", false, 0);
						level.effects.CreateItemParticleEffect(thrownFruit.self.X, thrownFruit.self.Y);
						speech = new SlowSpeech(level, self, delicious.GetRandomItem(), -1)
						{
							ShowContinueArrow = false
						};
						ShowText();
						// The speech stays for the 40-frame stretch plus 300 more.
						Delay(glompTime + 300, DestroyText);
					}
				}
				// Any shader other than the blend is recorded, so the restore below never brings
				// the blend back.
				if (self.Shader != blend)
				{
					lastShader = self.Shader;
				}
				if (glompTime > 0)
				{
					glomp.Update(parent);
					glompTime--;
					// t runs from 0 to 1 over the 40 frames; at glompTime 20, t is 0.5, and the
					// hop tween sets the blend alpha.
					float t = 1f - glompTime / 40f;
					blend.Alpha = Tween.ByFunction(0f, 1f, t, Tween.Hop);
					self.Shader = blend;
					self.UseEffect = true;
					return;
				}
				self.Shader = lastShader;
				self.UseEffect = false;
			}

			/// <summary>
			/// Returns the first nearby pickup that collides with the body and has a Fruit
			/// animator, or None when there is none.
			/// </summary>
			private Option<Fruit> CheckCollidingFruit()
			{
				FastClearList<Sprite> closeSprites = level.pickupSearcher.GetCloseSprites(self.collisionRect);
				foreach (Sprite current in closeSprites)
				{
					TextureSprite spr;
					if ((spr = (current as TextureSprite)) != null && self.CollidesWith(spr.collisionRect))
					{
						Option<Fruit> option = spr.TryGetAnimator<Fruit>();
						if (option.HasValue)
						{
							return option.Value;
						}
					}
				}
				return Option<Fruit>.None;
			}

			private Vector2 GetFruitOffset()
			{
				string animationPlaying = anims.AnimationPlaying;
				if (animationPlaying == "idleToHand")
				{
					switch (anims.CurrentFrame)
					{
					case 0:
						return new Vector2(28f, -43f);
					case 1:
						return new Vector2(36f, -51f);
					}
				}
				return Vector2.Zero;
			}

			private void ShowText()
			{
				// Raises the bubble above the head by the body height plus the bubble height.
				speech.SetOffset(0, -self.Height - speech.Height);
				speech.Show();
			}

			private void DestroyText()
			{
				speech.Remove();
			}
		}
	}
}
