/*
 * Marker sprite with a 32 by 32 collision box above its origin; EnemySpiteBat reverses facing on
 * overlap.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyTurner : SpriteAnimator
	{
		public EnemyTurner(SpriteHandler sprHandler, TextureSprite self) : base(sprHandler, self)
		{
			self.collisionDefinition = new Rectangle(-16, -32, 32, 32);
		}
	}
}
