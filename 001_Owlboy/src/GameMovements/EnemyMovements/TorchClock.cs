/*
 * Controls a torch that moves on a track and drives an eyelid sprite for an owl clock. It starts
 * 80 px below its placement. A fire-damage hit lights it, raises it to its placed Y within 20
 * frames and sets the lid frame from its height. It then sinks slowly, and each sinking step moves
 * the lid one frame, with a sound and a shake. When the lid reaches frame 12, both clock eyelids
 * start animating and both clock torches die out. SetClockAndEye must be called before the first
 * Update or fire hit, because both use the clock and eyelid references.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TorchClock : BaseEnemyMovement
    {
        public LightWithTargetedRadius light;
        private bool rise;
        /// <summary>
        /// Height factor. A value of 1 puts the torch 80 px below origY, and 0 puts it at origY. It
        /// starts at 1.
        /// </summary>
        private float factor = 1f;
        OwlClock clock;
        /// <summary>
        /// Last lid frame shown, compared each frame to detect a lid step.
        /// </summary>
        private int oldLidFrame;
        private int origY;
        TextureSprite sprEyeLid, sprTrack;
        public TorchClock(Level level, TextureSprite self) : base(level, self)
        {
            // One health point; the torch also cannot be tangled or punched.
            health = 1;
            level.interactiveObjectList.Add(this);
            self.CreateAnimations(level, 4, true, null);
            self.DefineAnimation(ANIM_DIE, "unlit", -1, 0, ANIM_TIME_GENERAL);
            self.DefineAnimation(5, "light", 0, 0, ANIM_TIME_GENERAL - 0.02f, 2);
            self.DefineAnimation(ANIM_ATTACK, "lightLoop", -1, 0, ANIM_TIME_GENERAL);
            self.DefineAnimation(ANIM_DIE, "dieOut", 0, 0, ANIM_TIME_GENERAL, 0);
            // The track sprite sits one z level behind the torch and is destroyed along with it.
            sprTrack = TextureSprite.CreateSprite(level, "Misc\\torchTrack_13x88", 13, 88, self.X - 6, self.Y - 11, self.Layer);
            sprTrack.zOrder = self.zOrder - 1;
            canBeTangled = false;
            InvulnerableToPunch = true;
            self.SetCollisionDefinition(-10, -30, 20, 20);
            TextureSprite lightSprite = new TextureSprite(_spriteHandler, "Misc\\Lights\\light_150", 150, 150);
            lightSprite.LoadTexture();
            lightSprite.SetPosition(self.X, self.Y - 32);
            lightSprite.setOriginMiddle();
            // The light sprite sits 32 px above the torch, and Update keeps it there as the torch
            // moves.
            light = new LightWithTargetedRadius(level, lightSprite, true, 12, 0.1f);
            self.AddAnimator(light);
            origY = self.Y;
        }
        public void Hide()
        {
            self.Visible = false;
            light.Deactivate();
            sprTrack.Visible = false;
        }
        /// <summary>
        /// Only the clock and eyelid are stored; the eye sprite is not kept.
        /// </summary>
        public void SetClockAndEye(OwlClock masterClock, TextureSprite eye, TextureSprite eyeLid)
        {
            clock = masterClock;
            sprEyeLid = eyeLid;
        }
        /// <summary>
        /// Tears down the light and track sprites, which are separate sprites that would otherwise
        /// outlive the torch.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            light.self.destroy();
            sprTrack.destroy();
            CreateWhiteCircleEffect(self.X, self.Y, 1f);
            CreateSmokeEffect(self.X, self.Y, 15, 8);
            base.OnDestroy(parent);
        }
        /// <summary>
        /// Fire damage lights the torch, grows the light to radius 75 and starts the rise. Any
        /// other bullet only clicks and shakes. Base damage handling runs in both cases.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (bullet.fireDamage > 0)
            {
                self.Animator.setAnimation("light");
                light.SetTargetRadius(75, 2.5f);
                // reset eyelid
                sprEyeLid.Animator.CurrentFrame = 0;
                sprEyeLid.Animator.active = false;
                rise = true;
                // Pauses the lid animator and jumps it to the frame matching the current height,
                // 12 times factor. For example, factor 1 gives frame 12 and factor 0.5 gives frame
                // 6. Setting oldLidFrame here stops Update from treating that jump as a lid step.
                int newFrame = Utility.Floor(12f - (1f - factor) * 12f);
                sprEyeLid.Animator.CurrentFrame = newFrame;
                oldLidFrame = newFrame;
                AudioManager.PlaySound("torchLightup", "Flame");
            }
            else
            {
                AudioManager.PlaySound("torchHolderShot", "click");
                SetShakeAmount(3, 3);
            }
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }
        public override void Update(Sprite parent)
        {
            if (rise)
            {
                // While rising, factor drops 0.05 per frame, so going from 1 to 0 takes 20 frames.
                // It is clamped at 0, and the rise then stops.
                if (factor >= 0)
                {
                    factor -= 0.05f;
                    if (factor <= 0)
                    {
                        factor = 0;
                        rise = false;
                    }
                }
            }
            else
            {
                // Sinking adds 0.0015 per frame, so going from 0 back to 1 takes about 667 frames.
                if (factor < 1)
                {
                    factor += 0.0015f;
                    if (factor >= 1)
                    {
                        factor = 1;
                    }
                }
            }

            // Linear mapping, so factor 0.5 puts the torch at origY + 40.
            self.Y = Utility.Floor(Tween.ByFunction(origY, origY + 80, factor, Tween.LinearTween));
            light.self.Y = self.Y - 32;

            // This equals floor(12 * factor). A fully raised torch shows frame 0, and the frame
            // climbs by one about every 56 frames as the torch sinks.
            int newFrame = Utility.Floor(12f - (1f - factor) * 12f);
            // Lid control runs only while the clock handle has not reached its goal and this torch
            // is in its looping lit animation.
            if (!clock.clockHandle.reachedGoal && self.Animator.AnimationPlaying == "lightLoop")
            {
                // 12 frame is closed, 0 is fully open
                sprEyeLid.Animator.CurrentFrame = newFrame;
                // Shake when the eyelid jerks
                if (newFrame != oldLidFrame)
                {
                    if (newFrame == 12)
                    {
                        AudioManager.PlaySound("TorchClockOpened", "break");
                        sprEyeLid.GetAnimator<ShakerMovement>().SetShakeAmount(0, 2);
                    }
                    else
                    {
                        AudioManager.PlaySound("TorchClockOpening", "crushSmall");
                        sprEyeLid.GetAnimator<ShakerMovement>().SetShakeAmount(0, 1);
                    }
                    oldLidFrame = newFrame;
                }

                // This block repeats on every frame the lid stays at 12 while the condition above
                // holds. Torches already on the idle animation are not switched to dieOut.
                if (newFrame == 12)
                {
                    clock.eyeLidL.Animator.active = true;
                    clock.eyeLidR.Animator.active = true;
                    if (clock.torch1.self.Animator.CurrentAnimation != ANIM_IDLE)
                    {
                        clock.torch1.self.Animator.setAnimation("dieOut");
                    }
                    if (clock.torch2.self.Animator.CurrentAnimation != ANIM_IDLE)
                    {
                        clock.torch2.self.Animator.setAnimation("dieOut");
                    }
                    clock.torch1.light.SetTargetRadius(12, 5);
                    clock.torch2.light.SetTargetRadius(12, 5);
                }
            }

            base.Update(parent);
        }
    }
}
