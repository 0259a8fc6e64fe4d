/*
 * An enemy with three states held in CurrentState, whose setter also starts the matching animation
 * or effect. Update keeps a float X in pos and walks one pixel per animation frame change. It
 * becomes surprised when the hero is ahead, and after the surprise either jumps toward the hero or
 * walks on. Gravity from MovementCreator handles vertical motion; this class only sets its force
 * to launch a jump.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemySpiteBatJumping : BaseEnemyMovement
	{
		private enum State
		{
			Walking,
			Jumping,
			Surprised
		}

		private const int EstimatedJumpLength = 50;

		private readonly StretchTweenEffect surprise;
		private readonly Gravity grav;
		private Vector2 pos;
		private float velx;
		private int delay;
		private State m_state;

		/// <summary>
		/// Assigning the state has side effects, so setting the same value again restarts its
		/// animation, delay or stretch.
		/// </summary>
		private State CurrentState
		{
			get { return m_state; }
			set
			{
				m_state = value;

				switch (m_state)
				{
					case State.Walking:
						self.Animator.PlayAnimation("walk", false, 0);
						break;

					case State.Jumping:
						self.Animator.PlayAnimation("jump", false, 0);
						delay = 10;
						break;

					case State.Surprised:
						surprise.PerformStretch(0.05f);
						break;
				}
			}
		}


		public EnemySpiteBatJumping(Level level, TextureSprite self) : base(level, self)
		{
			self.SetCollisionDefinition(-30, -40, 60, 40);
			surprise = new StretchTweenEffect(level, self);
			grav = MovementCreator.CreateGravityMovement(level, self, 0);
			grav.PullDelay = grav.MaxPull = 0.5f;

			self.AddAnimators(grav, surprise);

			self.CreateAnimations(level, 5, true);
			self.DefineAnimation(6, "jump"); // jump
			self.DefineAnimation(8, "walk"); // walk
			self.DefineAnimation(8);
			self.DefineAnimation(4);
			self.DefineAnimation(1);
		}


		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active) return;

			// pos.X is re-read from the sprite only when its whole part no longer matches, so the
			// fractional part survives unless something else moved the sprite.
			if ((int) pos.X != self.X)
				pos.X = self.X;

			var state = CurrentState;

			switch (state)
			{
				case State.Walking:
					var step = GetStep();
					pos.X += step;
					if (IsHeroNearby())
						CurrentState = State.Surprised;
					break;

				case State.Jumping:
					// While CheckBottom reports ground and force is positive, delay counts down:
					// 10 frames before the first jump and 40 between later ones. In the air it
					// drifts at velx.
					if (grav.CheckBottom() && grav.force > 0)
					{
						--delay;
						if (delay <= 0)
						{
							grav.force = -4f;
							delay = 40;

							velx = GetJumpVelocityTowardsHero();
						}
					}
					else
						pos.X += velx;
					break;

				case State.Surprised:
					if (!surprise.active)
						CurrentState = IsHeroNearby() ? State.Jumping : State.Walking;
					break;
			}

			self.X = (int) pos.X;
		}


		private bool IsHeroNearby()
		{
			var dist = Geometry.Distance(self.X, level.hero.X);

			var forward = !self.IsFlipped;
			var sameDir =
				forward && level.hero.X > self.X ||
				!forward && level.hero.X < self.X;

			// veryClose implies close, so the result is true exactly when the hero is ahead and
			// under 200 units away along X.
			var close = sameDir && dist < 200;
			var veryClose = sameDir && dist < 30;

			return close || veryClose;
		}


		private float GetJumpVelocityTowardsHero()
		{
			const int val = 5;

			var forward = !self.IsFlipped;
			return forward ? val : -val;
		}


		private int GetStep()
		{
			var result = 0;

			var anim = self.Animator;

			var frame = anim.CurrentFrame;
			// Returns a one-pixel step only on an update where the animation has moved to a new
			// frame numbered 0 to 4, signed by facing.
			if (anim.CurrentFrame != anim.LastFrame &&
				frame >= 0 && frame <= 4)
			{
				result = 1;
			}

			var forward = !self.IsFlipped;

			return forward ? result : -result;
		}
	}
}
