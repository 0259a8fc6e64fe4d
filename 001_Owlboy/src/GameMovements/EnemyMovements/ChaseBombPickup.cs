/*
 * Makes a chase bomb a pickable, grappleable item. Its web pull first calls Tangle(false) on the
 * linked bomb and then the base pull handling.
 */
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChaseBombPickup : PickUpItem
	{
		public ChaseBombPickup(Level level, TextureSprite self, ChaseBomb chaseBomb, Gravity gravity) : base(level, self, gravity, -6, -12, 0, true, 9)
		{
			this.chaseBomb = chaseBomb;
			CanBePickedUp = true;
			CanBeGrappled = true;
		}
		public override void WebPull(TwigWebAnchor web)
		{
			chaseBomb.Tangle(false);
			base.WebPull(web);
		}

		private ChaseBomb chaseBomb;
	}
}
