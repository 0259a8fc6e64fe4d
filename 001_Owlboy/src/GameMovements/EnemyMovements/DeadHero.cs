/*
 * Starts the hero's death sequence on a separate greyed-out screen that updates only the hero. It
 * attaches a death-effect animator that is set not to restart and to stop before its spin, and the
 * screen's end test is that animator's done flag.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.EnemyMovements
{
	internal class DeadHero : SpriteAnimator
	{
		private DeathScreenManager deathEffect;

		public DeadHero(Level level, TextureSprite self) : base(level, self)
		{

		}

		public void SelectivelyUpdate(int ticks)
		{
			var screen = new SelectiveUpdateScreen(
				level,
				IsDeathEffectOver,
				new Sprite[]
				{
					level.hero
				}
			);
			screen.fadeToGrey = true;
			GameInfo.ScreenManager.AddScreen(screen, -1);
			deathEffect = new DeathScreenManager(
				screen.sprites,
				level,
				level.hero,
				screen,
				level.hero.Layer,
				screen.sprites.Camera
			);
			deathEffect.dontRestart = true;
			deathEffect.stopBeforeSpin = true;
			level.hero.AddAnimator(deathEffect);
		}

		private bool IsDeathEffectOver()
		{
			return deathEffect.done;
		}
	}
}
