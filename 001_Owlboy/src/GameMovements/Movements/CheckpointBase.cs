/*
 * Checkpoint that records the player's progress when the hero touches it. Each checkpoint adds
 * itself to the level's list on construction. On update it fires if the hero meets its first
 * defined rectangle, it is not the current checkpoint, no cutscene plays and it is not already
 * activated. Firing saves a copy of the player info and makes this the one active checkpoint.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class CheckpointBase : SpriteAnimator
    {
        protected int heroX;
        protected int heroY;
        protected bool activated;

        public CheckpointBase(Level level, TextureSprite self) : base(level, self)
        {
            activated = false;
            level.listOfCheckpoints.Add(this);
        }

        public void Deactivate()
        {
            activated = false;
        }

        protected void ResetOtherCheckpoints()
        {
            foreach (var checkmov in level.checkpointList.Values)
                checkmov.Deactivate();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) { return; }
            if (GameInfo.checkmov != this && !level.CutsceneIsPlaying && !activated)
            {
                if (level.hero.Intersects(self.definedRectangles[0]))
                {
                    SetCheckpoint();
                }
            }
        }

        /// <summary>
        /// Other checkpoints are reset before activated is set, so this one stays active even if it
        /// is among those reset.
        /// </summary>
        protected virtual void SetCheckpoint()
        {
            SetCheckpoint(level, heroX, heroY);
            ResetOtherCheckpoints();
            activated = true;
            GameInfo.checkmov = this;
        }


        /// <summary>
        /// Health changes go only into the copy, which becomes LastCheckPointSave; the live player
        /// info gets just the new position before the game is saved to the current slot.
        /// </summary>
        public static void SetCheckpoint(Level level, int heroX, int heroY)
        {
            SaveGameStructure savegame = SaveGameStructure.CloneStructure(level.CurrentPlayerInfo);

            savegame.currentHealth += 999;
            savegame.heroHealth = savegame.MaxHealth;
            savegame.savedX = heroX;
            savegame.savedY = heroY;
            savegame.stepSounds = level.heroMove.GetStepSounds();

            level.CurrentPlayerInfo.savedX = heroX;
            level.CurrentPlayerInfo.savedY = heroY;
            GameInfo.LastCheckPointSave = savegame;
            level.SaveGame(SaveGameManager.CurrentSlot);
        }
    }
}
