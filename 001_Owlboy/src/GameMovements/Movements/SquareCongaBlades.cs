/*
 * Moves a chain of blades around the border of the first defined rectangle. Update turns the
 * provider's offset change into a whole number of pixels (scaled by RelativeSpeed, negated for
 * Reverse) and moves every blade by it. SquareBlade tracks which side a blade is on and walks the
 * distance corner by corner. At load the blades are spaced evenly along the perimeter from the
 * top-left corner.
 */
namespace Owlboy.GameMovements.Movements {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using GamedevUtility;
	using Microsoft.Xna.Framework;

	public class SquareCongaBlades : UnscriptedCongaBlade {
		private Rectangle moveRect;
		private List<SquareBlade> bladeMoves;

		public SquareCongaBlades(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
			this.moveRect = self.definedRectangles[0];

			this.bladeMoves = new List<SquareBlade>();

			foreach (TextureSprite sprite in this.blades) {
				var blade = new SquareBlade(level, sprite, this.moveRect);
				this.bladeMoves.Add(blade);
			}
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!this.active) {
				return;
			}

			var offsetter = this.OffsetProvider.Value;
			float offset = offsetter.Offset;
			// Truncates to an int, and currentOffset is updated anyway, so a scaled change below 1
			// px is dropped: 0.2 × 3 = 0.6 moves nothing.
			int diff = (int) ((offset - this.currentOffset) * this.RelativeSpeed);
			diff = this.Reverse ? -diff : diff;

			foreach (var blade in this.bladeMoves) {
				blade.Move(diff);
			}

			this.currentOffset = offset;
		}

		/// <summary>
		/// Example: a 100×50 rectangle has a 300 perimeter, so three blades start at 0, 100 and 200
		/// px along it.
		/// </summary>
		protected override void PositionBladesAlongScript(int betweenEach) {
			int total = 0;
			foreach (var blade in this.bladeMoves) {
				blade.Move(total);
				blade.Offset = total;
				total += betweenEach;
			}
		}

		protected override int CalculateTotalDistance() {
			int topDistance = this.moveRect.Height;
			int leftDistance = this.moveRect.Width;

			// Perimeter, twice the height plus twice the width.
			return topDistance + topDistance + leftDistance + leftDistance;
		}

		private enum Side {
			Top,
			Right,
			Bottom,
			Left,
		}

		/// <summary>
		/// Starts at the top-left corner on the Top side. Positive moves go Top→Right→Bottom→Left
		/// (clockwise on screen) and negative moves go the other way.
		/// </summary>
		private class SquareBlade : BaseBlade {
			private Rectangle rect;
			private Side side;
			private int x;
			private int y;

			public SquareBlade(Level level, TextureSprite sprite, Rectangle rect) : base(level, sprite) {
				this.rect = rect;
				this.self = sprite;
				this.side = Side.Top;
				this.x = rect.X;
				this.y = rect.Y;

				sprite.SetPosition(this.x, this.y);
			}

			public override void Move(int diff) {
				if (diff == 0) {return;}

				bool negative = diff < 0;
				int lx = this.rect.X;
				int ly = this.rect.Y;
				int width = this.rect.Width;
				int height = this.rect.Height;

				int maxX = lx + width;
				int lowX = lx;
				int maxY = ly + height;
				int lowY = ly;

				int total = 0;
				// Each pass moves at most to the next corner and takes that step off i. A zero
				// step at a corner only changes side, and the next pass moves along the new side.
				for (int i = Utility.Abs(diff); i > 0; total += Utility.Abs(diff), i -= Utility.Abs(diff)) {
					diff = 0;
					switch (this.side) {
						case Side.Top: {
							// Trace: width 100, x at 90 on Top, Move(30). This pass moves 10 to
							// the corner and switches to Right; the next pass moves the remaining
							// 20 down.
							int rightDist = negative ? this.x - lx : width - (this.x - lx);
							int moveDist = Math.Min(i, rightDist);
							diff = negative ? -moveDist : moveDist;
							int newX = this.x + diff;
							if (newX >= maxX) {
								this.side = Side.Right;
							} else if (newX <= lowX) {
								this.side = Side.Left;
							}
							this.x += diff;
						} break;

						case Side.Right: {
							int downDist = negative ? this.y - ly : height - (this.y - ly);
							int moveDist = Math.Min(i, downDist);
							diff = negative ? -moveDist : moveDist;
							int newY = this.y + diff;
							if (newY >= maxY) {
								this.side = Side.Bottom;
							}
							if (newY <= lowY) {
								this.side = Side.Top;
							}
							this.y += diff;
						} break;

						case Side.Bottom: {
							// The tests are flipped because Bottom is walked leftward when the
							// move is positive.
							int leftDist = !negative ? this.x - lx : width - (this.x - lx);
							int moveDist = Math.Min(i, leftDist);
							diff = negative ? moveDist : -moveDist;
							int newX = this.x + diff;
							if (newX <= lowX) {
								this.side = Side.Left;
							}
							if (newX >= maxX) {
								this.side = Side.Right;
							}
							this.x += diff;
						} break;

						case Side.Left: {
							// The tests are flipped because Left is walked upward when the move is
							// positive.
							int upDist = !negative ? this.y - ly : height - (this.y - ly);
							int moveDist = Math.Min(i, upDist);
							diff = negative ? moveDist : -moveDist;
							int newY = this.y + diff;
							if (newY <= lowY) {
								this.side = Side.Top;
							}
							if (newY >= maxY) {
								this.side = Side.Bottom;
							}
							this.y += diff;
						} break;
					}
				}

				this.self.SetPosition(this.x, this.y);
			}
		}
	}
}
