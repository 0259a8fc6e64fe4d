/*
 * Forces the zOrder of the sprite it updates to the stored value on every update, so any other
 * change to that sprite's zOrder is overwritten each time.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DepthMovement : SpriteAnimator
	{
		public int zOrder;

		public DepthMovement(SpriteHandler spriteHandler, int zOrder)
			: base(spriteHandler)
		{
			this.zOrder = zOrder;
		}

		public DepthMovement(Level level, int zOrder)
			: base(level)
		{
			this.zOrder = zOrder;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			parent.zOrder = zOrder;
		}
	}
}
