/*
 * A ten-frame BaseProjection that sets its sbOffsetAbove value to -30 and inherits fading and
 * flicker.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class AsioAncestorProjection : BaseProjection
	{
		public AsioAncestorProjection(Level level, TextureSprite self) : base(level, self, 10)
		{
			self.AlterableValues["sbOffsetAbove"] = -30;
		}
	}
}
