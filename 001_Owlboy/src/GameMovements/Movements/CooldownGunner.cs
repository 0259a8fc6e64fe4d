/*
 * Plays a gunner's cooldown by stepping a shared TextureSpriteAnimator's frames by hand from a
 * float counter. StartCooldown zeroes the counter, selects animation 0 and sets the per-update
 * step. Update then advances frames only while active is true, and at the end plays a sound and
 * parks the animator in animation 2, for which Update has no branch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Owlboy.GameEvents;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class CooldownGunner : SpriteAnimator
    {
        public TextureSpriteAnimator anims;
        public float currentFrame;
        /// <summary>
        /// Frames added per Update below frame 46. With the default 0.2, reaching frame 46 from
        /// zero takes 230 updates.
        /// </summary>
        float cooldownPerStep;
        bool playedCanTeleportSound;

        public CooldownGunner(SpriteHandler spriteHandler, TextureSpriteAnimator anims, TextureSprite self)
            : base(spriteHandler)
        {
            this.anims = anims;
            this.self = self;
            active = false;
            currentFrame = 0;
            cooldownPerStep = 0.2f;
            // Animation 2 is the resting state, since Update does nothing for it, so frames stay
            // still until animation 0 or 1 is selected.
            anims.setAnimation(2, false);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active == true)
            {
                if (anims.CurrentAnimation == 0)
                {
                    playedCanTeleportSound = false;
                    // The last two frames run at a fixed 0.12 per update, not cooldownPerStep, so
                    // frames 46 to 48 take about 17 updates whatever the cooldown length.
                    if (anims.CurrentFrame < 46)
                    {
                        currentFrame += cooldownPerStep;
                        anims.CurrentFrame = (int)currentFrame;
                    }
                    else
                    {
                        if (anims.CurrentFrame < 48)
                        {
                            currentFrame += 0.12f;
                            anims.CurrentFrame = (int)currentFrame;
                        }
                        else
                        {
                            if (playedCanTeleportSound == false)
                            {
                                AudioManager.PlaySound("CooldownGunnerCanTeleport", "sndCanTeleport");
                                playedCanTeleportSound = true;
                            }
                            anims.setAnimation(2, false);
                        }
                    }
                }
                else if (anims.CurrentAnimation == 1)
                {
                    // Animation 1 uses the same float counter, advancing 0.12 per update until the
                    // counter reaches 5, then returns to animation 2.
                    if (currentFrame < 5)
                    {
                        currentFrame += 0.12f;
                        anims.CurrentFrame = (int)currentFrame;
                    }
                    else
                    {
                        anims.setAnimation(2, false);
                    }
                }

                
            }
        }

        public void StartCooldown(float cooldownPerStep)
        {
            // The animator frame and the float counter are both zeroed, because Update writes the
            // truncated counter into CurrentFrame each step and a leftover value would jump ahead.
            anims.CurrentFrame = 0;
            currentFrame = 0;
            anims.setAnimation(0, true);
            this.cooldownPerStep = cooldownPerStep;
        }
    }
}
