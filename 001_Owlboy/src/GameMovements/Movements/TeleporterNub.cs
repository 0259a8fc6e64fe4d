/*
 * Animates one teleporter nub through the six animations listed above the constructor. Registering
 * as an interactor lets OwlTeleporterPad collect the nub and drive its blink, spin and slowdown.
 * While a looping spin plays, and after a one-time 60-update delay, the frame speed changes by
 * 0.001 per update. Normally it is stepped by the single-argument StepTowards. After SlowDown it
 * is raised toward 0.2 instead, and on reaching 0.2 the animator is switched off, leaving the nub
 * on its current frame.
 */
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class TeleporterNub : SpriteAnimator
    {
        bool slowDownSpin;
        float spinSpeed = 0.12f;
        /// <summary>
        /// This delay is counted down only once and never reset, so a later spin adjusts speed
        /// immediately.
        /// </summary>
        int speedDelay = 60;

          /* 0 : idle, 1 : blink, 2 : startSpin(clockwise), 3 : spin(clockwise), 4 : startReverse(counter clockwise), 5 : reverseSpin(counter clockwise) */
        public TeleporterNub(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 6);
            
            self.DefineAnimation(1, 0, 0, 0.12f, -1, "idle");
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "blink");

            // The 3 and 5 are the indices of spin and reverseSpin, the looping animations these
            // starts lead into.
            self.DefineAnimation(3, 0, 0, 0.12f, 3, "startSpin");
            self.DefineAnimation(4, -1, 0, 0.12f, -1, "spin");

            self.DefineAnimation(3, 0, 0, 0.12f, 5, "startReverse");
            self.DefineAnimation(4, -1, 0, 0.12f, -1, "reverseSpin");

            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if(self.Animator.AnimationPlaying == "spin" || self.Animator.AnimationPlaying == "reverseSpin")
            {
                speedDelay--;
                if (speedDelay <= 0)
                {
                    if(slowDownSpin)
                    {
                        // From the starting 0.12 this takes 80 updates. The return skips the speed
                        // update once the animator is off.
                        spinSpeed = spinSpeed.StepTowards(0.001f, 0.2f);
                        if (spinSpeed >= 0.2f)
                        {
                            self.Animator.active = false;
                            return;
                        }
                        self.Animator.setAnimationSpeed(self.Animator.CurrentAnimation, spinSpeed);
                    }
                    else
                    {
                        spinSpeed = spinSpeed.StepTowards(0.001f);
                        self.Animator.setAnimationSpeed(self.Animator.CurrentAnimation, spinSpeed);
                    }
                    
                }
               
            }
        }

        public void SlowDown()
        {
            slowDownSpin = true;
        }
    }
}
