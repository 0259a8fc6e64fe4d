/*
 * Drives an NPC's jumps, flights and landings through a gravity animator and a shaker that the
 * constructor adds to the sprite. Jump splits an angle and speed into horizontal speed and gravity
 * force. Update then moves X each frame until gravity reports ground, and on landing plays
 * animation 8, shakes the sprite and plays a sound. SetFlyingTarget pushes the sprite up by
 * reapplying force whenever frame 3 shows, until it rises above the target. Land clears flight and
 * waits for ground to restore idle. Animation 7 serves jumping and flying, and 8 serves landing.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class FibMovement : AnimationController
    {
        #region Fields

        /// <summary>
        /// Null when not flying. Otherwise it holds the Y the sprite must rise above before the
        /// upward pushes stop.
        /// </summary>
        private int? flyingTarget = null;  //y stops at
        private float xSpeed;
        /// <summary>
        /// Keeps the fractional X between frames. An xSpeed of 0.4 added straight to the integer X
        /// would be lost each frame; here it moves the sprite one pixel about every three frames.
        /// </summary>
        private float xPos;
        private float force;

        private bool isJumping;
        private bool isLanding;

        private ShakerMovement shakeMove;
        #endregion

        #region Constructors

        public FibMovement(Level level, TextureSprite self) : base(level, self)
        {
            Animator = self.Animator;

            self.SetCollisionDefinition(-11, -42, 18, 14);

            Gravity = MovementCreator.CreateGravityMovement(self, level);
            Gravity.ShadowRender = level.shadowRender;
            self.AddAnimator(Gravity);

            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
        }
        #endregion

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Goes to idle once the landing animation has finished.
            if (Animator.CurrentAnimation == 8 && Animator.AnimationFinished)
                Animator.setAnimation("idle", false, 0);

            if (isJumping)
            {
                xPos += xSpeed;
                self.X = (int)xPos;

                if (Gravity.CheckBottom(self))
                {
                    isJumping = false;
                    Animator.setAnimation(8, true, 1);
                    xSpeed = 0;

                    shakeMove.SetShakeAmount(0, -3, false);
                    AudioManager.PlaySound("FibLand", "kickoff");
                }
                else
                {
                    // When the jump animation wraps back to frame 0 in mid-air, it is restarted
                    // and FreezeFrame is set to 0.
                    if (Animator.ChangedFrameTo(0) && Animator.CurrentAnimation == 7)
                    {
                        Animator.setAnimation(7, true, 0);
                        Animator.FreezeFrame = 0;
                    }
                }
            }
            else if (Animator.AnimationPlaying == "fly" && Animator.ChangedFrameTo(3))
                AudioManager.PlaySoundPitched("FibFlap", "flap" + (1 + Utility.Randomize(3)).ToString(), 0.5f, 0f, true);

            // Runs every frame, including during a jump.
            CheckFlight();

            if (isLanding && Gravity.CheckBottom(null))
            {
                RestoreAnimation();
                isLanding = false;
            }
        }

        /// <summary>
        /// Converts the angle to radians and splits speed into X and Y parts. The Y part becomes
        /// gravity's force, and xPos starts from the current X so Update moves from there.
        /// </summary>
        public void Jump(float angle, float speed)
        {
            Vector2 toSpeed = Geometry.ToVector(speed, Geometry.Rad(angle));
            xSpeed = toSpeed.X;
            Gravity.force = toSpeed.Y;
            xPos = self.X;
            isJumping = true;
            Animator.setAnimation(7, true, 2);
        }

        /// <summary>
        /// Same as Jump, but the current animation is left as it is.
        /// </summary>
        public void JumpNoAnim(float angle, float speed)
        {
            Vector2 toSpeed = Geometry.ToVector(speed, Geometry.Rad(angle));
            xSpeed = toSpeed.X;
            Gravity.force = toSpeed.Y;
            xPos = self.X;
            isJumping = true;
        }

        /// <summary>
        /// Clears upward force and any flying target. Update restores the idle animation once
        /// gravity reports ground below.
        /// </summary>
        public void Land()
        {
            Gravity.force = 0;
            flyingTarget = null;
            isLanding = true;
        }

        public bool IsAboveOrAtY(int y)
        {
            return self.Y <= y;
        }

        /// <summary>
        /// Each frame where the sprite's frame is 3, gravity force is reset to -force, one push per
        /// flap. The target clears only when Y is strictly above it.
        /// </summary>
        private void CheckFlight()
        {
            if (flyingTarget != null)
            {
                if (self.Animator.CurrentFrame ==3)
                    Gravity.force = -force;

                if (self.Y < flyingTarget)
                    flyingTarget = null;
            }
        }

        public void CancelFlight()
        {
            flyingTarget = null;
            Animator.setAnimation("idle", false, 0);
        }

        /// <summary>
        /// For example, newY 100 and force 3 set gravity force to -3 at once, then again on each
        /// frame 3, until Y drops below 100.
        /// </summary>
        public void SetFlyingTarget(int newY, float force)
        {
            flyingTarget = newY;
            this.force = force;
            Gravity.force = -force;
            self.Animator.PlayAnimation(7);
        }
        #region Animations
        public override void PlayFlyingAnimation()
        {
            base.PlayFlyingAnimation();
            self.Animator.PlayAnimation(7); //flying animation
        }
        public override void PlayDescendAnimation()
        {
            base.PlayDescendAnimation();
            self.Animator.setAnimation(7, true, 0); //flying animation
            // The animator is left inactive, so the sprite holds frame 0 of the flying animation
            // while descending.
            self.Animator.active = false;
        }

        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            self.Animator.setAnimation(0, true, 0); //idle animation
            // The animator is left inactive, so the sprite holds the first idle frame.
            self.Animator.active = false;
        }
        #endregion
    }
}
