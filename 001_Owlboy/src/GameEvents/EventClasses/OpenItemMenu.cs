/*
 * Does only the base setup, then raises onFinish and destroys itself at once, so the queue moves
 * straight on.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class OpenItemMenu : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		public OpenItemMenu (EventQueue thisQueue) : base (thisQueue)
		{
		}

		public override void createEvent ()
		{
			base.createEvent ();
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
