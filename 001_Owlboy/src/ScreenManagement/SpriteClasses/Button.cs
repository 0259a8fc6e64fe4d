/*
 * Draws a clickable speech-bubble button whose look is painted once into its own render target and
 * reused until something marks it Invalidated. CreateRenderTargets repaints the nine-slice
 * "speechBubble" background and the text into that target, and Draw only copies the result to the
 * screen. The button's Size always comes from the measured text plus the bubble borders. Update
 * turns Selected on while a click is held over the button, and a left release inside it raises
 * Clicked.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class Button : Widget
    {
        private const string DefaultFont = "Gulim";
        /// <summary>
        /// Pixel size of one slice of the bubble texture. The slices sit side by side in one row,
        /// so slice n starts at x = n * tileWidth.
        /// </summary>
        private int tileHeight;
        private int tileWidth;
        private Font font;
        /// <summary>
        /// Off-screen target holding the painted bubble and text. It is kept between frames and
        /// handed to Draw through texture after each repaint.
        /// </summary>
        private RenderTarget2D renderTarget;
        /// <summary>
        /// Target that was bound before a repaint, restored once the repaint ends.
        /// </summary>
        private RenderTarget2D tempRenderTarget;
        private Texture2D backgroundTexture;
        private Vector2 textSize;
        /// <summary>
        /// Selected as of the previous Update, so a repaint happens only when it changes.
        /// </summary>
        private bool selectedLast;

        public event EventHandler TextChanged;

        public event EventHandler Clicked;

        public Button(LoadHandle handle, Widget parent, string text, string fontName = null): base(handle, parent)
        {
            backgroundTexture = TextureHandler.GetTexture("speechBubble", handle);
            font = TextureHandler.GetFont(string.IsNullOrEmpty(fontName) ?
                DefaultFont : fontName, handle);
            this.Text = text;
            this.Color = Color.Black;
            this.tileHeight = 13;
            this.tileWidth = 6;
            // Clicked is driven by MouseUp, so it fires on release, not on press.
            this.MouseUp += CheckButtonPressed;
            // Size must exist before the first paint, and Invalidated forces that first paint.
            RecalculateSize();
            this.Invalidated = true;
        }

        public Color Color { get; set; }

        public string Text { get; protected set; }

        /// <summary>
        /// Only copies the cached texture, so nothing shows until CreateRenderTargets has run once.
        /// </summary>
        public override void Draw(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }
            if (texture != null)
            {
                Point p = this.TotalPosition;
                spriteBatch.DrawOffset(texture,
                    new Rectangle(p.X, p.Y, this.Size.X, this.Size.Y),
                    null, Color.White);
            }
        }

        public override void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }
            // A render target's content can be lost, for example on a device reset, so lost
            // content is treated like any other reason to repaint.
            this.Invalidated |= (this.renderTarget != null && this.renderTarget.IsContentLost);
            if (Invalidated)
            {
                int width = Math.Max(0, Size.X);
                int height = Math.Max(0, Size.Y);
                Rectangle rect = new Rectangle(0, 0, width, height);

                // Recreated only when missing, disposed, or of a different size than the button.
                // The old target is disposed first.
                if (renderTarget == null || renderTarget.IsDisposed || renderTarget.Width != Size.X ||
                    renderTarget.Height != Size.Y)
                {
                    if (renderTarget != null && !renderTarget.IsDisposed)
                    {
                        renderTarget.Dispose();
                    }

                    renderTarget = TextureHandler.GenerateRenderTarget(
                        GamedevUtility.Utility.Abs(Size.X), GamedevUtility.Utility.Abs(Size.Y),
                        loadHandle);
                }
                // A batch can't switch targets while running. So it is ended, the current target
                // is remembered, and a new batch is begun on the button's target. If nothing was
                // bound, the saved value is null, and restoring it brings back the back buffer.
                spriteBatch.End();
                tempRenderTarget = (RenderTarget2D)spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
                spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                // Cleared to transparent so the bubble's rounded corners show whatever is behind
                // them.
                spriteBatch.GraphicsDevice.Clear(new Color(0, 0, 0, 0));
                // Nine slices are drawn: fixed-size corners, edges stretched along one axis, and a
                // centre stretched both ways. The source slices are the bottom corner at
                // 1*tileWidth, top corner at 2*tileWidth, side at 3*tileWidth, top edge at
                // 4*tileWidth and centre at 5*tileWidth. Right and bottom pieces reuse these
                // flipped.
                Vector2 single = Vector2.Zero;
                // The whole bubble is tinted gray while Selected, as press feedback.
                Color renderColor = this.Selected ? Color.Gray : Color.White;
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

                // Text sits 6 px from the left and 3 px plus a quarter of its height from the top.
                // For text 14 px high, y = 3 + 3 = 6, because the cast drops the .5.
                Point relPos = new Point(0, 0);
                relPos.X += 6;
                relPos.Y += 3;
                relPos.Y += (int)(textSize.Y / 4);

                spriteBatch.DrawStringIgnoreScale(font, Text, GamedevUtility.Utility.AsVector2(relPos), Color);
                spriteBatch.End();
                // The caller's target and batch settings are restored, so its drawing continues
                // where it left off.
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
            // Recomputed every frame, not latched: true only while a click is held with the cursor
            // over the button.
            Selected = mouse.HasClick() && BoundingRect.Contains(mouse.Position);

            // Repainting only on a flip avoids a render-target switch every frame.
            if (Selected != selectedLast)
            {
                Invalidated = true;
                selectedLast = this.Selected;
            }
        }

        private void Handle(object sender, MouseEventArgs me)
        {
            me.Handled = true;
        }

        private void CheckButtonPressed(object sender, MouseEventArgs me)
        {
            // Releasing after dragging off the button raises nothing, because the release position
            // must lie inside BoundingRect.
            if (me.Button != MouseButton.Left)
            {
                return;
            }
            var mPos = me.Position;
            if (BoundingRect.Contains(mPos))
                if(Clicked != null)
                    Clicked(this, new EventArgs());
        }

        /// <summary>
        /// TextChanged fires before the size is recalculated, so a handler sees the new Text but
        /// the old Size.
        /// </summary>
        public void SetText(string text)
        {
            Text = text;
            if (TextChanged != null)
            {
                TextChanged(this,new EventArgs());
            }
            RecalculateSize();
            Invalidated = true;
        }

        /// <summary>
        /// Measured text plus one side slice on each side, plus one tile height vertically. Text
        /// measuring 40 x 14 gives 52 x 27.
        /// </summary>
        private void RecalculateSize()
        {
            textSize = font.MeasureString(Text);
            var newSize = GamedevUtility.Utility.AsPoint(textSize);
            newSize.X += tileWidth * 2;
            newSize.Y += tileHeight;
            Size = newSize;
        }
    }
}
