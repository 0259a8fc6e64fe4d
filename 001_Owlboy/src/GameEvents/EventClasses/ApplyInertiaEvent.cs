/*
 * Pushes a named sprite by handing an angle and a force to its inertia movements: createEvent
 * looks the sprite up in the queue, gives both values to every InertiaMovement among its animators
 * and finishes at once.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses
{
	public class ApplyInertiaEvent : GameEvent
	{
		private string spriteName;

		private float force;

		private float angle;

		public override event EventFinishedHandler onFinish;

		public ApplyInertiaEvent(EventQueue thisQueue, string spriteName, float angle, float force)
			: base(thisQueue)
		{
			this.spriteName = spriteName;
			this.angle = angle;
			this.force = force;
		}

		public override void createEvent()
		{
			base.createEvent();
			Sprite sprite = thisQueue.GetSprite(spriteName);
			// Every InertiaMovement gets the same values; a sprite with none is left unchanged,
			// and the event still finishes.
			foreach (SpriteAnimator spriteAnimator in sprite.SpriteAnimators)
			{
				if (spriteAnimator is InertiaMovement)
				{
					((InertiaMovement)spriteAnimator).SetAngleAndForce(angle, force);
				}
			}
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
