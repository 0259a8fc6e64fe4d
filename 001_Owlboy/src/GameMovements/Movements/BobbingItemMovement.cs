/*
 * Decorates a pickup: it bobs the item, pulses a white copy on top of it and scatters sparkle
 * sprites while it is visible in view. Each frame the overlay copies the item's visibility,
 * position and bob offset so the glow lines up with the moving item.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    //Bobbing item pickup
    public class BobbingItemMovement : SpriteAnimator
    {
        private float currentFrame;
        private TextureSprite sprTop;
        private bool glowing;
        private int glowCooldown;

        private int effectTimer;

        public BobbingItemMovement(Level level, TextureSprite self) : base(level, self)
        {
            TextureSpriteRenderer renderer = self.SpriteRenderer as TextureSpriteRenderer;
            self.zOrder = 1000;
            self.setOriginMiddle();
            // The overlay uses the item's texture name plus "_white" and starts fully transparent.
            sprTop = TextureSprite.CreateSprite(level, renderer.textureName[0] + "_white", self.Width, self.Height, self.X, self.Y, level.spriteLayer, true);
            sprTop.Alpha = 0;
            sprTop.zOrder = 2000;
            sprTop.origin = self.origin;

            self.AddAnimator(new BobbingMovement(level, self));
        }

        public override void Update(Sprite parent)
        {
            sprTop.Visible = self.Visible;
            // Set again every frame so the overlay stays above the item's z order of 1000.
            sprTop.zOrder = 2000;

            // Glow cycle: fade out by 0.05 per frame (20 frames), wait 60 frames, fade in over 20
            // frames, then fade straight out again. Alpha and glowCooldown both start at 0, so the
            // very first frame switches glowing on.
            if (glowing == false)
            {
                if (sprTop.Alpha > 0)
                {
                    sprTop.Alpha -= 0.05f;
                    if (sprTop.Alpha <= 0)
                    {
                        sprTop.Alpha = 0;
                        glowCooldown = 60;
                    }
                }
                else
                {
                    glowCooldown--;
                    if (glowCooldown <= 0)
                        glowing = true;
                }


            }
            else
            {
                if (sprTop.Alpha < 1)
                {
                    sprTop.Alpha += 0.05f;
                    if (sprTop.Alpha >= 1)
                    {
                        sprTop.Alpha = 1f;
                        glowing = false;
                    }
                }
            }

            if ( parent.IsInsideView(level) && self.Visible)
            {
                effectTimer--;
                // effectTimer starts at 0, so a sparkle spawns on the first visible in-view frame
                // and then after every 30 frames plus a random extra of up to 20.
                if (effectTimer <= 0)
                {
                    effectTimer = 30 + GamedevUtility.Utility.Randomize(20);
                    var effect = new TextureSprite(_spriteHandler, 9, 13, "Effects\\sprPickupGlow_9x13_strip7");
                    effect.SpriteRenderer.loadTexture();
                    effect.setOriginMiddle();
                    // Places the sparkle around the collision center, offset on each axis by 8
                    // minus a random amount of up to 16.
                    effect.X = parent.collisionRect.Center.X + 8 - GamedevUtility.Utility.Randomize(16);
                    effect.Y = parent.collisionRect.Center.Y + 8 - GamedevUtility.Utility.Randomize(16);
                    TextureSpriteAnimator effectAnims = new TextureSpriteAnimator(_spriteHandler, 1);
                    effectAnims.setAnimationDetails(0, 7, 0, 0, 0.1f, -1, "", 0, null);
                    effectAnims.active = true;
                    effect.AddAnimator(effectAnims);
                    // The sparkle destroys itself when its 7-frame animation ends.
                    effect.AddAnimator(new DestroyAfterAnimation(_spriteHandler, effectAnims));
                    effect.AddToLayer(level.spriteLayer);
                }
            }

            sprTop.SetPosition(self.X, self.Y);
            // Copies the offset set by BobbingMovement so the glow bobs with the item.
            sprTop.offsetY = self.offsetY;

            base.Update(parent);
        }
    }
}
