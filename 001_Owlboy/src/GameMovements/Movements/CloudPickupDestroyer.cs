/*
 * Registers itself with the level's interactors when created and adds nothing else.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class CloudPickupDestroyer : SpriteAnimator
	{
		public CloudPickupDestroyer(Level level, TextureSprite self) : base(level, self)
		{
			level.AddToInteractors(this);
		}
	}
}
