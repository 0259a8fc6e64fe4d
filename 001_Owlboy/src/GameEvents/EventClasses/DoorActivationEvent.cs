/*
 * Writes 1 or 0 into the "active" alterable value of a named door, chosen by the constructor flag,
 * then finishes at once. The door comes from the queue's door lookup, not from the general sprite
 * lookup.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class DoorActivationEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string doorName;

		bool isActive;

		public DoorActivationEvent (EventQueue thisQueue, string doorName, bool isActive) : base (thisQueue)
		{
			this.doorName = doorName;
			this.isActive = isActive;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			Sprite door = thisQueue.GetDoor (doorName);
			if (isActive) {
				door.AlterableValues ["active"] = 1;
			} else {
				door.AlterableValues ["active"] = 0;
			}
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
