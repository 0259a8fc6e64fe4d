/*
 * A widget that shows its child widgets clipped and scrolled inside a framed box. When
 * invalidated, CreateRenderTargets draws the visible children, shifted up by scrollY, into one
 * render target. It then draws a nine-slice background from pauseMenuBubble and lays that child
 * image over it in a second target, which becomes the widget's texture, and Draw only blits that
 * texture. Update forwards updates only to children that overlap the visible area, turns
 * mouse-wheel changes into scrolling (immediate, or eased toward a target), and invalidates the
 * panel when the view moves. Child positions are shifted by the scroll and restored in each pass,
 * so their stored positions stay unscrolled.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class ScrollablePanel : Widget
    {
        /// <summary>
        /// Children alone go into childrenRenderTarget, and background plus children into
        /// finalRenderTarget; both match the panel size and are recreated together.
        /// </summary>
        RenderTarget2D childrenRenderTarget;
        RenderTarget2D finalRenderTarget;
        /// <summary>
        /// Whatever target was bound before rendering is kept here so it can be bound again
        /// afterwards.
        /// </summary>
        RenderTarget2D screenRenderTarget;

        Texture2D childrenTexture;
        Texture2D backgroundTexture;

        /// <summary>
        /// Size of one background slice; slices sit side by side in the sheet at multiples of
        /// tileWidth along x.
        /// </summary>
        int tileWidth;
        int tileHeight;

        /// <summary>
        /// scrollY is the offset actually applied; targetScrollY is the goal when smooth scrolling,
        /// and preciseScrollY is the fractional position eased toward it.
        /// </summary>
        int scrollY;
        int targetScrollY;
        float preciseScrollY;

        /// <summary>
        /// Wheel changes are measured against this snapshot; children are handed base.lastMouse
        /// instead.
        /// </summary>
        MouseState lastMouse;

        /// <summary>
        /// Update only moves scrollY toward this value when SmoothScrolling is on.
        /// </summary>
        public int TargetScrollY
        {
            get { return targetScrollY; }
            set { targetScrollY = value; }
        }

        public bool SmoothScrolling { get; set; }

        public ScrollablePanel(LoadHandle handle, Widget parent, int width, int height)
            : base(handle, parent)
        {
            backgroundTexture = TextureHandler.GetTexture("pauseMenuBubble", handle);

            Resize(width, height);
            SetMargins(0, 5);

            tileWidth = 6;
            tileHeight = 13;

            // Taking a snapshot now means the first Update sees no wheel change.
            lastMouse = Mouse.GetState();

            // Forces the first CreateRenderTargets call to build the textures.
            Invalidated = true;
        }

        /// <summary>
        /// The texture is finalRenderTarget, assigned at the end of CreateRenderTargets, so
        /// children are not drawn separately here.
        /// </summary>
        public override void Draw(ScaledSpriteBatch spriteBatch)
        {
            Point absPos = this.TotalPosition;
            spriteBatch.DrawOffset(
                this.texture,
                new Vector2(absPos.X, absPos.Y),
                Color.White
                );
        }

        public override void CreateRenderTargets(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }

            // A redraw is also needed when the GPU target's contents were lost, or when any child
            // is invalidated.
            Invalidated |=
                finalRenderTarget != null &&
                finalRenderTarget.IsContentLost;
            foreach (Widget w in Widgets)
            {
                Invalidated |= w.Invalidated;
            }
            base.CreateRenderTargets(spriteBatch);

            if (Invalidated)
            {
                // Negative sizes are clamped to zero for the drawing rectangle.
                int width = Math.Max(0, Size.X);
                int height = Math.Max(0, Size.Y);
                Rectangle rect = new Rectangle(0, 0, width, height);

                // Both targets are reused unless one is missing, disposed, or a different size
                // from the panel; old ones are disposed before being replaced.
                if (
                    finalRenderTarget == null ||
                    finalRenderTarget.IsDisposed ||
                    finalRenderTarget.Width != Size.X ||
                    finalRenderTarget.Height != Size.Y
                    )
                {
                    if (finalRenderTarget != null &&
                        !finalRenderTarget.IsDisposed)
                    {
                        finalRenderTarget.Dispose();
                    }
                    if (
                        childrenRenderTarget != null &&
                        !childrenRenderTarget.IsDisposed
                        )
                    {
                        childrenRenderTarget.Dispose();
                    }

                    finalRenderTarget = TextureHandler.GenerateRenderTarget(
                        Utility.Abs(Size.X),
                        Utility.Abs(Size.Y),
                        loadHandle
                        );

                    childrenRenderTarget = TextureHandler.GenerateRenderTarget(
                        Utility.Abs(Size.X),
                        Utility.Abs(Size.Y),
                        loadHandle
                        );
                }

                //initialise the children rendering
                spriteBatch.End();
                // Saves the bound target; when none is bound, the default binding's RenderTarget
                // is null, and binding null later returns drawing to the back buffer.
                screenRenderTarget = (RenderTarget2D)
                    spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
                spriteBatch.GraphicsDevice.SetRenderTarget(childrenRenderTarget);
                spriteBatch.Begin(
                    ScaledSpriteBatch.SpriteSortMode,
                    BlendState.NonPremultiplied,
                    SamplerState.PointClamp,
                    DepthStencilState.Default,
                    RasterizerState.CullNone
                    );
                // Cleared to transparent so the background shows wherever no child draws.
                spriteBatch.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                //render containing widgets
                foreach (var widget in Widgets)
                {
                    if (widget.Visible)
                    {
                        // The parent is detached and the scroll and the batch's global offsets are
                        // subtracted so the child draws relative to this target, then every change
                        // is undone afterwards; a child at Y 100 with scrollY 40 draws at Y 60.
                        Widget parent = this;
                        widget.Parent = null;
                        widget.Position.Y -= this.scrollY;
                        widget.Position.X -= ScaledSpriteBatch.XOffset;
                        widget.Position.Y -= ScaledSpriteBatch.YOffset;
                        widget.Draw(spriteBatch);
                        widget.Position.X += ScaledSpriteBatch.XOffset;
                        widget.Position.Y += ScaledSpriteBatch.YOffset;
                        widget.Position.Y += this.scrollY;
                        widget.Parent = parent;
                    }
                }

                //prepare for writing background
                spriteBatch.End();
                // The children target is unbound before it is read as a texture below.
                spriteBatch.GraphicsDevice.SetRenderTarget(screenRenderTarget);
                childrenTexture = childrenRenderTarget;

                spriteBatch.Begin(
                    ScaledSpriteBatch.SpriteSortMode,
                    BlendState.NonPremultiplied,
                    SamplerState.PointClamp,
                    DepthStencilState.Default,
                    RasterizerState.CullNone
                    );
                spriteBatch.End();

                // The screen target is read again so it can be bound after drawing into
                // finalRenderTarget.
                screenRenderTarget = (RenderTarget2D)
                    spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
                spriteBatch.GraphicsDevice.SetRenderTarget(finalRenderTarget);

                spriteBatch.Begin(
                        ScaledSpriteBatch.SpriteSortMode,
                        BlendState.NonPremultiplied,
                        SamplerState.PointClamp,
                        DepthStencilState.Default,
                        RasterizerState.CullNone
                        );
                // After clearing, a nine-slice frame is drawn: slice 5 stretched over the centre,
                // slice 4 for the top and (flipped) bottom, slice 3 for the left and (flipped)
                // right sides, slice 2 for the top corners and slice 1 for the bottom corners. For
                // a 100x60 panel the centre covers 88x34 at (6,13) and the side strips are 34 px
                // tall.
                spriteBatch.GraphicsDevice.Clear(new Color(0, 0, 0, 0));

                //render background
                Vector2 nullOrigin = Vector2.Zero;

                //dest rectangle centre
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        rect.X + tileWidth,
                        rect.Y + tileHeight,
                        (rect.X + rect.Width) - tileWidth*2,
                        (rect.Y + rect.Height) - tileHeight*2
                        ),
                    new Rectangle(5 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.None,
                    0f
                    );
                //dest rectangle top
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        rect.X + tileWidth,
                        rect.Y,
                        rect.Width - tileWidth*2,
                        tileHeight
                        ),
                    new Rectangle(4 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.None,
                    0f
                    );
                //dest rectangle bottom
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        rect.X + tileWidth,
                        (rect.Y + rect.Height) - tileHeight,
                        rect.Width - tileWidth*2,
                        tileHeight
                        ),
                    new Rectangle(4 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.FlipVertically,
                    0f
                    );
                //dest rectangle right
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        (rect.X + rect.Width) - tileWidth,
                        rect.Y + tileHeight,
                        tileWidth,
                        rect.Height - tileHeight*2
                        ),
                    new Rectangle(3 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.FlipHorizontally,
                    0f
                    );
                //dest rectangle left
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        rect.X,
                        rect.Y + tileHeight,
                        tileWidth,
                        rect.Height - tileHeight*2
                        ),
                    new Rectangle(3 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.None,
                    0f
                    );
                //dest topleftcorner
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        rect.X,
                        rect.Y,
                        tileWidth,
                        tileHeight
                        ),
                    new Rectangle(2 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.None,
                    0f
                    );
                //dest toprightcorner
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        (rect.X + rect.Width)-tileWidth,
                        rect.Y,
                        tileWidth,
                        tileHeight
                        ),
                    new Rectangle(2 * tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.FlipHorizontally,
                    0f
                    );
                //dest bottomleftcorner
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        rect.X,
                        (rect.Y + rect.Height) - tileHeight,
                        tileWidth,
                        tileHeight
                        ),
                    new Rectangle(tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.None,
                    0f
                    );
                //dest bottomrightcorner
                spriteBatch.DrawIgnoreScaleAndCamera(
                    backgroundTexture,
                    new Rectangle(
                        (rect.X + rect.Width) - tileWidth,
                        (rect.Y + rect.Height) - tileHeight,
                        tileWidth,
                        tileHeight
                        ),
                    new Rectangle(tileWidth, 0, tileWidth, tileHeight),
                    Color.White,
                    0f,
                    nullOrigin,
                    SpriteEffects.FlipHorizontally,
                    0f
                    );

                //render childrenrenderTarget
                spriteBatch.DrawIgnoreScaleAndCamera(
                    this.childrenTexture,
                    rect,
                    Color.White
                    );

                // Drawing goes back to the saved target and the batch is reopened, leaving it open
                // as it was when this method began.
                spriteBatch.End();
                spriteBatch.GraphicsDevice.SetRenderTarget(screenRenderTarget);
                this.texture = this.finalRenderTarget;      
                spriteBatch.Begin(
                    ScaledSpriteBatch.SpriteSortMode,
                    BlendState.NonPremultiplied,
                    SamplerState.PointClamp,
                    DepthStencilState.Default,
                    RasterizerState.CullNone
                    );

                // The flag is cleared only after a redraw; a hidden panel returns early and keeps
                // its invalidation for later.
                Invalidated = false;
            }
        }

        public override void Update(double elapsedSeconds)
        {
            // Each child is shifted by the scroll and updated only if it then overlaps the panel's
            // local area, receiving this panel's mouse state; its position is restored afterwards.
            Rectangle rect = new Rectangle(0, 0, Size.X, Size.Y);
            foreach (Widget w in Widgets)
            {
                w.Position.Y -= scrollY;
                if (rect.Intersects(w.RelativeBoundingRect))
                {
                    w.mouse = this.mouse;
                    w.lastMouse = base.lastMouse;
                    w.Update(elapsedSeconds);
                }
                w.Position.Y += scrollY;
            }

            Point mousePos = Utility.AsPoint(Input.mousePos);
            // The pointer position is doubled before the hit test against the panel's on-screen
            // rectangle.
            mousePos.X *= 2;
            mousePos.Y *= 2;


            MouseState mouse = Mouse.GetState();
            int newScroll = mouse.ScrollWheelValue;
            int oldScroll = lastMouse.ScrollWheelValue;
            // Scrolling reacts only when the wheel value changed and the pointer is over the
            // panel.
            if (newScroll != oldScroll &&
                new Rectangle(TotalPosition.X, TotalPosition.Y, Size.X, Size.Y).Contains(mousePos)
                )
            {
                // Each wheel change moves 80 px whatever its size; an increasing wheel value
                // scrolls toward the top.
                if (!this.SmoothScrolling)
                {
                    if (newScroll > oldScroll)
                    {
                        this.scrollY -= 80;
                    }
                    else
                    {
                        this.scrollY += 80;
                    }

                    // The limit is the bottom of the last child minus the panel height, for
                    // example 300 - 120 = 180; with no children it is 0, which pins the scroll at
                    // the top.
                    int bottomY = Widgets.Count > 0 ? Widgets[Widgets.Count - 1].RelativeBoundingRect.Bottom : Size.Y;
                    int maxScroll = bottomY - Size.Y;
                    scrollY = Utility.Clamp(scrollY, 0, maxScroll);
                    // Only the immediate mode invalidates here; smooth mode invalidates below once
                    // the whole-pixel scroll actually changes.
                    Invalidated = true;
                }
                else
                {
                    // Smooth mode moves only the target, and it is clamped only when there are
                    // children.
                    if (newScroll > oldScroll)
                        targetScrollY -= 80;
                    else
                        targetScrollY += 80;

                    if (Widgets.Count > 0)
                    {
                        int bottomY = Widgets[Widgets.Count - 1].RelativeBoundingRect.Bottom;
                        int maxScroll = bottomY - Size.Y;
                        targetScrollY = Utility.Clamp(targetScrollY, 0, maxScroll);
                    }
                }
            }

            if (SmoothScrolling)
            {               
                int previous = scrollY;

                // The step is a fifth of the remaining gap, measured from the whole-pixel scrollY:
                // from 0 toward 80 the step is 16, and it shrinks as the gap closes.
                float speed = (targetScrollY - scrollY) / 5f;
                preciseScrollY = Utility.StepTowards(this.preciseScrollY, Utility.Abs(speed), targetScrollY);
                scrollY = (int)this.preciseScrollY;

                // A redraw is requested only when the truncated scroll moved by at least a pixel.
                Invalidated = Invalidated || (previous != scrollY);
            }

            // The snapshot is stored in both modes, so each wheel change is counted once.
            lastMouse = mouse;
        }

        /// <summary>
        /// Presses go only to children that overlap the visible area once shifted by the scroll,
        /// using the same shift-and-restore as Update; the event itself is passed on unchanged.
        /// </summary>
        public override void OnMouseDown(MouseEventArgs me)
        {
            Rectangle rect = new Rectangle(0, 0, Size.X, Size.Y);
            foreach (Widget w in Widgets)
            {
                w.Position.Y -= scrollY;
                if (rect.Intersects(w.RelativeBoundingRect))
                {
                    w.OnMouseDown(me);
                }
                w.Position.Y += scrollY;
            }
        }

        /// <summary>
        /// Releases are routed the same way as presses.
        /// </summary>
        public override void OnMouseUp(MouseEventArgs me)
        {
            Rectangle rect = new Rectangle(0, 0, Size.X, Size.Y);
            foreach (Widget w in Widgets)
            {
                w.Position.Y -= scrollY;
                if (rect.Intersects(w.RelativeBoundingRect))
                {
                    w.OnMouseUp(me);
                }
                w.Position.Y += scrollY;
            }
        }
    }
}
