/*
 * Drives the penguin cannon launcher through its animations, from the crush-and-open sequence to
 * loading and firing, and reports the coins it gives. Update counts down to Fire and reacts to the
 * current animation and frame. The first launch is held back until FireFirstTime is called, which
 * saves a flag so later loads skip the check event.
 */
using System;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
	public class CannonLauncherPenguins : CannonLauncher, ICoinSpawner
	{
		public CannonLauncherPenguins(Level level, TextureSprite self, string[] args) : base(level, self, args)
		{
			AudioManager.SetDuckMusicVolume(32f);
			// This is the first launch until FireFirstTime sets the flag. Until then the cannon
			// can't be interacted with, and entering runs the check event.
			isFirstLaunch = (level.Flags["PenguinCannonFirstLaunch"] <= 0);
			if (isFirstLaunch)
			{
				AddEvent("Tropos\\Cannon\\PenguinCheck3");
				eventOnEnter = "Tropos\\Cannon\\PenguinCheck3";
				IsInteractable = false;
			}
			else
			{
				IsInteractable = true;
			}
			AddEvent("Tropos\\Cannon\\RecoverHeroAtBase");
			AddEvent("Tropos\\Cannon\\Retry");
			// Target rectangle and event handed to the base launcher.
			goalRect = new Microsoft.Xna.Framework.Rectangle(3922, 9971, 159, 368);
			goalEvent = "Tropos\\Cannon\\Success";
			AddEvent(goalEvent);
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				// The countdown is armed in animation 4, and Fire runs on the update where it
				// reaches 0.
				if (fireTimer > 0)
				{
					fireTimer--;
					if (fireTimer <= 0)
					{
						Fire();
					}
				}
				switch (self.Animator.CurrentAnimation)
				{
				// Animation 1 moves on to 2 after its last frame. When 2 finishes, the cannon
				// becomes enterable and a level flag keyed by file name plus sprite id is set.
				case 1:
					if (self.Animator.ChangedFrameTo(5))
					{
						AudioManager.PlaySound("cannonLauncherCrush1", "crushSmall");
					}
					if (self.Animator.AnimationFinished)
					{
						self.Animator.setAnimation(2);
						AudioManager.PlaySound("cannonLauncherCrush2", "crush2");
						return;
					}
					break;
				case 2:
					if (self.Animator.ChangedFrameTo(5))
					{
						shakeMove.SetShake(3f, 0f);
						AudioManager.PlaySound("CannonOpen", "click");
					}
					if (self.Animator.AnimationFinished)
					{
						IsInteractable = true;
						Tooltip = "enter";
						level.Flags[level.fileName + self.spriteID] = 1;
						return;
					}
					break;
				case 3:
					if (self.Animator.ChangedFrameTo(2))
					{
						AudioManager.PlaySound("cannonLauncherClick", "click");
						shakeMove.SetShake(3f, 0f);
						// The launch prompt names the left mouse button or the A button depending
						// on the input mode, and is skipped on the first launch.
						if (!isFirstLaunch)
						{
							if (Input.mouseControl)
							{
								level.guiRender.SetTutorialLeft("launch", "mouseLeft", null, false);
							}
							else
							{
								level.guiRender.SetTutorialLeft("launch", "A", null, false);
							}
						}
					}
					// On the first launch, animations 3 and 4 stop here, so they never advance or
					// arm the timer on their own.
					if (isFirstLaunch)
					{
						return;
					}
					if (self.Animator.AnimationFinished)
					{
						self.Animator.setAnimation(4);
					}
					CheckPreFire();
					return;
				case 4:
					if (self.Animator.ChangedFrameTo(3))
					{
						AudioManager.PlaySound("cannonLauncherCrush3", "crushSmall");
					}
					if (self.Animator.ChangedFrameTo(7))
					{
						AudioManager.PlaySound("cannonLauncherCrush4", "crush");
					}
					if (isFirstLaunch)
					{
						return;
					}
					if (self.Animator.AnimationFinished && fireTimer <= 0)
					{
						// Fires 30 updates after animation 4 ends; the timer check stops a running
						// countdown from being reset.
						fireTimer = 30;
					}
					CheckPreFire();
					return;
				case 5:
					if (self.Animator.AnimationFinished)
					{
						self.Animator.setAnimation(2);
					}
					break;
				default:
					return;
				}
			}
		}

		public override void Interact()
		{
			base.Interact();
		}

		public void AddPenguinCoins()
		{
			// Copper, silver and blue are weighted 1, 2 and 5: 11 + 8*2 + 6*5 = 57.
			level.CoinMaker.SaveCoinValue(NumCopper + NumSilver * 2 + NumBlue * 5);
		}

		/// <summary>
		/// Ends the first-launch state for good: the flag is saved, entering now runs the ring
		/// reset, and the cannon fires at once.
		/// </summary>
		public void FireFirstTime()
		{
			isFirstLaunch = false;
			level.Flags["PenguinCannonFirstLaunch"] = 1;
			eventOnEnter = "Tropos\\Cannon\\ResetRings";
			Fire();
		}

		public int NumCopper
		{
			get
			{
				return 11;
			}
		}

		public int NumSilver
		{
			get
			{
				return 8;
			}
		}

		public int NumBlue
		{
			get
			{
				return 6;
			}
		}

		public string FlagId
		{
			get
			{
				return self.spriteID + level.fileName;
			}
		}

		private bool isFirstLaunch;
	}
}
