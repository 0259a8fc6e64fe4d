/*
 * Drives a plain confirmation dialog. It fixes the camera on the CamTarget sprite and switches to
 * the "confirm" menu group. The caller can then fill in the headline and up to five description
 * lines, and Close exits the screen.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{
    public class ConfirmMenuController : MenuController
    {
        private readonly Cursor cursor;

        public ConfirmMenuController(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            cursor = new Cursor(screen, self, this);
            self.SpriteRenderer = new GenericRenderer(self, cursor.Draw);
            self.Visible = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            Sprite camTarget = screen.MenuSprites["CamTarget"];
            screen.Camera.setTarget(camTarget);
            screen.Camera.fixTarget();
            SetMenuGroup("confirm");
        }

        /// <summary>
        /// A yellow tint is applied on every call and replaces any tint set by the layout.
        /// </summary>
        public void SetHeadline(string text)
        {
            PaddedLabel headline = screen.MenuSprites["Headline"].MustGetAnimator<PaddedLabel>();
            headline.Text = text;
            headline.Tint = Microsoft.Xna.Framework.Color.Yellow;
        }

        public void SetDescription(string text)
        {
            // Each newline-separated line goes to its own label. Missing lines become empty
            // strings, so stale text is cleared, and lines after the fifth are not shown. For
            // "A\nB" the first two labels get A and B and the other three are blanked.
            var lines = text.Split('\n');
            SetDescription("Description", lines.GetMaybe(0).OrElse(""));
            SetDescription("Description2", lines.GetMaybe(1).OrElse(""));
            SetDescription("Description3", lines.GetMaybe(2).OrElse(""));
            SetDescription("Description4", lines.GetMaybe(3).OrElse(""));
            SetDescription("Description5", lines.GetMaybe(4).OrElse(""));
        }

        private void SetDescription(string name, string text)
        {
            PaddedLabel description = screen.MenuSprites[name].MustGetAnimator<PaddedLabel>();
            description.Text = text;
        }

        public void Close(object obj)
        {
            screen.ExitScreen();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            cursor.Update(cursor.self);
        }
    }
}
