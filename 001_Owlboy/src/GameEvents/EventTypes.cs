/*
 * Holds a dialogue attribute and three events that start other event queues. Each starter finishes
 * at once after starting its target. StartNewEvent first jumps its own queue to the zzzend label
 * and passes itself to the new queue. The parallel and background starters register the target
 * with LevelCreator.AddEvent when they are constructed and look it up in level.availableEvents
 * when started.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents
{
	public class DialogueEvent : Attribute
	{
		public int NameIndex { get; set; }

		public int LinesBeforeDialogue { get; set; }

		public int NumDialogueLines { get; set; }

		public string[] TriggerLines { get; set; }

		public DialogueEvent(int nameIndex, int linesBeforeDialogue, int numDialogueLines, params string[] triggerLines)
		{
			LinesBeforeDialogue = linesBeforeDialogue;
			NumDialogueLines = numDialogueLines;
			TriggerLines = triggerLines;
			NameIndex = nameIndex;
		}
	}

	public class StartNewEvent : GameEvent
	{
		private string eventName;

		public override event EventFinishedHandler onFinish;

		public StartNewEvent(EventQueue thisQueue, string eventName)
			: base(thisQueue)
		{
			this.eventName = eventName;
		}

		public override void createEvent()
		{
			base.createEvent();
			thisQueue.JumpToLine("zzzend");
			thisQueue.GetAvailableEvents()[eventName].AddNextEvent(this, new EventFinishedArgs());
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}

	/// <summary>
	/// Obsolete makes the compiler warn at each use and names StartParallelEvent as the
	/// replacement.
	/// </summary>
	[Obsolete("Use StartParallelEvent instead.")]
	public class StartBackgroundEvent : GameEvent
	{
		private readonly string eventName;

		public override event EventFinishedHandler onFinish;

		public StartBackgroundEvent(EventQueue thisQueue, string eventName)
			: base(thisQueue)
		{
			this.eventName = eventName;
			GameMovements.LevelCreator.AddEvent(level, eventName);
		}

		public override void createEvent()
		{
			base.createEvent();
			EventQueue eventQueue = level.availableEvents[eventName];
			// The queue is started with no sender or arguments and then flagged as a background
			// queue.
			eventQueue.AddNextEvent(null, null);
			eventQueue.IsBackgroundEvent = true;
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}

	public class StartParallelEvent : GameEvent, GameMovements.NPCMovements.IParallelEventStarter
	{
		private readonly string eventName;

		public override event EventFinishedHandler onFinish;

		public StartParallelEvent(EventQueue thisQueue, string eventName)
			: base(thisQueue)
		{
			this.eventName = eventName;
			GameMovements.LevelCreator.AddEvent(level, eventName);
		}

		public override void createEvent()
		{
			base.createEvent();
			EventQueue eventQueue = level.availableEvents[eventName];
			// Unlike the background starter, it passes itself as the sender and leaves
			// IsBackgroundEvent untouched.
			eventQueue.AddNextEvent(this, null);
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
