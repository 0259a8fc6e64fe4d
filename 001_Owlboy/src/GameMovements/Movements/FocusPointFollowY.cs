/*
 * Registers its sprite as a focus point with the hero's focus controller, then on each active
 * update moves the sprite to the hero's vertical center so its height tracks the hero.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	[System.Obsolete]
	public class FocusPointFollowY : SpriteAnimator
	{
		private PointOfFocus focusPoint;

		public FocusPointFollowY(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			float factor = 50f;
			if (args.Length != 0)
			{
				factor = GamedevUtility.Parse.AsFloat(args[0]);
			}
			float zoom = 0.75f;
			if (args.Length > 1)
			{
				zoom = GamedevUtility.Parse.AsFloat(args[1]) / 100f;
			}
			// A radius of -1 never passes the distance test, so only the defined rectangle can
			// bring the hero into range.
			this.focusPoint = level.heroMove.focusPoint.AddFocusPoint(self, -1, factor, 0, true, zoom);
			if (self.definedRectangles != null)
			{
				this.focusPoint.insideRect = self.definedRectangles[0];
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (this.active)
			{
				this.self.Y = this.level.hero.CenterY;
			}
		}
	}
}
