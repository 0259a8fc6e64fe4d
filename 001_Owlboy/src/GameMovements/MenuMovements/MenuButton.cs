/*
 * Animates one menu button. Once StartSliding is set, it slides the button up from its starting Y
 * to targetY at a decelerating speed. While its id matches the MenuControl's selectedItem, it
 * makes the button pulse in size. CheckMouseOver gives a hover test that also sets the hover
 * alpha.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Owlboy.GameMovements.MenuMovements
{
    public class MenuButton : SpriteAnimator
    {
        float scaleTimer;
        int menuItemNumber;
        MenuControl menuControl;

        bool startSliding;
        int origY;
        public float yPos;
        public int targetY;

        public bool Stopped { get; private set; }
        /// <summary>
        /// Negative so yPos falls and the button rises; it eases by 0.06 per update until it is no
        /// faster than -0.25, which takes about 96 updates.
        /// </summary>
        float vSpeed = -6;
        /// <summary>
        /// Assigning either value resets the slide to origY at speed -6, clears the pulse and the
        /// controller's selected flag, so a restarted slide always begins from origY.
        /// </summary>
        public bool StartSliding
        {
            get { return startSliding; }
            set {
                 startSliding = value; 
                self.Y = origY;
                yPos = origY;
                vSpeed = -6;
                scaleTimer = 0;
                menuControl.selected = false;
                Stopped = false;
            }
        }

        public MenuButton(SpriteHandler spriteHandler, TextureSprite self, int id, MenuControl menuControl) : base(spriteHandler, self)
        {
            active = true;
            menuItemNumber = id;
            scaleTimer = 0;
            this.menuControl = menuControl;
            origY = self.Y;
            yPos = origY;
        }

        public bool CheckMouseOver(Vector2 mousePos, Rectangle clickOffsets)
        {
            // The hit area reaches 20 units above and 20 below the drawn rectangle before
            // clickOffsets are added.
            var clickRect = new Rectangle(
                self.DestinationRect.X + clickOffsets.X,
                self.DestinationRect.Y - 20 + clickOffsets.Y,
                self.DestinationRect.Width + clickOffsets.Width,
                self.DestinationRect.Height + 40 + clickOffsets.Height);

            if (clickRect.Contains(Utility.AsPoint(mousePos)))
            {
                self.Alpha = 1;
                return true;
            }
            else
            {
                self.Alpha = 0.5f;
                return false;
            }

        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            if (self.Visible && StartSliding && self.Y > this.targetY)
            {
                yPos += vSpeed;
                self.Y = (int)yPos;
                if (vSpeed < -0.25f)
                {
                    vSpeed += 0.06f;
                }
                // Snaps to targetY so an overshoot of up to one step doesn't remain, and marks the
                // button Stopped.
                if (parent.Y <= targetY)
                { 
                    parent.Y = targetY;
                    Stopped = true;
                }
            }

            var elapsed = _spriteHandler.CurrentElapsedTime - StartSeconds;
            if (elapsed >= DelaySeconds)
            {

                if (menuControl != null && menuItemNumber == menuControl.selectedItem)
                {
                    // Advances 0.1 per update and wraps at 2π, so one pulse lasts about 63
                    // updates.
                    scaleTimer = ((scaleTimer + 0.1f) % (float)(Math.PI * 2));
                }
                else
                {
                    scaleTimer = 0;
                }

                // The sine changes the size by up to 10 either way: 38x27 at rest, and from 28x17
                // to 48x37 while pulsing, with the casts truncating toward zero.
                var extraScale = ((float)Math.Sin(scaleTimer)) * 10;
                self.Alpha = 1;

                self.DestinationRect =
                new Rectangle(
                        self.DestinationRect.X,
                        self.DestinationRect.Y,
                        (int)(38 + extraScale),
                        (int)(27 + extraScale));
            }
        }
    }
}
