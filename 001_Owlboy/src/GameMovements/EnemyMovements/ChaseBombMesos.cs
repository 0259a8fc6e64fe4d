/*
 * Limits the chase bomb's damage response to its visible state. A twig web tangles it and an
 * explosion detonates it, each reported as handled. Any other action, or any action on an
 * invisible bomb, returns false.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChaseBombMesos : ChaseBombBorderPatrol
	{
		public ChaseBombMesos(Level level, TextureSprite self, Arguments args) : base(level, self, args)
		{
		}
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (self.Visible)
			{
				if (action == "twigWeb")
				{
					Tangle(true);
					return true;
				}
				else if (action == "explode")
				{
					Explode();
					return true;
				}
			}
			return false;
		}
	}
}
