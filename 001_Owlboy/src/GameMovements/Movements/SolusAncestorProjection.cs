/*
 * An eleven-frame BaseProjection with its collision box moved higher and its sbOffsetAbove value
 * set to -30. It also adds a vertical sine-wave bob as an extra animator.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;

namespace Owlboy.GameMovements.Movements
{
	internal class SolusAncestorProjection : BaseProjection
	{
		public SolusAncestorProjection(Level level, TextureSprite self) : base(level, self, 11)
		{
			self.SetCollisionDefinition(-20, -90, 40, 40);
			self.AlterableValues["sbOffsetAbove"] = -30;
			self.AddAnimator(new VerticalSinWaveMovement(level.sprites, self, 0.02f, 4));
		}
	}
}
