/*
 * Animates a portcullis and keeps the level's collision for its first defined rectangle in step
 * with it. The constructor defines six animations and may set a starting open or closed state from
 * arguments and level flags. Open and Close change the collision at once and start a jitter
 * animation. Update then waits 30 updates after each jitter before playing the moving animation,
 * with sounds, a rising pitch while closing, and camera shakes at each end.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
namespace Owlboy.GameMovements.Movements
{
    public class PortCullis : SpriteAnimator
    {
        int animDelay;
        float pitch;
        public PortCullis(Level level,
                      TextureSprite self,
                      Arguments args)
            : base(level, self)
        {
            self.CreateAnimations(level, 6, true);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "idleClosed");
            self.DefineAnimation(4, 0, 0, 0.12f, 2, "jitterBeforeOpen");
            self.DefineAnimation(6, 0, 0, 0.12f, 3, "open");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "idleOpen");
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "jitterBeforeClose");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "close");


            // The optional "open" argument picks the starting state, but the flag checks after it
            // can still override it.
            var maybeOpen = args.GetMaybe<bool>("open");
            if (maybeOpen.HasValue)
            {
                if (maybeOpen.Value)
                    OpenInsta();
                else
                    CloseInsta();
            }

            var maybeOpenFlag = args.GetMaybe<string>("openOnFlag");
            if (maybeOpenFlag.HasValue)
            {
                // A flag counts as set when its value is anything other than -1.
                if(level.Flags[maybeOpenFlag.Value] != -1)
                    OpenInsta();
            }

            // This check comes last, so when both flags are set the portcullis starts closed.
            var maybeCloseFlag = args.GetMaybe<string>("closeOnFlag");
            if (maybeCloseFlag.HasValue)
            {
                if(level.Flags[maybeCloseFlag.Value] != -1)
                    CloseInsta();
            }

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // Indices follow the definition order above: 1 jitterBeforeOpen, 2 open, 4
            // jitterBeforeClose, 5 close. 0 idleClosed and 3 idleOpen need no work here.
            switch (self.Animator.CurrentAnimation)
            {
                case 1:
                    //waiting till opening
                    if (self.Animator.AnimationFinished)
                    {
                        // animDelay counts down only after the jitter animation has finished. Open
                        // sets it to 30, so the open animation starts 30 updates later.
                        animDelay--;
                        if (animDelay <= 0)
                            self.Animator.setAnimation(2);
                    }
                    break;
                case 2:
                    if (self.Animator.AnimationFinished)
                    {
                        self.Animator.setAnimation(3);
                        AudioManager.PlaySound("PortcullisOpened", "crush");
                        level.cam.SetWildShake(6, 0.5f, 3);
                    }
                    break;
                case 4:
                    if (self.Animator.AnimationFinished)
                    {
                        animDelay--;
                        if (animDelay <= 0)
                            self.Animator.setAnimation(5);
                    }

                    break;
                case 5:
                    // Pitch climbs by 0.03 per update until it is at least 0.5, reaching 0.51
                    // after 17 updates. Open and Close reset it to 0.
                    if (pitch < 0.5f)
                        pitch += 0.03f;
                    // While the close animation plays, the closing sound repeats on every 6th
                    // level tick.
                    if (level.ticks % 6 == 0)
                        AudioManager.PlaySoundPitched("PortcullisClosing", "turn2", pitch, 5.0f, true);

                    if (self.Animator.AnimationFinished)
                    {
                        self.Animator.setAnimation(0);
                        AudioManager.PlaySound("PortcullisClosed", "crush", 5.0f);
                        level.cam.SetWildShake(6, 0.5f, 3);
                    }
                    break;
            }
        }

        public void Open()
        {
            AudioManager.PlaySound("PortcullisOpen", "gate4");
            animDelay = 30;
            pitch = 0.0f;
            self.Animator.setAnimation("jitterBeforeOpen");
            // The collision is removed as soon as opening starts, before any animation has run.
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
        }

        public void Close()
        {
            AudioManager.PlaySound("PortcullisClose", "gate4", 2.0f);
            animDelay = 30;
            pitch = 0.0f;
            self.Animator.setAnimation("jitterBeforeClose");
            var rect = self.RealDestRect;
            // A portcullis narrower than it is tall pushes characters horizontally out of the new
            // collision; otherwise it pushes them vertically. A 32 by 96 sprite uses
            // Shift.Horizontal.
            var shift = (rect.Width < rect.Height) ? Shift.Horizontal : Shift.Vertical;
            level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift);
        }

        /// <summary>
        /// The instant versions set the idle animation and the collision with no sounds or delays,
        /// which is how the constructor uses them.
        /// </summary>
        public void OpenInsta()
        {
            self.Animator.setAnimation("idleOpen");
            level.col.RemoveCollisionArea(self.definedRectangles[0]);
        }

        public void CloseInsta()
        {
            self.Animator.setAnimation("idleClosed");
            level.col.AddCollisionArea(self.definedRectangles[0]);
        }

    }
}
