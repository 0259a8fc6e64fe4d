/*
 * A nine-frame BaseProjection that sets its sbOffsetAbove value to -30 and inherits fading and
 * flicker.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class BonacciAncestorProjection : BaseProjection
	{
		public BonacciAncestorProjection(Level level, TextureSprite self) : base(level, self, 9)
		{
			self.AlterableValues["sbOffsetAbove"] = -30;
		}
	}
}
