using Microsoft.Xna.Framework;

namespace GamedevUtility
{
	/// <summary>
	/// Copies of positions and rectangles with one part changed. A Vector2 inflated or bounded
	/// becomes a Rectangle: inflating grows it by the amounts on each side of the point, bounding
	/// puts the point at the top left.
	/// </summary>
	public static class PositionStructExtensions
	{
		public static Vector2 WithOffset(this Vector2 pos, float x, float y)
		{
			return new Vector2(pos.X + x, pos.Y + y);
		}

		public static Rectangle WithOffset(this Rectangle rect, int x, int y)
		{
			return new Rectangle(rect.X + x, rect.Y + y, rect.Width, rect.Height);
		}

		public static Rectangle WithOffset(this Rectangle rect, Point offset)
		{
			return rect.WithOffset(offset.X, offset.Y);
		}

		public static Rectangle WithOffset(this Rectangle rect, Vector2 offset)
		{
			return rect.WithOffset((int)offset.X, (int)offset.Y);
		}

		public static Rectangle WithInflate(this Rectangle rect, int x, int y)
		{
			return new Rectangle(rect.X - x, rect.Y - y, rect.Width + x * 2, rect.Height + y * 2);
		}

		public static Rectangle WithInflate(this Vector2 pos, float x, float y)
		{
			return new Rectangle((int)(pos.X - x), (int)(pos.Y - y), (int)(x * 2), (int)(y * 2));
		}

		public static Rectangle WithInflate(this Vector2 pos, Vector2 amount)
		{
			return pos.WithInflate(amount.X, amount.Y);
		}

		public static Rectangle WithBounds(this Vector2 pos, int width, int height)
		{
			return new Rectangle((int)pos.X, (int)pos.Y, width, height);
		}

		public static Rectangle WithX(this Rectangle rect, int x)
		{
			return new Rectangle(x, rect.Y, rect.Width, rect.Height);
		}

		public static Rectangle WithY(this Rectangle rect, int y)
		{
			return new Rectangle(rect.X, y, rect.Width, rect.Height);
		}

		public static Rectangle WithWidth(this Rectangle rect, int width)
		{
			return new Rectangle(rect.X, rect.Y, width, rect.Height);
		}

		public static Rectangle WithHeight(this Rectangle rect, int height)
		{
			return new Rectangle(rect.X, rect.Y, rect.Width, height);
		}

		/// <summary>
		/// Grows the rectangle leftwards: the right edge stays where it is.
		/// </summary>
		public static Rectangle ExtendedLeft(this Rectangle rect, int amount)
		{
			return new Rectangle(rect.X - amount, rect.Y, rect.Width + amount, rect.Height);
		}
	}
}
