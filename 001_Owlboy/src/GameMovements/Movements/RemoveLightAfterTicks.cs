/*
 * Counts down ticks on each active update, and once the count reaches zero or below it removes the
 * given light source from the level's darkness control. The sprite itself is not destroyed.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.Movements
{
	public class RemoveLightAfterTicks : SpriteAnimator
	{
		private int numberOfTicks;
		private LightSource light;

		public RemoveLightAfterTicks(Level level, int ticks, LightSource light)
			: base(level)
		{
			active = true;
			numberOfTicks = ticks;
			this.light = light;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				--numberOfTicks;
				if (numberOfTicks <= 0)
					level.darknessControl.RemoveLightSource(light);
			}
		}
	}
}
