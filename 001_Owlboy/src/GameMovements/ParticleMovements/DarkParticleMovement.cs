/*
 * Flies a sprite toward a pivot point set above its starting spot. Each update turns the heading
 * one fixed step toward the pivot, moves the sprite along that heading and nudges Speed toward
 * TargetSpeed in 0.2 steps. When the sprite comes within 2 units of the pivot, it gets a
 * zoom-out-and-destroy animator, and only once.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class DarkParticleMovement : SpriteAnimator
	{
		const float Epsilon = 0.01f;

		public float TurnSpeed { get; set; }
		public float Speed { get; set; }
		public float TargetSpeed { get; set; }
		
		/// <summary>
		/// The pivot keeps the start X and sits above the start by a random amount scaled by
		/// radius.
		/// </summary>
		Point pivot;
		Vector2 pos;

		float currentAngle;
		float currentTurnSpeed;
		bool beingDestroyed;

		public DarkParticleMovement(Level level, TextureSprite self, int radius)
			: base(level, self)
		{
			this.pivot = new Point(self.X, self.Y - Utility.Randomize(radius));
			this.pos = new Vector2(self.X, self.Y);
			this.TurnSpeed = 0.2f;
			// The heading starts around -90 degrees, skewed by a random amount between the -20 and
			// +40 degree terms.
			this.currentAngle = -Geometry.Rad(90) - Geometry.Rad(20) + Utility.Randomize(Geometry.Rad(40));
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;
			
			var angle = Geometry.PointDirection(self.X, self.Y, pivot.X, pivot.Y);
			
			var dist = Geometry.PointDistance(self.Position, pivot);
			// beingDestroyed stops a second destroy animator from being added while the sprite
			// shrinks inside the 2-unit range.
			if (dist < 2f && !beingDestroyed)
			{
				beingDestroyed = true;
				self.AddAnimator(new OldZoomOutAndDestroy(level, self, 0.06f));
			}
			if (dist < 10)
				this.currentTurnSpeed += 0.02f;
			
			var rDiff = this.currentAngle - angle;
			
			// Takes the shorter way round the circle. For example, heading 0.1 and target 6.2 give
			// rDiff -6.1 and wrapped 0.18, so tDiff is 0.18.
			var wrapped = rDiff > 0 ? rDiff - MathHelper.TwoPi : rDiff + MathHelper.TwoPi;
			var tDiff = Math.Abs(wrapped) < Math.Abs(rDiff) ? wrapped : rDiff;
			
			// The Epsilon dead band keeps the heading still once it is aligned, instead of
			// stepping both ways.
			if (tDiff > Epsilon)
				this.currentAngle -= TurnSpeed;
			else if (tDiff < -Epsilon)
				this.currentAngle += TurnSpeed;
			
			Geometry.MoveInDirection(ref pos, Speed, currentAngle);
			self.SetPosition(pos);
			if (Speed > TargetSpeed)
				Speed -= 0.2f;
			else if (Speed < TargetSpeed)
				Speed += 0.2f;
		}
	}
}
