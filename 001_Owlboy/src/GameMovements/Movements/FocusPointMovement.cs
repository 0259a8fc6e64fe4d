/*
 * Registers its sprite as a focus point with the hero's focus controller at construction. It then
 * lets callers switch that point on or off, hand the camera to a target sprite through Focus, and
 * give it back through FocusOnHero. The animator is left inactive, and Tick runs a single Update
 * with it switched on.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	[System.Obsolete]
	public class FocusPointMovement : SpriteAnimator
	{
		private bool _isFocusedOn;
		public TextureSprite sprFocusPoint;
		public Rectangle insideRect;
		public PointOfFocus focusPoint;
		private int insideRadius = 400;
		private float percentage = 50f;
		public int focusPointPriority = 1;
		public float zoom = -1f;
		public float zoomInPerStep = 0.05f;

		public FocusPointMovement(Level level, TextureSprite self, int insideRadius) : this(MovementCreator.buildingSprites, self, insideRadius)
		{
		}

		public FocusPointMovement(SpriteHandler spriteHandler, TextureSprite self, int insideRadius) : base(spriteHandler, self)
		{
			// Uses the default factor 50, priority 0, active from the start and no zoom of its
			// own.
			base.active = false;
			this.focusPoint = this.level.heroMove.focusPoint.AddFocusPoint(this.self, insideRadius, 50f, 0, true, -1f);
			if (self.definedRectangles != null)
			{
				this.focusPoint.insideRect = this.self.definedRectangles[0];
			}
		}

		/// <summary>
		/// With limitToDefinedRect false, only insideRadius can bring the hero into range.
		/// </summary>
		public FocusPointMovement(SpriteHandler spriteHandler, TextureSprite self, int insideRadius, bool activeFromStart, int factor = 50, float zoom = -1f, bool limitToDefinedRect = true) : base(spriteHandler, self)
		{
			base.active = false;
			this.focusPoint = this.level.heroMove.focusPoint.AddFocusPoint(self, insideRadius, factor, 0, activeFromStart, zoom);
			if (limitToDefinedRect && self.definedRectangles != null)
			{
				this.focusPoint.insideRect = this.self.definedRectangles[0];
			}
		}

		public void Activate()
		{
			this.focusPoint.isActive = true;
		}

		public void Deactivate()
		{
			this.focusPoint.isActive = false;
		}

		public void Focus()
		{
			this.level.currentFocusPointPriority = this.focusPointPriority;
			this.level.cam.setTarget(this.sprFocusPoint);
			this._isFocusedOn = true;
		}

		public void ActivateAndFocus()
		{
			this.focusPoint.isActive = true;
		}

		/// <summary>
		/// Acts only after Focus has been called, and then resets the level priority to 0 before
		/// returning the camera to the hero.
		/// </summary>
		public void FocusOnHero()
		{
			if (this._isFocusedOn)
			{
				this.level.currentFocusPointPriority = 0;
				this.level.heroMove.Focus();
			}
		}

		/// <summary>
		/// Turns active on just for this one Update, then leaves the animator inactive again.
		/// </summary>
		public void Tick()
		{
			base.active = true;
			this.Update(this.self);
			base.active = false;
		}
	}
}
