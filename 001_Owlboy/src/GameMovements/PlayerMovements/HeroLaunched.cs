/*
 * Launches the hero upward after the constructor starts the launch camera focus and disables the
 * gunner call and the tutorial. Each active Update moves the sprite up by the launch speed and
 * feeds that speed to the speedlines. Once Y passes above targetY, it fires eventOnTop and hands
 * the hero to HeroCannonDive with the goal rectangle and event. It then re-enables gravity and
 * movement, hides HUD parts, switches the audio and removes itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.PlayerMovements
{
	public class HeroLaunched : SpriteAnimator
	{
		private Gravity grav;

		private Vector2 velocity;

		private PlatformMovement heroMove;

		private int targetY;

		private string eventOnTop;

		private string goalEvent;

		private Rectangle goalRect;

		public HeroLaunched(Level level, PlatformMovement heroMove, int targetY, string eventOnTop, Rectangle goalRect, string goalEvent)
			: base(level, heroMove.self)
		{
			this.heroMove = heroMove;
			this.eventOnTop = eventOnTop;
			grav = heroMove.gravity;
			this.targetY = targetY;
			heroMove.focusPoint.StartLaunchedFocus();
			level.callGunners.active = false;
			// The int cast in Update turns this into exactly 48 pixels up per Update.
			velocity.Y = -48f;
			level.guiRender.HideTutorial();
			this.goalRect = goalRect;
			this.goalEvent = goalEvent;
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				self.Y += (int)velocity.Y;
				heroMove.animator.setCustomSpeed(0.03f);
				if (self.Y < targetY)
				{
					StartEvent(eventOnTop);
					level.cam.setWeightY(1f);
					HeroCannonDive cannonDive = level.hero.MustGetAnimator<HeroCannonDive>();
					cannonDive.Activate();
					// The dive starts at Geometry.Rad(271) with speed 16, aimed at the goal passed
					// to the constructor.
					cannonDive.SetVelocity(Geometry.Rad(271f), 16f);
					cannonDive.SetGoal(goalRect, goalEvent);
					heroMove.gravity.active = true;
					heroMove.IsFlying = false;
					heroMove.horizontalSpeed = 0f;
					heroMove.EnableMovement("all");
					level.CutsceneManager.RemoveAllCutsceneBarRequests();
					level.guiUpdater.healthBar.Hide = true;
					if (level.guiUpdater.FlameBar != null)
					{
						level.guiUpdater.FlameBar.Hide = true;
					}
					level.guiUpdater.ShowGunnerHud(show: false);
					AudioManager.PlaySound("HeroLaunchedEnterDive", "crush");
					level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.05f);
					AudioManager.stopSound("sndGustyWindLoop");
					AudioManager.PlaySound("DiveTheme", "musicShootingRangeLoop01", 4f);
					active = false;
					self.SpriteAnimators.Remove(this);
					heroMove.HideSpeedlines();
				}
				else
				{
					heroMove.CheckSpeedlines((0f - velocity.Y));
				}
			}
			base.Update(parent);
		}

		/// <summary>
		/// Returns control without the dive: reactivates heroMove, plays idle, sets MaxFallSpeed to
		/// 7, and zeroes the rotation and offset while setting origin Y to 96.
		/// </summary>
		public void RestoreHeroControl()
		{
			active = false;
			heroMove.active = true;
			heroMove.PlayIdleAnimation();
			grav.MaxFallSpeed = 7f;
			self.angle = 0f;
			self.SetOriginY(96);
			self.offsetY = 0;
		}
	}
}
