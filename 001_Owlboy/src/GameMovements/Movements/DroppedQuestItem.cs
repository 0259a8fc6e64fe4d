/*
 * Animates a quest item lying in the level and plays its pickup moment. Before pickup it bobs, and
 * its white overlay pulses and sparkles as a dropped item does; when the hero touches it the item
 * goes straight into the player's items, input is disabled, cutscene bars appear, and the item is
 * raised above the hero by an ItemGainedMovement. It then waits for an LT or X press, which
 * releases the input and bar requests and destroys both sprites.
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
    public class DroppedQuestItem : SpriteAnimator
    {
        private string itemName;

        private int glowCooldown;
        public TextureSprite sprTop;

        private bool glowing = true;
        private float offsetY;
        private float offsetYVelocity = -0.25f;
        private int glowTimer = 30;

        /// <summary>
        /// Starts at 0, so the press check runs from the frame after pickup.
        /// </summary>
        private int pickupTimer;
        /// <summary>
        /// Switches Update from bobbing, glowing and collision to waiting for the dismiss press.
        /// </summary>
        private bool pickedUp;

        private ShakerMovement shaker;

        public DroppedQuestItem(Level level, TextureSprite self, string itemName)
            : base(level, self)
        {
            this.itemName = itemName;

            // shaker is never assigned in this class, so it is only added when it has been set.
            if (shaker != null)
                self.AddAnimator(shaker);

            sprTop = TextureSprite.CreateSprite(level, "Items\\White\\" + itemName, 32, 32, self.X, self.Y, level.spriteLayer, true);
            sprTop.setOriginMiddle();
            sprTop.Alpha = 0;
            sprTop.zOrder = 100001;
        }

        public override void Update(Sprite parent)
        {
            #region UpAndDown
            // Same spring bob as a dropped item: velocity is pulled toward offset 0 by 0.02 per
            // frame, starting at -0.25.
            if (offsetY > 0)
            {
                offsetYVelocity -= 0.020f;
            }
            if (offsetY < 0)
            {
                offsetYVelocity += 0.020f;
            }
            offsetY += offsetYVelocity;
            parent.offsetY = (int)offsetY;
            sprTop.offsetY = parent.offsetY;
            #endregion

            #region Know where to run to
            // Any lowered green or blue returns to 255 by 5 per frame, and the overlay copies the
            // tint.
            self.SetTintG(Utility.StepTowards(self.Tint.G, (byte)5, (byte)255));
            self.SetTintB(Utility.StepTowards(self.Tint.B, (byte)5, (byte)255));
            sprTop.Tint = self.Tint;
            #endregion

            #region Collision Check -> Gain Item
            if (!pickedUp)
            {
                // Only the hero counts here, and the first touch adds one of the item with no
                // capacity check.
                if (parent.collisionRect.Intersects(level.hero.collisionRect))
                {
                    level.CurrentPlayerInfo.AddItem(itemName, 1);
                    pickedUp = true;
                    CreateQuestItemEffect(parent);
                    // This item also sets the hasSkull game flag.
                    if (itemName == "ALPHONSE_SKULL")
                        level.CurrentPlayerInfo.gameFlags.Add("hasSkull", 1);
                }
                // The glow runs only until pickup.
                Glow(parent);
            }
            else if (pickedUp)
            {
                if (pickupTimer == 0)
                {
                    CheckDone(parent);
                }
                else
                    pickupTimer--;
            }
            #endregion
        }

        /// <summary>
        /// Finishes the pickup on an LT or X press: sets a hero animation, cancels the droppeditem
        /// bar and input requests made in CreateQuestItemEffect, and destroys the item and its
        /// overlay; the key here must match the one used there.
        /// </summary>
        private void CheckDone(Sprite parent)
        {
            if (pickupTimer <= 0)
            {
                var input = Input.State;
                if (input.LTPressed || input.XPressed)
                {
                    level.heroMove.animator.setAnimation(8, true, 0);
                    AudioManager.PlaySound("DroppedQuestItemDone", "menu_selection");
                    level.CutsceneManager.CancelCutsceneBarRequest("droppeditem");
                    level.heroMove.InputDisabled.CancelRequest("droppeditem");
                    sprTop.destroy();
                    parent.destroy();
                    active = false;
                    pickedUp = false;
                }
            }
        }

        /// <summary>
        /// Same pulse and sparkle behavior as in DroppedItem: 20-frame fades, a 120-frame rest, and
        /// sparkles every 30 frames plus a random amount while on screen.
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
            sprTop.X = parent.X;
            sprTop.Y = parent.Y;
        }

        /// <summary>
        /// Starts the pickup moment: both requests use the key droppeditem, which CheckDone later
        /// cancels; the hero's horizontal speed is zeroed, and the pickup sound plays only if it is
        /// not already playing.
        /// </summary>
        private void CreateQuestItemEffect(Sprite parent)
        {
            level.CutsceneManager.RequestCutsceneBars("droppeditem");
            level.heroMove.InputDisabled.AddRequest("droppeditem");
            level.heroMove.horizontalSpeed = 0;
            if (!AudioManager.isSoundPlaying("sndPickupItem"))
                AudioManager.PlaySound("DroppedQuestItemEffect", "sndPickupItem");
            level.heroMove.animator.setAnimation(39, false, 0);
            // Places the item 78 pixels above the hero, 8 pixels to the right when the hero is
            // unflipped and 8 to the left when flipped.
            parent.Y = level.hero.Y - 78;
            if (level.hero.flipped == SpriteEffects.None)
                parent.X = level.hero.X + 8;
            else
                parent.X = level.hero.X - 8;
            level.effects.CreateItemPickupEffect(parent.X, parent.Y);
            // Every animator on the item except DroppedItem and ItemGainedMovement instances is
            // deactivated before the ItemGainedMovement that raises it is added.
            foreach (SpriteAnimator ani in parent.SpriteAnimators)
            {
                DroppedItem dp;
                dp = ani as DroppedItem;
                ItemGainedMovement itemGainMove;
                itemGainMove = ani as ItemGainedMovement;
                if (dp == null && itemGainMove == null)
                    ani.active = false;
            }
            ItemGainedMovement gainMove = new ItemGainedMovement(level, parent as TextureSprite, level.hero, sprTop);
            gainMove.sprTop.SendToFront = true; ;
            parent.AddAnimator(gainMove);
        }

    }
}
