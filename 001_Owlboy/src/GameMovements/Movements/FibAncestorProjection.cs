using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class FibAncestorProjection : BaseProjection
	{
		/// <summary>
		/// Uses 9 show frames, with a speech offset of -30.
		/// </summary>
		public FibAncestorProjection(Level level, TextureSprite self) : base(level, self, 9)
		{
			self.AlterableValues["sbOffsetAbove"] = -30;
		}
	}
}
