/*
 * Registers its sprite as an always-active focus point with a fixed zoom of 0.75 and the radius
 * truncated to int. Each active update then keeps the sprite at the hero's vertical center.
 */
using System;
using System.Runtime.CompilerServices;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	[Obsolete]
	public class FocusPointY : SpriteAnimator
	{
		private PointOfFocus focusPoint;

		public FocusPointY(Level level, TextureSprite self, float insideRadius = 1200f, float percentage = 50f) : base(level, self)
		{
			// Here percentage is used as the pull factor, where 50 means halfway.
			this.focusPoint = level.heroMove.focusPoint.AddFocusPoint(self, (int)insideRadius, percentage, 0, true, 0.75f);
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

		/// <summary>
		/// Changes the pull of the live point at once, so the next focus update uses it; 100 would
		/// move the camera onto the sprite.
		/// </summary>
		public void SetPercentage(float percentage)
		{
			this.focusPoint.factor = percentage;
		}
	}
}
