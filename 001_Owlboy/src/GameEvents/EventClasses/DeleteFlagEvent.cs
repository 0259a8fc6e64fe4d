/*
 * Removes the flag named by key from the current player's game flags, then raises onFinish and
 * destroys itself within createEvent.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class DeleteFlagEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		protected int value;

		protected string key;

		public DeleteFlagEvent (EventQueue thisQueue, string key) : base (thisQueue)
		{
			this.key = key;
		}
		public override void createEvent ()
		{
			base.createEvent ();
			level.CurrentPlayerInfo.gameFlags.Remove (key);
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
