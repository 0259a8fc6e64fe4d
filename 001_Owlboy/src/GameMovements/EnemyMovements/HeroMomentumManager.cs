/*
 * Passes momentum to the hero when it leaves this sprite after standing on it for more than five
 * ticks. The horizontal amount is either a custom value set for the current tick or the sprite's
 * last movement, scaled by 0.7. Custom values are cleared at the end of each Tick, so they must be
 * set again before every Tick that should use them.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class HeroMomentumManager : ITickable
	{
		private Level level;
		private TextureSprite self;
		private int stoodOnTime;
		private Option<float> customMomentumX;
		private Option<float> customMomentumY;

		public HeroMomentumManager(Level level, TextureSprite self)
		{
			this.level = level;
			this.self = self;
		}

		public void CustomYMomentumThisTick(float momentum)
		{
			customMomentumY = momentum;
		}

		public void CustomMomentumThisTick(float momentum)
		{
			customMomentumX = momentum;
		}

		public void Tick()
		{
			bool standing = HeroStandingOn;
			// Uses the standing count from before this tick, so the launch happens on the first
			// tick off; example: a platform that moved 10 px gives the hero 7.
			if (!standing && stoodOnTime > 5)
			{
				float x = customMomentumX.OrElse(LaunchSpeed);
				float y = customMomentumY.SuchThat(m => m < 0).OrElse(0.0f);
				x *= 0.7f;
				level.heroMove.GiveMomentum(x);
			}
			if (standing)
			{
				stoodOnTime++;
			}
			else
			{
				stoodOnTime = 0;
			}
			customMomentumX = Option<float>.None;
			customMomentumY = Option<float>.None;
		}

		private int LaunchSpeed
		{
			get
			{
				return self.X - self.EarlierX;
			}
		}

		private bool HeroStandingOn
		{
			get
			{
				return Collisions.StandingOn(level.hero, level.heroMove.PlayerGravity, self);
			}
		}
	}
}
