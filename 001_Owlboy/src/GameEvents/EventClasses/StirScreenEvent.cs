/*
 * Gets the queue's camera and sets its stir amount to the given magnitude. It finishes at once
 * rather than waiting for the stirring to end.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
namespace Owlboy.GameEvents.EventClasses
{
	public class StirScreenEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		protected CameraMovement camera;

		protected int magnitude;

		public StirScreenEvent (EventQueue thisQueue, int magnitude) : base (thisQueue)
		{
			this.magnitude = magnitude;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			camera = thisQueue.GetCamera ();
			camera.SetStirAmount (magnitude);
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
