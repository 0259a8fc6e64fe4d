/*
 * Asks the player to keep a new resolution and reverts it after 10 seconds without an answer. The
 * caller supplies ConfirmAction and RevertResolutionAction. Confirm, Revert and the timeout in
 * Update share decisionMade, so at most one of them runs its hook and exits the screen. This
 * dialog saves no options and does not touch fullscreen mode.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{
    public class ConfirmResolutionController : MenuController
    {
        public Action ConfirmAction;
        public Action RevertResolutionAction;

        private readonly Cursor cursor;
        private Label countdownLabel;

        private DateTime startTime;
        private bool decisionMade;

        public ConfirmResolutionController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            cursor = new Cursor(screen, self, this);
            self.SpriteRenderer = new GenericRenderer(self, cursor.Draw);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            countdownLabel = screen.MenuSprites["Countdown"].MustGetAnimator<Label>();
            Sprite camTarget = screen.MenuSprites["CamTarget"];
            screen.Camera.setTarget(camTarget);
            screen.Camera.fixTarget();
            startTime = DateTime.Now;
            SetMenuGroup("resdialog");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            cursor.Update(self);

            TimeSpan span = DateTime.Now - startTime;

            TimeSpan max = TimeSpan.FromSeconds(10);
            // Whole seconds are truncated before the subtraction, so the label counts from 10 down
            // to 1, and the revert fires once 10 full seconds have passed.
            int secondsLeft = (int)max.TotalSeconds - (int)span.TotalSeconds;

            if (secondsLeft > 0)
            {
                countdownLabel.Text = Localizer.Lang.GetString("Reverting in ") + secondsLeft + Localizer.Lang.GetString(" seconds...");
            }
            else if (!decisionMade)
            {
                // The flag is set here as well as in Revert, so the timeout cannot fire again
                // while the screen exits and later button clicks are ignored.
                decisionMade = true;
                RevertResolutionAction?.Invoke();
                screen.ExitScreen();
            }
        }

        public void Confirm(object obj)
        {
            if (decisionMade)
            {
                return;
            }
            decisionMade = true;

            ConfirmAction?.Invoke();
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
            screen.ExitScreen();
        }
    }
}
