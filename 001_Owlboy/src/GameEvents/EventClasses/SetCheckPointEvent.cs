using System.Xml.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    // This event sets a checkpoint at the given position, deactivating all the level's checkpoints and saving the game.
    public class SetCheckPointEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        PositionExpression x;
        PositionExpression y;
        Vector2 pos;

        // Sets the checkpoint to the position of the player.
        public SetCheckPointEvent(EventQueue thisQueue) : base(thisQueue)
        {
            // Vector2.Zero marks "use the hero's position"; x and y stay null with this
            // constructor.
            pos = Vector2.Zero;
        }
        // Sets the checkpoint to the specified position.
        public SetCheckPointEvent(EventQueue thisQueue, PositionExpression x, PositionExpression y) : base(thisQueue)
        {
            this.x = x;
            this.y = y;
        }

        public override void createEvent()
        {
            base.createEvent();
            if (GameInfo.aaa_CheckpointsActive)
            {
                // A target of exactly (0, 0) counts as the marker too, so it falls back to the
                // hero's position.
                pos = new Vector2(EvaluatePosition(x), EvaluatePosition(y));
                // The save is a clone, so raising health below does not change the live player
                // state.
                SaveGameStructure save = SaveGameStructure.CloneStructure(level.CurrentPlayerInfo);
                // Health is set high and heroHealth set to MaxHealth, so respawning from this
                // checkpoint gives full health.
                save.currentHealth += 999;
                save.heroHealth = save.MaxHealth;
                TextureSprite tempHero;
                tempHero = level.hero;
                if (pos != Vector2.Zero)
                {
                    save.savedX = (int)pos.X;
                    save.savedY = (int)pos.Y;
                }
                else
                {
                    save.savedX = tempHero.X;
                    save.savedY = tempHero.Y;
                }
                GameInfo.LastCheckPointSave = save;
                // Reset the list of checkpoints, as we've unlocked a new one
                foreach (CheckpointBase item in level.listOfCheckpoints)
                {
                    item.Deactivate();
                }
                // The live player info gets the same position so the save written below matches
                // the checkpoint.
                level.CurrentPlayerInfo.savedX = save.savedX;
                level.CurrentPlayerInfo.savedY = save.savedY;
                // Save the game.
                level.SaveGame(SaveGameManager.CurrentSlot);
            }

            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
