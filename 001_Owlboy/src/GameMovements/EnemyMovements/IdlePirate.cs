/*
 * Busy pirate whose work is standing still. It plays animation 0 when work starts and switches to
 * SpottedHero once the hero is in sight range. Returning to work does nothing.
 */
using GamedevUtility;
using static Owlboy.GameMovements.EnemyMovements.BusyPirate;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class IdlePirate : BusyPirate
	{
		public IdlePirate(Level level, TextureSprite self) : base(level, self)
		{
		}

		protected override void StartedWorking()
		{
			self.Animator.PlayAnimation(0);
		}

		protected override void UpdateWorking()
		{
			if (InSightRange(hero))
			{
				CurrentState = State.SpottedHero;
			}
		}

		protected override void BackToWorkBegin()
		{
		}

		protected override void BackToWorkUpdate()
		{
		}
	}
}
