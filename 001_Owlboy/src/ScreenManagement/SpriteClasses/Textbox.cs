/*
 * Provides a single-line text box drawn as the same nine-slice speech bubble as a button, cached
 * in a render target that is repainted only when Invalidated. A mouse release inside the box
 * selects it, and one outside deselects it. While selected, Update polls the keyboard and appends
 * or removes characters on keys newly pressed since the last poll. Every edit goes through
 * editText, raises TextChanged, copies editText into Text and invalidates the cached image. Enter
 * raises EnterPressed and clears Editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class Textbox : Widget
    {
        private RenderTarget2D tempRenderTarget;
        private RenderTarget2D renderTarget;
        private Texture2D backgroundTexture;
        private Font font;
        /// <summary>
        /// Keyboard state from the previous poll. A key is typed only if it was up here, so holding
        /// a key types it once.
        /// </summary>
        protected KeyboardState LastPressedKeys;
        private int tileHeight;
        private int tileWidth;
        private bool selected;
        /// <summary>
        /// The text being typed, copied into Text after every edit. It is emptied each time the box
        /// becomes selected.
        /// </summary>
        protected string editText;
        /// <summary>
        /// Affects only the bubble tint while selected here, and OnEnterPressed clears it.
        /// </summary>
        protected bool Editing;

        public event EventHandler TextChanged;

        public event EventHandler EnterPressed; 

        /// <summary>
        /// Defaults to a 100 x 20 box.
        /// </summary>
        public Textbox(LoadHandle loadHandle, Widget parent) : this(loadHandle, parent, 100, 20) {}

        public Textbox(LoadHandle loadHandle, Widget parent, int width, int height) : base(loadHandle, parent)
        {
            this.backgroundTexture = TextureHandler.GetTexture("speechBubble", loadHandle);
            this.font = TextureHandler.GetFont("Gulim", loadHandle);

            this.Text = "";
            this.Resize(width, height);
            this.SetMargins(0, 2);
            this.tileWidth = 6;
            this.tileHeight = 13;
            // Every mouse release goes to DoClick, which selects or deselects by position.
            this.MouseUp += this.DoClick;
            this.Invalidated = true;
            // Starting from the current state keeps keys already held at creation from being
            // typed.
            this.LastPressedKeys = Keyboard.GetState();
        }

        public Color TextColor { get; set; }

        public string Text { get; protected set; }

        public override bool Selected
        {
            get 
            {
                return selected;
            }
            set
            {
                // Selecting clears editText but not Text, so old text stays visible until the
                // first keystroke replaces it. With Text "abc", selecting and pressing D gives
                // "d". Clicking inside an already selected box clears editText again.
                selected = value;
                Invalidated = true;
                if (selected)
                {
                    editText = "";
                }
            }
        }

        public override void Draw(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }
            var t = TotalPosition;
            var s = Size;
            // The cached bubble is drawn first, then child widgets on top of it.
            spriteBatch.DrawOffset(texture, new Rectangle(t.X, t.Y, s.X, s.Y), null, Color.White);
            foreach (Widget w in Widgets)
            {
                w.Draw(spriteBatch);
            }
        }

        public override void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }
            // Lost render-target content, for example after a device reset, forces a repaint.
            this.Invalidated |= (this.renderTarget != null && this.renderTarget.IsContentLost);
            if (Invalidated)
            {
                int width = Math.Max(0, Size.X);
                int height = Math.Max(0, Size.Y);
                Rectangle rect = new Rectangle(0, 0, width, height);

                if (renderTarget == null || renderTarget.IsDisposed || renderTarget.Width != Size.X || renderTarget.Height != Size.Y)
                {
                    if (renderTarget != null && !renderTarget.IsDisposed)
                    {
                        renderTarget.Dispose();
                    }

                    renderTarget = TextureHandler.GenerateRenderTarget(
                        GamedevUtility.Utility.Abs(Size.X), GamedevUtility.Utility.Abs(Size.Y), loadHandle);
                }
                // The running batch is ended and the current target saved, so painting can go into
                // this box's target and the caller's state can be restored afterwards.
                spriteBatch.End();
                tempRenderTarget = (RenderTarget2D)spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
                spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                spriteBatch.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                Vector2 single = Vector2.Zero;
                // White when not selected, LightGray when selected, and Gray when selected and
                // Editing.
                Color renderColor = Color.White;
                if (Selected)
                {
                    if (Editing)
                    {
                        renderColor = Color.Gray;
                    }
                    else
                    {
                        renderColor = Color.LightGray;
                    }
                }
                // Middle
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X + tileWidth, rect.Y + tileHeight, rect.X + rect.Width - tileWidth * 2, rect.Y + rect.Height - tileHeight * 2), new Rectangle?(new Rectangle(5 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.None, 0f);
                // Top Middle
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X + tileWidth, rect.Y, rect.Width - tileWidth * 2, tileHeight), new Rectangle?(new Rectangle(4 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.None, 0f);
                // Bottom Middle
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X + tileWidth, rect.Y + rect.Height - tileHeight, rect.Width - tileWidth * 2, tileHeight), new Rectangle?(new Rectangle(4 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.FlipVertically, 0f);
                // Right Middle
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X + rect.Width - tileWidth, rect.Y + tileHeight, tileWidth, rect.Height - tileHeight * 2), new Rectangle?(new Rectangle(3 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.FlipHorizontally, 0f);
                // Left Middle
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X, rect.Y + tileHeight, tileWidth, rect.Height - tileHeight * 2), new Rectangle?(new Rectangle(3 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.None, 0f);
                // Top Left
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X, rect.Y, tileWidth, tileHeight), new Rectangle?(new Rectangle(2 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.None, 0f);
                // Top Right
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X + rect.Width - tileWidth, rect.Y, tileWidth, tileHeight), new Rectangle?(new Rectangle(2 * tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.FlipHorizontally, 0f);
                // Bottom Left
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X, rect.Y + rect.Height - tileHeight, tileWidth, tileHeight), new Rectangle?(new Rectangle(tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.None, 0f);
                // Bottom Right
                spriteBatch.DrawIgnoreScaleAndCamera(backgroundTexture, new Rectangle(rect.X + rect.Width - tileWidth, rect.Y + rect.Height - tileHeight, tileWidth, tileHeight), new Rectangle?(new Rectangle(tileWidth, 0, tileWidth, tileHeight)), renderColor, 0f, single, SpriteEffects.FlipHorizontally, 0f);

                // Drawn in black at a fixed (10, 4). Text wider than the box is cut off at the
                // render target's edge.
                spriteBatch.DrawStringIgnoreScale(font, Text, new Vector2(10, 4), Color.Black);
                spriteBatch.End();
                spriteBatch.GraphicsDevice.SetRenderTarget(tempRenderTarget);
                texture = renderTarget;
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                Invalidated = false;
            }
            base.CreateRenderTargets(spriteBatch);
        }

        public override void Update(double elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            // The keyboard is read only while selected, so LastPressedKeys keeps the state from
            // the last selected frame.
            if (Selected)
            {
                CheckKeyboardInput();
            }
        }

        /// <summary>
        /// Reacts to any mouse button. The test rectangle is built from TotalPosition and Size,
        /// with negative sizes treated as zero.
        /// </summary>
        private void DoClick(object sender, MouseEventArgs me)
        {
            var mPos = me.Position;
            Rectangle r = new Rectangle(this.TotalPosition.X, this.TotalPosition.Y, Math.Max(0, Size.X), Math.Max(0, Size.Y));
            if (r.Contains(mPos))
            {
                Selected = true;
                Invalidated = true;
                return;
            }
            Selected = false;
            Invalidated = true;
        }

        /// <summary>
        /// Handles only keys down now but up in LastPressedKeys. Several new keys in one frame are
        /// applied in the order GetPressedKeys returns them.
        /// </summary>
        protected virtual void CheckKeyboardInput()
        {
            KeyboardState keyState = Keyboard.GetState();
            Keys[] pressedKeys = keyState.GetPressedKeys();
            // Either Shift key counts. Shift changes only letters, 8 and 9.
            bool shiftDown = keyState.IsKeyDown(Keys.LeftShift) || keyState.IsKeyDown(Keys.RightShift);
            foreach (var key in pressedKeys)
            {
                if (LastPressedKeys.IsKeyUp(key))
                {
                    switch (key)
                    {
                        // Modifiers and Oem5 produce no text.
                        case Keys.LeftShift:
                        case Keys.RightShift:
                        case Keys.LeftAlt:
                        case Keys.RightAlt:
                        case Keys.LeftControl:
                        case Keys.RightControl:
                            break;
                        case Keys.Oem5:
                            break;
                        case Keys.Back:
                            // Removes the last typed character. With editText empty, as right
                            // after selecting, it does nothing even though Text may still show
                            // older text.
                            if (editText != null && editText.Length > 0)
                            {
                                RemoveText(editText.Length - 1, 1);
                            }
                            break;
                        case Keys.Space:
                            AddText(' ');
                            break;
                        case Keys.Enter:
                            // Enter adds no character.
                            OnEnterPressed(this, new EventArgs());
                            break;
                        // Keys.D0 to D7 have the values of the characters '0' to '7', so the cast
                        // yields the digit.
                        case Keys.D0:
                        case Keys.D1:
                        case Keys.D2:
                        case Keys.D3:
                        case Keys.D4:
                        case Keys.D5:
                        case Keys.D6:
                        case Keys.D7:
                            AddText((char)key);
                            break;
                        case Keys.D8:
                            // Shift turns 8 into '('; without Shift the cast gives '8'.
                            if (shiftDown)
                            {
                                AddText('(');
                            }
                            else
                            {
                                AddText((char)key);
                            }
                            break;
                        case Keys.D9:
                            // Shift turns 9 into ')'; without Shift the cast gives '9'.
                            if (shiftDown)
                            {
                                AddText(')');
                            }
                            else
                            {
                                AddText((char)key);
                            }
                            break;
                        case Keys.OemPeriod:
                            AddText('.');
                            break;
                        case Keys.OemComma:
                            AddText(',');
                            break;
                        default:
                            // A letter key appends its enum name, lowercased unless Shift is
                            // held: Keys.A gives "a", or "A" with Shift. Other keys are ignored.
                            if (key >= Keys.A && key <= Keys.Z)
                            {
                                AddText(shiftDown ? key.ToString() : key.ToString().ToLowerInvariant());
                            }
                            break;
                    }
                }
            }
            // Saved after the loop so every key this frame is compared against the previous poll.
            LastPressedKeys = keyState;
        }

        /// <summary>
        /// start and length go straight to string.Remove, which throws if they fall outside
        /// editText. TextChanged fires before Text is assigned, so a handler reading Text sees the
        /// previous value. The same order holds in AddText and SetText.
        /// </summary>
        public void RemoveText(int start, int length)
        {
            editText = editText.Remove(start, length);
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
            Invalidated = true;
            Text = editText;
        }

        public void AddText(char added)
        {
            // String concatenation treats a null editText as empty, so appending works even before
            // the box was first selected.
            editText += added.ToString();
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
            Invalidated = true;
            Text = editText;
        }

        public void AddText(string added)
        {
            editText += added;
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
            Invalidated = true;
            Text = editText;

        }

        /// <summary>
        /// Also replaces editText, so later typing appends to this text until the box is selected
        /// again.
        /// </summary>
        public void SetText(string text)
        {
            editText = text;
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
            Invalidated = true;
            Text = editText;

        }

        /// <summary>
        /// Lets subclasses raise TextChanged with their own sender and arguments.
        /// </summary>
        protected void OnTextChanged(object o, EventArgs e)
        {
            if (TextChanged != null)
            {
                TextChanged(o, e);
            }
        }

        protected void OnEnterPressed(object o, EventArgs e)
        {
            // Editing is cleared before handlers run, so they already see it as false.
            Editing = false;
            if (EnterPressed != null)
            {
                EnterPressed(o, e);
            }
        }
    }
}
