/*
 * Branches the event queue on an exact item count. If the player holds the named item in exactly
 * the given quantity, the queue jumps to the label; otherwise it continues in order. It finishes
 * at once either way.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;
using Owlboy.SavedGames;

namespace Owlboy.GameEvents.EventClasses
{
    public class CheckItemQuantityEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string itemName;
        int quantity;
        string labelToJumpTo;

        public CheckItemQuantityEvent(EventQueue thisQueue, string itemName, int quantity, string labelToJumpTo) : base(thisQueue)
        {
            this.itemName = itemName;
            this.quantity = quantity;
            this.labelToJumpTo = labelToJumpTo;
        }

        public override void createEvent()
        {
            base.createEvent();

            foreach (CurrentItemData item in level.CurrentPlayerInfo.CurrentItems)
            {
                // Both name and quantity must match exactly, so asking for 3 when the player holds
                // 4 does not jump, and the first match ends the search.
                if (item.itemName == this.itemName && item.quantity == this.quantity)
                {
                    thisQueue.JumpToLine(labelToJumpTo);
                    break;
                }
            }

            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
