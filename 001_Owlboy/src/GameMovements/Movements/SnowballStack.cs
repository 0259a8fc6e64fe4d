using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// Holds snowballs that are thrown in the pitch.
	/// </summary>
	public class SnowballStack : SpriteAnimator {

		private readonly Stack<TextureSprite> stack;
		/// <summary>
		/// The SnowballStackMovement.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="self"></param>
		public SnowballStack(Level level, TextureSprite self)
			: base(level, self) {
			stack = new Stack<TextureSprite>();
			// This is something we can store.
			level.interactiveObjectList.Add(this);
		}
		/// <summary>
		/// Adds a snowball to the stack.
		/// </summary>
		/// <param name="ball"></param>
		/// <returns></returns>
		public bool AddSnowball(TextureSprite ball) {
			// Slots fill as a pyramid: 3 on the bottom row, 2 above, 1 on top; a seventh is
			// refused.
			int count = stack.Count;
			int height;
			int width;
			// Assign height and width.
			// Is this the first column?
			if (count <= 2) {
				height = 0;
				width = count;
			} else if (count <= 4) {
				height = 1;
				// Count 3 and 4 give columns 0 and 1 of the middle row.
				width = count - 3;
			} else if (count <= 5) {
				height = 2;
				width = count - 5;
			} else {
				height = -1;
				width = -1;
			}
			if (height >= 0) {
				// Push.
				stack.Push(ball);
				// Position.
				PositionSprite(ball, height, width);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Attempts to get a snowball from the stack.
		/// </summary>
		/// <returns></returns>
		public Option<TextureSprite> TryGet() {
			if (stack.Count > 0) {
				return stack.Pop();
			}
			// Empty stack yields a null wrapped in Option.
			return (TextureSprite)null;
		}
		/// <summary>
		/// Asks if this still has snowballs.
		/// </summary>
		/// <returns></returns>
		public bool HasSnowballs() {
			return stack.Count > 0;
		}
		/// <summary>
		/// Asks if it's full.
		/// </summary>
		public bool IsFull => stack.Count == 6;

		/// <summary>
		/// Positions the sprite near the snowball stack.
		/// </summary>
		/// <param name="spr"></param>
		/// <param name="height"></param>
		/// <param name="width"></param>
		private void PositionSprite(TextureSprite spr, int height, int width) {
			int x = self.X;
			int y = self.Y;
			int sprW = spr.Width;
			// Each row shifts half a sprite right, e.g. width 16 on row 1 moves by 8, centering it
			// over the gaps.
			int xOffset = ((int)(sprW / 2f)) * height;
			// Adds a random horizontal jitter so the stack looks hand-built.
			int xPos = x + xOffset + (sprW * width) - 2 + Utility.Randomize(4);
			// Rows overlap by 4 pixels vertically.
			int yPos = y - (height * (spr.Height - 4));
			spr.SetPosition(xPos, yPos);
		}
	}
}
