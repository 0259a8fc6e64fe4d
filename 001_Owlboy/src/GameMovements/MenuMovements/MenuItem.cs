/*
 * Animates one entry of a speech-bubble menu. StartSlide moves it 96 pixels below its resting
 * spot, and each Update eases it back up while the bubble is visible, adding the menu control's
 * MenuOffset. Every Update also resizes the bubble to fit its text, places it at the room's
 * horizontal center or at a fixed X, and pulses the scale of whichever entry the menu control has
 * selected. CheckMouseOver sets the hover alpha and reports whether the pointer is over the entry.
 */
namespace Owlboy.GameMovements.MenuMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.Renderers;
    using System;
    using System.Linq;

    public class MenuItem : SpriteAnimator
    {
        private readonly SpeechBubbleRenderer bubbleRender;
        /// <summary>
        /// Used only when the second constructor sets hasTargetX; otherwise the -1 default is
        /// ignored.
        /// </summary>
        private readonly int targetX = -1;
        private readonly bool hasTargetX;
        private int appearDelay;
        private int menuItemNumber;
        /// <summary>
        /// Slide progress from 0 to 1; a value of 1 means the entry is at rest, which is what
        /// IsStopped reports.
        /// </summary>
        private float appearFactor;
        private float scaleTimer;
        private Vector2 basePos;
        private Vector2 offsetPos;
        private Room currentRoom;
        private MenuControl menuControl;

        public MenuItem(
            SpriteHandler spriteHandler,
            SpeechBubbleRenderer bubbleRender,
            int id,
            Room currentRoom,
            MenuControl menuControl,
            Sprite self) : base(spriteHandler)
        {
            this.appearFactor = 1.0f;
            this.active = true;
            this.menuItemNumber = id;
            this.scaleTimer = 0.0f;

            this.bubbleRender = bubbleRender;
            this.currentRoom = currentRoom;
            this.menuControl = menuControl;
            // The slide starts this far below the resting position.
            this.offsetPos = new Vector2(0, 96);

            this.Self = self;
            this.basePos = self.Pos;
        }

        public MenuItem(
            SpriteHandler spriteHandler,
            SpeechBubbleRenderer bubbleRender,
            int id,
            Room currentRoom,
            MenuControl menuControl,
            int targetX,
            Sprite self) : this(spriteHandler, bubbleRender, id, currentRoom, menuControl, self)
        {
            this.targetX = targetX;
            this.hasTargetX = true;
        }

        public Sprite Self { get; set; }

        /// <summary>
        /// The resting Y that the entry slides up to.
        /// </summary>
        public int targetY
        {
            get { return (int)this.basePos.Y; }
            set { this.basePos.Y = value; }
        }

        /// <summary>
        /// The entry's Y now; Update moves it again from the resting Y while it is visible.
        /// </summary>
        public int yPos
        {
            get { return this.Self.Y; }
            set { this.Self.Y = value; }
        }

        public bool IsStopped()
        {
            return this.appearFactor >= 1.0f;
        }

        /// <summary>
        /// The hit box is the sprite's destination rectangle grown by 20 pixels above and 20 below,
        /// then adjusted by clickOffsets. The result also sets alpha: 1 when the pointer is over
        /// the entry and 0.5 otherwise.
        /// </summary>
        public bool CheckMouseOver(Vector2 mousePos, Rectangle clickOffsets)
        {
            // Calculating destination rectangle
            var clickDestRect = new Rectangle(
                this.Self.DestinationRect.X + clickOffsets.X,
                this.Self.DestinationRect.Y - 20 + clickOffsets.Y,
                this.Self.DestinationRect.Width + clickOffsets.Width,
                this.Self.DestinationRect.Height + 40 + clickOffsets.Height);

            // Checks if the mouse coords are within spritebox
            if (clickDestRect.Contains(mousePos.AsPoint()))
            {
                this.Self.Alpha = 1f;
                return true;
            }
            else
            {
                this.Self.Alpha = 0.5f;
                return false;
            }
        }

        public override void Update(Sprite parent)
        {
            if (!this.active)
            {
                return;
            }

            var p = parent as SpeechBubbleSprite;
            if (p.Visible)
            {
                if (this.appearFactor < 1f)
                {
                    if (this.appearDelay > 0)
                    {
                        this.appearDelay--;
                    }
                    else
                    {
                        // At 0.025 per update, the slide takes 40 updates to go from 0 to 1.
                        this.appearFactor = this.appearFactor.StepTowards(0.025f, 1.0f);
                    }
                }

                var tweenVal = Tween.ByFunction(0f, 1f, this.appearFactor, Tween.EaseOutSine);
                // With appearFactor at 0 the tween is 0 and the entry sits the full 96 pixels low;
                // at 1 the tween is 1 and the entry sits at basePos plus MenuOffset.
                var newPos = this.basePos + this.menuControl.MenuOffset + (this.offsetPos * (1.0f - tweenVal));

                parent.SetPosition(newPos);
            }

            // Size, X and scale are refreshed even while the bubble is hidden.
            this.UpdateScale(p);
        }

        public void StartSlide()
        {
            this.appearFactor = 0;
            this.Self.Alpha = 0.5f;
            this.Self.Visible = true;
        }

        private void UpdateScale(SpeechBubbleSprite p)
        {
            // The bubble's width is the text width plus 10, and its height is the text height
            // minus 20.
            var width = (int)p.measureText(p.displayText).X + 10;
            var height = (int)p.measureText(p.displayText).Y - 20;

            p.SetDestinationRectWidth(width);
            p.SetDestinationRectHeight(height);

            // The horizontal middle of the arena
            if (!this.hasTargetX)
            {
                // Centers the bubble in the room: with minX 100, maxX 500 and a width of 80, X is
                // 200 - 40 + 100 = 260.
                p.X = ((this.currentRoom.maxX - this.currentRoom.minX) / 2)
                    - (p.DestinationRect.Width / 2) + this.currentRoom.minX;
            }
            else
            {
                p.X = this.targetX;
            }

            if (this.menuControl != null && this.menuItemNumber == this.menuControl.selectedItem)
            {
                // The selected entry's phase wraps at 2 pi, so its scale pulses between 0.9 and
                // 1.1 and repeats about every 63 updates. Any other entry resets to phase 0 and
                // scale 1.
                this.scaleTimer = (this.scaleTimer + 0.1f) % (float)(Math.PI * 2);
            }
            else
            {
                this.scaleTimer = 0f;
            }

            var sin = (float)Math.Sin(this.scaleTimer) * 0.1f;

            this.bubbleRender.scale = 1 + sin;
        }
    }
}
