/*
 * An eleven-frame BaseProjection that sets its sbOffsetAbove value to -30 and inherits show, fade
 * and flicker.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class CombatGuyProjection : BaseProjection
	{
		public CombatGuyProjection(Level level, TextureSprite self) : base(level, self, 11)
		{
			self.AlterableValues["sbOffsetAbove"] = -30;
		}
	}
}
