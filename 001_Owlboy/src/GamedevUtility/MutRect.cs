/*
 * Holds a rectangle in public mutable int fields, converts to and from the XNA Rectangle, and
 * offers edge properties plus point and rectangle tests against itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GamedevUtility
{
	public class MutRect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public MutRect(int x, int y, int w, int h)
		{
			X = x;
			Y = y;
			Width = w;
			Height = h;
		}

		public MutRect(Rectangle rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
		{
		}

		public int Right { get { return X + Width; } }
		public int Bottom { get { return Y + Height; } }
		public int Top { get { return Y; } }
		public int Left { get { return X; } }

		public bool Contains(Point p)
		{
			// Both comparisons are strict, so a point lying exactly on an edge is not contained:
			// with X 0 and Width 10, a p.X of 0 or of 10 returns false.
			return (p.X > X && p.X < Right && p.Y > Y && p.Y < Bottom);
		}

		public bool Intersects(Rectangle r)
		{
			return (X < r.Right && Right > r.X && Y < r.Bottom && Bottom > r.Y);
		}

		public Rectangle AsRect()
		{
			return new Rectangle(X, Y, Width, Height);
		}
	}
}
