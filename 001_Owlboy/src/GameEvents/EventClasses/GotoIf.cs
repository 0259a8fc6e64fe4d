/*
 * Conditionally jumps the event queue: createEvent runs the Lua condition once through the
 * converted Lua events, jumps to the label only when it returns true, and finishes at once either
 * way.
 */
using System;

namespace Owlboy.GameEvents.EventClasses
{
	public class GotoIf : GameEvent
	{
		private readonly string luaCode;

		private readonly string label;

		private int currentLine;

		private int oldIncorrectLine;

		public override event EventFinishedHandler onFinish;

		public GotoIf(EventQueue thisQueue, EventStringReader re, string label, string luaCode, int currentLine, int oldIncorrectLine)
			: base(thisQueue)
		{
			this.luaCode = luaCode;
			this.label = label;
			this.currentLine = currentLine;
			this.oldIncorrectLine = oldIncorrectLine;
		}

		public override void createEvent()
		{
			base.createEvent();
			// The line number passed along is oldIncorrectLine, not currentLine.
			bool conditionMet = thisQueue.EventHandler.convertedLuaEvents.RunCondition(luaCode, thisQueue.EventFileName, oldIncorrectLine);
			if (conditionMet)
			{
				thisQueue.JumpToLine(label);
			}
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
