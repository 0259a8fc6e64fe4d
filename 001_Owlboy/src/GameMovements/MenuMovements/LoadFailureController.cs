/*
 * Shows an error dialog when a save file cannot be loaded and offers three ways out: go back, load
 * the slot's latest autosave, or open a local troubleshooting page. The caller fills the dialog in
 * through SetFileName, SetSlot, SetHeadline and SetDescription after content loads. Each action
 * button works in two presses: the first swaps the description for a warning and sets a flag, and
 * the second carries the action out. The flags are never cleared, so after one warning every later
 * press acts at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{
    public class LoadFailureController : MenuController
    {
        private readonly Cursor cursor;
        private FileInfo file;
        /// <summary>
        /// Stays -1 until SetSlot is called; LoadAutosave uses it both to find the autosave files
        /// and as the slot to load into.
        /// </summary>
        private int slot;

        private TexturedButton deleteButton;

        private string errorMessage;

        private bool okPressed;
        private bool loadAutosavePressed;
        private bool troubleshootPressed;

        public LoadFailureController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            slot = -1;
            cursor = new Cursor(screen, self, this);
            self.SpriteRenderer = new GenericRenderer(self, cursor.Draw);
            self.Visible = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            deleteButton = screen.MenuSprites["Delete save"].MustGetAnimator<TexturedButton>();
            Sprite camTarget = screen.MenuSprites["CamTarget"];
            screen.Camera.setTarget(camTarget);
            screen.Camera.fixTarget();
            SetMenuGroup("confirm");
        }

        public void SetFileName(string fileName)
        {
            try
            {
                file = new FileInfo(fileName);
                var headline = screen.MenuSprites["Headline"].MustGetAnimator<PaddedLabel>();
                // Appends "... " and the file's name, without its folder, to the headline text
                // already in the layout.
                headline.Text = headline.Text + "... " + file.Name;
            }
            catch (FileNotFoundException)
            {
                screen.MenuSprites["Delete save"].destroy();
            }
        }

        public void SetSlot(int slot)
        {
            this.slot = slot;
        }

        public void SetHeadline(string text)
        {
            PaddedLabel headline = screen.MenuSprites["Headline"].MustGetAnimator<PaddedLabel>();
            headline.Text = text;
            headline.Tint = Microsoft.Xna.Framework.Color.Yellow;
        }

        /// <summary>
        /// Splits the text on newlines across six labels. Absent lines blank their label, and
        /// anything after the sixth line is dropped, so the five-line warning from Close clears the
        /// sixth label.
        /// </summary>
        public void SetDescription(string text)
        {
            var lines = text.Split('\n');
            SetDescription("Description", lines.GetMaybe(0).OrElse(""));
            SetDescription("Description2", lines.GetMaybe(1).OrElse(""));
            SetDescription("Description3", lines.GetMaybe(2).OrElse(""));
            SetDescription("Description4", lines.GetMaybe(3).OrElse(""));
            SetDescription("Description5", lines.GetMaybe(4).OrElse(""));
            SetDescription("Description6", lines.GetMaybe(5).OrElse(""));
        }

        private void SetDescription(string name, string text)
        {
            PaddedLabel description = screen.MenuSprites[name].MustGetAnimator<PaddedLabel>();
            description.Text = text;
        }

        public void Close(object obj)
        {
            if (!okPressed)
            {
                SetDescription("This will take you to the save select\nmenu, where your non-functional save file will\nbe missing.\nIf you start a new game in that slot, the\nsave file will be lost.");
                okPressed = true;
            }
            else
            {
                screen.ExitScreen();
            }
        }

        public void LoadAutosave(object obj)
        {
            if (!loadAutosavePressed)
            {
                SetDescription($"This will load your latest autosave, if available.\nThis will overwrite your old save, meaning\nyou could lose progress.\nPress again to continue.");
                loadAutosavePressed = true;
                return;
            }

            // A temporary manager, built with null, is used only to list and read this slot's
            // autosaves.
            SaveGameManager tempManager = new SaveGameManager(null);
            string[] autosaves = tempManager.GetAutosaveFiles(slot);
            bool autosaveLoadSuccess = false;

            if (autosaves.Length != 0)
            {
                // Only the last entry in the returned array is tried; if it fails to load, no
                // older autosave is attempted.
                Owlboy.SavedGames.SaveGameStructure firstsave = tempManager.TryLoadGame(autosaves[autosaves.Length - 1]);
                if (firstsave != null)
                {
                    // All screens, this dialog included, are closed before the loading screen
                    // starts, and CurrentSlot is set to the failed slot before the map loads.
                    GameInfo.ScreenManager.ExitAllScreens();
                    SaveGameManager.CurrentSlot = slot;

                    Owlboy.ScreenManagement.LoadingScreen.Load(
                        GameInfo.ScreenManager, (o, e) =>
                        {
                            LevelCreator.MoveToMap(firstsave, slot);
                        }, false, false, false, null, false);
                    autosaveLoadSuccess = true;
                }
            }

            // Covers both an empty autosave list and a null load result; the button text changes
            // and the dialog stays open.
            if (!autosaveLoadSuccess)
            {
                TexturedButton loadAutosaveButton = screen.MenuSprites["Autosave"].GetAnimator<TexturedButton>();
                loadAutosaveButton.Text = "No\nautosave!";
            }
        }

        public void Troubleshoot(object obj)
        {
            if (!troubleshootPressed)
            {
                SetDescription($"This will load a troubleshooting document in your\nbrowser that can help you recover your save file.\nPress again to continue.");
                troubleshootPressed = true;
            }
            else
            {
                // Fullscreen is left first so the browser window opened by OpenDocument is not
                // hidden behind the game.
                if (GameInfo.ScreenManager.IsFullScreen)
                {
                    GameInfo.ScreenManager.ToggleFullScreen();
                }

                var file = Path.Combine("Data", "Help", "troubleshooting.html");
                FileExt.OpenDocument(file);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            cursor.Update(cursor.self);
        }
    }
}
