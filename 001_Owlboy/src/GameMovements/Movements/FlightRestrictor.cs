/*
 * Slows the hero's upward flight inside a height band. Update eases the band's bounds toward the
 * targets from SetTargetFlightRange. While the hero flies, it turns hero Y into a 0–1 struggle
 * ratio that sets both a gravity-force bound and the hero's animation speed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
	public class FlightRestrictor : SpriteAnimator
	{
		private readonly Rectangle insideRect;
		private float maxHeight;
		private float startHeight;

		private float targetMaxHeight;
		private float targetStartHeight;

		public FlightRestrictor(Level level, TextureSprite self, Arguments args) : base(level, self) {
			targetMaxHeight = maxHeight = args.Get<int>("maxHeight");
			// Without a startHeight argument the band starts at maxHeight - 200, e.g. maxHeight
			// 400 gives 200.
			targetStartHeight = startHeight = args.GetMaybe<float>("startHeight").OrElse(maxHeight - 200);

			self.UpdateOffscreen = true;
			level.heroMove.gravity.FloatingPointPrecision = true;

			insideRect = self.definedRectangles[0];
		}

		public void SetTargetFlightRange(float newStart, float newMax) {
			targetMaxHeight = newMax;
			targetStartHeight = newStart;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!active) {
				return;
			}

			// Bounds move at most 0.5 per update, so a new range from SetTargetFlightRange takes
			// effect gradually.
			maxHeight = Utility.StepTowards(maxHeight, 0.5f, targetMaxHeight);

			startHeight = Utility.StepTowards(startHeight, 0.5f, targetStartHeight);

			// Determine how hard the player is struggling to get out with collision to check out of bounds.
			if (level.heroMove.IsFlying) {
				float struggleRatio = CalculateStruggleRatio();
				float cap = CalculateCap(struggleRatio);
				float animSpeed = CalculateAnimSpeed(struggleRatio);

				Gravity grav = level.heroMove.gravity;
				grav.force = Utility.Clamp(
					grav.force,
					cap,
					grav.force
				);
				// Speed up animations.
				level.heroMove.Animator.setCustomSpeed(animSpeed);
			}
		}

		private float CalculateStruggleRatio() {
			float maxBound = GameInfo.mapSize.Y;
			float targetMaxYSpot = maxBound - maxHeight;
			float targetMinYSpot = maxBound - startHeight;
			float curYSpot = maxBound - level.hero.Y;
			// This reduces to (startHeight - hero.Y) / (startHeight - maxHeight). With start 200
			// and max 400, hero Y 300 returns 0.5, Y 200 or less returns 1, and Y 400 or more
			// returns 0.
			float flightRange = (curYSpot - targetMinYSpot) / (targetMaxYSpot - targetMinYSpot);
			flightRange = 1 - Utility.Clamp(flightRange, 0, 1);
			return flightRange;
		}

		private float CalculateCap(float ratio) {
			int minCap = 0;
			float maxCap = -2;
			// The cap runs linearly from 0 at ratio 0 to -2 at ratio 1, so ratio 0.5 gives -1.
			float cap = minCap + (maxCap - minCap) * ratio;
			return cap;
		}

		private float CalculateAnimSpeed(float ratio) {
			float minAnim = 0.03f;
			float maxAnim = 0.08f;
			// Ratio 0.5 gives 0.055.
			return minAnim + (maxAnim - minAnim) * ratio;
		}
	}
}
