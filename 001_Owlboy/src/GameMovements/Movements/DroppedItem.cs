/*
 * Animates an inventory pickup lying in the level: the item bobs, a white overlay sprite pulses
 * over it with occasional sparkles, and touching it with the hero or the gunner tries to add it to
 * the inventory. A failed pickup plays a sound, shakes the item and tints it red, and the tint
 * then eases back to white. The heroInside flag makes each entry into the item's area a single
 * attempt.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.ItemMovements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    public class DroppedItem : SpriteAnimator
    {
        private string itemName = "";
        private int glowCooldown;
        /// <summary>
        /// White version of the item art drawn above it at z order 100001; its alpha carries the
        /// pulse and it follows the item's position and offsets.
        /// </summary>
        public TextureSprite sprTop;

        private bool glowing = true;
        private float offsetY;
        private float offsetYVelocity = -0.25f;
        private int glowTimer = 30;

        private ShakerMovement shaker;
        /// <summary>
        /// True while the hero or gunner overlaps the item, so a full inventory is retried only
        /// after they leave and come back.
        /// </summary>
        private bool heroInside;
        
        public DroppedItem(Level level, TextureSprite self, string itemName)
            : base(level, self)
        {
            this.itemName = itemName;

            glowCooldown = 60;

            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);

            sprTop = TextureSprite.CreateSprite(level, "Items\\White\\" + itemName, 32, 32, self.X, self.Y, level.spriteLayer, true);
            sprTop.setOriginMiddle();
            sprTop.Alpha = 0;
            sprTop.zOrder = 100001;
        }

        public override void Update(Sprite parent)
        {
            #region UpAndDown
            // A spring around offset 0: velocity is pulled back by 0.02 per frame on either side,
            // so starting at -0.25 the item rises and falls around its rest point.
            if (offsetY > 0)
            {
                offsetYVelocity -= 0.020f;
            }
            if (offsetY < 0)
            {
                offsetYVelocity += 0.020f;
            }
            offsetY += offsetYVelocity;
            // Only the integer part reaches the sprite offset.
            parent.offsetY = (int)offsetY;
            sprTop.offsetX = parent.offsetX;
            sprTop.offsetY = parent.offsetY;
            #endregion
            
            #region Know where to run to
            // Green and blue step back to 255 by 5 per frame, so the red tint from a failed pickup
            // returns to white over 51 frames.
            self.SetTintG(Utility.StepTowards(self.Tint.G, (byte)5, (byte)255));
            self.SetTintB(Utility.StepTowards(self.Tint.B, (byte)5, (byte)255));
            sprTop.Tint = self.Tint;
            #endregion

            #region Collision Check -> Gain Item
            if (!heroInside)
            {

                if (parent.collisionRect.Intersects(level.hero.collisionRect)
                    || (level.sprGunner != null && level.sprGunner.collisionRect.Intersects(parent.collisionRect)))
                {
                    heroInside = true;
                    // Without the quickbar the pickup always succeeds; with it, TryPickupItem
                    // decides.
                    if (!GameInfo.useQuickbar || level.guiRender.TryPickupItem(itemName))
                    {
                        AudioManager.PlaySound("DroppedItemPickUp", "sndPickupItem");
                        level.effects.CreateItemPickupEffect(parent.X, parent.Y);
                        sprTop.destroy();
                        parent.destroy();
                    }
                    else
                    {
                        AudioManager.PlaySound("DroppedItemCantPickup", "sndItemFull");
                        shaker.SetShakeAmount(3, 0, true);
                        self.Tint = Color.Red;
                    }
                }
            }
            else
            {
                if (!parent.collisionRect.Intersects(level.hero.collisionRect) && 
                    (level.sprGunner == null || !level.sprGunner.collisionRect.Intersects(parent.collisionRect)))
                {
                    heroInside = false;
                }
            }
            #endregion

            #region Glow
            Glow(parent);
            #endregion
        }

        /// <summary>
        /// Pulses the overlay: fades in by 0.05 per frame to 1 over 20 frames, fades out the same
        /// way, then waits 120 frames at 0 before the next fade in.
        /// </summary>
        private void Glow(Sprite parent)
        {
            if (glowing)
            {
                if (sprTop.Alpha < 1)
                {
                    sprTop.Alpha += 0.05f;
                    if (sprTop.Alpha >= 1)
                    {
                        sprTop.Alpha = 1;
                        glowing = false;
                    }
                }
            }
            else
            {
                if (sprTop.Alpha > 0)
                {
                    sprTop.Alpha -= 0.05f;
                    if (sprTop.Alpha <= 0)
                    {
                        sprTop.Alpha = 0;
                        glowCooldown = 120;
                    }
                }
                else
                {
                    glowCooldown--;
                    if (glowCooldown <= 0)
                    {
                        glowing = true;
                    }
                }
            }

            // Sparkles are counted down only while the item is on screen; every 30 frames plus a
            // random amount one spawns within 8 pixels of the item and removes itself when its
            // animation ends.
            if (glowTimer > 0)
            {
                if (parent.IsInsideView(level))
                {
                    glowTimer--;
                    if (glowTimer <= 0)
                    {
                        glowTimer = 30 + Utility.Randomize(10);
                        TextureSprite glow = new TextureSprite(_spriteHandler, 9, 13, "Effects\\sprPickupGlow_9x13_strip7");
                        glow.SpriteRenderer.loadTexture();
                        glow.setOriginMiddle();
                        glow.X = parent.X - 8 + Utility.Randomize(16);
                        glow.Y = parent.Y - 8 + Utility.Randomize(16);
                        TextureSpriteAnimator ani = new TextureSpriteAnimator(_spriteHandler, 1);
                        ani.setAnimationDetails(0, 7, 0, 0, 0.1f, -1, "");
                        ani.active = true;
                        glow.AddAnimator(ani);
                        glow.AddAnimator(new DestroyAfterAnimation(_spriteHandler, ani));
                        glow.AddToLayer(level.spriteLayer);
                    }
                }
            }
            // Keeps the overlay on the item each frame.
            sprTop.X = parent.X;
            sprTop.Y = parent.Y;
        }

    }
}
