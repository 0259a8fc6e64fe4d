/*
 * Adds a named item to the current player's inventory as a one-step event: createEvent passes the
 * stored name and amount to AddItem, raises onFinish and destroys itself at once.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
	public class AddItemEvent : GameEvent
	{
		private string itemName;

		private int amount;

		public override event EventFinishedHandler onFinish;

		public AddItemEvent(EventQueue thisQueue, string itemName, int amount)
			: base(thisQueue)
		{
			this.itemName = itemName;
			this.amount = amount;
		}

		public override void createEvent()
		{
			base.createEvent();
			level.CurrentPlayerInfo.AddItem(itemName, amount);
			this.onFinish(this, new EventFinishedArgs());
			destroy();
		}
	}
}
