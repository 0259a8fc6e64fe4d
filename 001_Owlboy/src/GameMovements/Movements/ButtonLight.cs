/*
 * Runs a light floor button that stays pressed while something whose Gravity has
 * willAffectSwitches overlaps it. That can be the hero, another NPC, or a pick-up object, which
 * also needs collision[3] set. A press plays the push animation and starts the press event. After
 * a 30-frame hold, the button checks for release, then plays the release animation and starts the
 * release event. While the button is pressed, a looping tick sound plays once the press sound has
 * ended, with its volume set by the distance to the camera.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	//Plays sounds
	//pressSnd, releaseSnd, tickSnd, + fades the tick snd volume depending on distance to cam

	public class ButtonLight : SpriteAnimator
	{
		/// <summary>
		/// Frames to wait after a press before release is checked, so a quick bounce off the button
		/// does not release it at once.
		/// </summary>
		int pressDelay;

		public ButtonLight(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			// Keeps a collision box already set on the sprite; only an empty one gets the default
			// 40 by 10.
			if (self.collisionDefinition == Rectangle.Empty)
			{
				self.SetCollisionDefinition(-20, -10, 40, 10);
			}

			self.AddTextures(level, @"Misc\ButtonLight\", new[] { "pressed_strip8", "released_strip2" });
			self.CreateAnimations(level, 3, true);
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
			self.DefineAnimation(8, -1, 3, 0.12f, -1, "push");
			self.DefineAnimation(2, 0, 0, 0.12f, -1, "release");

			// Two arguments are read; an empty string turns off that event.
			pressEvent = args[0];
			releaseEvent = args[1];

			if (pressEvent != "")
			{
				AddEvent(pressEvent);
			}
			if (releaseEvent != "")
			{
				AddEvent(releaseEvent);
			}

			isPressed = false;

			self.zOrder = -10000;

			tickSnd = new GameCue("buttonLightLoop");
		}

		bool isPressed;
		string pressEvent;
		string releaseEvent;

		GameCue tickSnd;

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (active)
			{
				if (!isPressed)
				{
					if (CheckPress())
					{
						if (pressEvent != "")
						{
							StartEvent(pressEvent);
							isPressed = true;
						}

						self.Animator.setAnimation("push", false, 0);

						AudioManager.PlaySound("buttonLightPress", "buttonLightPress");

						isPressed = true;

						// Counted down in the final else branch; release is tested only once it
						// reaches 0.
						pressDelay = 30;
					}
				}
				else if (pressDelay <= 0)
				{
					if (!CheckPress())
					{
						if (releaseEvent != "")
						{
							StartEvent(releaseEvent);
							isPressed = false;
						}

						self.Animator.setAnimation("release", false, 0);

						this.tickSnd.Stop();

						AudioManager.PlaySound("buttonLightRelease", "buttonLightRelease");

						isPressed = false;
					}
				}
				else
				{
					pressDelay--;
				}

				CameraMovement cam = level.cam;

				Vector2 btnPos = self.Pos;
				Vector2 camPos = new Vector2(cam.x, cam.y);

				float dist = Geometry.PointDistance(btnPos, camPos);

				// The camera distance over 1000, clamped to 0..1, feeds a linear tween between 6
				// and -96. For example, a distance of 250 gives a ratio of 0.25.
				float ratio = (dist / 1000f);

				ratio = Utility.Clamp(ratio, 0f, 1f);

				float newVol = Tween.ByFunction(6, -96, ratio, Tween.LinearTween);

				// Past 500 pixels the loop is muted and stopped, and the method returns before
				// anything can start it again.
				if (dist > 500)
				{
					this.tickSnd.SetVolume(-96);
					this.tickSnd.Stop();
					return;
				}

				if (isPressed)
				{
					// The loop waits for the press sound to finish before it starts.
					if (!AudioManager.isSoundPlaying("buttonLightPress"))
					{
						if (!this.tickSnd.IsPlaying())
						{
							this.tickSnd.Play();
							this.tickSnd.SetVolume(newVol);
						}
					}
				}
				
				if (this.tickSnd.IsPlaying())
				{
					this.tickSnd.SetVolume(newVol);
				}
			}
		}

		/// <summary>
		/// Checks the hero, then every NPC other than this sprite, then the pick-up objects, and
		/// returns true at the first overlapping one whose Gravity has willAffectSwitches. Pick-ups
		/// also need collision[3].
		/// </summary>
		bool CheckPress()
		{
			if (level.hero.collisionRect.Intersects(self.collisionRect))
			{
				Gravity gravity = level.heroMove.gravity;

                if(gravity != null && gravity.willAffectSwitches)
                {
                    return true;
                }
			}

            foreach(Sprite s in level.npcList.Values)
            {
                if (s == self)
                    continue;

                if(s.collisionRect.Intersects(self.collisionRect))
                {
                    var gravity = s.TryGetAnimator<Gravity>();

                    if(gravity.HasValue && gravity.Value.willAffectSwitches)
                    {
                        return true;
                    }
                }
            }

            foreach(Sprite s in level.pickUpObjectList.Values)
            {
                if (s.collisionRect.Intersects(self.collisionRect))
                {
                    var gravity = s.TryGetAnimator<Gravity>();

                    if (gravity.HasValue && gravity.Value.willAffectSwitches && gravity.Value.collision[3])
                    {
                        return true;
                    }
                }
            }

			return false;
		}
	}
}
