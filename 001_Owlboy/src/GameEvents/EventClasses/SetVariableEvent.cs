/*
 * Like the sprite variable event, this writes a string-given value by reflection. The target,
 * however, is the animator that the named sprite returns for movementName. The event finishes at
 * once.
 */
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
	public class SetVariableEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		[EventDebuggerDisplay]
		string spriteName;

		string movementName;

		[EventDebuggerDisplay]
		string variableName;

		[EventDebuggerDisplay]
		string value;

		bool property;

		public SetVariableEvent (EventQueue thisQueue, string spriteName, string movementName, string variableName, string value, bool property = false) : base (thisQueue)
		{
			this.spriteName = spriteName;
			this.movementName = movementName;
			this.variableName = variableName;
			this.value = value;
			this.property = property;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			Sprite oT = thisQueue.GetSprite (spriteName);
			// Reflection then acts on the animator's concrete type, so the member must be declared
			// there as public, not on the sprite.
			var o = oT.GetAnimator (movementName);
			if (!property) {
				ReflectionHelper.SetVariable (variableName, value, o);
			} else {
				ReflectionHelper.SetProperty (variableName, value, o);
			}
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
