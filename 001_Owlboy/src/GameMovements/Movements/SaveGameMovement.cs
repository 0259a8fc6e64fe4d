/*
 * Saves or loads one numbered slot of player progress as XML in a folder under the user's profile.
 * Each Update call does at most one save or load until Finished becomes true, and setting Finished
 * back to false makes it run again. A save writes the active level's player info and keeps a copy
 * as the last checkpoint. A load leaves the result in LoadedGame, which is null when the file is
 * empty or can't be read. deleteGame removes the slot file and marks the work finished.
 */
using System;
using Owlboy.ScreenManagement.Animators;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class SaveGameMovement : SpriteAnimator
    {
        public static StorageDevice storageDevice;
        bool finished = false; // Set to true when we're done with the game (initiating a save/load).

        bool doSave = false;
        public int slotNumber = 0;
        SavedGames.SaveGameStructure loadedGame;
        public SavedGames.SaveGameStructure LoadedGame
        {
            get { return loadedGame; }
        }

        public bool Finished
        {
            get { return finished; }
            set { finished = value; }
        }

        public SaveGameMovement(SpriteHandler spriteHandler, bool doSave, int slotNumber)
            : base(spriteHandler)
        {
            this.slotNumber = slotNumber;
            active = true;
            this.doSave = doSave;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Update only starts the work; doSave, chosen in the constructor, decides whether it
            // saves or loads, and finished stops it from repeating on later updates.
            if (active)
            {
                if (!finished)
                {
                    if (doSave)
                    {
                        doSaveGame();
                    }
                    else
                    {
                        loadGame();
                    }
                }
            }
        }

        void doSaveGame()
        {
            // The save, load and delete methods build the same path, so a slot's file is always
            // save{slotNumber}.sav in this folder, which is created if it is missing.
            String s = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            s = System.IO.Path.Combine(s, "Saved Games");
            s = System.IO.Path.Combine(s, "MelviNex");
            s = System.IO.Path.Combine(s, "OwlboyDemo");

            if (!System.IO.Directory.Exists(s))
            {
                System.IO.Directory.CreateDirectory(s);
            }
            String filePath;
            filePath = System.IO.Path.Combine(s, "save" + slotNumber + ".sav");

            // FileMode.Create cuts any older file to zero length first, so a shorter save leaves
            // no leftover bytes behind.
            System.IO.FileStream fileStream = System.IO.File.Open(filePath, System.IO.FileMode.Create);
            serialize(fileStream);
            fileStream.Close();
            finished = true;
        }

        void serialize(System.IO.Stream stream)
        {
            XmlSerializer xmlSerialier = new XmlSerializer(typeof(SavedGames.SaveGameStructure));

            // Save Main Player's Info
            xmlSerialier.Serialize(stream, level.CurrentPlayerInfo);
            // The checkpoint copy is taken after the write, so it matches exactly what is now on
            // disk.
            GameInfo.LastCheckPointSave = SavedGames.SaveGameStructure.CloneStructure(level.CurrentPlayerInfo);

            if (GameInfo.checkmov != null)
            {
                GameInfo.checkmov.Deactivate();
            }
        }

        void deserialize(System.IO.Stream stream)
        {
            XmlSerializer xmlSerialier = new XmlSerializer(typeof(SavedGames.SaveGameStructure));
            try
            {
                // Any failure, such as malformed XML or an empty stream, gives a null LoadedGame,
                // and callers have to handle null.
                loadedGame = (SavedGames.SaveGameStructure)xmlSerialier.Deserialize(stream);
            }
            catch (Exception)
            {
                loadedGame = null;
            }

        }
        void loadGame()
        {
            String s = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            s = System.IO.Path.Combine(s, "Saved Games");
            s = System.IO.Path.Combine(s, "MelviNex");
            s = System.IO.Path.Combine(s, "OwlboyDemo");

            if (!System.IO.Directory.Exists(s))
            {
                System.IO.Directory.CreateDirectory(s);
            }
            String filePath;
            filePath = System.IO.Path.Combine(s, "save" + slotNumber + ".sav");

            // OpenOrCreate creates an empty file when the slot has no save, and reading that empty
            // file fails and gives null.
            System.IO.FileStream fileStream = System.IO.File.Open(filePath, System.IO.FileMode.OpenOrCreate);
            deserialize(fileStream);
            fileStream.Close();
            finished = true;
        }

        public void deleteGame()
        {
            String s = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            s = System.IO.Path.Combine(s, "Saved Games");
            s = System.IO.Path.Combine(s, "MelviNex");
            s = System.IO.Path.Combine(s, "OwlboyDemo");
            if (!System.IO.Directory.Exists(s))
            {
                System.IO.Directory.CreateDirectory(s);
            }

            String filePath;
            filePath = System.IO.Path.Combine(s, "save" + slotNumber + ".sav");

            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
            // Clearing the loaded data and marking the work finished means that a later Update
            // neither loads nor saves for this slot.
            loadedGame = null;
            finished = true;
        }
    }
}
