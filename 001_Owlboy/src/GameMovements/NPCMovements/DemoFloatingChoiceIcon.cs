/*
 * A fading, clickable label used as an end-of-demo choice. It registers itself as a level
 * interactor, draws its spriteID as centred text, and fades toward targetAlpha, dimmed to 60%
 * unless highlighted. In mouse mode it sets its own highlight and clicks itself. Otherwise a
 * manager sets highlighted and calls Click. Click runs the action named by the onClick argument.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class DemoFloatingChoiceIcon : SpriteAnimator
    {
        private readonly string clickAction;
        private readonly BitmapFontSprite font;
        public float targetAlpha;
        public bool highlighted;

        public DemoFloatingChoiceIcon(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            clickAction = args.Get<string>("onClick");
            self.Visible = true;
            self.Alpha = 0;
            font = new BitmapFontSprite(_spriteHandler, BitmapFonts.PaddedFloatFont);
            font.displayText = self.spriteID;
            font.Layer = self.Layer;
            font.Alpha = 0;
            font.spriteID = self.spriteID + "Text";
            font.SetAlign(Align.Center);
            int w = font.getTextWidth();
            int h = 24;
            self.offsetY = -1000;
            // The hit box is as wide as the text, centred on the sprite, and 24 pixels tall.
            self.SetCollisionDefinition(-w / 2, 0, w, h);
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (Input.mouseControl)
            {
                // Mouse mode recomputes the highlight every frame from the cursor position.
                highlighted = self.collisionRect.Contains(Input.adjustedMousePos.AsPoint());
                if (highlighted && Input.State.LeftMouseReleased)
                {
                    Click();
                }
            }
            float highlightAlpha = highlighted ? 1.0f : 0.6f;
            // At 0.02 a frame, fading from 0 takes 50 frames to reach a highlighted 1, or 30
            // frames to reach the unhighlighted 0.6.
            self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, targetAlpha * highlightAlpha);
            font.Alpha = self.Alpha;
            font.SetPosition(self.Pos);
        }

        public void Click()
        {
            // The first case starts an external process on a fixed web address. "Title" clears the
            // session's skip flags and sets the exit flag. Any other action, including a missing
            // one, does nothing.
            switch (clickAction)
            {
                case "Steam":
                    // Open link in web browser.
                    System.Diagnostics.Process.Start("http://www.game-homepage.example");
                    break;
                case "Title":
                    // Exit game.
                    GameInfo.ScreenManager.GameSession.ClearSkipFlags();
                    GameInfo.exitGame = true;
                    break;
                default:
                    break;
            }
        }
    }
}
