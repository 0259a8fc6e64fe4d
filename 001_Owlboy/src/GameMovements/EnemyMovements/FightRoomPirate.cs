/*
 * Runs a pirate that the player fights in a closed room, built on PirateMinionMovement. Two state
 * machines share the object. The cutscene state, set by name through SetCutsceneState, decides
 * whether Update idles, fires a scripted shot, hands over to the base logic or runs UpdateFight.
 * Inside the fight, the battle move cycles: a dash to a side, three sweeping volleys, a dash to
 * the centre, five volleys, a pause, one volley aimed at the hero, then a random dash. Each
 * property setter does the entry work for its state, so code that changes a state relies on the
 * setter to reset counters and animations.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class FightRoomPirate : PirateMinionMovement
	{
		private enum BattleMove
		{
			Idle,
			DashToLeft,
			ShootFromSide,
			DashToRight,
			DashToCenter,
			ShootFromCenter,
			Wait,
			AimForOtus,
		}

		private enum CutsceneState
		{
			WaitingForCutscene,
			ShootingForCutscene,
			NotInCutscene,
			Fighting,
			ReloadForCutscene
		}

		/// <summary>
		/// Dash end points taken from the sprite's defined rectangles: [0] is the DashToLeft target
		/// and [1] the DashToRight target.
		/// </summary>
		private readonly Vector2[] targets;
		private Vector2 target;

		private Vector2 start;
		private Vector2 pos;

		private GamedevUtility.Rad startFiringAngle;
		private GamedevUtility.Rad targetFiringAngle;
		private GamedevUtility.Rad currentAngle;
		private float ratio;
		/// <summary>
		/// Scales dash and aim speeds; it only grows during the fight.
		/// </summary>
		private float difficultyFactor = 1.0f;

		private float aimFactor;

		private int shootDelay;
		private int consecutiveShotCount;
		/// <summary>
		/// Decides whether each volley's target angle steps by +45 or -45 degrees.
		/// </summary>
		private bool isShootingClockwise;

		/// <summary>
		/// Updates left before the fight hands back to the cutscene; 0 means no limit.
		/// </summary>
		private int fightDuration;

		private BattleMove _mBattleMove;

		/// <summary>
		/// Every assignment reloads pos from the sprite and clears the shot count and dash ratio
		/// before the per-move setup, even when the move is unchanged.
		/// </summary>
		private BattleMove CurrentBattleMove
		{
			get => _mBattleMove;
			set
			{
				_mBattleMove = value;
				pos = self.Pos;
				consecutiveShotCount = 0;
				ratio = 0.0f;
				switch (_mBattleMove)
				{
					case BattleMove.DashToLeft:
					{
						start = pos;
						ratio = 0.0f;
						target = targets[0];
						AudioManager.PlaySoundPitched("FightRoomPirateDash", "sndDashAttack",0.5f, 20);

						anims.setAnimation("slide", false, 0);
						anims.active = false;
						sprArm.Visible = false;
						self.IsFlipped = false;
						break;
					}
					case BattleMove.DashToRight:
					{
						start = pos;
						ratio = 0.0f;
						target = targets[1];			
						AudioManager.PlaySoundPitched("FightRoomPirateDash", "sndDashAttack",0.5f, 20);

						anims.setAnimation("slide", false, 0);
						anims.active = false;
						sprArm.Visible = false;
						self.IsFlipped = true;
					    break;
					}
					case BattleMove.ShootFromSide:
					{
						anims.active = true;
						// Left of centre the sweep steps by +45 degrees and the body is flipped.
						isShootingClockwise = pos.X < MiddleX();
						// The first volley fires at -90 degrees. From the left side the volleys go
						// at -90, -45 and 0 before the dash to the centre.
						targetFiringAngle = Rad.FromDeg(-90);
						currentAngle = targetFiringAngle;
						aimFactor = 0.0f;
						self.IsFlipped = isShootingClockwise;
						SetArmAngle(currentAngle);

						// The first 30 updates are a pause before aiming starts.
						shootDelay = 30;
						SetShakeAmount(2.0f, 0.0f);
						break;
					}
					case BattleMove.DashToCenter:
					{
                        start = pos;
                        target = new Vector2(MiddleX(), pos.Y);
                        anims.setAnimationSpeed(1, 0.09f);
                        // Face the centre: flipped when the middle lies to the right.
                        self.IsFlipped = MiddleX() > pos.X;
                        anims.setAnimation("slide", false, 0);
                        anims.active = false;
                        sprArm.Visible = false;
                        AudioManager.PlaySoundPitched("FightRoomPirateDash", "sndDashAttack",0.5f, 20);
						break;
					}
					case BattleMove.ShootFromCenter:
					{
						sprArm.Visible = true;
						anims.PlayAnimation(9);
                        // Arriving from the left leaves the body flipped, so isShootingClockwise
                        // is false: aiming starts at 0 and steps down by 45 degrees. From the
                        // right it starts at 180 and steps up.
                        isShootingClockwise = !self.IsFlipped;
                        currentAngle = Rad.FromDeg(isShootingClockwise ? 180.0f : 0.0f);
                        targetFiringAngle = currentAngle;
                        armShake.SetShakeAmount(3f, 3f);
                        SetShakeAmount(2.0f, 0.0f);
                        SetArmAngle(currentAngle);
                        shootDelay = 30;
                        consecutiveShotCount = 0;
						AudioManager.PlaySoundPitched("FightRoomPirateShootFromCenter", "pirateGunCock",0.75f);
						break;
					}
					case BattleMove.Wait:
					{
						sprArm.Visible = false;
						RestoreAnimation();
						break;
					}	
					case BattleMove.AimForOtus:
					{
						sprArm.Visible = true;
						anims.PlayAnimation(9);
						break;
					}
				}
			}
		}

		private CutsceneState _mCutsceneState;

		private CutsceneState CurrentCutsceneState
		{
			get => _mCutsceneState;
			set
			{
				_mCutsceneState = value;
				switch (_mCutsceneState)
				{
				case CutsceneState.WaitingForCutscene:
				{
                    RestoreAnimation();
                    sprArm.Visible = false;
                    // Lowers the sprite one unit at a time until the gravity helper reports ground
                    // under it, so it stands on the floor while waiting.
                    while (!gravity.CheckBottom(null))
                    {
                        self.Y += 1;
                    }
					break;
				}
				case CutsceneState.ReloadForCutscene:
				{
                    anims.setAnimation(2);
                    sprArm.Visible = true;
					sprArm.angle = Rad.Pi;
					sprArm.flipped = SpriteEffects.FlipHorizontally;
					AudioManager.PlaySoundPitched("FightRoomPirateReloadForCutscene", "pirateGunCock",0.75f);
					armShake.SetShakeAmount(3f,3f);
					break;
				}
				case CutsceneState.ShootingForCutscene:
				{
					anims.PlayAnimation(9);
                    sprArm.Visible = true;
					sprArm.angle = Rad.Pi;
					// Two updates pass before StartShooting; Update counts them down.
					shootTimer = 2;
                    break;
				}
				case CutsceneState.Fighting:
				{
                    // The fight always opens with a dash to the right-hand point.
                    CurrentBattleMove = BattleMove.DashToRight;
                    break;
				}
				case CutsceneState.NotInCutscene:
				{
					break;
				}

				}
			}
		}

		public void StopFightDuration()
		{
			fightDuration = 0;
		}

		public bool EnoughFighting()
		{ return false;
		}
		
		public FightRoomPirate(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{ 
			canBeWebbed = false;
			canMeleeHero = false;
			
			// Ignores the first two defined rectangles and turns each remaining one into a point.
			targets = self.definedRectangles.Skip(2).Select(Parse.ToVector2).ToArray();
			pos = self.Pos;

			CurrentBattleMove = BattleMove.Idle;
			
			fightDuration = 1800;
			// When this flag is 1 the fight has no time limit, because UpdateFight counts down
			// only while fightDuration is positive.
			if (level.Flags["DungeonPirate/PirateIntro/start"] == 1)
			{
				fightDuration = 0;
			}

			// Registers the closing event so UpdateFight can start it when time runs out.
			AddEvent(@"DungeonPirate\PirateIntro\end");			
		}
		
		/// <summary>
		/// These empty overrides stop the base class's spotting and chase responses from running
		/// here.
		/// </summary>
		public override void Spot(Vector2 spotPos, SpriteAnimator movement) {}
		
		public override void StartChasing() { }

		public void SetCutsceneState(string state)
		{
			// Enum.Parse matches the member name case-sensitively and throws ArgumentException for
			// an unknown name.
			CurrentCutsceneState = (CutsceneState) Enum.Parse(typeof(CutsceneState), state);
				
		}
		public override void Update(Sprite parent)
		{
			// The drawn size is reset to the sprite's size every update. The dashes then change it
			// for that update only, which gives their squash effect.
			self.SetDestinationRectWidth(self.Width);
			self.SetDestinationRectHeight(self.Height);
			// While stunned, nothing else runs. When stun animation 13 ends, the pirate switches
			// to the centre shooting move wherever it stands.
			if (State == Move.Stunned)
			{
				if(anims.CheckAnimationFinished(13))
				{
					State = Move.Patrolling;
					CurrentBattleMove = BattleMove.ShootFromCenter;
					stunned = false;
				}
				return;
			}

			switch (CurrentCutsceneState)
			{
				case CutsceneState.WaitingForCutscene:
				{
					if (!level.CutsceneIsPlaying)
					{
						RestoreAnimation();
					}
					break;
				}
				case CutsceneState.ShootingForCutscene:
				{
					if (shootTimer > 0)
					{
						shootTimer--;
						if (shootTimer <= 0)
						{
							StartShooting();
						}
					}
					// The scripted shot fires once, on arm frame 2, along 0 degrees.
					if (sprArm.Animator.CurrentFrame == 2 && !bulletHasBeenShot)
					{
						AudioManager.PlaySoundPitched("FightRoomPirateCreateBullet", "pirateGunShoot",0.25f + Utility.Randomize(0.25f), 5);
	                    level.cam.SetWildShake(6, 0.5f, 3);
						bulletHasBeenShot = true;
						CreateBullet(Rad.FromDeg(0));
					}
					// Once the arm animation wraps back to frame 0 after the shot, the animator
					// stops and the arm aims ahead.
					if (bulletHasBeenShot && sprArm.Animator.CurrentFrame == 0)
	                {
	                    sprArm.Animator.active = false;
		                AimStraightAhead();
	                }
	                
	                break;
				}
				case CutsceneState.NotInCutscene:
				{
					base.Update(parent);
					break;
				}
				case CutsceneState.Fighting:
				{
					UpdateFight();
					break;
				}
			}
			
			// Read again after the state logic, so the arm is placed at the position just set.
			pos = self.Pos;
			PlaceArm();
			UpdateShake(self);
			UpdateFlashEffect();
		}

		private void UpdateFight()
		{
			// Starting from 1.0 this reaches 1.5 after 5000 fight updates, making dashes and
			// aiming up to half again as fast.
			difficultyFactor = Utility.StepTowards(difficultyFactor, 0.0001f,1.5f);
			if (fightDuration > 0)
			{
				fightDuration--;
				// Ends the fight once: back to waiting, then the closing event.
				if (fightDuration <= 0)
				{
					RestoreAnimation();
					CurrentCutsceneState = CutsceneState.WaitingForCutscene;
					StartEvent(@"DungeonPirate\PirateIntro\end");
				}
			}
			switch (CurrentBattleMove)
			{
				case BattleMove.DashToLeft:
					MoveToSidePoint();
					break;
				case BattleMove.DashToRight:
					MoveToSidePoint();
				    break;
			    case BattleMove.DashToCenter:
			    {
			        // At a factor of 1 the dash ends after 25 updates.
			        ratio += 0.04f * difficultyFactor;
			        ratio = Utility.Max(ratio, 1.0f);
			        pos.X = Tween.ByFunction(start.X, target.X,ratio, Tween.EaseOutSine);
			        self.SetPosition(pos);
			        // Squash and stretch: at the start the sprite is drawn 64 wider and 24 shorter
			        // than its source, easing back to normal size as ratio reaches 1.
			        var width = Tween.ByFunction(0, 64,1.0f - ratio, Tween.EaseOutSine);
			        var height = Tween.ByFunction(0, 24,1.0f - ratio, Tween.EaseOutSine);
			        var w = (int)(self.TexRenderer.SourceRect.Width + width);
			        var h = (int)(self.TexRenderer.SourceRect.Height - height);
			        self.SetDestinationRectWidth(w);
			        self.SetDestinationRectHeight(h);
			        if (ratio >= 1.0f)
			        {
			            CurrentBattleMove = BattleMove.ShootFromCenter;
				        anims.setAnimation(2);
			        }
			        break;
			    }
				case BattleMove.ShootFromSide:
				{
					if (anims.CheckAnimationFinished("slide"))
					{
						anims.setAnimation(2);
						sprArm.Visible = true;
						AudioManager.PlaySoundPitched("FightRoomPirateReload", "pirateGunCock",0.75f);
						armShake.SetShakeAmount(3f, 3f);
					}
					// shootDelay keeps falling below 0, so after the first pause each new volley
					// starts aiming straight away.
					shootDelay--;
					if (shootDelay <= 0 && aimFactor < 1.0f)
					{
						// At a factor of 1, 29 steps of 0.035 bring aimFactor to 1, which fires a
						// volley.
						aimFactor = Utility.StepTowards(aimFactor, 0.035f * difficultyFactor,1.0f);
						currentAngle = Tween.ByFunction(currentAngle, targetFiringAngle, aimFactor, Tween.EaseOutSine);
						SetArmAngle(currentAngle);

						if (aimFactor >= 1.0f)
						{
							aimFactor = 0.0f;
							armShake.SetShakeAmount(3f, 3f);
							FireBullets();
							consecutiveShotCount++;
							// The third volley ends the side attack.
							if (consecutiveShotCount > 2)
							{
								CurrentBattleMove = BattleMove.DashToCenter;
							}
							else
							{
								if (isShootingClockwise)
								{
									targetFiringAngle += Rad.FromDeg(45);
								}
								else
								{
									targetFiringAngle -= Rad.FromDeg(45);
								}
							}
						}
					}
					break;
				}
				case BattleMove.ShootFromCenter:
				{
					if (anims.CheckAnimationFinished("slide"))
					{
						anims.setAnimation(2);
						sprArm.Visible = true;
						AudioManager.PlaySoundPitched("FightRoomPirateReload", "pirateGunCock",0.75f);
						armShake.SetShakeAmount(3f, 3f);
					}
					shootDelay--;
					if (shootDelay <= 0 && aimFactor < 1.0f)
					{
						aimFactor = Utility.StepTowards(aimFactor, 0.035f * difficultyFactor,1.0f);
						currentAngle = Tween.ByFunction(currentAngle, targetFiringAngle, aimFactor, Tween.EaseOutSine);
	                    var distance = Geometry.AngleDistance((float)currentAngle, 0.0f);
						// Faces the side the arm points to: flipped while the angle is within 90
						// degrees of 0.
						self.IsFlipped = distance < Geometry.Rad(90);
										
						SetArmAngle(currentAngle);


						if (aimFactor >= 1.0f)
						{
							aimFactor = 0.0f;
							consecutiveShotCount++;
							FireBullets();
							armShake.SetShakeAmount(3f, 3f);
							// After five volleys (from the left: 0, -45, -90, -135, -180) the
							// pirate pauses. shootDelay is set after the setter because the Wait
							// setup leaves it alone.
							if (consecutiveShotCount >= 5)
							{
								CurrentBattleMove = BattleMove.Wait;
								shootDelay = 30;
							}
							else
							{
								if (isShootingClockwise)
								{
									targetFiringAngle += Rad.FromDeg(45);
								}
								else
								{
									targetFiringAngle -= Rad.FromDeg(45);
								}
							}
						}
					}
					break;
				}
				case BattleMove.Wait:
				{
					shootDelay--;
					if (shootDelay <= 0)
					{
						CurrentBattleMove = BattleMove.AimForOtus;
						AudioManager.PlaySound("FightRoomPirateReload", "pirateGunCock"); 
						armShake.SetShakeAmount(3f, 3f);
						shootDelay = 30;
						// Aims once at the hero's centre from the arm; the aim is not updated
						// before the shot.
						Rad angle = Rad.Direction(sprArm.Pos, level.hero.Center.AsVector2());
						var distance = Geometry.AngleDistance((float)angle, 0.0f);
						self.IsFlipped = distance < Geometry.Rad(90);
						SetArmAngle(angle);
					}
				    break;
				}
				case BattleMove.AimForOtus:
				{
					shootDelay--;
					// One volley fires 30 updates after aiming. At -30, 60 updates after entering,
					// a random side dash begins.
					if (shootDelay == 0)
					{
						armShake.SetShakeAmount(3f,3f);
						FireBullets();
					}
					if (shootDelay <= -30)
					{
						consecutiveShotCount = 0;
						CurrentBattleMove = Utility.Randomize(1.0f) > 0.5f ? BattleMove.DashToLeft : BattleMove.DashToRight;
					}
					break;
				}
			}
		}


		private void MoveToSidePoint()
		{
			// Same squash-and-stretch dash as the centre dash, ending in ShootFromSide at the
			// target point.
			ratio += 0.04f * difficultyFactor;
			ratio = Utility.Max(ratio, 1.0f);
			pos.X = Tween.ByFunction(start.X, target.X,ratio, Tween.EaseOutSine);
			self.SetPosition(pos);
			var width = Tween.ByFunction(0, 64,1.0f - ratio, Tween.EaseOutSine);
			var height = Tween.ByFunction(0, 24,1.0f - ratio, Tween.EaseOutSine);
			var w = (int)(self.TexRenderer.SourceRect.Width + width);
			var h = (int)(self.TexRenderer.SourceRect.Height - height);
			self.SetDestinationRectWidth(w);
			self.SetDestinationRectHeight(h);
			if (ratio >= 1.0f)
			{
				CurrentBattleMove = BattleMove.ShootFromSide;
			}
		}

		private int MiddleX()
		{
			var left = (int)targets[0].X;
			var right = (int)targets[1].X;
			// Integer midpoint, e.g. 100 and 301 give 100 + 100 = 200.
			return left + (right - left) /2;
		}

		protected override void FireBullets()
		{
			level.cam.SetWildShake(6, 0.5f, 3);
			AudioManager.PlaySoundPitched("FightRoomPirateFireBullets","pirateGunShoot",0.25f + Utility.Randomize(0.25f), 5);
			
			// A spread of three bullets, 10 degrees apart.
			CreateBullet(Rad.FromDeg(-10));
			CreateBullet(Rad.FromDeg(0));
			CreateBullet(Rad.FromDeg(10));
		}

		protected override int GetShootDelay()
		{
			// Shares consecutiveShotCount with the battle moves. Starting from 0, calls return 30,
			// 30, then 240 with the count reset, and repeat.
			consecutiveShotCount++;
			if (consecutiveShotCount > 2)
			{
				consecutiveShotCount = 0;
				return 240;
			}
			return 30;
		}
		/// <summary>
		/// Left empty, so this check never sends the pirate back to patrolling.
		/// </summary>
		protected override void CheckBackToPatrolling()
		{ }
	}
}
