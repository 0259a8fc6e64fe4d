/*
 * Makes self trail a target at a fixed path distance. It records the target's positions newest
 * first, then places self at targetDistance along that recorded path, measured back from the
 * target's current position. After placing self, entries beyond the segment it used are trimmed so
 * the history stays short.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class TraceSpritePath : SpriteAnimator
	{
		TextureSprite target;
		int targetDistance;
		int timer;

		LinkedList<Point> targetPositions;

		public TraceSpritePath(Level level, TextureSprite self, TextureSprite target, int targetDistance)
			: base(level, self)
		{
			this.target = target;
			this.targetDistance = targetDistance;

			targetPositions = new LinkedList<Point>();
		}

		public override void Update(Sprite parent)
		{
			if (!active)
			{
				return;
			}

			float stepsToGo = 0;
			Point prevPosition = target.Position;
			Point? positioningTo = null;

			if (targetPositions.Count == 0)
			{
				targetPositions.AddLast(target.Position);
			}

			foreach (var pos in targetPositions)
			{
				float distance = GamedevUtility.Geometry.PointDistance(prevPosition, pos);

				stepsToGo += distance;

				// With targetDistance 10 and segments of 6 and 6, the sum reaches 12 at the second
				// segment, which is at least 8. Self is then placed 4 units from the first
				// recorded point toward the second, 10 units in total.
				if (stepsToGo >= this.targetDistance - 2)
				{
					stepsToGo -= distance;

					float angle = Geometry.PointDirection(prevPosition, pos);
					float distanceLeft = targetDistance - stepsToGo;

					Point difference = Geometry.ToVector(distanceLeft, angle).AsPoint();

					self.SetPosition(new Point(prevPosition.X + difference.X, prevPosition.Y + difference.Y));
					self.angle = angle;

					positioningTo = prevPosition;

					break;
				}

				prevPosition = pos;
			}

			Point backupPosition = targetPositions.First.Value;

			if (positioningTo.HasValue)
			{
				// Removes the oldest entries until the last one equals the start of the segment
				// used, or the list is empty. No removal happens when the newest entry already
				// equals it.
				while (backupPosition != positioningTo.Value && targetPositions.Count > 0)
				{
					targetPositions.RemoveLast();

					if (targetPositions.Count > 0)
					{
						backupPosition = targetPositions.Last.Value;
					}

					if (backupPosition == positioningTo)
					{
						break;
					}
				}
			}

			self.angle = Geometry.PointDirection(self.Position, target.Position) + Geometry.Rad(180);

			// timer % 1 is 0 for every integer, so a position is recorded on each update.
			if (timer % 1 == 0)
			{
				targetPositions.AddFirst(target.Position);
			}

			timer += 1;
		}

		/// <summary>
		/// Runs one update even when inactive and leaves the path inactive afterwards, so only an
		/// explicit Tick moves it.
		/// </summary>
		public void Tick()
		{
			this.active = true;

			this.Update(self);

			this.active = false;
		}
	}
}
