/*
 * Counts down a tick budget on each active update and destroys the parent when the count reaches
 * zero or below. For example, 3 ticks destroys on the third update and 0 destroys on the first.
 * Reset restores the original count.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	public class DestroyAfterTicks : SpriteAnimator, IResettable
	{
		private int numberOfTicks;
		private int origTicks;

		public DestroyAfterTicks(Level level, int ticks)
			: base(level)
		{
			active = true;
			origTicks = numberOfTicks = ticks;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				--numberOfTicks;
				if (numberOfTicks <= 0)
					parent.destroy();
			}
		}
		public void SetTicks(int ticks)
		{
			origTicks = numberOfTicks = ticks;
		}

		#region IResettable Members

		public void Reset()
		{
			numberOfTicks = origTicks;
			active = true;
		}
		#endregion
	}
}
