/*
 * Lets a gamepad choose between the floating choice icons found among the level's interactors,
 * while the icons handle the mouse themselves. Update fades this sprite out in mouse mode and in
 * for gamepad use. It moves the selection left and right with wrap-around, copies it into each
 * icon's highlighted field, and clicks the chosen icon when X or A is released. The nested cursor
 * is built on this same sprite and draws through its GenericRenderer. Its four corner brackets
 * therefore follow the manager's alpha and frame whichever sprite was last selected. choices is
 * filled in LoadAdditionalContent, so ShowChoices and Update depend on that call.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Manages input on the floating choice icons in the ending.
    /// </summary>
    public class DemoChoiceManager : SpriteAnimator
    {
        private readonly DemoCursor cursor;
        private List<DemoFloatingChoiceIcon> choices;
        private int currentChoice;

        public DemoChoiceManager(Level level, TextureSprite self) : base(level, self)
        {
            // Because the cursor shares this sprite, self.DrawingColor inside its Draw carries the
            // alpha faded in Update.
            cursor = new DemoCursor(level, self);
            self.SpriteRenderer = new GenericRenderer(self, cursor.Draw);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Collects every DemoFloatingChoiceIcon registered with the level. Each icon registers
            // itself in its constructor.
            choices = level.Interactors.Are<DemoFloatingChoiceIcon>();
        }

        /// <summary>
        /// Fade in the choice icons.
        /// </summary>
        public void ShowChoices()
        {
            foreach (var choice in choices)
            {
                choice.targetAlpha = 1;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            float cAlpha = Input.mouseControl ? 0 : 1;
            // At 0.02 a frame, a full fade in or out takes 50 frames.
            self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, cAlpha);
            // Gamepad controls the selection...
            if (!Input.mouseControl)
            {
                var input = Input.State;
                // Move cursor
                if (input.RightPressed) currentChoice++;
                if (input.LeftPressed) currentChoice--;
                // Wrap around
                if (currentChoice < 0) currentChoice = 1;
                if (currentChoice > 1) currentChoice = 0;
                var selectedChoice = choices[currentChoice];
                cursor.SelectedSprite = selectedChoice.self;
                // The cursor only advances its pulse while the gamepad is in use. In mouse mode
                // sinstep stays where it was.
                cursor.Update(self);
                // Highlight selected item, deselect the rest.
                foreach (var choice in choices)
                {
                    // In gamepad mode this overwrites every icon's highlight each frame.
                    choice.highlighted = choice == selectedChoice;
                }
                // Confirm choice.
                if (input.XReleased || input.AReleased)
                {
                    selectedChoice.Click();
                }
            }
        }


        private class DemoCursor : SpriteAnimator
        {
            private readonly Texture2D cTopLeft;
            private readonly Texture2D cTopRight;
            private readonly Texture2D cBotLeft;
            private readonly Texture2D cBotRight;
            private float sinstep;
            /// <summary>
            /// Set by the manager. Draw does nothing while it is null.
            /// </summary>
            public Sprite SelectedSprite;

            public DemoCursor(Level level, TextureSprite self) : base(level, self)
            {
                cTopLeft = TextureHandler.GetTexture("Menus\\_Start\\cursorTopLeft_7x7", _spriteHandler.GameScreen.LoadHandle);
                cTopRight = TextureHandler.GetTexture("Menus\\_Start\\cursorTopRight_7x7", _spriteHandler.GameScreen.LoadHandle);
                cBotLeft = TextureHandler.GetTexture("Menus\\_Start\\cursorBotLeft_7x7", _spriteHandler.GameScreen.LoadHandle);
                cBotRight = TextureHandler.GetTexture("Menus\\_Start\\cursorBotRight_7x7", _spriteHandler.GameScreen.LoadHandle);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // At 0.14 per update, the pulse repeats about every 45 updates.
                sinstep += 0.14f;
            }

            public void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer renderer)
            {
                var sprite = SelectedSprite;
                if (sprite == null) return;
                var rect = sprite.DestinationRect;
                int w = rect.Width;
                int h = rect.Height;
                // Move out/inwards over time.
                // Different offset on different ends:
                //  +----o----+      2  1
                //  |         |      1 0| 
                //  o         o      0  3*2
                //  |         |      3*  *
                //  +----o----+           
                int siner = 2 + Utility.Round(Geometry.Sin(sinstep) * 1.5f);
                // siner swings around 2 pixels with the sine, so each bracket moves diagonally
                // away from its corner of the selected sprite's DestinationRect and back again.
                var offset0 = Geometry.ToVector(siner, -Geometry.Rad(135));
                var offset1 = new Vector2(w, 0) + Geometry.ToVector(siner, -Geometry.Rad(45));
                var offset2 = new Vector2(0, h) + Geometry.ToVector(siner, +Geometry.Rad(135));
                var offset3 = new Vector2(w, h) + Geometry.ToVector(siner, +Geometry.Rad(45));
                // This is a destination, despite its name: a 7×7 square at the rect's top-left,
                // shifted for each corner by the offsets above.
                var sourceRect = new Rectangle(rect.X, rect.Y, 7, 7);
                sb.Draw(cTopLeft,  sourceRect.WithOffset(offset0), null, self.DrawingColor, 0, Vector2.Zero, SpriteEffects.None, 0);
                // Each piece's origin is its own matching corner, (7,0), (0,7) or (7,7), so that
                // corner is anchored at the offset point.
                sb.Draw(cTopRight, sourceRect.WithOffset(offset1), null, self.DrawingColor, 0, new Vector2(7, 0), SpriteEffects.None, 0);
                sb.Draw(cBotLeft,  sourceRect.WithOffset(offset2), null, self.DrawingColor, 0, new Vector2(0, 7), SpriteEffects.None, 0);
                sb.Draw(cBotRight, sourceRect.WithOffset(offset3), null, self.DrawingColor, 0, new Vector2(7, 7), SpriteEffects.None, 0);
            }
        }
    }
}
