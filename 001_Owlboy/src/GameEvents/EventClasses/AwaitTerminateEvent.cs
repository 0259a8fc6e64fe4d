/*
 * Lets an event queue run on while watching a condition: createEvent resolves the condition like
 * AwaitConditionEvent, then at once raises onFinish through Finish without destroying itself, and
 * its inherited update keeps evaluating the condition. When it turns true, CheckFinished
 * interrupts the whole queue instead of finishing, then destroys the event.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class AwaitTerminateEvent : AwaitConditionEvent
	{
		public AwaitTerminateEvent(EventQueue thisQueue, EventStringReader re, string luaCode, int currentLine, int oldIncorrectLine)
			: base(thisQueue, re, luaCode, currentLine, oldIncorrectLine)
		{
		}

		public AwaitTerminateEvent(EventQueue thisQueue, string spriteName, string movementName, string functionName, object[] parameterList)
			: base(thisQueue, spriteName, movementName, functionName, parameterList)
		{
		}

		public AwaitTerminateEvent(EventQueue thisQueue, string spriteName, string movementName, string variableName)
			: base(thisQueue, spriteName, movementName, variableName)
		{
		}

		public override void createEvent()
		{
			base.createEvent();
			Finish();
		}

		protected override void CheckFinished(bool ok)
		{
			if (ok)
			{
				thisQueue.Interrupt();
				destroy();
			}
		}
	}
}
