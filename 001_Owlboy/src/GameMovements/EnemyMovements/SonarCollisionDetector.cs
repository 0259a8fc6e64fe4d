/*
 * Tests whether a rotated, scaled sonar wave touches another sprite, first by box and then by
 * pixels. The wave's collision box is rotated about its origin and moved to its position. Only if
 * that box meets the other sprite's collision rectangle are both world transforms built and the
 * wave texture's pixels compared.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SonarCollisionDetector : ISonarCollisionDetector
    {
        public bool Collided(TextureSprite self, TextureSprite other)
        {
			var pixelCollision = false;
	        var aabb = GamedevUtility.Geometry.RotateRectangle(self.collisionDefinition, self.origin, self.angle);
	        aabb.Offset(self.X,self.Y);
	        
	        var boxIntersection = aabb.Intersects(other.collisionRect);
	        if (boxIntersection)
	        {
		        // The matrices apply left to right: shift by the origin, rotate, scale, then move
		        // to the position.
		        var waveTransform = Matrix.CreateTranslation(-self.origin.X, -self.origin.Y, 0)
		                  * Matrix.CreateRotationZ(self.angle)
		                  * Matrix.CreateScale(self.GetScale())
		                  * Matrix.CreateTranslation(self.X, self.Y, 0);
		        var otherTransform = Matrix.CreateTranslation(-other.origin.X, -other.origin.Y, 0)
		                 * Matrix.CreateRotationZ(other.angle)
		                 * Matrix.CreateScale(other.GetScale())
		                 * Matrix.CreateTranslation(other.X, other.Y, 0);
		        var waveTexture = self.TexRenderer._texture[0];
		        // The buffer is sized from the sprite's width and height and filled from its first
		        // texture.
		        var wavePixels = new Color[self.Width * self.Height];
		        waveTexture.GetData(wavePixels);
		        
		        var intersection = Collisions.IntersectPixels(otherTransform, other.Width, other.Height, null, waveTransform, self.Width,
			        self.Height, wavePixels);
		        if (intersection)
		        {
			        pixelCollision = true;
		        }
	        }

	        return pixelCollision;
		}
    }
}
