/*
 * Gun pirate that patrols between min and max X, pausing 180 frames at each end and 60 frames when
 * work starts. While working it keeps the gun on its body and plays step sounds on walk frames 1
 * and 5 when on screen. It switches to SpottedHero when the hero is in sight range and outside
 * every hiding rectangle, counting both the sprite's own defined rectangles and any set through
 * SetNewAdditionalHidingSpots.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Owlboy.GameMovements.EnemyMovements.BusyPirate;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PatrollingGunPirate : SuperGunPirate
	{
		/// <summary>
		/// Applied as the walk animation speed on each walking frame, when present.
		/// </summary>
		private readonly Option<float> walkAnimSpeed;
        private readonly List<Rectangle> additionalHidingSpots;
        private readonly List<Rectangle> hidingAreas;
		private readonly int min, max;

		public PatrollingGunPirate(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			min = args.Get<int>("min");
			max = args.Get<int>("max");
			walkAnimSpeed = args.GetMaybe<float>("walkAnimSpeed");
			currentTarget = min;
			hidingAreas = self.definedRectangles.ToList();
            additionalHidingSpots = new List<Rectangle>();
		}

        /// <summary>
        /// Replaces the previous extra spots rather than adding to them.
        /// </summary>
        public void SetNewAdditionalHidingSpots(List<Rectangle> hidingSpots)
        {
            additionalHidingSpots.Clear();
            additionalHidingSpots.AddRange(hidingSpots);
        }

        protected override void StartedWorking()
		{
			base.StartedWorking();
			turnTimer = 60;
		}

		int currentTarget, turnTimer;

		protected override void UpdateWorking()
		{
			// A positive turnTimer means standing idle at an end point.
			if (turnTimer <= 0)
			{
				self.Animator.PlayAnimation("walk");
				walkAnimSpeed.Try(self.Animator.setCustomSpeed);

				gun.X = self.X;
				gun.Y = self.Y;

				int stepWidth = CheckFootMovement();
				int origX = self.X;
				self.X = Utility.StepTowards(self.X, stepWidth, currentTarget);
				int newX = self.X;
				int movement = newX - origX;

				// Moving right sets IsFlipped; a step of zero keeps the current facing.
				if (movement > 0)
				{
					self.IsFlipped = true;
				}
				else if (movement < 0)
				{
					self.IsFlipped = false;
				}

				if (self.X == currentTarget)
				{
					turnTimer = 3 * 60;
					// Target swaps ends, e.g. with min 100 and max 300, reaching 100 sets the
					// target to 300.
					currentTarget = currentTarget == min ? max : min;
				}
			}
			else
			{
				turnTimer--;
				self.Animator.PlayAnimation("idle");
			}

			TeleportOutSpottedGunners();

			if (NotHiding(hero) && InSightRange(hero))
			{
				CurrentState = State.SpottedHero;
			}

			if (self.IsInsideView(level) && self.Animator.AnimationPlaying == "walk")
			{
				if (self.Animator.ChangedFrameTo(1, 5))
				{
					Owlboy.ScreenManagement.AudioManager.PlayRandomSound("PatrollingGunPirateStep", 1,
						pitch: 0,
						"pirateStep2", "pirateStep3", "pirateStep4");
				}
			}
		}

        private bool NotHiding(Sprite sprite)
        {
            // True only when the sprite overlaps none of the hiding rectangles in either list.
            return additionalHidingSpots.All(r => !sprite.CollidesWith(r)) && hidingAreas.All(r => !sprite.CollidesWith(r));
        }
    }
}
