/*
 * A checkpoint that fires when the hero touches any rectangle defined on its sprite. It stores a
 * full-health copy of the player state at this checkpoint's coordinates, makes itself the current
 * checkpoint, and saves to the current slot.
 */
using Microsoft.Xna.Framework;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class CheckpointMultiRect : CheckpointMovement
    {
        public CheckpointMultiRect(Level level, TextureSprite self)
            : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;

            // Setting activated and GameInfo.checkmov below stops later frames from triggering
            // again. Nothing is checked while a cutscene plays.
            if (GameInfo.checkmov != this && !level.CutsceneIsPlaying && !activated)
            {
                foreach (Rectangle rect in self.definedRectangles)
                {
                    if (level.hero.CollidesWith(rect))
                    {
                        // Only the clone stored in LastCheckPointSave gets the health top-up and
                        // step sounds. The live player info receives just the new saved
                        // coordinates.
                        SaveGameStructure backup = SaveGameStructure.CloneStructure(level.CurrentPlayerInfo);
                        backup.currentHealth += 999;
                        backup.heroHealth = backup.MaxHealth;
                        backup.savedX = heroX;
                        backup.savedY = heroY;
                        backup.stepSounds = level.heroMove.GetStepSounds();

                        level.CurrentPlayerInfo.savedX = heroX;
                        level.CurrentPlayerInfo.savedY = heroY;
                        GameInfo.LastCheckPointSave = backup;

                        ResetOtherCheckpoints();

                        activated = true;
                        GameInfo.checkmov = this;
                        level.SaveGame(SaveGameManager.CurrentSlot);
                    }
                }
            }
        }
    }
}
