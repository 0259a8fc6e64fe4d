/*
 * During the level's first ticks, sets the hero flying if it overlaps the sprite's first defined
 * rectangle, then destroys itself once the tick count passes 2.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class FlyChecker : SpriteAnimator
	{
		public FlyChecker(Level level, TextureSprite self) : base(level, self) {}
		
		public override void Update(Sprite parent)
		{
			if (level.hero.CollidesWith(self.definedRectangles[0]))
			{
				level.heroMove.IsFlying = true;
			}
			if (level.ticks > 2)
			{
				self.destroy();
			}
		}
	}
}
