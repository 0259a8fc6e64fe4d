/*
 * Destroys the sprite that the queue resolves under spriteName, then raises onFinish and destroys
 * itself, all within the same createEvent call.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class DestroySpriteEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string spriteName;

		public DestroySpriteEvent (EventQueue thisQueue, string spriteName) : base (thisQueue)
		{
			this.spriteName = spriteName;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			Sprite target = thisQueue.GetSprite (spriteName);
			target.destroy ();
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
