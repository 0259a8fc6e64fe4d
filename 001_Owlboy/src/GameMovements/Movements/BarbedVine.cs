/*
 * Hurts the hero on contact, using a pixel-precise check of this sprite against the hero's
 * collision rectangle each update while isDangerous is true.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class BarbedVine : BaseEnemyMovement
	{
		readonly protected PreciseCollisionChecker collision;
		protected bool isDangerous;

		public BarbedVine (Level level, TextureSprite self) : base (level, self)
		{
			isDangerous = true;
			collision = new PreciseCollisionChecker(level, self);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Subclasses can clear isDangerous to stop contact damage while keeping the rest of
			// the update; DryVine does this once it starts burning.
			if (isDangerous)
			{
				bool isCollliding = collision.CollidesWith(level.hero.collisionRect);
				if (isCollliding)
				{
					level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0);
				}
			}
		}


	}
}
