/*
 * A checkpoint that also writes a backup save. The order string and save name come from the level
 * arguments, and the backup is made once per instance. SetBackupCheckpoint does the same
 * set-and-backup for callers that supply the hero coordinates directly.
 */
using System;
using GamedevUtility;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class AutosaveCheckpoint : CheckpointBase
    {
        private readonly string autosaveName;
        private readonly string order;

        private bool saved;

        public AutosaveCheckpoint(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            autosaveName = args.Get<string>("name");
            order        = args.Get<string>("order");

            // Every "o" is stripped, so an order written as "o12" is stored as "12". TryParse only
            // checks that the rest is an integer; the value kept and passed to TryCreateBackupSave
            // is still the stripped string.
            order = order.Replace("o", "");
            bool isValidOrder = int.TryParse(order, out _);

            if (!isValidOrder)
            {
                throw new ArgumentException("Expected an order that is a valid number.");
            }
        }

        protected override void SetCheckpoint()
        {
            heroX = self.X;
            heroY = self.Y;
            base.SetCheckpoint();

            // The saved flag limits each instance to one backup save, however many times this
            // checkpoint is set.
            if (!saved)
            {
                level.TryCreateBackupSave(order, autosaveName, SaveGameManager.CurrentSlot, true);
                saved = true;
            }
        }

        public static void SetBackupCheckpoint(string order, string name, Level level, int heroX, int heroY)
        {
            CheckpointBase.SetCheckpoint(level, heroX, heroY);
            level.TryCreateBackupSave(order, name, SaveGameManager.CurrentSlot, true);
        }
    }
}
