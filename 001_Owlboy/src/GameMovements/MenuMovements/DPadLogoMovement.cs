/*
 * Reveals a sprite after a delay, plays its animations 0 through 4 one after another, then fades
 * it out. The sprite stays hidden and its TextureSpriteAnimator inactive for the first 30 updates.
 * After that, each finished animation advances to the next one, and once animation 4 finishes the
 * alpha drops by 0.01 per update.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.MenuMovements
{
    public class DPadLogoMovement : SpriteAnimator
    {
        public TextureSpriteAnimator anims;
        /// <summary>
        /// Updates left before the logo is shown and animated.
        /// </summary>
        public int animateCooldown = 30;

        public DPadLogoMovement(SpriteHandler spriteHandler, TextureSprite self) : base(spriteHandler)
        {
            anims = new TextureSpriteAnimator(spriteHandler, 5);
            anims.setAnimationDetails(0, 3, 2, 2, 0.06f, -1);
            anims.setAnimationDetails(1, 3, 2, 2, 0.06f, -1);
            anims.setAnimationDetails(2, 3, 2, 2, 0.06f, -1);
            anims.setAnimationDetails(3, 6, 0, 0, 0.06f, -1);
            anims.setAnimationDetails(4, 5, 0, 0, 0.06f, -1);
            anims.setAnimation(0, true);
            self.Visible = false;
            anims.active = false;
            self.AddAnimator(anims);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (animateCooldown > 0)
            {
                animateCooldown--;
            }
            else
            {
                // Set on every update after the delay, so the sprite stays visible and animating
                // from then on.
                anims.active = true;
                parent.Visible = true;
            }
            if (anims.AnimationFinished)
            {
                if (anims.CurrentAnimation != 4)
                {
                    anims.setAnimation(anims.CurrentAnimation + 1, true);
                }
                else
                {
                    // Starting from alpha 1, the fade lasts about 100 updates.
                    if (parent.Alpha > 0)
                    {
                        parent.Alpha -= 0.01f;
                    }
                }
            }
        }
    }
}
