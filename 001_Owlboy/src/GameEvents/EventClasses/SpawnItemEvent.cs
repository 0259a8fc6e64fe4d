/*
 * Evaluates the two position expressions and asks MovementCreator to create the named quest item
 * at that point, then finishes at once.
 */
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
	public class SpawnItemEvent : GameEvent
	{
		public override event EventFinishedHandler onFinish;

		string itemName;

		PositionExpression x, y;

		public SpawnItemEvent (EventQueue thisQueue, string itemName, PositionExpression x, PositionExpression y) : base (thisQueue)
		{
			this.itemName = itemName;
			this.x = x;
			this.y = y;
		}

		public override void createEvent ()
		{
			base.createEvent ();
			DroppedQuestItem newItem = MovementCreator.CreateQuestItem (itemName, EvaluatePosition (x), EvaluatePosition (y));
			onFinish.Invoke (this, new EventFinishedArgs ());
			destroy ();
		}
	}
}
