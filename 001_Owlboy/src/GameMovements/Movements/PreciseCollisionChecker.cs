/*
 * Pixel-precise overlap test between a sprite and an axis-aligned rectangle. It caches the
 * sprite's texture pixels and a transform built from its origin, angle and position. CollidesWith
 * returns false for rectangles outside the sprite's drawn bounds. Otherwise it calls
 * Collisions.IntersectPixels with the rectangle translated to its corner and no pixel data for it.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
	public class PreciseCollisionChecker
	{
		readonly TextureSprite self;
		readonly Level level;
		readonly Color[] data;
		Matrix selfTransform;

		public PreciseCollisionChecker (Level level, TextureSprite self)
		{
			this.level = level;
			this.self = self;
			RecalculateTransform();

			// Pixels are loaded by texture name when one is set; otherwise they are read from the
			// already loaded texture.
			if (self.TexRenderer.textureName != null && self.TexRenderer.textureName[0] != null)
				data = TextureHandler.LoadTextureAndGetData(self.TexRenderer.textureName[0], level.sprites.LoadHandle);
			else
				data = TextureHandler.GetData(self.TexRenderer._texture[0]);
		}

		/// <summary>
		/// The transform changes only when this is called, so CollidesWith uses the sprite's pose
		/// as of the last call.
		/// </summary>
		public void RecalculateTransform()
		{
			selfTransform =
			Matrix.CreateTranslation(new Vector3(-self.origin, 0.0f)) *
			Matrix.CreateRotationZ(self.angle) *
			Matrix.CreateTranslation(new Vector3(self.Pos, 0.0f));

		}

		public bool CollidesWith(Rectangle r)
		{
			Rectangle self1BoundRect = self.RealDestRect;
			Rectangle self2BoundRect = r;

			if (self2BoundRect.Intersects(self1BoundRect))
			{
				Rectangle destRect = self.DestinationRect;

				int x = self2BoundRect.X;
				int y = self2BoundRect.Y;
				int width = self2BoundRect.Width;
				int height = self2BoundRect.Height;

				Matrix otherTransform = Matrix.CreateTranslation(new Vector3(x, y, 0));

				return Collisions.IntersectPixels(otherTransform, width, height, null, selfTransform, destRect.Width, destRect.Height, data);
			}

			return false;
		}
	}
}
