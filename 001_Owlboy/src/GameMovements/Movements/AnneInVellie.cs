/*
 * Anne's carryable sprite, anchored at its bottom edge with its horizontal origin moved to 42.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
	public class AnneInVellie : BaseAnneMovement
	{
		public AnneInVellie(Level level, TextureSprite self) : base(level, self)
		{
			MoveHelper.SafeSetOriginBottom(self);
			MoveHelper.SafeChangeOrigin(self, 42, (int)self.origin.Y);
		}
	}
}
