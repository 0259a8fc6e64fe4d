/*
 * Moves the hero along a tween from its position at construction to endPos while stepping through
 * frames 5 to 16 of the flip animation. During the push, collisions are off, stun is disabled and
 * the gunners are teleported away. Once the frame counter passes 16, Recover turns control and
 * physics back on, starts flight, picks a start animation from the held direction, and removes
 * this component.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.PlayerMovements
{
	public class HeroPushed : SpriteAnimator
	{
		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 endPos;

		/// <summary>
		/// Grows by framePerStep each Update, and factor maps 5..16 onto 0..1; for example, 10.5
		/// gives 0.5. With the default 0.2, the push lasts about 60 Updates and ends once the
		/// integer frame reaches 17.
		/// </summary>
		private float currentFrame = 5f;

		private float factor;

		private PlatformMovement heroMove;

		private TweenFunction tweenFunction;

		private float framePerStep;

		public HeroPushed(Level level, TextureSprite self, Vector2 endPos, TweenFunction tweenFunction, float framePerStep = 0.2f)
			: base(level, self)
		{
			origPos = self.Pos;
			pos = origPos;
			this.endPos = endPos;
			this.framePerStep = framePerStep;
			this.tweenFunction = tweenFunction;
			heroMove = self.MustGetAnimator<PlatformMovement>();
			heroMove.gravity.IgnoreCollisions = true;
			heroMove.animator.setAnimation("flip", true, 5);
			if (heroMove.StunMove != null)
			{
				heroMove.StunMove.active = false;
			}
			heroMove.flashingDelay = 0;
			heroMove.TeleportGunnerOut();
			level.callGunners.TeleportAwayAllGunners();
		}

		public override void Update(Sprite parent)
		{
			currentFrame += framePerStep;
			float first = 5f;
			float end = 16f;
			factor = (currentFrame - first) / (end - first);
			int frame = (int)currentFrame;
			if (frame > end)
			{
				pos = endPos;
				Recover();
			}
			else
			{
				self.Animator.CurrentFrame = frame;
				pos = Tween.ByFunction(origPos, endPos, factor, tweenFunction);
				self.SetPosition(pos);
			}
			base.Update(parent);
		}

		private void Recover()
		{
			Input state = Input.State;
			bool inputMove = state.Left || state.Right || state.Up || state.Down;
			heroMove.active = true;
			heroMove.PlayIdleAnimation();
			heroMove.hurtDelay = 0;
			heroMove.flashingDelay = 120;
			heroMove.horizontalSpeed = 0f;
			heroMove.StartFlight();
			// A direction only matters outside cutscenes. If Left and Right are both held, the
			// Left branch runs last, so its animation is the one that stays set.
			if (!level.CutsceneIsPlaying & inputMove)
			{
				if (state.Left || state.Right)
				{
					if (state.Right)
					{
						if (self.IsFlipped)
						{
							heroMove.animator.setAnimation("turnFly");
						}
						else
						{
							heroMove.animator.setAnimation("startFly");
						}
					}
					if (state.Left)
					{
						if (!self.IsFlipped)
						{
							heroMove.animator.setAnimation("turnFly");
						}
						else
						{
							heroMove.animator.setAnimation("startFly");
						}
					}
				}
				else if (state.Up)
				{
					heroMove.animator.setAnimation("startFlyUp");
					// Up and Down also set both the current and the target gravity force, to -2
					// and 2 respectively.
					heroMove.gravity.force = -2f;
					heroMove.SetTargetGravityForce(-2f);
				}
				else if (state.Down)
				{
					heroMove.animator.setAnimation("startDescend");
					heroMove.gravity.force = 2f;
					heroMove.SetTargetGravityForce(2f);
				}
				else
				{
					heroMove.animator.setAnimation("startFly");
				}
			}
			heroMove.gravity.MaxFallSpeed = 7f;
			heroMove.gravity.active = true;
			heroMove.gravity.IgnorePlatforms = false;
			heroMove.gravity.IgnoreCollisions = false;
			self.SpriteAnimators.Remove(this);
		}
	}
}
