/*
 * Refills the hero's health to maximum when the event named by the first argument was seen before;
 * on the first encounter it only marks that event seen.
 */
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BossHealthRefill : SpriteAnimator
	{
		public BossHealthRefill(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			GameSession gameSession = GameInfo.ScreenManager.GameSession;
			if (gameSession.IsEventPreviouslySeen(args[0]))
			{
				level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth;
			}
			else
			{
				gameSession.MarkEventSeen(args[0]);
			}
		}
	}
}
