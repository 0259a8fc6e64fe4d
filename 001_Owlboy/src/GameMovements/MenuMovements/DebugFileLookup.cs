/*
 * Debug menu that lists the .obm map files in Data/Maps inside a scrollable, clipped box and loads
 * the chosen one. The list is read once, on the first Update; if reading fails, an error string is
 * stored, input is ignored and Draw shows the message with a return prompt instead. Update handles
 * up/down with hold-to-repeat, shoulder-button paging and mouse double clicks, rebuilds the row
 * rectangles every frame and adjusts the scroll offset so the selection stays visible. Draw paints
 * a nine-slice bubble frame and then draws the rows under a scissor rectangle. Loading a map goes
 * through titleScreenController, so that field must be assigned before any load, after which this
 * screen exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;
using Owlboy.Screens;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.MenuMovements;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
    public class DebugFileLookup: MenuSpriteAnimator
    {
        /// <summary>
        /// Size of one piece of the bubble texture; DrawPart reads piece n from x = n * 6.
        /// </summary>
        const int tileWidth = 6;
        const int tileHeight = 13;

        readonly Texture2D speechBubbleTexture;

        /// <summary>
        /// fileList and fileRects are parallel lists, so entry i of one always belongs to entry i
        /// of the other.
        /// </summary>
        List<string> fileList;
        List<Rectangle> fileRects;
        
        /// <summary>
        /// Once set, Update skips all input handling and Draw shows only the error box.
        /// </summary>
        string error;
        Font font;
        /// <summary>
        /// Selected row, clamped to 0..Count-1 each frame; with an empty list the clamp leaves it
        /// at -1, which the later index &gt;= 0 checks rely on.
        /// </summary>
        int index;
        /// <summary>
        /// Counts frames of held up/down before auto-repeat starts.
        /// </summary>
        int scrollDelay;
        /// <summary>
        /// Frames left in which a second click on the selected row counts as a double click.
        /// </summary>
        int dblClickDelay;
        /// <summary>
        /// Vertical scroll added to every row rectangle; kept between -(rows * row height) and 0.
        /// </summary>
        int yOffset;

        /// <summary>
        /// Assigned by whoever opens this menu; LoadMap calls it without a check.
        /// </summary>
        public TitleScreenMenuController titleScreenController;
		public DebugFileLookup(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
            // The camera is locked onto this sprite here and again on every Update.
            screen.Camera.setTarget(self);
            screen.Camera.fixTarget();
			speechBubbleTexture = TextureHandler.GetTexture("TitleScreen\\_Config\\pauseMenuBubble", CurrentLoadHandle);
            font = FontMaker.GetFont("SpriteFont1");
            var renderer = new GenericRenderer(self, Draw);

            self.SpriteRenderer = renderer;
            self.UpdateOffscreen = true;
            self.Visible = true;
		}

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            screen.Camera.fixTarget();
            // Runs only once, because the lists stay non-null afterwards, so the directory is
            // scanned a single time.
            if(fileList == null)
            {
                fileList = new List<string>();
                fileRects = new List<Rectangle>();
                try
                {
                    var dirInfo = new DirectoryInfo("Data/Maps");
                    var files = dirInfo.GetFiles("*.obm", SearchOption.TopDirectoryOnly);
                    foreach(var file in files)
                    {
                        // Only the extension text is removed, so "forest.obm" becomes "forest",
                        // the name later passed to LoadMapByFileName.
                        fileList.Add(file.Name.Replace(".obm", "").Replace(".bytes", ""));
                        // Placeholder only; the real rectangles are rebuilt every frame below.
                        fileRects.Add(Rectangle.Empty);
                    }
                }
                catch(Exception)
                {
                    // Any exception while listing lands here; rows added before the failure stay
                    // in the lists but are never used, since input is skipped.
                    error = "Couldn't load the Owlboy map files.";
                }

            }

            //Handle input
            if(error == null)
            {
                if(Input.State.UpPressed) index--;
                if(Input.State.DownPressed) index++;

                if(Input.State.DownReleased || Input.State.UpReleased)
                {
                    // Releasing a direction restarts the repeat countdown from 15 frames.
                    scrollDelay = 15;
                }
                // Each held direction takes one from the delay, so holding both counts down twice
                // as fast.
                if(Input.State.Down) scrollDelay--;
                if(Input.State.Up) scrollDelay--;
                // Shoulder buttons page the list by two font heights; the clamp further down keeps
                // the offset in range.
                if(Input.State.LB) yOffset -= font.Height * 2;
                if(Input.State.RB) yOffset += font.Height * 2;

                int oldIndex = index;
                // After the delay runs out, the index moves only on even values, i.e. every other
                // frame; after a release, a new hold waits about 15 frames before the first
                // repeat.
                if(scrollDelay <= 0 && scrollDelay % 2 == 0 && Input.State.Up) index--;
                if(scrollDelay <= 0 && scrollDelay % 2 == 0 && Input.State.Down) index++;

                // oldIndex is taken after the single-press moves, so dirty marks only moves made
                // by the repeat step.
                bool dirty = oldIndex != index;
                if(index < 0) index = 0;
                if(index > fileList.Count - 1) index = fileList.Count - 1;

                //Generate rectangles
                var x = self.X - 150;
                var y = self.Y;
                var width = 300;
                var height = 200;
                var innerX = self.X - 130;
                var innerY = self.Y + 20;

                for(int i = 0; i < fileRects.Count; i++)
                {
                    // High-res fonts report double height, so rows use half of it; rows stack from
                    // Y + 20 and are 254 px wide (300 - 26 - 20).
                    var h = font.highres ? font.Height / 2 : font.Height;
                    fileRects[i] = new Rectangle(innerX, innerY, width - 26 - 20, h);
                    innerY += h;
                }

                // if we scrolled the menu, update our offset so the currently selected item is in view
                if(dirty && index >= 0)
                {
                    int boxY = y + 10;
                    int boxBottom = boxY + height - 20;

                    if(fileRects[index].Bottom + yOffset > boxBottom)
                    {
                        yOffset = boxBottom - fileRects[index].Bottom;
                    }
                    if(fileRects[index].Top + yOffset < boxY)
                    {
                        yOffset = boxY - fileRects[index].Top;
                    }
                }

                // if we've scrolled off the top, go back
                int height1 = font.highres ? font.Height / 2 : font.Height;

                // Clamping here also undoes paging past either end of the list.
                if(yOffset > 0) yOffset = 0;
                if(yOffset < -fileRects.Count * height1) yOffset = -fileRects.Count * height1;

                if(dblClickDelay > 0)
                    dblClickDelay--;
                if(Input.State.LeftMouseReleased)
                {
                    // The rows do not overlap, so at most one rectangle holds the mouse; -1 means
                    // the click missed every row.
                    int hoveredIndex = -1;
                    for(int i = 0; i < fileRects.Count; i++)
                    {
                        var rect = fileRects[i];
                        var offsetRect = rect.WithOffset(0, yOffset);
                        if(offsetRect.Contains(Input.adjustedMousePos.AsPoint()))
                        {
                            hoveredIndex = i;
                        }
                    }
                    // A second release on the already selected row within 9 frames loads it; any
                    // other hit selects that row and opens a new 9-frame window.
                    if(hoveredIndex == index && dblClickDelay > 0)
                    {
                        LoadMap(hoveredIndex);
                        dblClickDelay = 0;
                    }
                    else if(hoveredIndex != -1)
                    {
                        index = hoveredIndex;
                        dblClickDelay = 9;
                    }
                }

                // Start loads the current row; the range check covers the empty-list index of -1.
                if(Input.State.StartPressed && index >= 0 && index < fileList.Count)
                {
                    LoadMap(index);
                }
            }
        }

        /// <summary>
        /// Hands the stripped file name to the title screen controller and then closes this menu.
        /// </summary>
        private void LoadMap(int index)
        {
            var fileName = fileList[index];
            titleScreenController.LoadMapByFileName(fileName);
            screen.ExitScreen();
        }

        private void Draw(ScaledSpriteBatch sb, Sprite sprite, TextureSpriteRenderer texrender)
        {
            if(error != null)
            {
                var prompt = Input.mouseControl ? "Press escape to return" : "Press any button to return";
                var pos = self.Pos;
                // Text width is halved and then doubled again for high-res fonts, and each line is
                // centred on self.Pos by moving it left by half that width.
                var textWidth = font.GetTextWidth(error) / 2 * (font.highres ? 2 : 1);
                pos.X -= textWidth / 2;

                var promptPos = self.Pos.WithOffset(0, font.Height);
                var promptWidth = font.GetTextWidth(prompt) / 2 * (font.highres ? 2 : 1);
                promptPos.X -= promptWidth / 2;
                int textHeight = font.highres ? font.Height / 2 : font.Height;

                var minX = (int)Math.Min(pos.X, promptPos.X);
                var minY = (int)Math.Min(pos.Y, promptPos.Y);
                var maxX = (int)Math.Max(pos.X + textWidth, promptPos.X + promptWidth);
                var maxY = (int)Math.Max(pos.Y + textHeight, promptPos.Y + textHeight);

                // Box around both lines, moved 6 px right; it is inflated by 10 on each side
                // before the bubble frame is drawn.
                var textRect = new Rectangle(minX + 6, minY, maxX - minX, maxY - minY);

                DrawBackground(sb, textRect.WithInflate(10, 10));

                sb.DrawString(font, error, pos, Color.White);
                sb.DrawString(font, prompt, promptPos, Color.White);
                return;
            }
            // Same 300x200 area that Update uses: from X - 150 to X + 150 and from Y down 200 px.
            var rect = self.Pos.WithInflate(150, 0).WithHeight(200);
            DrawBackground(sb, rect);
            var x = self.X - 150;
            var y = self.Y;
            var width = 300;
            var height = 200;
            var texture = TextureHandler.GetTexture("white", CurrentLoadHandle);
            var actualColor = new Color(81, 62, 42);
            // Three overlapping fills give a 1 px black edge on the top and left, a 1 px white
            // edge on the right and bottom, and a brown interior.
            sb.Draw(texture, new Rectangle(x + 10 - 1, y + 10 - 1, width - 25, height - 19), new Rectangle(0, 0, 1, 1), Color.Black);
            sb.Draw(texture, new Rectangle(x + 10, y + 10, width - 25, height - 19), new Rectangle(0, 0, 1, 1), Color.White);
            sb.Draw(texture, new Rectangle(x + 10, y + 10, width - 26, height - 20), new Rectangle(0, 0, 1, 1), actualColor, 0, Vector2.Zero, SpriteEffects.None, 0);

            int boxY = y + 10;
            int boxBottom = boxY + height - 20;

            var targetRect = new Rectangle(x + 10, y + 10, width - 26, height - 20);
            Vector2 scale = Vector2.Zero, trans = Vector2.Zero;
            // Converts the box into scaled coordinates, so the scissor rectangle covers the box at
            // the current scale.
            sb.NewScaleVector(ref trans, ref scale, targetRect, null);
            Rectangle drawArea = trans.WithBounds((int)(targetRect.Width * scale.X), (int)(targetRect.Height * scale.Y));

            var oldScissor = sb.GraphicsDevice.ScissorRectangle;
            sb.GraphicsDevice.ScissorRectangle = drawArea;

            // Scissor testing is fixed when a batch begins, so the batch is ended and restarted
            // with a rasterizer state that enables it.
            sb.End();
            var rasterizerState = new RasterizerState() { ScissorTestEnable = true };
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, rasterizerState);

            // The orange highlight is drawn before the text so that it sits behind the selected
            // name.
            if(index >= 0 && index < fileRects.Count)
                sb.Draw(texture, fileRects[index].WithOffset(0, yOffset), new Rectangle(0, 0, 1, 1), Color.Orange);

            // Despite the name, this is the running top Y of each row, starting where the row
            // rectangles start plus the scroll.
            var innerX = self.Y + 20 + yOffset;

            for(int i = 0; i < fileList.Count; i++)
            {
                var file = fileList[i];
                var innerRect = fileRects[i];
                // Skips rows wholly outside the box; the test uses the full font height even when
                // rows are half height.
                if(innerX + font.Height > y + 20 && innerX < boxBottom)
                {
                    font.DrawOnMap(sb, file, new Vector2(innerRect.X, innerRect.Y + yOffset), Color.White, 1, int.MaxValue, -1, false, false);
                }
                innerX += font.highres ? font.Height / 2 : font.Height;
            }
            // Ends the clipped batch, restores the previous scissor and restarts the batch with
            // default settings for later drawing.
            sb.End();
            sb.GraphicsDevice.ScissorRectangle = oldScissor;
            sb.BeginDefault();
        }

        private void DrawBackground(ScaledSpriteBatch sb, Rectangle targetRect)
        {
            // Nine-slice frame: piece 5 fills the centre, 4 forms the top and bottom edges, 3
            // forms the sides and 2 and 1 form the top and bottom corners. Mirrored copies make
            // the right and bottom sides, all drawn just outside targetRect.
            DrawPart(sb, targetRect, 0, 0, targetRect.Width, targetRect.Height, 5);
            DrawPart(sb, targetRect, 0, -tileHeight, targetRect.Width, tileHeight, 4);
            DrawPart(sb, targetRect, 0, targetRect.Height, targetRect.Width, tileHeight, 4, SpriteEffects.FlipVertically);
            DrawPart(sb, targetRect, targetRect.Width, 0, tileWidth, targetRect.Height, 3, SpriteEffects.FlipHorizontally);
            DrawPart(sb, targetRect, -tileWidth, 0, tileWidth, targetRect.Height, 3);
            DrawPart(sb, targetRect, -tileWidth, -tileHeight, tileWidth, tileHeight, 2);
            DrawPart(sb, targetRect, targetRect.Width, -tileHeight, tileWidth, tileHeight, 2, SpriteEffects.FlipHorizontally);
            DrawPart(sb, targetRect, -tileWidth, targetRect.Height, tileWidth, tileHeight, 1);
            DrawPart(sb, targetRect, targetRect.Width, targetRect.Height, tileWidth, tileHeight, 1, SpriteEffects.FlipHorizontally);
        }

        /// <summary>
        /// Offsets are relative to rect's corner, so negative values place the piece above or left
        /// of the rectangle.
        /// </summary>
        private void DrawPart(ScaledSpriteBatch batch, Rectangle rect, int xOffset, int yOffset, int width, int height, int srcIndex, SpriteEffects flip = SpriteEffects.None)
        {
            batch.Draw(speechBubbleTexture, new Rectangle(rect.X + xOffset, rect.Y + yOffset, width, height),
                new Rectangle(srcIndex * 6, 0, tileWidth, tileHeight), Color.White, 0, Vector2.Zero, flip, 0);
        }

    }
}
