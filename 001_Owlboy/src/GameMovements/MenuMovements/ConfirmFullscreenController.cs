/*
 * Shows a dialog after a switch to fullscreen that counts down from 15 seconds and returns to
 * windowed mode unless the player confirms. LoadAdditionalContent fixes the camera, starts the
 * clock, pauses audio under the "fullscreenDialog" key and preselects RevertButton. Update then
 * redraws the countdown on every tick and calls Revert once time runs out. Confirm and Revert
 * share the decisionMade flag, so only the first of them acts; whichever runs unpauses the audio,
 * saves the options and exits the screen. The three public actions are optional hooks set by the
 * caller, and each runs before the built-in steps.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{
    public class ConfirmFullscreenController : MenuController
    {
        /// <summary>
        /// Runs first when RestartAudio is triggered, before the wave banks are rebuilt; it may be
        /// left null.
        /// </summary>
        public Action FixAudioAction;
        public Action ConfirmAction;
        public Action RevertResolutionAction;

        private readonly Cursor cursor;
        private Label countdownLabel;
        private Label soundLabel;

        private DateTime startTime;
        /// <summary>
        /// Set by the first of Confirm, Revert or the timeout; any later call returns at once, so
        /// the hooks and ExitScreen run at most once.
        /// </summary>
        private bool decisionMade;

        /// <summary>
        /// Remembers the last focused item, so the focus sound plays only when focus moves to a
        /// different selectable, not on every frame.
        /// </summary>
        private ISelectable lastHighlighted;

        public ConfirmFullscreenController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            cursor = new Cursor(screen, self, this);
            self.SpriteRenderer = new GenericRenderer(self, cursor.Draw);
            self.Visible = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            countdownLabel = screen.MenuSprites["Countdown"].MustGetAnimator<Label>();
            Sprite camTarget = screen.MenuSprites["CamTarget"];
            screen.Camera.setTarget(camTarget);
            screen.Camera.fixTarget();
            startTime = DateTime.Now;

            soundLabel = screen.MenuSprites["SoundLabel"].MustGetAnimator<PaddedLabel>();
            soundLabel.TextAlign = Align.Center;
            // Starts fully transparent; Update fades it in only while the audio button has focus.
            soundLabel.mBitmapFont.Value.Alpha = 0;
            soundLabel.Text = Localizer.Lang.GetString("We sometimes lose audio when fullscreening. If there's no sound, try rebooting the audio.");

            SetMenuGroup("resdialog");
            AudioManager.Pause("fullscreenDialog");
            // With Revert preselected, pressing select straight away undoes the change.
            SelectMenuItem("RevertButton");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            bool showSoundText = false;
            // Only the first highlighted and selectable item counts, because the loop breaks on
            // it.
            foreach (ISelectable selectable in selectables)
            {
                if (selectable.highlighted && !selectable.notSelectable)
                {
                    if (!ReferenceEquals(lastHighlighted, selectable))
                    {
                        AudioManager.PlaySound("ConfirmFullscreenDialogFocusedButton", "brightSelection");
                    }

                    lastHighlighted = selectable;
                    if (selectable.self.spriteID == "AudioButton")
                    {
                        showSoundText = true;
                    }
                    break;
                }
            }

            // Alpha moves 0.05 per update toward the target, so a fade from 0 to 0.7 takes 14
            // updates.
            float targetTextAlpha = showSoundText ? 0.7f : 0f;
            soundLabel.mBitmapFont.Value.Alpha = GamedevUtility.Utility.StepTowards(soundLabel.mBitmapFont.Value.Alpha, 0.05f, targetTextAlpha);

            cursor.Update(self);
            TimeSpan span = DateTime.Now - startTime;
            TimeSpan max = TimeSpan.FromSeconds(15);
            // Both values are truncated before the subtraction: at 0.4 s elapsed this shows 15, at
            // 14.9 s it shows 1, and at 15.0 s secondsLeft reaches 0 and the dialog reverts.
            int secondsLeft = (int)max.TotalSeconds - (int)span.TotalSeconds;
            if (secondsLeft > 0)
            {
                countdownLabel.Text = Localizer.Lang.GetString("Reverting in ") + secondsLeft + Localizer.Lang.GetString(" seconds...");
            }
            else if (!decisionMade)
            {
                Revert(null);
            }
        }

        public void RestartAudio(object obj)
        {
            if (FixAudioAction != null)
            {
                FixAudioAction();
            }

            AudioManager.RemakeWaveBanks();
            // Resetting the clock gives the player a fresh 15 seconds to check the sound after the
            // wave banks are rebuilt.
            startTime = DateTime.Now;
        }

        public void Confirm(object obj)
        {
            if (decisionMade)
            {
                return;
            }
            decisionMade = true;

            ConfirmAction?.Invoke();
            // Saves whatever mode is active now, so the next launch starts in that mode.
            GameInfo.Options.StartInFullscreen = GameInfo.ScreenManager.IsFullScreen;
            GameInfo.Options.Save();
            // Pairs with the Pause call in LoadAdditionalContent.
            AudioManager.Unpause("fullscreenDialog");
            screen.ExitScreen();
        }

        public void Revert(object obj)
        {
            if (decisionMade)
            {
                return;
            }
            decisionMade = true;

            RevertResolutionAction?.Invoke();
            // Revert always leaves windowed mode, besides any resolution revert supplied by the
            // caller, and the next start is windowed too.
            if (GameInfo.ScreenManager.IsFullScreen)
            {
                GameInfo.ScreenManager.ToggleFullScreen();
            }
            GameInfo.Options.StartInFullscreen = false;
            GameInfo.Options.Save();
            AudioManager.Unpause("fullscreenDialog");
            screen.ExitScreen();
        }
    }
}
