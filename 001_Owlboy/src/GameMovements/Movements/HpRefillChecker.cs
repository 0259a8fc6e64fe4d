/*
 * On tick 3 of the level, refills the hero's health if GameInfo.DiedInMap is set and clears that
 * flag, then destroys itself either way.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class HpRefillChecker : SpriteAnimator
	{
		public HpRefillChecker(Level level, TextureSprite self) : base(level, self) {}
		
		public override void Update(Sprite parent)
		{
			if (level.ticks == 3)
			{
				if (GameInfo.DiedInMap)
				{
					GameInfo.DiedInMap = false;
					int amountRestored = level.CurrentPlayerInfo.currentHealth;
					level.CurrentPlayerInfo.currentHealth = level.CurrentPlayerInfo.MaxHealth;
					// amountRestored holds the health from before the refill, so with 4 of 10 the
					// GUI is told 6.
					level.guiRender.setHealth(level.CurrentPlayerInfo.currentHealth - amountRestored);
				}
				
				self.destroy();
			}
		}
	}
}
