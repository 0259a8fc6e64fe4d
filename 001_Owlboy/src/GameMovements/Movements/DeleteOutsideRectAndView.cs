/*
 * Destroys its sprite once its collision rectangle no longer meets the given rectangle and the
 * sprite is also outside the view. Either condition alone keeps it alive.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DeleteOutsideRectAndView : SpriteAnimator
	{
		private Rectangle rect;

		public DeleteOutsideRectAndView(Level level, TextureSprite self, Rectangle rect)
			: base(level, self)
		{
			this.rect = rect;
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!self.collisionRect.Intersects(rect) && !self.IsInsideView(level))
			{
				self.destroy();
			}
		}
	}
}
