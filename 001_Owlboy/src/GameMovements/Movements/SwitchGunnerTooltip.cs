/*
 * While active and the hero overlaps the sprite's first defined rectangle, shows three tooltips
 * each tick. The bindings are for mouse and keyboard or for gamepad, depending on
 * Input.mouseControl.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SwitchGunnerTooltip : SpriteAnimator
	{
		public SwitchGunnerTooltip(Level level, TextureSprite self) : base(level, self)
		{
			self.zOrder = int.MaxValue;
		}

		public override void Update(Sprite parent)
		{
			if (!active)
			{
				return;
			}
			if (level.hero.CollidesWith(self.definedRectangles[0]))
			{
				if (Input.mouseControl)
				{
					level.guiUpdater.SetTooltipRight("switch", "mouseMiddle");
					level.guiUpdater.SetTooltipLeft("previous", "key", "q");
					level.guiUpdater.SetTooltipLeftTop("next", "key", "e");
				}
				else
				{
					// The gamepad layout gives the top-left tooltip to teleport on Y instead of
					// next, and puts next on RB.
					level.guiUpdater.SetTooltipRight("next", "RB");
					level.guiUpdater.SetTooltipLeft("previous", "LB");
					level.guiUpdater.SetTooltipLeftTop("teleport", "Y");
				}
			}
		}
	}
}
