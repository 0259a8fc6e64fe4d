/*
 * A variant of the elevator float with a small fixed turn rate. It holds the sprite's gravity off
 * on every active frame and ends the effect once the hero is carrying the gunner.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class D3GeddyFloat : D3ElevatorFloat
	{
		public D3GeddyFloat(Level level, TextureSprite self, int origX, int origY) : base(level, self, origX, origY)
		{
			rotateSpeed = 0.0012f;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			// Switched off each frame rather than once, so anything that turns gravity back on is
			// undone on the next frame.
			self.MustGetAnimator<Gravity>().active = false;
			if (level.heroMove.IsCarryingGunner())
			{
				RemoveThis();
			}
		}
	}
}
