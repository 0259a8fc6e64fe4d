/*
 * Advances a part's damage frame by one each time a laser point lands near it, until the frame
 * reaches MaxFrame and the part goes inactive.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class DestructibleDreadnoughtPart : SpriteAnimator
	{
		public DestructibleDreadnoughtPart(Level level, TextureSprite self, int maxFrame) : base(level, self)
		{
			MaxFrame = maxFrame;
		}

		public int MaxFrame { get; private set; }

		public bool CheckCollision(Point laserPoint)
		{
			Rectangle rectangle = new Rectangle(laserPoint.X, laserPoint.Y, 1, 1);
			// Inflating a 1x1 rectangle by 32 on each side gives a 65x65 square centred on the
			// laser point.
			rectangle.Inflate(32, 32);
			if (active)
			{
				if (self.RealDestRect.Intersects(rectangle) && MaxFrame > self.Animator.CurrentFrame)
				{
					self.Animator.CurrentFrame++;
					if(self.Animator.CurrentFrame == MaxFrame)
					{
						active = false;
					}
					return true;
				}
			}
			return false;
		}
	}
}
