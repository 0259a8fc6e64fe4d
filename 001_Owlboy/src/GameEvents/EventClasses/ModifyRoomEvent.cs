/*
 * Switches several rooms active or inactive in one step, then finishes immediately without waiting
 * for updates.
 */
using System.Collections.Generic;

namespace Owlboy.GameEvents.EventClasses
{
    public class ModifyRoomEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        List<int> roomIds;
        bool activate;

        public ModifyRoomEvent(EventQueue thisQueue, List<int> roomIds, bool activate) : base(thisQueue)
        {
            this.roomIds = roomIds;
            this.activate = activate;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Each id is passed to the level with the same activate value, in list order; a
            // duplicate id is simply set twice.
            foreach (int id in roomIds)
            {
                level.SetRoomActive(id, activate);
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
