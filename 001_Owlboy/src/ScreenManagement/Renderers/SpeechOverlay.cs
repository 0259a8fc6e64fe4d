/*
 * Slides a two-line speech box in from x 640, types the dialogue out one character at a time, and
 * slides it back out when skip is pressed after the text is complete. Say starts a run only while
 * the sprite is inactive; Update then drives a three-state machine of Appearing, Drawing and
 * Hiding. The CurrentState setter restarts the slide progress and holds or releases the main game
 * frame and both lock-on systems. Each change to the displayed text marks the generated renderer
 * for redraw.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System.Text;

namespace Owlboy.ScreenManagement.Renderers
{
    public class SpeechOverlay : SpriteAnimator
    {
        const int TargetXPosition = 230;
        const int TargetYPosition = 30;

        const int TileWidth = 6, TileHeight = 13;
        const int CharDelay = 3;

        readonly Texture2D gunnerPortraits;
        readonly Texture2D texture;
        readonly StringBuilder[] displayedLines;
        readonly Font font;
        
        /// <summary>
        /// Counts down Update calls, first between typed characters and then, once the text is
        /// complete, before a skip press may close the box.
        /// </summary>
        int charDelay;
        int currentLine;
        int currentChar;
        bool completed;
        bool skippedManually;

        /// <summary>
        /// Slide progress from 0 to 1, advanced by 0.08 per update, so 12 updates reach 0.96 and
        /// the 13th finishes the slide.
        /// </summary>
        float showRatio;
        State m_state;

        public SpeechOverlay(SpriteHandler spriteHandler, TextureSprite self) : base(spriteHandler, self)
        {
            texture = TextureHandler.GetTexture("speechBubble", spriteHandler.GameScreen.LoadHandle);
            font = TextureHandler.GetFont("SpriteFont1", spriteHandler.GameScreen.LoadHandle);

            self.UpdateOffscreen = true;

            // Two text lines plus padding. Utility.Min keeps the larger of this and 26, so 26 is
            // a floor on the height, not a cap.
            var height = font.Height * 2 + 8;
            var minHeight = 26;
            height = Utility.Min(height, minHeight);

            Rectangle rect = new Rectangle(0, 0, 400, height);
            self.X = 640;
            self.Y = TargetYPosition;
            self.Width = rect.Width;
            self.Height = rect.Height;
            self.SetDestinationRectBounds(rect.Width, self.Height);
            Speaker = Gunner.None;
            charDelay = CharDelay;
            completed = true;

            displayedLines = new StringBuilder[]
            {
                new StringBuilder(),
                new StringBuilder(),
            };

            // The box goes through GenerateFunction while DrawFunction is left empty;
            // MarkNeedsRedraw is called whenever the displayed text changes.
            var overlayRenderer = new GeneratedSpriteRenderer(spriteHandler, self, self.Width, self.Height);
            overlayRenderer.GenerateFunction = CreateBackground;
            overlayRenderer.DrawFunction = DrawNothing;
            self.SpriteRenderer = overlayRenderer;
            self.Active = false;
            self.Visible = false;
            gunnerPortraits = TextureHandler.GetTexture("imgGunnerIcons", spriteHandler.GameScreen.LoadHandle);
        }

        private void DrawNothing(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
        }

        private State CurrentState 
        { 
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Appearing:
                        // Entering Appearing requests a redraw so the cleared text is regenerated,
                        // holds game input and the main frame, and restarts the slide at 0.
                        var renderer = (GeneratedSpriteRenderer)self.SpriteRenderer;
                        renderer.MarkNeedsRedraw();
                        SetLockedToSprite(true);
                        showRatio = 0f;
                        break;
                    // Hiding releases the locks as soon as the slide-out starts and restarts
                    // progress at 0 for the reverse tween.
                    case State.Hiding:
                        SetLockedToSprite(false);
                        showRatio = 0f;
                        break;
                }
            }
        }

        private void SetLockedToSprite(bool value)
        {
            // The three flags always move together, so the game frame and both lock-on systems are
            // held or released as one while the overlay is up.
            level.MainGameFrame.Deactivated = value;
            Input.mouseLockOn.ForceLock = value;
            Input.lockOnSystem.ForceLock = value;
        }

        public Gunner Speaker { get; private set; }
        public string[] DialogueLines { get; private set; }

        public void Say(Gunner speaker, string[] dialogueLines)
        {
            // A Say arriving while a dialogue is active, including during the slide-out, is
            // dropped rather than queued, because Active only goes false once Hiding finishes.
            if (!self.Active)
            {
                Speaker = speaker;
                DialogueLines = dialogueLines;

                foreach (var line in displayedLines)
                {
                    line.Clear();
                }
                completed = false;

                self.Active = true;
                self.Visible = true;
                currentChar = 0;
                currentLine = 0;
                CurrentState = State.Appearing;
            }
        }

        public override void Update(Sprite parent)
        {
            var renderer = (GeneratedSpriteRenderer)self.SpriteRenderer;
            switch (CurrentState)
            {
                case State.Appearing:

                    // Eases from 640 toward the target; the last step pushes the ratio past 1 (to
                    // 1.04), so x is snapped to the exact target before typing begins.
                    showRatio += 0.08f;
                    self.X = (int)Tween.ByFunction(640, TargetXPosition, showRatio, Tween.EaseOutSine);
                    if (showRatio >= 1)
                    {
                        self.X = TargetXPosition;
                        CurrentState = State.Drawing;
                    }
                    break;
                case State.Hiding:
                    
                    showRatio += 0.08f;
                    self.X = (int)Tween.ByFunction(TargetXPosition, 640, showRatio, Tween.EaseOutSine);
                    if (showRatio >= 1)
                    {
                        // The state stays Hiding after this, and the next Say switches it back to
                        // Appearing.
                        self.Active = false;
                    }
                    break;
                case State.Drawing:

                    // Skip while typing fills every line in full at once and sets a 40-update wait
                    // before a later skip can close the box; displayedLines holds two builders, so
                    // this relies on DialogueLines having at most two entries.
                    if (!completed && Input.State.SkipBtn)
                    {
                        for (int i = 0; i < DialogueLines.Length; i++)
                        {
                            var sb = displayedLines[i];
                            var line = DialogueLines[i];
                            sb.Clear();
                            sb.Append(line);

                            renderer.MarkNeedsRedraw();
                            completed = true;
                            charDelay = 40;
                        }
                    }

                    // The press that completed the text also reaches here in the same update but
                    // only brings charDelay from 40 to 39, so closing needs a later press after
                    // the wait.
                    if (completed) //wait a while if finished
                    {
                        --charDelay;
                        if (charDelay <= 0)
                        {
                            if (!skippedManually && Input.State.SkipBtn)
                            {
                                CurrentState = State.Hiding;
                            }
                        }
                    }
                    else //delay characters to look computerish
                    {
                        // With CharDelay at 3, one character is appended every third update.
                        --charDelay;
                        if (charDelay <= 0)
                        {
                            if (!completed)
                            {
                                var lineToAppend = DialogueLines[currentLine][currentChar];
                                displayedLines[currentLine].Append(lineToAppend);
                                renderer.MarkNeedsRedraw();
                            }

                            ++currentChar;
                            // At the end of a line typing moves to the next one; running out of
                            // lines or reaching an empty line ends the dialogue with a 200-update
                            // wait, so for the lines "Hi" and "" typing stops after "Hi".
                            if (currentChar >= DialogueLines[currentLine].Length)
                            {
                                ++currentLine;
                                currentChar = 0;
                                if (currentLine >= DialogueLines.Length ||
                                    DialogueLines[currentLine].Length == 0)
                                {
                                    completed = true;
                                    charDelay = 200;
                                }
                            }

                            // The reset happens only when charDelay was not just set to 200, so
                            // the completion wait is kept.
                            if (charDelay <= 0)
                            {
                                charDelay = CharDelay;
                            }
                        }
                    }
                    break;
            }
        }
        private enum State
        {
            Appearing,
            Drawing,
            Hiding,
        }
        #region Drawing
        private void CreateBackground(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
        }

        private void DrawText(ScaledSpriteBatch spriteBatch, float x, float y)
        {
            // Each builder is drawn as its own row one font height below the last, matching the
            // two-line height the constructor sizes the box for.
            Vector2 stringPos = new Vector2(x, y);

            foreach (var sb in displayedLines)
            {
                spriteBatch.DrawStringIgnoreScale(font, sb.ToString(), stringPos, Color.Black);
                stringPos.Y += font.Height;
            }
        }

        private void DrawTile(ScaledSpriteBatch spriteBatch, Rectangle destRect, Rectangle srcRect, SpriteEffects flip = SpriteEffects.None)
        {
            spriteBatch.DrawIgnoreScaleAndCamera(texture, destRect, srcRect, Color.White, 0, new Vector2(), flip, 1);
        }
        
        private void DrawPortrait(ScaledSpriteBatch spriteBatch, Gunner speaker)
        {
            // Portraits sit side by side in 48-pixel cells indexed by the Gunner value, so a value
            // of 2 reads from source x 96.
            int srcSideOffset = 48 * (int)speaker;
            Rectangle srcRect = new Rectangle(srcSideOffset, 0, 48, 48);
            // The portrait is drawn at a fixed spot near the box's right end, with y at -13 so it
            // starts above the box origin.
            Rectangle destRect = new Rectangle(336, -13, 48, 48);

            spriteBatch.DrawIgnoreScaleAndCamera(gunnerPortraits, destRect, srcRect, Color.White, 0, new Vector2(), SpriteEffects.None, 1f);
        }
        #endregion
    }
}
