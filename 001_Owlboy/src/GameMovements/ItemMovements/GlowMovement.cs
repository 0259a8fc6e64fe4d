/*
 * Puts a white glow overlay on an item sprite and bobs the item up and down. Each constructor
 * makes or takes the overlay, adds it to the level's sprite layer and calls constructTop, which
 * lines it up with the item and picks a 32 by 32 source rectangle from the item definitions.
 * Update then runs a cycle of fading in, fading out and waiting, keeps the overlay on the item
 * with its alpha capped at the item's, and steps through the bob table. The Visible property acts
 * on both sprites, while destroy removes only the overlay.
 */
namespace Owlboy.GameMovements.ItemMovements
{
    using GamedevUtility;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    public class GlowMovement : SpriteAnimator
    {
        public TextureSprite sprTop;

        private TextureSprite sprBottom;
        private bool bobbing;
        private int orgY;
        private int drawY;
        private int glowCooldown;
        /// <summary>
        /// Bob phase: it grows by 0.1 each update and its floor picks a row of the bob table, so
        /// each row lasts ten updates.
        /// </summary>
        private float currentFrame;
        private bool glowing;

        public GlowMovement(SpriteHandler sprHandler, TextureSprite self, string itemName)
            : base(sprHandler)
        {
            this.orgY = self.Y;
            // The first glow starts after 60 updates; later glows wait 120 after each fade-out.
            this.glowCooldown = 60;

            this.sprTop = new TextureSprite(sprHandler,
                "sprItemPickupsWhite",
                self.DestinationRect.Width,
                self.DestinationRect.Height);

            this.sprTop.SpriteRenderer.loadTexture();

            level.spriteLayer.AddSprite(sprTop);

            this.sprBottom = self;
            this.bobbing = true;

            this.constructTop(self, this.sprTop, itemName);
        }

        public GlowMovement(SpriteHandler sprHandler, TextureSprite self, string itemName, string sprTop)
            : base(sprHandler)
        {
            this.orgY = self.Y;
            this.glowCooldown = 60;

            this.sprTop = new TextureSprite(sprHandler,
                sprTop,
                self.DestinationRect.Width,
                self.DestinationRect.Height);

            this.sprTop.SpriteRenderer.loadTexture();

            level.spriteLayer.AddSprite(this.sprTop);
            this.sprBottom = self;
            this.bobbing = true;
            this.constructTop(self, this.sprTop, itemName);
        }

        /// <summary>
        /// Uses the given overlay sprite as it is, with no source rectangle and no bobbing.
        /// </summary>
        public GlowMovement(SpriteHandler sprHandler, TextureSprite self, TextureSprite top, bool bobbing)
            : base(sprHandler)
        {
            this.orgY = self.Y;
            this.glowCooldown = 60;

            this.sprTop = top;
            this.sprTop.SpriteRenderer.loadTexture();
            level.spriteLayer.AddSprite(sprTop);

            this.sprBottom = self;
            this.bobbing = false;

            this.constructTop(self, top, "");
        }

        private void constructTop(TextureSprite bottom, TextureSprite top, string itemName)
        {
            this.sprTop.setOriginMiddle();
            this.sprTop.X = bottom.X;
            this.sprTop.Y = bottom.Y;
            this.sprTop.Alpha = 0;

            // An empty item name leaves the overlay's source rectangle unchanged.
            if (itemName != "")
            {
                int xPos = level.ItemDefinitions[itemName].xOffset;
                int yPos = level.ItemDefinitions[itemName].yOffset;
                this.sprTop.SetSourceRect(xPos, yPos, 32, 32);
            }
        }

        public override void Update(Sprite parent)
        {
            this.sprTop.Visible = parent.Visible;

            this.currentFrame = this.currentFrame + 0.1f;
            this.sprTop.SendToFront = true;

            // At 0.05 alpha per update, a fade-in from 0 to 1 takes 20 updates and then turns
            // glowing off. The fade-out takes 20 more, and then the 120-update cooldown must count
            // down before glowing turns back on.
            if (!glowing)
            {
                if (this.sprTop.Alpha > 0)
                {
                    this.sprTop.Alpha -= 0.05f;
                    if (this.sprTop.Alpha <= 0)
                    {
                        this.sprTop.Alpha = 0;
                        this.glowCooldown = 120;
                    }
                }
                else
                {
                    this.glowCooldown--;

                    if (this.glowCooldown <= 0)
                    {
                        this.glowing = true;
                    }
                }
            }
            else
            {
                if (this.sprTop.Alpha < 1)
                {
                    this.sprTop.Alpha += 0.05f;
                    if (this.sprTop.Alpha >= 1)
                    {
                        this.sprTop.Alpha = 1;
                        this.glowing = false;
                    }
                }
            }

            // The overlay never shows more opaque than the item, so fading the item also fades its
            // glow.
            if (this.sprTop.Alpha > this.sprBottom.Alpha)
            {
                this.sprTop.Alpha = this.sprBottom.Alpha;
            }

            if (!this.sprBottom.Visible)
            {
                this.sprTop.Visible = false;
            }

            this.sprTop.X = parent.X;
            this.sprTop.Y = parent.Y;

            // The offsets over one cycle run 1, 2, 2, 1, 0, -1, -2, -2, -1, 0. At row 10 the phase
            // returns to 0.1, which floors to row 0, so the loop lasts about 100 updates.
            switch ((int)System.Math.Floor(this.currentFrame))
            {
                case 0:
                    this.drawY = 1;
                    break;
                case 1: case 2:
                    this.drawY = 2;
                    break;
                case 3:
                    this.drawY = 1;
                    break;
                case 4:
                    this.drawY = 0;
                    break;
                case 5:
                    this.drawY = -1;
                    break;
                case 6: case 7:
                    this.drawY = -2;
                    break;
                case 8:
                    this.drawY = -1;
                    break;
                case 9:
                    this.drawY = 0;
                    break;
                case 10:
                    this.drawY = 1;
                    this.currentFrame = 0.1f;
                    break;
            }

            // Without bobbing, the item is pinned to its starting Y on every update.
            if (this.bobbing)
            {
                parent.Y = this.orgY + this.drawY;
            }
            else
            {
                parent.Y = this.orgY;
            }
        }

        public bool Visible
        {
            get { return this.sprTop.Visible && this.sprBottom.Visible; }
            set
            {
                this.sprTop.Visible = value;
                this.sprBottom.Visible = value;
            }
        }

        public void destroy()
        {
            this.sprTop.destroy();
        }
    }
}
