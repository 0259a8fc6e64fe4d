/*
 * Drives the gunner-unlock sequence on the sprite it is attached to, one step per Update while
 * active. A countdown in delay moves the sprite from its intro animation to the corner animation
 * and then to the animation named by gunnerToUnlock. Each stopped animator is started before the
 * sequence moves on. Sounds, a flash ring and sideways jolts of the shared HPBarRenderer are keyed
 * to frame changes. For Alphonse it also builds a gunner sprite and a shaking nozzle, and runs a
 * second countdown, alphonseDelay, for their fade-in and animations. Whichever path finishes calls
 * ExitScreen on the owning screen and deactivates this animator.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.Screens
{
	public class UnlockGunnerManager : SpriteAnimator
	{
		readonly TextureSprite self;

		TextureSprite sprAlphonseGunner;
		TextureSprite sprNozzle;
		ShakerMovement nozzleShake;

		readonly GameScreen currentScreen;
		readonly Level level;
		HPBarRenderer hpBarRender;
		/// <summary>
		/// Compared by exact string with "Mechanic" and "Alphonse" and passed as an animation name,
		/// so it must match one of the three names defined in the constructor.
		/// </summary>
		string gunnerToUnlock;
		/// <summary>
		/// Main countdown in updates; the phase switch in Update acts only once it has reached 0.
		/// </summary>
		int delay;
		/// <summary>
		/// Second countdown for the Alphonse sprites; 0 means idle. It is decremented by hand, so
		/// it fires once each time it is set.
		/// </summary>
		int alphonseDelay;
		bool showAlphonse;

		public UnlockGunnerManager(Level level,
								   SpriteHandler sprHandler,
								   TextureSprite self,
								   string gunnerToUnlock,
								   HPBarRenderer hpRender,
								   GameScreen currentScreen) : base(sprHandler)
		{
			this.hpBarRender = hpRender;
			this.self = self;
			this.level = level;
			this.currentScreen = currentScreen;
			this.gunnerToUnlock = gunnerToUnlock;

			// Five animations are reserved and defined in order; Update treats indices 2 to 4 as
			// the three named ones chosen through gunnerToUnlock.
			self.CreateAnimations(sprHandler, 5, false);
			self.DefineAnimation(6, 0, 0, 0.06f);
			self.DefineAnimation(9, 0, 0, 0.06f);
			self.DefineAnimation(5, 0, 0, 0.06f, -1, "Mechanic");
			self.DefineAnimation(5, 0, 0, 0.06f, -1, "Alphonse");
			self.DefineAnimation(5, 0, 0, 0.06f, -1, "Spiderguy");

			// Only Mechanic starts on animation 0, whose frames jolt the health bar; every other
			// gunner begins at animation 1.
			if (gunnerToUnlock != "Mechanic")
			{
				self.Animator.setAnimation(1);
			}

			if (gunnerToUnlock == "Alphonse")
			{
				sprAlphonseGunner = new TextureSprite(_spriteHandler, 
													  "HUD\\GunnerCooldown\\alphonseGunner_116x13", 116, 13);
				sprAlphonseGunner.LoadTexture();
				sprAlphonseGunner.SetPosition(-284, -151);
				sprAlphonseGunner.Alpha = 0.0f;
				sprAlphonseGunner.CreateAnimations(sprHandler, 4, false);
				sprAlphonseGunner.DefineAnimation(7, 0, 0, 0.06f);
				sprAlphonseGunner.DefineAnimation(7, 0, 0, 0.04f, 2);
				sprAlphonseGunner.DefineAnimation(7, 0, 0, 0.04f, 3);
				sprAlphonseGunner.DefineAnimation(5, 0, 0, 0.04f);

				sprNozzle = new TextureSprite(_spriteHandler, 
											  "HUD\\CooldownAlphonseGun\\Nozzle\\nozzle_54x29", 54, 29);
				sprNozzle.LoadTexture();
				sprNozzle.SetPosition(-250, -151);
				// The nozzle stays hidden until the gunner's animation 3 reaches frame 4 in
				// Update.
				sprNozzle.Visible = false;
				sprNozzle.CreateAnimations(sprHandler, 3, false);
				sprNozzle.DefineAnimation(1, -1, 0, 0.12f);
				sprNozzle.DefineAnimation(12, 0, 0, 0.10f, 2);
				sprNozzle.DefineAnimation(6, -1, 0, 0.12f);
				nozzleShake = new ShakerMovement(sprHandler, sprNozzle);
				nozzleShake.AddTo(sprNozzle);

				self.Layer.Add(sprAlphonseGunner);
				self.Layer.Add(sprNozzle);
			}

			delay = 90;
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				base.Update(parent);
				if (self.Animator.CurrentAnimation == 0)
				{
					if (self.Animator.ChangedFrameTo(3))
					{
						AudioManager.PlaySound("UnlockGunnerScreenStart", "crush");
						// Frames 3, 4 and 5 shift the health bar by 2, then -1, then back to 0
						// pixels, a short shake in time with the crush sound.
						hpBarRender.offsetX = 2;
					}

					if (self.Animator.ChangedFrameTo(4))
					{
						hpBarRender.offsetX = -1;
					}

					if (self.Animator.ChangedFrameTo(5))
					{
						hpBarRender.offsetX = 0;
					}
				}

				int anim = self.Animator.CurrentAnimation;

				if (anim == 1)
				{
					TextureSpriteAnimator spriteAnim = self.Animator;
					if (spriteAnim.ChangedFrameTo(1) || spriteAnim.ChangedFrameTo(3) || 
						spriteAnim.ChangedFrameTo(5) || spriteAnim.ChangedFrameTo(7))
					{
						// Frames 1, 3, 5 and 7 of the corner animation each play the same sound.
						AudioManager.PlaySound("UnlockGunnerScreenAddCorner", "turn2");
					}
				}

				if (anim == 2 || anim == 3 || anim == 4)
				{
					if (self.Animator.ChangedFrameTo(1))
					{
						AudioManager.PlaySound("UnlockGunnerScreenFlash", "flash");
						// A new flash ring is created on each entry into frame 1 and added to
						// self's layer; its animator plays 9 frames at 0.08.
						TextureSprite sprFlash = new TextureSprite(_spriteHandler, 
																   "Effects\\unlockRing_47x47_strip9", 47, 47);
						sprFlash.SetPosition(-320, -180);
						sprFlash.LoadTexture();
						sprFlash.AddToLayer(self.Layer);
						LightweightAnimator flashAnimator = new LightweightAnimator(_spriteHandler, 
																					sprFlash, 9, 0.08f, true, false);
						sprFlash.AddAnimator(flashAnimator);
					}
				}

				// delay is stepped toward 0 on every active update.
				delay = delay.StepTowards(1, 0);

				if (delay <= 0)
				{
					switch (self.Animator.CurrentAnimation)
					{
						case 0:

							// Each case takes two expiries: a stopped animator is started and
							// given 60 more updates, and a running one moves to the next animation
							// with a fresh 90.
							if (!self.Animator.active)
							{
								self.Animator.active = true;
								delay = 60;
							}
							else
							{
								self.Animator.setAnimation(1);
								delay = 90;
							}
							break;

						case 1:
							if (!self.Animator.active)
							{
								self.Animator.active = true;
								delay = 60;
							}
							else
							{
								delay = 90;
								// Switches to the animation named by gunnerToUnlock, which lands
								// on one of indices 2 to 4.
								self.Animator.setAnimation(gunnerToUnlock, false, 0);
							}
							break;

						case 2:
						case 3:
						case 4:
							// delay is not reset here, so this case runs on every later update;
							// showAlphonse keeps alphonseDelay from being restarted.
							if (gunnerToUnlock == "Alphonse")
							{
								if (!showAlphonse)
								{
									alphonseDelay = 1;
									showAlphonse = true;
								}
							}
							else
							{
								currentScreen.ExitScreen();
								active = false;
							}

							break;

						default:
							break;
					}
				}

				if (sprAlphonseGunner != null)
				{
					// The nozzle's base position is set again on each update, moving it from the
					// constructor's spot.
					sprNozzle.SetPosition(-232, -165);

					if (showAlphonse)
					{
						// Once shown, the gunner's Alpha is stepped toward 1 by 0.02 per update.
						sprAlphonseGunner.Alpha = sprAlphonseGunner.Alpha.StepTowards(0.02f,1f);
					}

					if (alphonseDelay > 0)
					{
						alphonseDelay--;
						if (alphonseDelay <= 0)
						{
							// On animation 0 the gunner follows the same start-then-advance
							// pattern, waiting 60 and then 180. Any other animation at expiry ends
							// the screen.
							if (sprAlphonseGunner.Animator.CurrentAnimation == 0)
							{
								if (!sprAlphonseGunner.Animator.active)
								{
									sprAlphonseGunner.Animator.active = true;
									alphonseDelay = 60;
								}
								else
								{
									sprAlphonseGunner.Animator.setAnimation(1);
									alphonseDelay = 180;
								}
							}
							else
							{
								currentScreen.ExitScreen();
								active = false;
							}
						}
					}

					// Frame 4 of animation 3 reveals the nozzle, starts its second animation and
					// sets the shaker.
					if (sprAlphonseGunner.Animator.CurrentAnimation == 3 &&
						sprAlphonseGunner.Animator.ChangedFrameTo(4))
					{
						sprNozzle.Visible = true;
						sprNozzle.Animator.active = true;
						sprNozzle.Animator.setAnimation(1);
						nozzleShake.SetShakeAmount(0.0f, 3.0f, true);
					}

					// Copying the nozzle's offset makes the gunner shake together with the nozzle.
					sprAlphonseGunner.Offset = sprNozzle.Offset;
				}
			}

		}

	}
}
