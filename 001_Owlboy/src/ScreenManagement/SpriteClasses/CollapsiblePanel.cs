/*
 * A fixed-size panel that collapses to its minimum height, and expands back to the height it was
 * built with, when the arrow drawn at its top-left corner is clicked. Hide and Show share the
 * hidden flag and origHeight, and they also set the visibility of every child widget. Draw and
 * CheckClick both build the arrow rectangle from TotalPosition plus arrowRect, so the spot that is
 * drawn is the spot that reacts to clicks.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class CollapsiblePanel : Panel
    {
        Texture2D arrow;
        Rectangle arrowRect;
        /// <summary>
        /// Height passed to the constructor; Show restores it.
        /// </summary>
        int origHeight;
        bool hidden;
        public CollapsiblePanel(LoadHandle handle, Widget parent, int width, int height)
            : base(handle, parent, width, height)
        {
            this.Resizeable = false;
            this.Moveable = false;

            arrow = TextureHandler.GetTexture("option_arrow", handle);
            arrowRect = new Rectangle(0, 0, arrow.Width, arrow.Height);

            origHeight = height;
            this.Size = new Point(width, height);

            // The toggle happens on mouse release, through the base class's MouseUp event.
            MouseUp += CheckClick;
        }

        public void Hide()
        {
            hidden = true;
            // Collapsing keeps the width and shrinks the height to MinSize.Y.
            Resize(Size.X, MinSize.Y);
            foreach (Widget w in Widgets)
            {
                w.Visible = false;
            }
        }

        public void Show()
        {
            hidden = false;
            Resize(Size.X, origHeight);
            foreach (Widget w in Widgets)
            {
                w.Visible = true;
            }
        }

        public override void Draw(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }
            base.Draw(spriteBatch);
            Rectangle arrowAbs = new Rectangle(TotalPosition.X + arrowRect.X, TotalPosition.Y + arrowRect.Y, arrowRect.Width, arrowRect.Height);
            spriteBatch.DrawOffset(arrow, arrowAbs, null, Color.White);
        }

        private void CheckClick(object sender, MouseEventArgs me)
        {
            // A hidden panel ignores clicks even though it is still subscribed to MouseUp.
            if (!Visible)
            {
                return;
            }
            Point location = me.Position;
            // The multiplications by 1 leave the values unchanged, so this is the same rectangle
            // Draw uses.
            Rectangle arrowAbs = new Rectangle(TotalPosition.X + arrowRect.X * 1, TotalPosition.Y + arrowRect.Y * 1, arrowRect.Width * 1, arrowRect.Height * 1);
            if (arrowAbs.Contains(location))
            {
                if (!hidden)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }
    }
}
