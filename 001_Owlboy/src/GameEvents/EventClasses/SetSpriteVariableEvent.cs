/*
 * Writes a string-given value into a public member of a named sprite through ReflectionHelper,
 * then finishes at once. The value is converted by the member's current value type.
 */
namespace Owlboy.GameEvents.EventClasses
{
	public class SetSpriteVariableEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		[EventDebuggerDisplay]
		string spriteName;

		[EventDebuggerDisplay]
		string variableName;

		[EventDebuggerDisplay]
		string value;

		bool property;

		public SetSpriteVariableEvent (EventQueue thisQueue, string spriteName, string variableName, string value, bool property = false) : base (thisQueue)
		{
			this.spriteName = spriteName;
			this.variableName = variableName;
			this.value = value;
			this.property = property;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			Sprite oT = thisQueue.GetSprite (spriteName);
			// By default a field is set. Properties need property set to true, because GetField
			// does not find properties.
			if (!property) {
				ReflectionHelper.SetVariable (variableName, value, oT);
			} else {
				ReflectionHelper.SetProperty (variableName, value, oT);
			}
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
