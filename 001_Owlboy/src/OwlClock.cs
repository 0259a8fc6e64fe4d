/*
 * OwlClock builds a clock puzzle from one anchor sprite: a back disk, a rotary, two eyes with lid
 * overlays, and a handle turned through an invisible hit point that carries an OwlClockHandle. The
 * handle turns toward its maximum angle when certain bullets hit it or when the hero grabs it
 * through OwlClockHandlePickupChecker and pulls, but only while the handle glows. When it is not
 * driven, it springs back to its minimum angle. Reaching the maximum opens the eyes, destroys the
 * linked torches and starts the event named by the first argument. After that the rotary spins and
 * OwlClockTicker fades a tick loop in and out depending on whether it is on screen.
 */
using System;
using Owlboy.GameMovements.Movements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
	namespace GameMovements
	{
		namespace EnemyMovements
		{
			/// <summary>
			/// Owns every sprite and light of the clock; OwlClockHandle reads them back through
			/// these public fields on each update.
			/// </summary>
			public class OwlClock : SpriteAnimator
			{
				private TextureSprite diskBack;
				private TextureSprite handleHitPoint;
				public TextureSprite eyeL;
				public TextureSprite eyeR;
				public TextureSprite handle;
				public TextureSprite rotary;
				/// <summary>
				/// Taken from args[0]; a level flag value of -1 for this name means the clock has
				/// not been completed yet.
				/// </summary>
				public string eventName;
				public string torchName1;
				public string torchName2;
				public TorchClock torch1;
				public TorchClock torch2;
				public LightWithTargetedRadius eyeLightL;
				public LightWithTargetedRadius eyeLightR;
				public LightWithTargetedRadius handleLight;
				/// <summary>
				/// Layout: [0] event name, [1] and [2] torch enemy names or the text "null",
				/// optional [3] layer name for the disk and rotary.
				/// </summary>
				private string[] args;
				public OwlClockHandle clockHandle;
				public TextureSprite eyeLidL;
				public TextureSprite eyeLidR;

				public OwlClock(Level level, TextureSprite self, string[] args) : base(level, self)
				{
					SpriteList drawLayer = self.Layer;
					// Only the back disk and the rotary use the optional layer; the eyes, lids and
					// hit point stay on the anchor's layer, and the handle uses the level's sprite
					// layer.
					if(args.Length > 3)
					{
						drawLayer = level.layerDictionary[args[3]];
					}
					diskBack = TextureSprite.CreateSprite(level, "Misc\\OwlClock\\diskBack_215x231", 215, 231, self.X, self.Y + 4, drawLayer, true);
					diskBack.setOriginBottom();
					// Draw order around the body: rotary -2, disk -1, eyes +1, lids +2, while the
					// handle stays fixed at -1000 unless grabbed.
					diskBack.zOrder = self.zOrder - 1;

					eyeL = CreateEye(self.X - 56, self.Y - 117);
					eyeR = CreateEye(self.X + 56, self.Y - 117);

					// The right eye is mirrored so that the ±56 offsets give a symmetric pair.
					eyeR.IsFlipped = true;

					rotary = TextureSprite.CreateSprite(level, "Misc\\OwlClock\\rotary_233x233", 233, 233, self.X, self.Y - 119, drawLayer, true);
					rotary.setOriginMiddle();
					rotary.zOrder = self.zOrder - 2;
					// Other methods fetch this ShakerMovement again with GetAnimator to shake the
					// rotary on impacts.
					rotary.AddAnimator(new ShakerMovement(level, rotary));
					
					eyeLidL = TextureSprite.CreateSprite(level, "Misc\\OwlClock\\Eye\\eyeLidOverlay_74x74_strip13", 74, 74, self.X - 85, self.Y - 154, self.Layer, true);
					eyeLidL.zOrder = self.zOrder + 2;
					eyeLidL.AddAnimator(new ItemMovements.ClockEyeLidMovement(level, eyeLidL));

					eyeLidR = TextureSprite.CreateSprite(level, "Misc\\OwlClock\\Eye\\eyeLidOverlay_74x74_strip13", 74, 74, self.X + 85, self.Y - 154, self.Layer, true);
					eyeLidR.IsFlipped = true;
					eyeLidR.zOrder = self.zOrder + 2; 
					eyeLidR.AddAnimator(new ItemMovements.ClockEyeLidMovement(level, eyeLidR));

					handle = TextureSprite.CreateSprite(level, "Misc\\OwlClock\\Handle\\handle_47x191", 47, 191, self.X, self.Y - 117, level.spriteLayer, true);
					handle.AddTextures(level, "Misc\\OwlClock\\Handle\\", new string[] { "glow_strip8", "hit_strip3" });
					handle.zOrder = -1000;

					// The origin sits near the top of the 47x191 strip, so setting the handle's
					// angle in OwlClockHandle.Update swings it about the clock center.
					handle.origin = new Microsoft.Xna.Framework.Vector2(23, 25);

					// Animation 0 is the idle frame that Update tests with CurrentAnimation == 0;
					// "glow" is the state in which bulletDamage and CheckHeroMovement accept a
					// turn.
					handle.CreateAnimations(level, 3);
					handle.DefineAnimation(1, -1, 0, 0.12f);
					handle.DefineAnimation(8, "glow", -1, 0, 0.12f);
					handle.DefineAnimation(3, "hit", 0, 0, 0.06f, 1, null);

					// Invisible 32x32 collider registered as an enemy, so bullets reach
					// OwlClockHandle.bulletDamage through it.
					handleHitPoint = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y - 119, self.Layer, true);
					clockHandle = new OwlClockHandle(level, handleHitPoint, this, handle);
					handleHitPoint.AddAnimator(clockHandle);
					// Overwrites the "HitPoint" id set by the OwlClockHandle constructor, so the
					// stored key ends in "Handle".
					handleHitPoint.spriteID = self.spriteID + "Handle";
					level.AddToEnemyList(handleHitPoint);
					level.storedSprites.Add(handleHitPoint.spriteID, handleHitPoint);

					// Each light sprite is attached as an animator to the sprite it lights, and
					// the handle light is repositioned every frame by OwlClockHandle.Update.
					TextureSprite eyeSpriteLightL = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
					eyeSpriteLightL.LoadTexture();
					// The ±5 offsets mirror each other because the right eye is flipped.
					eyeSpriteLightL.SetPosition(eyeL.X + 5, eyeL.Y - 2);
					eyeSpriteLightL.setOriginMiddle();
					eyeLightL = new LightWithTargetedRadius(level, eyeSpriteLightL, true, 0.0f, 2);
					eyeL.AddAnimator(eyeLightL);

					TextureSprite eyeSpriteLightR = new TextureSprite(_spriteHandler, "spr_light_circle", 256, 256);
					eyeSpriteLightR.LoadTexture();
					eyeSpriteLightR.SetPosition(eyeR.X - 5, eyeR.Y - 2);
					eyeSpriteLightR.setOriginMiddle();
					eyeLightR = new LightWithTargetedRadius(level, eyeSpriteLightR, true, 0.0f, 2);
					eyeR.AddAnimator(eyeLightR);

					TextureSprite handleSpriteLight = new TextureSprite(_spriteHandler, "Misc\\Lights\\light_320", 320, 320);
					handleSpriteLight.LoadTexture();
					handleSpriteLight.SetPosition(handleHitPoint.Pos);
					handleSpriteLight.setOriginMiddle();
					handleLight = new LightWithTargetedRadius(level, handleSpriteLight, true, 0.0f, 1);
					handle.AddAnimator(handleLight);

					this.args = args;
					// args must hold at least one element; an empty array throws here.
					eventName = args[0];
					LevelCreator.AddEvent(level, eventName);
				}

				public override void LoadAdditionalContent()
				{
					// When more than one argument is given, both args[1] and args[2] are read, so
					// the array needs at least three entries.
					if(args.Length > 1)
					{
						if(args[1] != "null")
						{
							torch1 = level.enemyList[args[1]].GetAnimator<TorchClock>();
							torch1.SetClockAndEye(this, eyeL, eyeLidL);
						}
						
						if(args[2] != "null")
						{
							torch2 = level.enemyList[args[2]].GetAnimator<TorchClock>();
							torch2.SetClockAndEye(this, eyeR, eyeLidR);
						}
					}

					// Progress already recorded in the flags puts the handle straight into the
					// completed state, without the sound or event that Update plays.
					if(level.Flags[eventName] != -1)
					{
						clockHandle.SetCompleted();
					}
					base.LoadAdditionalContent();
				}

				/// <summary>
				/// ShowHandle reverses all five steps.
				/// </summary>
				public void HideHandle()
				{
					handle.Visible = false;
					clockHandle.pickupChecker.Disable();
					handleLight.Deactivate();
					eyeLightR.Deactivate();
					eyeLightL.Deactivate();
				}

				public void ShowHandle()
				{
					// The explosions, shake and flash play only when the clock is on screen, but
					// the handle is shown in either case.
					if(self.IsInsideView(level))
					{
						AudioManager.PlaySound("OwlClockHandleAppear1", "rockBlam", 6);
						AudioManager.PlaySound("OwlClockHandleAppear2", "sndReflect05");
						const int expNum = 25;
						for(int i = 0; i < expNum; i++)
						{
							// Each explosion lies a random distance up to 150 along the handle's
							// direction turned 90°, then is jittered by 16 - Randomize(32) on each
							// axis.
							Microsoft.Xna.Framework.Vector2 exPos = handle.Pos + GamedevUtility.Geometry.ToVector(GamedevUtility.Utility.Randomize(150), handle.angle + GamedevUtility.Geometry.Rad(90)) + new Microsoft.Xna.Framework.Vector2(16 - GamedevUtility.Utility.Randomize(32), 16 - GamedevUtility.Utility.Randomize(32));
							level.effects.CreateSmallExplosion(exPos, handle.Layer, 0.0f);
						}
						level.cam.SetWildShake(24, 0.5f, 3);
						level.MainGameFrame.SetScreenFlashEffect(Microsoft.Xna.Framework.Color.White, 1.0f, 0.1f);
					}
					handle.Visible = true;
					clockHandle.pickupChecker.Enable();
					handleLight.Activate();
					eyeLightR.Activate();
					eyeLightL.Activate();
				}

				/// <summary>
				/// Putting both lids back to frame 0 satisfies Update's test that both lid frames
				/// are below 12, so the handle starts glowing and becomes turnable.
				/// </summary>
				public void OpenEyeLids()
				{
					if(self.IsInsideView(level))
					{
						AudioManager.PlaySound("OwlClockOpenEyeLids", "break");
					}
					eyeLidL.Animator.CurrentFrame = 0;
					eyeLidR.Animator.CurrentFrame = 0;
					eyeLidL.Animator.active = false;
					eyeLidR.Animator.active = false;

					eyeLidL.GetAnimator<ShakerMovement>().SetShakeAmount(0, 2, true);
					eyeLidR.GetAnimator<ShakerMovement>().SetShakeAmount(0, 2, true);
				}

				public void StartEyeGlow()
				{
					eyeLightL.SetTargetRadius(128, 16);
					eyeLightR.SetTargetRadius(128, 16);
				}

				/// <summary>
				/// Eyes start on the looping "rotate" animation; SetCompleted later switches them
				/// to "open".
				/// </summary>
				private TextureSprite CreateEye(int x, int y)
				{
					TextureSprite tempSprite = TextureSprite.CreateSprite(level, "Misc\\OwlClock\\Eye\\eye_114x110", 114, 110, x, y, self.Layer, true);
					tempSprite.zOrder = self.zOrder + 1;
					tempSprite.setOriginMiddle();

					tempSprite.AddTextures(level, "Misc\\OwlClock\\Eye\\", new string[] { "open_strip7", "rotate_strip8", "close_strip12", "openLid_strip8" });
					tempSprite.CreateAnimations(level, 5, true);
					tempSprite.DefineAnimation(1, "closed", -1, 0, 0.12f);
					tempSprite.DefineAnimation(7, "open", 0, 0, 0.1f, 2, null);
					tempSprite.DefineAnimation(8, "rotate", -1, 0, 0.08f);
					tempSprite.DefineAnimation(12, "close", 0, 0, 0.12f, 0, null);
					tempSprite.DefineAnimation(8, "openLid", -1, 3, 0.1f);

					tempSprite.Animator.setAnimation("rotate");
					return tempSprite;
				}
			}

			/// <summary>
			/// Interaction behavior that shares the hit point sprite, so the hero's grab targets
			/// the handle's orbit position.
			/// </summary>
			public class OwlClockHandlePickupChecker : Movements.BaseNPCMovement
			{
				public OwlClockHandlePickupChecker(Level level, TextureSprite self, OwlClockHandle handleMove)
				: base(level, self)
				{
					Tooltip = "grab";
					this.handleMove = handleMove;
				}

				public override void Interact()
				{
					NPCMovements.HeroPullHandleMove newHeroPullMove = new NPCMovements.HeroPullHandleMove(level, level.heroMove, handleMove);
					level.hero.AddAnimator(newHeroPullMove);
					AudioManager.PlaySound("OwlClockHandlePickedUp", "sndHit");

					TextureSprite pickupEffect = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprPickupEffect_67x26_strip7", level.hero.X, level.hero.Y - 32, 0.08f, level.spriteLayer, 0.0f, false, 0, true);
					// The very high zOrder draws the pickup sparkle above the hero and the handle.
					pickupEffect.zOrder = 100000000;
					pickupEffect.setOriginMiddle();

					// Once Grab stores the pull move, OwlClockHandle.Update calls
					// CheckHeroMovement every frame until ReleaseGrab clears it.
					handleMove.Grab(newHeroPullMove);
				}

				public void Disable()
				{
					IsInteractable = false;
				}

				public void Enable()
				{
					IsInteractable = true;
				}

				private OwlClockHandle handleMove;

			}

			/// <summary>
			/// Drives currentAngle in radians between 120° and 420°, giving 300° of travel, and
			/// derives the hit point position, handle rotation, lights, rotary spin and completion
			/// from it.
			/// </summary>
			public class OwlClockHandle : BaseEnemyMovement
			{
				public OwlClockHandlePickupChecker pickupChecker
				{
					get;
					private set;
				}


				public OwlClockHandle(Level level, TextureSprite self, OwlClock masterClock, TextureSprite sprHandle)
				: base(level, self)
				{
					this.sprHandle = sprHandle;
					health = 1;
					// The hit point is never seen; only its collision box and position matter.
					self.Alpha = 0;
					currentAngle = GamedevUtility.Utility.ToRadians(120);
					self.SetCollisionDefinition(-16, -16, 32, 32);
					// The clock center that the hit point orbits. The constructor places it 180
					// out, but the first Update moves it to radius 150.
					origPos = self.Pos;
					self.SetPosition(origPos + GamedevUtility.Geometry.ToVector(180, currentAngle));
					clock = masterClock;
					knockBackAmount = 0.1f;
					minAngle = GamedevUtility.Utility.ToRadians(120);
					maxAngle = GamedevUtility.Utility.ToRadians(420);
					self.spriteID = masterClock.self.spriteID + "HitPoint";

					pickupChecker = new OwlClockHandlePickupChecker(level, self, this);
					self.AddAnimator(pickupChecker);

					// The ticker lives on its own hidden sprite and stays inactive until the
					// post-completion rotary spin starts.
					TextureSprite tickerSprite = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, level.spriteLayer, true);
					tickerSprite.Visible = false;
					tickerMove = new OwlClockTicker(level, tickerSprite);
					tickerMove.AddTo(tickerSprite);
					tickerMove.active = false;
				}

				public void SetMinimumHandleLightRadius(int radius)
				{
					minLightRadius = radius;
				}

				/// <summary>
				/// Raises the handle above the hero while held; ReleaseGrab restores -1000.
				/// </summary>
				public void Grab(NPCMovements.HeroPullHandleMove heroPullHandleMove)
				{
					heroPullMove = heroPullHandleMove;
					sprHandle.zOrder = level.hero.zOrder + 1;
				}

				/// <summary>
				/// Does nothing when no grab is held.
				/// </summary>
				public void ReleaseGrab()
				{
					if(heroPullMove != null)
					{
						sprHandle.zOrder = -1000;
						heroPullMove.RestoreHeroControl();
						heroPullMove = null;
					}
				}

				public float GetCurrentAngle()
				{
					return currentAngle;
				}

				/// <summary>
				/// A turn is accepted only while the handle glows, the goal is not reached and the
				/// handle is not already moving forward (angleSpeed &lt;= 0). Any other spin or
				/// Geddy hit only shakes the handle.
				/// </summary>
				public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
				{
					TextureSprite sprHandle = clock.handle;
					LightWithTargetedRadius handleLight = clock.handleLight;
					bool isHandleGlowing = sprHandle.Animator.IsAnimationPlaying("glow");
					BulletMovements.BulletType bulletType = bullet.bulletType;

					if(isHandleGlowing && !reachedGoal && angleSpeed <= 0)
					{
						if(bulletType == BulletMovements.BulletType.HeroSpinAttack || bulletType == BulletMovements.BulletType.GeddyBullet)
						{
							AudioManager.PlaySound("OwlClockHandleSpun", "sndHit");

							// In the spin branch this is the fraction of travel done, used as a
							// pitch; at 270° it is (270-120)/300 = 0.5.
							float lightRadAngle;
							if(bulletType == BulletMovements.BulletType.GeddyBullet)
							{
								// Geddy shots give 1.25° per frame; a hero spin attack gives 3°.
								angleSpeed = 1.25f;
								AudioManager.PlaySoundPitched("OwlClockHandleSpunHit", "chaintimer01", GamedevUtility.Utility.Randomize(0.25f));
							}
							else
							{
								lightRadAngle = (currentAngle - minAngle) / (maxAngle - minAngle);
								AudioManager.PlaySound("OwlClockHandleSpun2", "guardianPullAway");
								AudioManager.PlaySoundPitched("OwlClockHandleSpun3", "shieldBreak1", lightRadAngle);
								angleSpeed = 3.0f;
								level.cam.SetWildShake(16, 0.5f, 3);
							}

							SetShakeAmount(3.0f, 3.0f, true);
							sprHandle.Animator.setAnimation("hit");

							// The light flashes larger the further the handle has turned: 120°
							// gives 64, 240° gives 64+120/2.5 = 112, and from 360° on it is
							// clamped to 160. It then eases down to minLightRadius.
							float radius = 64.0f + (GamedevUtility.Geometry.ToDegrees(currentAngle) - GamedevUtility.Geometry.ToDegrees(minAngle)) / 2.5f;
							radius = GamedevUtility.Utility.Clamp(radius, 64, 160);
							handleLight.SetRadius(radius);
							handleLight.SetTargetRadius(minLightRadius);

							CreateHitSteamEffect(sprHandle.X, sprHandle.Y);
							// This is the per-frame step that Update uses to bring angleSpeed back
							// toward -0.25 while the handle glows.
							angleAccel = 0.15f;

							bulletCollision = BulletCollisionType.Destroy;
						}
					}
					else
					{
						if(bullet != null)
						{
							if(bulletType == BulletMovements.BulletType.HeroSpinAttack || bulletType == BulletMovements.BulletType.GeddyBullet)
							{
								// Shake, steam and sound fire only when the handle is not already
								// shaking, so rapid hits don't stack.
								if(GamedevUtility.Utility.Abs(shakeX) <= 0.0f)
								{
									SetShakeAmount(3.0f, 3.0f, true);
									CreateHitSteamEffect(sprHandle.X, sprHandle.Y);
									ShakerMovement rotaryMove = clock.rotary.GetAnimator<ShakerMovement>();
									rotaryMove.SetShakeAmount(2.0f, 2.0f, true);
									AudioManager.PlaySound("OwlClockHandleShake", "hitWall1");
								}
								bulletCollision = BulletCollisionType.Destroy;
							}
						}
					}
					// The base bullet handling runs on every path after the bulletCollision
					// choice.
					base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
				}


				/// <summary>
				/// Called each frame while grabbed. A positive pull turns a glowing handle at 1.5 ×
				/// pull degrees per frame, with a gentler 0.05 decay than bullet hits. Otherwise
				/// the pull only knocks against the clock.
				/// </summary>
				private void CheckHeroMovement()
				{
					level.hero.Offset = Microsoft.Xna.Framework.Vector2.Zero;

					self.zOrder = level.hero.zOrder + 1;

					TextureSprite sprHandle = clock.handle;
					LightWithTargetedRadius handleLight = clock.handleLight;
					bool isHandleGlowing = sprHandle.Animator.IsAnimationPlaying("glow");

					float pull = heroPullMove.GetPull();
					if(pull > 0)
					{
						if(isHandleGlowing && !reachedGoal)
						{
							AudioManager.PlaySound("OwlboyClockHandlePull", "sndHit");
							AudioManager.PlaySound("OwlboyClockHandlePull2", "guardianPullAway");
							float lightRadAngle = (currentAngle - minAngle) / (maxAngle - minAngle);
							AudioManager.PlaySoundPitched("OwlboyClockHandlePull3", "shieldBreak1", lightRadAngle);

							angleSpeed = 1.5f * pull;
							angleAccel = 0.05f;
							SetShakeAmount(3.0f, 3.0f, true);
							sprHandle.Animator.setAnimation("hit");
							level.cam.SetShakeAmount(3.0f, 0.250f);

							float radius = 64.0f + (GamedevUtility.Geometry.ToDegrees(currentAngle) - GamedevUtility.Geometry.ToDegrees(minAngle)) / 2.5f;
							radius = GamedevUtility.Utility.Clamp(radius, 64, 160);
							handleLight.SetRadius(radius);
							handleLight.SetTargetRadius(minLightRadius);

							CreateHitSteamEffect(sprHandle.X, sprHandle.Y);
						}
						else
						{
							SetShakeAmount(3.0f, 3.0f, true);
							CreateHitSteamEffect(sprHandle.X, sprHandle.Y);
							ShakerMovement rotaryMove = clock.rotary.GetAnimator<ShakerMovement>();
							rotaryMove.SetShakeAmount(2.0f, 2.0f, true);
							AudioManager.PlaySound("OwlClockHandleReachedWall", "hitWall1");
						}
					}
				}


				/// <summary>
				/// Before the goal, this moves the angle. After the goal and until Overclocked is
				/// called, it spins the rotary and blinks the lights. In every state it re-places
				/// the hit point and handle.
				/// </summary>
				public override void Update(Sprite parent)
				{
					TextureSprite sprHandle = clock.handle;
					LightWithTargetedRadius handleLight = clock.handleLight;
					TextureSprite sprEyeLidL = clock.eyeLidL;
					TextureSprite sprEyeLidR = clock.eyeLidR;
					LightWithTargetedRadius eyeLightL = clock.eyeLightL;
					LightWithTargetedRadius eyeLightR = clock.eyeLightR;
					TextureSprite rotarySprite = clock.rotary;

					if(!reachedGoal)
					{
						if(heroPullMove != null)
						{
							CheckHeroMovement();
						}
						else
						{
							self.zOrder = level.hero.zOrder - 1;
						}

						// If either lid animation has reached frame 12, the handle goes idle and
						// its light fades to 0.
						if(sprEyeLidL.Animator.CurrentFrame < 12 && sprEyeLidR.Animator.CurrentFrame < 12)
						{
							sprHandle.Animator.setAnimation("glow");
							handleLight.SetTargetRadius(minLightRadius, 3);
						}
						else
						{
							sprHandle.Animator.setAnimation(0);
							handleLight.SetTargetRadius(0, 5);
						}

						if(currentAngle > minAngle)
						{
							// When idle, the speed drops 0.05 per frame toward -5, a fast spring
							// back. When glowing, it drops by angleAccel toward -0.25. From a spin
							// hit (3, step 0.15) the handle gains about 28.5° before it starts
							// creeping back.
							if(sprHandle.Animator.CurrentAnimation == 0)
							{
								angleSpeed = GamedevUtility.Utility.StepTowards(angleSpeed, 0.05f, -5);
							}
							else
							{
								angleSpeed = GamedevUtility.Utility.StepTowards(angleSpeed, angleAccel, -0.25f);
							}
							// Progress in radians halved and used as degrees, running backward: at
							// 240° the progress is about 2.09, giving about -1.05° per frame.
							rotarySpeed = -((currentAngle - minAngle) / 2.0f);

							if(angleSpeed < 0)
							{
								// While unwinding, the camera's vertical offset flips between +1
								// and -1 every third tick.
								if(level.ticks % 3 == 0)
								{
									shakeOffset *= -1;
									level.cam.offsetY = shakeOffset;
								}

								if(!AudioManager.isSoundPlaying("earthquake"))
								{
									AudioManager.PlaySound("OwlClockHandleQuake", "earthquake");
								}
							}
						}

						currentAngle += GamedevUtility.Utility.ToRadians(angleSpeed);
						currentAngle = GamedevUtility.Utility.Clamp(currentAngle, minAngle, maxAngle);

						// Requiring a nonzero rotarySpeed makes this return impact fire once;
						// zeroing it below stops a repeat until the handle leaves the minimum
						// again.
						if(currentAngle <= minAngle && rotarySpeed != 0)
						{
							level.cam.offsetY = 0;
							if(sprHandle.Animator.CurrentAnimation == 0)
							{
								level.cam.SetShakeAmount(5.0f, 0.300f);
							}
							else
							{
								level.cam.SetShakeAmount(3.0f, 0.250f);
							}
							SetShakeAmount(3.0f, 3.0f, true);
							CreateHitSteamEffect(self.X, self.Y, 0, 360, 5);
							CreateHitSteamEffect(sprHandle.X, sprHandle.Y, 0, 360, 5);
							AudioManager.PlaySound("OwlClockHandleBackToStart", "sndExplosionSmall");
							AudioManager.PlaySound("OwlClockHandleBackToStart2", "ring_miss");
							AudioManager.stopSound("rotateGear");
							AudioManager.stopSound("earthquake");
							rotarySpeed = 0;
						}

						// The completion step holds the rotary still for 280 frames before the
						// post-goal branch spins it.
						if(currentAngle >= maxAngle)
						{
							level.cam.offsetY = 0;
							level.cam.SetShakeAmount(5.0f, 0.300f);
							AudioManager.PlaySound("OwlClockHandleComplete", "sndExplodeBig");
							AudioManager.stopSound("rotateGear");
							AudioManager.stopSound("earthquake");
							SetCompleted();
							rotarySpeed = 0;
							rotaryTimer = 280;
							StartEvent(clock.eventName);
						}

						rotarySprite.angle += GamedevUtility.Utility.ToRadians(rotarySpeed);
					}
					else if(!overclocked)
					{
						if(rotaryTimer > 0)
						{
							rotaryTimer--;
						}
						else
						{
							// SetCompleted already sets rotarySpeed to the target, so this
							// stepping only matters after SetTargetRotarySpeed changes the target
							// or rate.
							rotarySpeed = GamedevUtility.Utility.StepTowards(rotarySpeed, rotarySpeedPerStep, targetRotarySpeed);

							if(rotarySpeed > 0.75f)
							{
								// Faster spin gives smaller, flickering eye light: at speed 2 the
								// target is 98 minus a random amount up to 32.
								float lightRadAngle = (128 - GamedevUtility.Utility.Randomize(32)) - (rotarySpeed * 15);
								eyeLightL.SetTargetRadius(lightRadAngle, 3);
								eyeLightR.SetTargetRadius(lightRadAngle, 3);
							}

							tickerMove.active = true;
							rotarySprite.angle += GamedevUtility.Utility.ToRadians(rotarySpeed);
						}

						if(blinkyLights)
						{
							blinkTimer--;
							if(blinkTimer <= 0)
							{
								// Each expiry toggles one randomly chosen eye light and waits 1 +
								// Randomize(2) frames for the next.
								blinkTimer = 1 + GamedevUtility.Utility.Randomize(2);
								int side = GamedevUtility.Utility.Randomize(2);
								if(side == 0)
								{
									if(clock.eyeLightL.Activated)
									{
										clock.eyeLightL.Deactivate();
									}
									else
									{
										clock.eyeLightL.Activate();
									}
								} 
								else
								{
									if(clock.eyeLightR.Activated)
									{
										clock.eyeLightR.Deactivate();
									}
									else
									{
										clock.eyeLightR.Activate();
									}
								}
							}
						}
					}

					// Puts the hit point on a radius-150 circle around origPos. The handle, drawn
					// pointing down its strip, is turned by the direction to the hit point minus
					// 90°, and it copies the hit point's shake offset.
					self.SetPosition(origPos + GamedevUtility.Geometry.ToVector(150, currentAngle));
					handleLight.self.SetPosition(self.Pos);
					sprHandle.angle = GamedevUtility.Geometry.PointDirection(origPos, self.Pos) - GamedevUtility.Utility.ToRadians(90);
					sprHandle.Offset = self.Offset;

					base.Update(parent);
				}

				/// <summary>
				/// Used both when Update reaches the maximum and by OwlClock.LoadAdditionalContent
				/// for saved progress. It destroys both lid sprites, snaps the angle to the maximum
				/// and opens the eyes.
				/// </summary>
				public void SetCompleted()
				{
					ReleaseGrab();

					reachedGoal = true;
					angleSpeed = 0;
					currentAngle = maxAngle;
					rotarySpeed = targetRotarySpeed;

					TextureSprite sprHandle = clock.handle;
					LightWithTargetedRadius handleLight = clock.handleLight;
					TextureSprite eyeSpriteL = clock.eyeL;
					TextureSprite eyeSpriteR = clock.eyeR;
					TextureSprite eyeLidSprL = clock.eyeLidL;
					TextureSprite eyeLidSprR = clock.eyeLidR;
					LightWithTargetedRadius eyeLightL = clock.eyeLightL;
					LightWithTargetedRadius eyeLightR = clock.eyeLightR;

					eyeLidSprL.destroy();
					eyeLidSprR.destroy();

					eyeSpriteL.Animator.setAnimation("open", true, 2);
					eyeSpriteL.Animator.setAnimationDetails(1, 7, 0, 0, 0.12f, 2, "", 0, null);
					eyeSpriteR.Animator.setAnimation("open", true, 2);
					eyeSpriteR.Animator.setAnimationDetails(1, 7, 0, 0, 0.12f, 2, "", 0, null);

					eyeLightL.SetRadius(256);
					eyeLightR.SetRadius(256);
					eyeLightL.SetTargetRadius(128);
					eyeLightR.SetTargetRadius(128);

					InvulnerableToPunch = true;

					sprHandle.Animator.setAnimation(0);
					handleLight.SetTargetRadius(0.0f, 5);

					// Destroys each torch that the clock was given; either may be "null".
					if(clock.torch1 != null)
					{
						clock.torch1.self.destroy();
					}
					if(clock.torch2 != null)
					{
						clock.torch2.self.destroy();
					}
				}

				/// <summary>
				/// Stops the whole post-goal branch of Update, so the rotary stops turning and
				/// blinking ends, while positioning continues.
				/// </summary>
				public void Overclocked()
				{
					overclocked = true;
					clock.eyeLightL.Deactivate();
					clock.eyeLightR.Deactivate();
					AudioManager.PlaySound("OwlClockHandleOverclock", "sndExplodeBig");
				}

				public void SetTargetRotarySpeed(float targetSpeed, float speedPerStep)
				{
					targetRotarySpeed = targetSpeed;
					rotarySpeedPerStep = speedPerStep;
				}

				/// <summary>
				/// Delays the post-goal rotary spin by the given number of frames, with a shake and
				/// steam burst around the rotary.
				/// </summary>
				public void SetRotatryTimer(int newRotaryTimer)
				{
					rotaryTimer = newRotaryTimer;

					ShakerMovement shakeRotary = clock.rotary.GetAnimator<ShakerMovement>();
					shakeRotary.SetShakeAmount(3, 3, true);
					AudioManager.PlaySound("OwlClockHandleSetRotaryTimer", "guardianPullAway");

					SetShakeAmount(3, 3, true);
					level.cam.SetShakeAmount(3.0f, 0.250f);

					TextureSprite sprRotary = clock.rotary;
					CreateHitSteamEffect(sprRotary.X, sprRotary.Y, 0, 360, 12, 116);
					CreateSmokeEffect(sprRotary.X, sprRotary.Y, 50, 116);
				}

				/// <summary>
				/// The first blink toggle comes after 5 frames.
				/// </summary>
				public void StartBlinkingLights()
				{
					blinkyLights = true;
					blinkTimer = 5;
				}


				/// <summary>
				/// In radians, clamped to [minAngle, maxAngle].
				/// </summary>
				private float currentAngle;
				/// <summary>
				/// Degrees added to currentAngle each frame; a negative value means it is
				/// unwinding.
				/// </summary>
				private float angleSpeed;
				/// <summary>
				/// Degrees per frame added to the rotary's angle.
				/// </summary>
				private float rotarySpeed;
				/// <summary>
				/// Sign toggled every third tick to jitter the camera by ±1.
				/// </summary>
				private float shakeOffset = 1.0f;

				private OwlClock clock;

				private Microsoft.Xna.Framework.Vector2 origPos;
				private readonly float minAngle;
				private readonly float maxAngle;

				private float targetRotarySpeed = 0.5f;
				private float rotarySpeedPerStep = 0.002f;

				public bool reachedGoal;
				private bool overclocked = false;
				private float minLightRadius = 32;
				private float angleAccel = 0.15f;
				private int rotaryTimer = 0;

				private bool blinkyLights = false;
				private int blinkTimer = 0;

				private NPCMovements.HeroPullHandleMove heroPullMove;

				private TextureSprite sprHandle;

				private OwlClockTicker tickerMove;
			}

			/// <summary>
			/// Keeps updating off screen so the loop can fade. Volume starts at -96 and rises by 1
			/// per frame while the sprite is in view; out of view it falls by 1 down to -96 and
			/// stops once it reaches -90.
			/// </summary>
			public class OwlClockTicker : SpriteAnimator
			{
				public OwlClockTicker(Level level, TextureSprite self)
				: base(level, self)
				{
					self.UpdateOffscreen = true;
					gearSound = new GameCue("owlClockTickLoop");
					gearSound.SetVolume(-96);
				}

				public override void Update(Sprite parent)
				{
					if(!active)
					{
						if(gearSound.IsPlaying())
						{
							gearSound.Stop();
						}
						return;
					}

					if(self.IsInsideView(level))
					{
						if(!gearSound.IsPlaying())
						{
							gearSound.Play();
						}
						gearSound.IncreaseVolume(1);
					}
					else
					{
						if(gearSound.IsPlaying())
						{
							gearSound.DecreaseVolume(1, -96);
							if(gearSound.GetVolume() <= -90)
							{
								gearSound.Stop();
							}
						}
					}
					
					base.Update(parent);
				}

				private GameCue gearSound;
			}
		}
	}
}
