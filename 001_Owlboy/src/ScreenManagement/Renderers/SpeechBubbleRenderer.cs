/*
 * Draws a speech bubble around a SpeechBubbleSprite's text. CreateRenderTargets runs ahead of
 * Draw. When the text, size, arrow settings or text scale change, it resizes the sprite to fit the
 * full stored text and paints a nine-slice frame, an optional pointer arrow and, unless text is
 * rendered separately, the text into its own render target, then rebinds whatever target was bound
 * before. Draw blits that cached image, scaled about its middle, at the sprite's position. When
 * RenderTextSeparately is set, Draw also paints the text live on top, optionally outlined and
 * split into alternately coloured runs. Every frame piece is one tile from a single horizontal
 * strip in _texture.
 */
using GamedevUtility;
using Owlboy;
using Owlboy.Localization;
using System;
using System.Linq;
using Color = Microsoft.Xna.Framework.Color;
using Font = Owlboy.Font;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using RenderTarget2D = Microsoft.Xna.Framework.Graphics.RenderTarget2D;
using SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects;
using SpriteSortMode = Microsoft.Xna.Framework.Graphics.SpriteSortMode;
using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Owlboy.ScreenManagement.Renderers
{
    public class SpeechBubbleRenderer : SpriteRenderer
    {
        /// <summary>
        /// Pulls the cached image left and up past the frame tile in Draw; OffsetX is also the gap
        /// inserted after earlier text on the same line when a coloured run starts mid-line.
        /// </summary>
        private const int OffsetX = 2;
        private const int OffsetY = 1;
        private readonly SpriteHandler spriteHandler;

        public Texture2D _texture;
        public Font _font;
        public string textureName;
        public bool showArrow { get => m_showArrow; set => m_showArrow = value; }
        public string fontName;
        public bool CenterText;
        public bool RenderTextSeparately;
        /// <summary>
        /// Used only when blitting the cached image; textScale instead stretches the frame inside
        /// the render target and scales the text.
        /// </summary>
        public float scale = 1f;
        public bool m_showArrow = true;
        public bool showContinueArrow = true;
        /// <summary>
        /// When set, the text is drawn four extra times, shifted left, right, up and down, in this
        /// colour underneath the main pass, which outlines it.
        /// </summary>
        public Option<Color> BaseColor { get; set; }
        /// <summary>
        /// Colour for every second run marked by colorChanges; without it a fixed default colour is
        /// used.
        /// </summary>
        public Option<Color> HighlightColor { get; set; }
        /// <summary>
        /// Skips frame and arrows; text is then drawn in FixedColor.
        /// </summary>
        public bool DrawOnlyText { get; set; }
        public Color FixedColor { get; set; }

        public SpeechBubbleRenderer(SpriteHandler spriteHandler, string texture, string font) : this(spriteHandler, texture, font, "")
        {
        }

        public int[] colorChanges;
        /// <summary>
        /// Array.Sort works in place, so the caller's array is reordered too; Draw needs ascending
        /// positions because it toggles between base and highlight colour at each one.
        /// </summary>
        public int[] ColorChanges
        {
            set
            {
                colorChanges = value;
                Array.Sort(colorChanges);
            }
        }

        /// <summary>
        /// int.MinValue means not yet measured: any real size differs from it, so the first
        /// CreateRenderTargets counts as a change, and RemakeRendertarget allocates nothing until
        /// drawnWidth is known.
        /// </summary>
        private int drawnWidth = int.MinValue;
        private int drawnHeight = int.MinValue;
        private int drawnDRectWidth = int.MinValue;
        private int drawnDRectHeight = int.MinValue;
        private RenderTarget2D renderTarget;
        private RenderTarget2D tempRenderTarget;
        /// <summary>
        /// Together with renderArrowOnBottom, records the arrow settings baked into the cached
        /// image; -1 and false differ from the defaults, so the first pass always redraws.
        /// </summary>
        private int renderArrowX = -1;
        private int arrowX = 45;
        private static readonly char[] NewLine = new char[] { '\n' };
        /// <summary>
        /// Vertical padding added to every text Y position.
        /// </summary>
        private int margin = 4;
        /// <summary>
        /// What Draw blits; after each redraw it is the render target itself, and Draw paints
        /// nothing while it is null.
        /// </summary>
        private Texture2D textureTarget;
        private bool arrowOnBottom = true;
        /// <summary>
        /// Size of one tile in the frame strip; stays 0 until SpeechBubbleTileWidth/Height are set.
        /// </summary>
        private int tileWidth;
        private int tileHeight;
        /// <summary>
        /// The displayText baked into the cache, compared each frame to detect a text change.
        /// </summary>
        private string renderText;
        public float textScale = 1f;
        private float lastRenderedScale = 1f;
        private bool renderArrowOnBottom;

        /// <summary>
        /// Phase of the continue arrow's bob, advanced on every Draw.
        /// </summary>
        private float arrowPos;
        private bool needsRedraw;
        /// <summary>
        /// Fixed font used for measuring the bubble and for the main text pass, while _font, loaded
        /// from fontName, draws outlines and gives widths for centring.
        /// </summary>
        private Font font;

        private int lineSpacing;

        /// <summary>
        /// needsRedraw forces the first CreateRenderTargets to paint; resizeAndReload allocates
        /// nothing here because no size is known yet, and textures are only fetched in loadTexture.
        /// </summary>
        public SpeechBubbleRenderer(SpriteHandler spriteHandler, string texture, string font, string tabfont) : base()
        {
            this.font = Owlboy.Font.GetFont("SpriteFont1");
            this.spriteHandler = spriteHandler;
            needsRedraw = true;
            textureName = texture;
            fontName = font;
            resizeAndReload();
        }

        public override void loadTexture()
        {
            _texture = TextureHandler.GetTexture(textureName, spriteHandler.GameScreen.LoadHandle);
            // Assigning through the Font property loads _font from fontName.
            this.Font = fontName;
        }

        public override void resizeAndReload()
        {
            RemakeRendertarget();
            needsRedraw = true;
        }

        public override void unloadContent()
        {
            if (renderTarget != null)
            {
                renderTarget.Dispose();
            }

            if (textureTarget != null)
            {
                textureTarget.Dispose();
            }
        }
        /// <summary>
        /// Loads immediately without changing textureName, so a later loadTexture reloads the
        /// texture named there.
        /// </summary>
        public string Texture
        {
            set
            {
                _texture = TextureHandler.GetTexture(value, spriteHandler.GameScreen.LoadHandle);
            }
        }

        public int SpeechBubbleTileWidth
        {
            get => tileWidth;
            set => tileWidth = value;
        }

        public int SpeechBubbleTileHeight
        {
            get => tileHeight;
            set => tileHeight = value;
        }

        public string Font
        {
            set
            {
                _font = TextureHandler.GetFont(value, spriteHandler.GameScreen.LoadHandle);
            }
        }

        public bool ArrowOnBottom
        {
            get => arrowOnBottom;
            set => arrowOnBottom = value;
        }

        /// <summary>
        /// Horizontal offset of the pointer arrow from the frame's inner left edge; changing it
        /// triggers a redraw.
        /// </summary>
        public int ArrowX
        {
            get => arrowX;
            set => arrowX = value;
        }

        public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
        {
            SpeechBubbleSprite bubble = parent as SpeechBubbleSprite;
            // Text changes only matter when the text is baked into the cache.
            bool textHasChanged = !RenderTextSeparately && bubble != null && bubble.displayText != renderText;
            bool destinationRectChanged = parent.DestinationRect.Width != drawnDRectWidth || parent.DestinationRect.Height != drawnDRectHeight;

            bool otherThingsChanged = false;
            bool propsChanged = renderArrowOnBottom != arrowOnBottom || arrowX != renderArrowX || destinationRectChanged;

            // A tolerance check, so tiny float differences in textScale do not force a redraw
            // every frame.
            bool textScaleChanged = !Utility.IsCloseTo(textScale, lastRenderedScale);
            // needsRedraw is true on the first call, so the check ends before renderTarget, still
            // null then, is touched.
            if (textScaleChanged || textHasChanged || propsChanged || needsRedraw || renderTarget.IsContentLost || otherThingsChanged)
            {
                lastRenderedScale = textScale;
                lineSpacing = font.Height;
                string[] lines = bubble.storedText.Split(NewLine);

                // Sized from storedText, the full text, so the bubble does not grow while
                // displayText is revealed; a text 94 pixels wide gives width 100.
                parent.SetDestinationRectWidth((int)(font.Measure(bubble.storedText).X + 6));
                // Only line breaks add height: one line gives 0, and three lines with a font
                // height of 10 give 20 (10 for a high-res font).
                parent.SetDestinationRectHeight((int)(font.Height * (lines.Length - 1) * (font.highres ? 0.5f : 1f)));

                needsRedraw = false;
                renderText = bubble.displayText;

                renderArrowOnBottom = arrowOnBottom;
                renderArrowX = arrowX;
                
                int width = parent.DestinationRect.Width;
                int height = parent.DestinationRect.Height;
                drawnDRectWidth = width;
                drawnDRectHeight = height;

                // Inner text area offset by one tile; e.g. width 100, height 20, textScale 1.5
                // give 150 by (int)(35 × 1.5) − 15 = 37.
                Rectangle realDest = new Rectangle(tileWidth, tileHeight, (int)(width * textScale), (int)((height + 15) * textScale) - 15);
                // With the arrow on top, the frame moves down one tile to leave room above it.
                if (!arrowOnBottom)
                {
                    realDest.Y += tileHeight;
                }

                // One tile of border on each side; with tileWidth 8 and an inner width of 150 this
                // gives 166.
                drawnWidth = realDest.X + realDest.Width + tileWidth;
                drawnHeight = realDest.Y + realDest.Height + tileHeight;

                // Adds a row of space for the arrow tile below or above the frame.
                if (showArrow)
                {
                    drawnHeight += tileHeight;
                }

                if (renderTarget == null || renderTarget.IsDisposed || drawnWidth != renderTarget.Width || drawnHeight != renderTarget.Height)
                {
                    RemakeRendertarget();
                }

                // Start using rendertarget
                sb.End();
                // Remembers the bound target so it can be restored; with only the back buffer
                // bound there are no bindings, so this is null and restoring it rebinds the back
                // buffer.
                tempRenderTarget = (RenderTarget2D)sb.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
                sb.GraphicsDevice.SetRenderTarget(renderTarget);
                sb.Begin(SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, Microsoft.Xna.Framework.Graphics.DepthStencilState.Default, Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone);

                // Clear target with completely transparent color
                sb.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                // Forces alpha to 255, so the sprite's own text alpha is not baked into the cache.
                Color textColor = new Color(bubble.textColor.R, bubble.textColor.G, bubble.textColor.B, 255);
                if (!DrawOnlyText)
                {
                    // Nine-slice frame from strip tiles: 5 stretched fill, 4 top and bottom edges,
                    // 3 left and right edges, 2 top corners, 1 bottom corners; flips mirror one
                    // tile for the opposite side.
                    DrawPart(sb, realDest, 0, 0, realDest.Width, realDest.Height, 5);
                    DrawPart(sb, realDest, 0, -tileHeight, realDest.Width, tileHeight, 4);
                    DrawPart(sb, realDest, 0, realDest.Height, realDest.Width, tileHeight, 4, SpriteEffects.FlipVertically);
                    DrawPart(sb, realDest, realDest.Width, 0, tileWidth, realDest.Height, 3, SpriteEffects.FlipHorizontally);
                    DrawPart(sb, realDest, -tileWidth, 0, tileWidth, realDest.Height, 3);
                    DrawPart(sb, realDest, -tileWidth, -tileHeight, tileWidth, tileHeight, 2);
                    DrawPart(sb, realDest, realDest.Width, -tileHeight, tileWidth, tileHeight, 2, SpriteEffects.FlipHorizontally);
                    DrawPart(sb, realDest, -tileWidth, realDest.Height, tileWidth, tileHeight, 1);
                    DrawPart(sb, realDest, realDest.Width, realDest.Height, tileWidth, tileHeight, 1, SpriteEffects.FlipHorizontally);

                    if (showArrow)
                    {
                        // Overlaps the frame by 3 pixels: below the bottom edge tile, or above the
                        // top edge when flipped upward.
                        int arrowY = arrowOnBottom ? (realDest.Y + realDest.Height + tileHeight) - 3 : (realDest.Y) - tileHeight * 2 + 3;
                        SpriteEffects eff = arrowOnBottom ? SpriteEffects.None : SpriteEffects.FlipVertically;
                        sb.DrawIgnoreScaleAndCamera(_texture, new Rectangle(realDest.X + arrowX, arrowY, tileWidth, tileHeight), new Rectangle(0, 0, tileWidth, tileHeight), Color.White, 0, Vector2.Zero, eff, 0);
                    }

                    if (!RenderTextSeparately)
                    {
                        // e.g. realDest.X 8, width 100, text width 40 puts the text at 8 + 50 − 20
                        // = 38.
                        int centeredDrawX = CenterText ? (realDest.X + (realDest.Width / 2)) - (_font.GetTextWidth(bubble.displayText) / 2) : realDest.X;
                        if (BaseColor.HasValue)
                        {
                            Color baseColor = BaseColor.Value;
                            // One-pixel outline from four shifted copies in the base colour, drawn
                            // before the main text so it sits underneath.
                            sb.DrawString(_font, bubble.displayText, new Vector2(centeredDrawX - 1, realDest.Y - tileHeight + margin), baseColor * bubble.Alpha);
                            sb.DrawString(_font, bubble.displayText, new Vector2(centeredDrawX + 1, realDest.Y - tileHeight + margin), baseColor * bubble.Alpha);
                            sb.DrawString(_font, bubble.displayText, new Vector2(centeredDrawX, (realDest.Y - tileHeight + margin) - 1), baseColor * bubble.Alpha);
                            sb.DrawString(_font, bubble.displayText, new Vector2(centeredDrawX, (realDest.Y - tileHeight + margin) + 1), baseColor * bubble.Alpha);
                        }
                        // The text starts one tile above the inner area plus the margin, i.e. over
                        // the top edge tile.
                        sb.DrawString(font, bubble.displayText, new Vector2(centeredDrawX, realDest.Y - tileHeight + margin), textColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        renderText = bubble.displayText;
                    }
                }
                else if (!RenderTextSeparately)
                {
                    int centeredDrawX = CenterText ? (realDest.X + (realDest.Width / 2)) - (_font.GetTextWidth(bubble.displayText) / 2) : realDest.X;
                    sb.DrawString(_font, bubble.displayText, new Vector2(centeredDrawX, realDest.Y - tileHeight + margin), FixedColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    renderText = bubble.displayText;
                }

                // Stop using rendertarget
                sb.End();
                // Rebinds the earlier target before the batch restarts, so later sprites draw
                // where they did before.
                sb.GraphicsDevice.SetRenderTarget(tempRenderTarget);
                // From now on Draw blits the freshly painted target.
                textureTarget = renderTarget;

                // Resumes with the shared sort mode so the caller's batch continues as it would
                // have.
                sb.Begin(ScaledSpriteBatch.SpriteSortMode, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, Microsoft.Xna.Framework.Graphics.DepthStencilState.Default, Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone);
            }

            base.CreateRenderTargets(sb, parent);
        }

        /// <summary>
        /// Destination is relative to realDest; the source is tile srcIndex in the strip, i.e. x =
        /// srcIndex × tileWidth, one tile in size.
        /// </summary>
        private void DrawPart(ScaledSpriteBatch batch, Rectangle rect, int xOffset, int yOffset, int width, int height, int srcIndex, SpriteEffects flip = SpriteEffects.None)
        {
            batch.DrawIgnoreScaleAndCamera(_texture, new Rectangle(rect.X + xOffset, rect.Y + yOffset, width, height), new Rectangle(srcIndex * tileWidth, 0, tileWidth, tileHeight), Color.White, 0f, Vector2.Zero, flip, 0f);
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            int width = parent.DestinationRect.Width;
            int height = parent.DestinationRect.Height;
            // Same formula as the cache uses, here only to place the continue arrow.
            Rectangle realDest = new Rectangle(tileWidth, tileHeight, (int)(width * textScale), (int)((height + 15) * textScale) - 15);

            if (parent is SpeechBubbleSprite bubble && textureTarget != null)
            {
                if (parent.ShouldDelete())
                {
                    return;
                }

                // Moves from the sprite's position to the image's top-left, past the left and top
                // frame tiles and the origin.
                float offsetX = -(tileWidth + OffsetX + parent.origin.X);
                float offsetY = -(tileHeight + OffsetY + parent.origin.Y);
                var ncoor = parent.Pos.WithOffset(offsetX + parent.offsetX, offsetY + parent.offsetY);

                // Centres the scaling: width 100 at scale 1.2 is 120 wide, so the image moves 10
                // pixels left; height is treated the same way, including the two frame rows.
                int nheight = height + (2 * tileHeight);

                float tnWidth = width * scale;
                float tnHeight = (height + (2 * tileHeight)) * scale;
                float widthDiff = tnWidth - width;
                float heightDiff = tnHeight - nheight;
                float xDiff = widthDiff / 2;
                float yDiff = heightDiff / 2;
                ncoor = ncoor.WithOffset(-xDiff, -yDiff);

                spriteBatch.ObsoleteDraw(textureTarget, ncoor, new Rectangle(0, 0, textureTarget.Width, textureTarget.Height), parent.DrawingColor, 0, Vector2.Zero, scale, SpriteEffects.None, 0f);

                // Top-left of the text area in world space, used for the live text and the
                // continue arrow.
                int drawX = parent.DestinationRect.X - (int)parent.origin.X;
                int drawY = parent.DestinationRect.Y - (int)parent.origin.Y;

                int topTextOff = 0;
                // Mirrors the frame's one-tile shift down when the arrow is on top.
                if (!arrowOnBottom)
                {
                    topTextOff = tileHeight;
                }

                if (RenderTextSeparately)
                {
                    if (colorChanges == null)
                    {
                        // Above scale 1 the batch restarts in Immediate mode with point clamp
                        // sampling; the usual sort mode is restored after the text.
                        if (textScale > 1)
                        {
                            spriteBatch.End();
                            spriteBatch.Begin(SpriteSortMode.Immediate, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, Microsoft.Xna.Framework.Graphics.DepthStencilState.Default, Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone);
                        }

                        if (BaseColor.HasValue)
                        {
                            Color baseColor = BaseColor.Value;
                            int baseY = drawY - tileHeight + margin + topTextOff;
                            Color drawColor = baseColor * bubble.Alpha;
                            // The outline's shift grows with textScale instead of a fixed pixel.
                            int offset = Utility.Round(textScale);
                            spriteBatch.DrawString(_font, bubble.displayText, new Vector2(drawX - offset, baseY), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                            spriteBatch.DrawString(_font, bubble.displayText, new Vector2(drawX + offset, baseY), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                            spriteBatch.DrawString(_font, bubble.displayText, new Vector2(drawX, baseY - offset), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                            spriteBatch.DrawString(_font, bubble.displayText, new Vector2(drawX, baseY + offset), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        }

                        // Unlike the cached path, the bubble's alpha is applied here.
                        Color textColor = DrawOnlyText ? FixedColor * bubble.Alpha : bubble.textColor * bubble.Alpha;
                        font.DrawOnMap(spriteBatch, bubble.displayText, new Vector2(drawX, drawY - tileHeight + margin + topTextOff), textColor, 1f);
                        renderText = bubble.displayText;
                    }
                    else
                    {
                        // Splits displayText into runs at the sorted colorChanges positions; runs
                        // alternate base colour, highlight colour, base colour. E.g. "ab\ncd" with
                        // [4]: "ab\nc" in base colour, then "d" in highlight.
                        int prevChange = 0;
                        int curChange = 0;
                        bool baseColorNext = true;
                        while (prevChange < bubble.displayText.Length)
                        {
                            int lastChange = prevChange;
                            // The colour is chosen before the toggle below, so it belongs to the
                            // run that ends at this change.
                            Color col = baseColorNext ?
                                (DrawOnlyText ? FixedColor : bubble.textColor) :
                                (HighlightColor.HasValue ? HighlightColor.Value : new Color(67, 89, 153));

                            if (curChange < colorChanges.Length)
                            {
                                // Clamped so change points past the revealed text end the run at
                                // the text's end.
                                prevChange = System.Math.Min(colorChanges[curChange], bubble.displayText.Length);
                                curChange++;
                                baseColorNext = !baseColorNext;
                            }
                            else
                            {
                                // After the last change point, the rest of the text is one run.
                                prevChange = bubble.displayText.Length;
                            }

                            // Counts the line breaks before the run to find which line it starts
                            // on; the text after the last break gives the x offset.
                            string[] linesBefore = bubble.displayText.Substring(0, lastChange).Split(NewLine);
                            SpeechBubbleLocale config = Localizer.Lang.langConfig;
                            int ls = config.LineSpacing;
                            int numLines = linesBefore.Length - 1;
                            // Line pitch is half the font height for high-res fonts, otherwise the
                            // locale's LineSpacing.
                            Microsoft.Xna.Framework.Vector2 offsetFromLast = new Microsoft.Xna.Framework.Vector2(0, numLines * (_font.highres ? _font.Height / 2 : ls));
                            offsetFromLast.X = _font.MeasureString(linesBefore[linesBefore.Length - 1]).X;
                            // Only runs that start mid-line get the gap; e.g. "d" after "c" starts
                            // at width("c") + 2.
                            if (offsetFromLast.X > 0) offsetFromLast.X += OffsetX;//Space size

                            var lines = bubble.displayText.Substring(lastChange, prevChange - lastChange).Split(NewLine);
                            for (int i = 0; i < lines.Length; i++)
                            {
                                if (textScale > 1)
                                {
                                    spriteBatch.End();
                                    spriteBatch.Begin(SpriteSortMode.Immediate, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, Microsoft.Xna.Framework.Graphics.DepthStencilState.Default, Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone);
                                }
                                if (BaseColor.HasValue)
                                {
                                    Color baseColor = BaseColor.Value;
                                    int baseX = drawX + (int)(offsetFromLast.X * textScale);
                                    int baseY = drawY - tileHeight + margin + topTextOff + (int)(offsetFromLast.Y * textScale);
                                    Color drawColor = baseColor * bubble.Alpha;
                                    int offset = Utility.Round(textScale);
                                    spriteBatch.DrawString(_font, lines[i], new Vector2(baseX - offset, baseY), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                                    spriteBatch.DrawString(_font, lines[i], new Vector2(baseX + offset, baseY), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                                    spriteBatch.DrawString(_font, lines[i], new Vector2(baseX, baseY - offset), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                                    spriteBatch.DrawString(_font, lines[i], new Vector2(baseX, baseY + offset), drawColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                                }
                                Vector2 drawPos = new Vector2(drawX + (int)(offsetFromLast.X * textScale), drawY - tileHeight + margin + topTextOff + (int)(offsetFromLast.Y * textScale));
                                font.DrawOnMap(spriteBatch, lines[i], drawPos, col, 1f);
                                renderText = bubble.displayText;
                                numLines++;
                                // Later lines of the same run start at the left edge, one line
                                // lower.
                                offsetFromLast.X = 0;
                                offsetFromLast.Y = numLines * (_font.highres ? _font.Height / 2 : ls);
                            }
                        }
                    }
                }

                // Restores the shared sort mode if Immediate was switched on above.
                if (textScale > 1)
                {
                    spriteBatch.End();
                    spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, Microsoft.Xna.Framework.Graphics.BlendState.NonPremultiplied, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, Microsoft.Xna.Framework.Graphics.DepthStencilState.Default, Microsoft.Xna.Framework.Graphics.RasterizerState.CullNone);
                }

                // Shown only once displayText has caught up with storedText, i.e. the full text is
                // revealed.
                if (showContinueArrow && bubble.displayText.Equals(bubble.storedText))
                {
                    // Step 0.2 per Draw; the 2 × sin term bobs the arrow ±2 pixels, about every 31
                    // draws.
                    arrowPos += 0.2f;
                    int X = (int)(drawX + realDest.Width * scale - (tileWidth * scale));
                    int Y = (int)(drawY + 4 + topTextOff + realDest.Height - (2 * Math.Sin(arrowPos)));
                    Rectangle dest = new Rectangle(X, Y, tileWidth, tileHeight);
                    // Tile 6 of the strip is the continue arrow.
                    spriteBatch.Draw(_texture, dest, new Rectangle(6 * tileWidth, 0, tileWidth, tileHeight), Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// The tint is not applied; this draws exactly as Draw does.
        /// </summary>
        public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
        {
            Draw(spriteBatch, parent);
        }

        private void RemakeRendertarget()
        {
            // Nothing can be allocated before CreateRenderTargets has measured a size.
            if (drawnWidth == int.MinValue) return;

            if (renderTarget != null)
            {
                renderTarget.Dispose();
            }

            if (textureTarget != null)
            {
                textureTarget.Dispose();
            }

            // The texture is created with the same size as the render target.
            renderTarget = TextureHandler.GenerateRenderTarget(drawnWidth, drawnHeight, spriteHandler.GameScreen.LoadHandle);
            textureTarget = TextureHandler.GenerateTexture(renderTarget.Width, renderTarget.Height, spriteHandler.GameScreen.LoadHandle);
        }
    }
}
