/*
 * Keeps its own copy of the level's thorn tiles, on a 16 px grid indexed [row, column], and checks
 * nine points around the hero each update. When any point falls on a thorn tile, it moves its
 * sprite to that point and hurts the player. RemoveThorns clears tiles in the copy only, so the
 * level's collision grid is left as it was.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	class StratoThornsManager : SpriteAnimator
	{
		readonly bool[,] thornTiles;
		/// <summary>
		/// Reused buffer for the nine sample points, refilled each update.
		/// </summary>
		readonly Point[] points;

		readonly int gridWidth;
		readonly int gridHeight;

		public StratoThornsManager(Level level, TextureSprite self) : base(level, self)
		{
			Tile[,] tileGrid = level.collisions;
			gridHeight = tileGrid.GetLength(0);
			gridWidth = tileGrid.GetLength(1);
			thornTiles = new bool[gridHeight, gridWidth];
			for (int y = 0; y < gridHeight; y++)
			{
				for (int x = 0; x < gridWidth; x++)
				{
					Tile t = tileGrid[y, x];
					if (t != null && t.isThorn)
					{
						thornTiles[y, x] = true;
					}
				}
			}

			self.UpdateOffscreen = true;
			points = new Point[9];
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			Rectangle heroRect = level.hero.collisionRect;
			// The hero's collision rectangle is inflated by 4 horizontally and 2 vertically, then
			// made 13 px taller than the original height. This lets thorns a little past the
			// hero's edges count.
			Rectangle taller = heroRect.WithInflate(4, 2).WithHeight(heroRect.Height + 13);

			var topLeft = new Point(taller.Left, taller.Top);
			var topCenter = new Point(taller.Center.X, taller.Top);
			var topRight = new Point(taller.Right, taller.Top);
			var midLeft = new Point(taller.Left, taller.Center.Y);
			var midCenter = new Point(taller.Center.X, taller.Center.Y);
			var midRight = new Point(taller.Right, taller.Center.Y);
			var botLeft = new Point(taller.Left, taller.Bottom);
			var botCenter = new Point(taller.Center.X, taller.Bottom);
			var botRight = new Point(taller.Right, taller.Bottom);
			points[0] = topLeft;
			points[1] = topCenter;
			points[2] = topRight;
			points[3] = midLeft;
			points[4] = midCenter;
			points[5] = midRight;
			points[6] = botLeft;
			points[7] = botCenter;
			points[8] = botRight;
			// Points are tested in order from top-left to bottom-right, and the first thorny one
			// is where the sprite is placed.
			Option<Point> resultInGrid = IsThorny(points);
			if (resultInGrid)
			{
				var pos = resultInGrid.Value;
				self.SetPosition(pos);
				level.heroMove.HurtPlayer(5, true, false, true, 30, null, 30);
			}
		}

		public void RemoveThorns(Rectangle rect)
		{
			// Bounds are inclusive of the right and bottom tiles. For x 20 and width 40, columns 1
			// through 60/16 = 3 are cleared. The indices are not clamped, so the rectangle must
			// lie inside the grid.
			int left = rect.X / 16;
			int right = rect.Right / 16;
			int top = rect.Top / 16;
			int bot = rect.Bottom / 16;
			for (int x = left; x < right + 1; x++)
			{
				for (int y = top; y < bot + 1; y++)
				{
					thornTiles[y, x] = false;
				}
			}
		}

		Option<Point> IsThorny(Point[] positions)
		{
			foreach (Point pos in positions)
			{
				// Points off the grid are clamped to the edge tiles, so a hero near the map border
				// tests the border tiles instead of throwing.
				int xIndex = Utility.Clamp(pos.X / 16, 0, gridWidth - 1);
				int yIndex = Utility.Clamp(pos.Y / 16, 0, gridHeight - 1);
				if (thornTiles[yIndex, xIndex])
				{
					return pos;
				}
			}
			return default(Option<Point>);
		}
	}
}
