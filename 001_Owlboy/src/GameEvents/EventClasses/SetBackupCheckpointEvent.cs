using Microsoft.Xna.Framework;
using Owlboy.SavedGames;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    // This event sets a backup checkpoint to our savegame, but does not clone the Structure to the GameInfo CheckpointSave by default.
    public class SetBackupCheckpointEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        readonly string backupName;
        readonly int heroX, heroY;
        readonly string order;

        public SetBackupCheckpointEvent(EventQueue thisQueue, string order, string backupName, int heroX, int heroY)
            : base(thisQueue)
        {
            this.backupName = backupName;
            this.heroX = heroX;
            this.heroY = heroY;
            this.order = order;
        }

        public override void createEvent()
        {
            base.createEvent();

            // Unlike SetCheckPointEvent, this does not write GameInfo.LastCheckPointSave or save
            // to the slot here.
            AutosaveCheckpoint.SetBackupCheckpoint(order, backupName, level, heroX, heroY);

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
