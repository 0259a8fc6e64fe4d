/*
 * Handles the hero's menu, combat-contact and motion side of the platform movement: it opens the
 * pause and audio popup screens, picks which pause menu variant applies, resolves roll contact
 * with nearby enemies, keeps the throw aim arc in step with input, and starts dives, landings,
 * stops and idle or flight animations. Opening the pause screen is throttled by
 * lastPauseScreenTime compared against level.ticks. The state shared across these methods is
 * flashingDelay, horizontalSpeed and gravity.force. GrappleSpin and the roll bounce set
 * flashingDelay, and the ordinary roll check does nothing while it is above zero.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.PlayerMovements
{
	public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, IGravityCrushable, ISpriteWatcher
	{
		/// <summary>
		/// Passes ignoreCutscene as true, so a running cutscene does not reduce a full menu to the
		/// quit menu; the skip-cutscene and skip-level states can still replace it.
		/// </summary>
		public void OpenGunnerMenu()
		{
			PauseMenuState state = GetPauseMenuState(false, true);
			OpenPauseScreen(state);
		}
		/// <summary>
		/// hitEscape as true makes QuitMenu the starting state before the skip checks run.
		/// </summary>
		public void OpenQuitScreen()
		{
			PauseMenuState state = GetPauseMenuState(true);
			OpenPauseScreen(state);
		}

		public void GrappleSpin()
		{
			animator.setAnimLoops(26, 0);
			SetAnim(25, true);
			// While this stays above zero, the non-cloak branch of CheckForRollableEnemies returns
			// early, so roll contact neither damages enemies nor hurts the hero.
			flashingDelay = 120;
			SetFlashType(FlashType.Gold);
		}

		/// <summary>
		/// Returns null without opening anything unless more than 5 ticks have passed since the
		/// last opening. For example, with lastPauseScreenTime at 100, tick 105 gives a difference
		/// of 5 and returns null, while tick 106 opens the screen. Callers must allow for the null
		/// result.
		/// </summary>
		public PauseScreenController OpenPauseScreen(PauseMenuState state)
		{
			PauseScreenController menu = null;
			if(level.ticks - lastPauseScreenTime > 5)
			{
				LoadHandle pauseScreenHandle = TextureHandler.CreateAssetCache("pauseMenu");
				var pauseScreen = new PopupMenuScreen("Menus//pauseMenu", pauseScreenHandle, true);
				menu = (PauseScreenController)pauseScreen.Controller;
				menu.SetQuitScreenState(state);
				screenManager.AddScreen(pauseScreen, -1);
				lastPauseScreenTime = level.ticks;
			}
			return menu;
		}

		/// <summary>
		/// Later checks override earlier ones, so SkipLevel wins over SkipCutscene, and both win
		/// over the base state.
		/// </summary>
		private PauseMenuState GetPauseMenuState(bool hitEscape, bool ignoreCutscene = false)
		{
			PauseMenuState state = hitEscape ? PauseMenuState.QuitMenu: PauseMenuState.FullMenu;

			if(level.gameEvents.CanSkip(true))
			{
				state = PauseMenuState.SkipCutscene;
			}
			if(GamedevUtility.Utility.IsNotNull(level.SkipLevelEvent))
			{
				state = PauseMenuState.SkipLevel;
			}
			// Only an untouched FullMenu is reduced to QuitMenu; skip states and an
			// escape-initiated QuitMenu pass through unchanged.
			if(state == PauseMenuState.FullMenu && level.CutsceneIsPlaying && !ignoreCutscene)
			{
				state = PauseMenuState.QuitMenu;
			}
			return state;
		}
		

		private void OpenAudioConfigScreen()
		{
			LoadHandle handle = TextureHandler.CreateAssetCache("audioScreenCache");
			GameScreen controlConfigScreen = new DebugPopupScreen("Menus//audioScreen", handle, true);
			screenManager.AddScreen(controlConfigScreen, -1);
		}
		/// <summary>
		/// The base implementation returns the difference unchanged; overriding types can shape
		/// each step.
		/// </summary>
		protected virtual int GetMoveStep(int difference)
		{
			return difference;
		}

		/// <summary>
		/// Sets IsRolling to true only while animation 80 or 81 is current; any other animation
		/// clears it and skips all contact checks.
		/// </summary>
		void CheckForRollableEnemies()
		{
			if(animator.CurrentAnimation != 81 && animator.CurrentAnimation != 80)
			{
				IsRolling = false;
				return;
			}
			IsRolling = true;
			if(SpectreCloakEquipped)
			{
				// With the cloak, every nearby enemy whose rectangle meets the hero's rectangle,
				// inflated by WithInflate(32, 32), takes a spectreRoll hit on each call. The
				// carried sprite is the only one excluded.
				FastClearList<Sprite> closestSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
				foreach(var enemySprite in closestSprites)
				{
					
					bool isCarriedEnemy = false;
					if(carryingSprite != null && enemySprite == carryingSprite)
					{
						isCarriedEnemy = true;
					}

					if(!isCarriedEnemy)
					{
						if(self.collisionRect.WithInflate(32, 32).Intersects(enemySprite.collisionRect))
						{
							var shootOption = enemySprite.TryGetAnimator<IShootable>();
							if(shootOption.HasValue)
							{
								var enemy = shootOption.Value;
								enemy.HurtEnemy(0, "spectreRoll", this);
								// spunEnemies, held on level.heroMove, limits the heroSpin hit to
								// once per enemy for as long as that enemy stays in the list. If
								// heroSpin is refused, heroBullet damage is applied instead.
								if(!level.heroMove.spunEnemies.Contains(enemySprite))
								{

									if(!enemy.HurtEnemy(0, "heroSpin", this))
									{
										enemy.bulletDamage(heroBullet, enemySprite, 0, false);
									}
									level.heroMove.spunEnemies.Add(enemySprite);
								}
							}
						}
					}
				}
			}
			else
			{ 
				if(flashingDelay > 0)
				{
					return;
				}
				FastClearList<Sprite> closestSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
				foreach(Sprite sprite in closestSprites)
				{
					if(sprite.Visible && sprite.CollidesWith(self)) 
					{
						var enemyOption =  sprite.TryGetAnimator<BaseEnemyMovement>();
						if(enemyOption.HasValue)
						{
							var enemy = enemyOption.Value;
							if(enemy != null && !enemy.Shrunk && !enemy.IgnoreCollision)
							{
								// CollidesWith has already passed at this point; enemies that do
								// not collide with the gunner must also intersect the hero's
								// collision rectangle.
								if(enemy.CollideWithGunner || !enemy.CollideWithGunner && self.collisionRect.Intersects(sprite.collisionRect))
								{
									// A successful heroRoll hit bounces the hero away at speed 4,
									// along the angle from the enemy's centre to the hero's
									// centre, split into horizontal speed and gravity force.
									// Setting flashingDelay to 1 makes the next check return
									// early.
									if(enemyOption.Value.HurtEnemy(0, "heroRoll", this))
									{
										float angle = GamedevUtility.Geometry.PointDirection(sprite.CenterPos, self.CenterPos);
										float length = 4.0f;
										Vector2 speeds = GamedevUtility.Geometry.ToVector(length, angle);
										PerformSpinAttack();
										flashingDelay = 1;
										horizontalSpeed = speeds.X;
										gravity.force = speeds.Y;
									}
									else
									{
										// If the roll does not hurt the enemy, the enemy hurts the
										// hero only when no flashing or attack delay is active,
										// and the enemy is invulnerable to punches or no attack
										// animation is running.
										if(flashingDelay == 0 && delayAttack == 0 && (enemy.InvulnerableToPunch|| !attackAnimationActive))
										{
											if(enemy.EnemyDamage > 0)
											{
												// Defence is subtracted from the damage, but at
												// least 1 always gets through; for example,
												// EnemyDamage 3 against currentDefence 5 gives -2,
												// which is raised to 1.
												int damageAmount = enemy.EnemyDamage - currentDefence;
												if(damageAmount < 1)
												{
													damageAmount = 1;
												}

												TextureSprite punchSprite = null;
												// The sprite is handed to HurtPlayer only for
												// enemies flagged KnockOutHero.
												if(enemy.KnockOutHero)
												{
													punchSprite = sprite as TextureSprite;
												}

												HurtPlayer(damageAmount, true, false, true, 60, punchSprite, 30, enemy.fireDamage, enemy.lightningDamage);
												
												enemy.OnHurtHero();

												if(enemy.heroCollisionSoundEffect != "")
												{
													AudioManager.PlaySound("EnemyCollidedWithHero", enemy.heroCollisionSoundEffect);
												}	
											}
											// Runs even when EnemyDamage is 0, so harmless enemies
											// still get their contact reaction.
											enemy.CollisionWithPlayer(self);
										}
									}
									
								}
								
							}	
						}
					}
				}
			}
		}

		private void CheckStartRunEffect()
		{
			// The run-start snow trace needs both the snow step sound and gravity.collision[3];
			// the landing version below checks only the sound.
			if(stepSounds[0] == "sndStepSnow01" && gravity.collision[3])
			{
				CreateSnowTrace();
			}
		}

		private void CheckLandEffect()
		{
			if(stepSounds[0] == "sndStepSnow01")
			{
				CreateSnowTrace();
			}
		}

		/// <summary>
		/// hasShot hides the arc. On gamepad it latches when RT is pressed and is cleared on any
		/// call where LT is not held while carrying the gunner. The mouse path leaves hasShot as it
		/// was.
		/// </summary>
		private void UpdateThrowArc()
		{
			bool hasInput = false;
			bool rtPressed = false;
			if(usingMouse)
			{
				hasInput = input.RightMouse;	
			}
			else 
			{
				if(!IsCarryingGunner())
				{					
					hasInput = input.RightThumbstick.Length() > 0.5f;
				}
				else 
				{
					
					bool ltHeld = input.LT;
					// While carrying the gunner, stick aiming counts only while LT is held, and
					// that same LT state decides whether hasShot survives.
					hasInput = (ltHeld  && input.RightThumbstick.Length() > 0.5f);
					rtPressed = ltHeld;
				}
				if(input.RT)
				{
					hasShot = true;
				}

				if(!rtPressed)
				{
					hasShot = false;
				}
			}

			if(GameInfo.Options.AimArcEnabled && isCarrying && CarryingSprite != null && !level.CutsceneIsPlaying && !hasShot)
			{
				var pickOption = CarryingSprite.TryGetAnimator<PickUpItem>();
				if(pickOption.HasValue)
				{
					var pickUpControl = pickOption.Value;
					sprArcRender.SetPosition(self.Pos);
					throwArc.SetVisible(true);
					
					// Normal aiming draws a ballistic arc from the carried item's centre, using
					// its launch speed, aim angle and its own gravity's pull delay and fall speed
					// cap.
					if(pickUpControl.AimingType == AimType.Normal)
					{
						
						int x = CarryingSprite.CenterX;
						int y = CarryingSprite.CenterY;
						float maxSpeed = pickUpControl.SpeedMax;
						float angle = pickUpControl.AimAngle;
						
						
						Gravity grav = pickUpControl.grav;
			
						float pullDelay = grav.PullDelay;
						float maxFallSpeed = grav.MaxFallSpeed;

						throwArc.Update(x, y, maxSpeed, angle, pullDelay, maxFallSpeed);
					}
					if(pickUpControl.AimingType == AimType.Straight)
					{
						if(!Input.mouseControl && input.RightThumbstick.Length() < 0.5f)
						{
							throwArc.SetVisible(false);
						}
						int x = CarryingSprite.CenterX;
						int y = CarryingSprite.CenterY;
						float angle = pickUpControl.AimAngle;
						// The straight line runs toward the adjusted mouse position, clamped to
						// MaxAimLength; a distance of 300 with a maximum of 200 draws 200.
						float length = Geometry.PointDistance(CarryingSprite.CenterPos, Input.adjustedMousePos);
						length = length.Clamp(0, pickUpControl.MaxAimLength);
						throwArc.UpdateStraight(x, y, length, angle);
					}
					// With the hide option on, the arc disappears whenever there is no aiming
					// input, unless the item forces it to show.
					if(!hasInput && !pickUpControl.ForceAimArc && GameInfo.Options.HideAimArcWhileNotThrowing)
					{
						throwArc.SetVisible(false);
					}

				}
				else 
				{
					var gunnerOption = CarryingSprite.TryGetAnimator<PickUpNPC>();
					if(gunnerOption.HasValue)
					{
						var gunner = gunnerOption.Value;
						sprArcRender.SetPosition(self.Pos);
						throwArc.SetVisible(true);
						throwArc.UpdateGunnerThrowArc(gunner);
						if(!hasInput && GameInfo.Options.HideAimArcWhileNotThrowing)
						{
							throwArc.SetVisible(false);
						}
					}
					
				}
			}
			else 
			{
				// Any failed condition, such as the option being off, nothing carried, a cutscene
				// or a shot already taken, hides the arc.
				throwArc.SetVisible(false);
			}
		}

		private void ResetMomentum()
		{
			momentum = 0;
		}
		private void CheckDive()
		{
			if(!DiveMove.active && level.Unlocks.CanDive && input.BPressed)
			{
				if(animator.AnimationPlaying == "rollGround" || animator.AnimationPlaying == "roll")
				{
					// Frame 0 of the roll cannot be cancelled. After it, control passes to
					// DiveMove: this movement is deactivated, gravity is enabled and horizontal
					// speed is cleared.
					if(animator.CurrentFrame > 0)
					{
						SetAnim("fall");
						active = false;
						DiveMove.active = true;
						DiveMove.SetVelocity();
						gravity.active = true;
						IsFlying = false;
						horizontalSpeed = 0;
					}		
				}				
			}
		}
	
		public void GiveMomentum(float momentum)
		{
			// Replaces any existing momentum rather than adding to it.
			this.momentum = momentum;
		}

		public void ResetTargetGravityForce()
		{
			targetGravityForce = 0;
		}

		/// <summary>
		/// Vertical force is cleared only while flying, so a hero on foot keeps falling after Stop.
		/// </summary>
		public void Stop()
		{
			if(StunMove.active)
			{
				StunMove.RestoreHeroControl();
			}
			var eatOption = self.TryGetAnimator<HeroEatMove>();
			if(eatOption.HasValue)
			{
				eatOption.Value.Stop();
			}
			horizontalSpeed = 0; 
			if(IsFlying)
			{
				gravity.force = 0;
			}
		}

public void PlayIdleAnimation()
{
    // Moods not listed here leave the current animation unchanged.
    switch (this.Mood)
    {
        case Mood.Blank:
        case Mood.Serious:
        case Mood.Stern:
            {
                SetAnim(0);
                animator.CurrentFrame = 2;
                break;
            }
        case Mood.Sad:
            {
                if(wrapInCloak)
                {
                    SetAnim("sitToStand", false, 5);
                }
                else 
                {
                    SetAnim(13, false);
                    animator.CurrentFrame = 1;
                }
               
                break;
            }
        case Mood.Nervous:
            SetAnim(50);
            break;
    }
}

		/// <summary>
		/// A running melee animation is never interrupted. When both Right and Left are held, the
		/// Left branch runs last and its animation is the one that ends up set.
		/// </summary>
		public void DetermineFlightAnim()
		{
			if(animator.AnimationPlaying == "melee")
			{
				return;
			}
			if(input.Right || input.Left)
			{
				if(input.Right)
				{	
					if(isCarrying)
					{
						if (GraphicsInfo.HeroAnimations)
							SetAnim(horizontalSpeed < 0 ? "turnFlyCarry" : "startFlyCarry");
						else
							SetAnim("flyCarry");
					}
					else
					{
						if (GraphicsInfo.HeroAnimations)
							SetAnim(horizontalSpeed < 0 ? "turnFly" : "startFly");
						else
							SetAnim("fly");
					}
					
				}

				if(input.Left)
				{	
					if (GraphicsInfo.HeroAnimations)
					{
						if(isCarrying)
						{
							SetAnim(horizontalSpeed > 0 ? "turnFlyCarry" : "startFlyCarry");
						}
						else 
						{
							SetAnim(horizontalSpeed > 0 ? "turnFly" : "startFly");
						}
					}
					else
					{
						if(isCarrying)
						{
							SetAnim("flyCarry");
						}
						else 
						{
							SetAnim("fly");
						}
					}
				}
			}
			else if (input.Up || IsAirThin && input.A )
			{
				if (GraphicsInfo.HeroAnimations)
					SetAnim(isCarrying ? "startFlyUpCarry" : "startFlyUp");
				else
					SetAnim("fly");
			}
			else if (input.Down)
			{
				if (GraphicsInfo.HeroAnimations)
					SetAnim(isCarrying ? "startDescendCarry" : "startDescend");
				else
					SetAnim("fly");
			}
		}
		public void FakeExitScreen()
		{
			currentScreen.FakeExitScreen();
		}
		
		public void Land()
		{
			SetAnim(5, false);
			IsFlying = false;
			// Resets the pull values to 0.16 and clears vertical force before Drop is called.
			gravity.MaxPull = 0.16f;
			gravity.PullDelay = 0.16f;
			gravity.force = 0;
			gravity.active = true;
			Drop();
		}
		
		public void SetZoomWhenFlying(bool value)
		{
			zoomInWhenFocus = value;
		}
	}
	
}
