/*
 * Moves a chain of blades around a circle whose centre is the first defined rectangle and whose
 * radius is the start distance from that centre. The linear offset from the provider becomes an
 * angle, offset divided by radius times RelativeSpeed. Each update applies only the change since
 * the last update, so all blades turn together and keep the spacing set at load.
 */
namespace Owlboy.GameMovements.Movements {
	using System.Collections.Generic;
	using GamedevUtility;
	using Microsoft.Xna.Framework;

	public class CircularCongaBlades : UnscriptedCongaBlade {
		private Point centerPoint;
		private Rad angleOffset;
		private Rad lastOffset;
		private float radius;
		private List<CircularBlade> bladeMoves;

		public CircularCongaBlades(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
			this.centerPoint = self.definedRectangles[0].ToPoint();
			this.radius = Geometry.PointDistance(this.centerPoint, self.Position);

			this.bladeMoves = new List<CircularBlade>();

			foreach (TextureSprite sprite in this.blades) {
				var blade = new CircularBlade(level, sprite, this.centerPoint);
				this.bladeMoves.Add(blade);
			}

			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!this.active) {
				return;
			}

			var offsetter = this.OffsetProvider.Value;
			float offset = offsetter.Offset;
			// Example: an offset of 50 on a radius of 100 with speed 3 gives an angle of 1.5 rad.
			this.angleOffset = new Rad(offset / this.radius) * this.RelativeSpeed;

			var newLeadBehindLastTrailing = this.angleOffset - this.lastOffset;
			if (this.Reverse) {
				// x - x - x equals -x, so Reverse just negates the step.
				newLeadBehindLastTrailing = newLeadBehindLastTrailing - newLeadBehindLastTrailing - newLeadBehindLastTrailing;
			}
			this.lastOffset = this.angleOffset;
			// Skips the blade update when the provider has not moved.
			if ((float) newLeadBehindLastTrailing == 0) {
				return;
			}

			foreach (var blade in this.bladeMoves) {
				blade.MoveAngle(newLeadBehindLastTrailing, this.radius);
			}
		}

		protected override int CalculateTotalDistance() {
			// Full circumference; a radius of 50 gives 314.
			return (int) (this.radius * (float) Rad.TwoPi);
		}

		protected override void PositionBladesAlongScript(int betweenEach) {
			// Spaces blades by angle and ignores the distance spacing; four blades sit a quarter
			// turn apart.
			Rad betweenAngle = Rad.TwoPi / this.bladeMoves.Count;

			var currAngle = new Rad(0);
			foreach (var blade in this.bladeMoves) {
				blade.MoveAngle(currAngle, this.radius);
				currAngle += betweenAngle;
			}
		}

		private class CircularBlade : BaseBlade {
			private Vector2 centerPos;

			public CircularBlade(Level level, TextureSprite self, Point centerPos) : base(level, self) {
				this.centerPos = centerPos.AsVector2();
			}

			public Rad CurrentAngle {get; set;}

			/// <summary>
			/// Adds to the blade's stored angle rather than replacing it, so calls are relative
			/// turns.
			/// </summary>
			public void MoveAngle(Rad angle, float radius) {
				this.CurrentAngle += angle;
				Vector2 moveVector = Geometry.ToVector(radius, this.CurrentAngle);
				this.self.SetPosition(this.centerPos + moveVector);
			}

			/// <summary>
			/// Unused here; circular blades move through MoveAngle only.
			/// </summary>
			public override void Move(int diff) {}
		}
	}
}
