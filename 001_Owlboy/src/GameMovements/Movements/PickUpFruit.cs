/*
 * Pickup item base for fruits that forwards the carry offsets and pickup Y offset, with a null
 * gravity object and false as the final option.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class PickUpFruit : PickUpItem
	{
		public PickUpFruit(Level level, TextureSprite self, int carryOffsetX, int carryOffsetY, int yOffsetOnPickup) : base(level, self, null, carryOffsetX, carryOffsetY, yOffsetOnPickup, false)
		{
		}
	}
}
