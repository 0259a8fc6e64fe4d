/*
 * Drives an NPC sprite through four states held in status: idle, following the hero inside a
 * bounding rectangle, hanging still during a swing, and being thrown off the swing until it gets
 * up again. Update is the per-frame entry point and picks its branch from status. Swing,
 * StopSwing, FollowOtus and Idle only change status and speed for Update to act on. Horizontal
 * motion is kept in xSpeed and applied one pixel at a time against the Gravity collision checks,
 * while vertical motion comes from the Gravity movement attached in the constructor.
 */
using System;

using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.NPCMovements {
    public class GeddyBase : AnimationController {

        /// <summary>
        /// Idle is the enum default, so a new instance starts idle until FollowOtus or Swing is
        /// called.
        /// </summary>
        enum GStatus { Idle, FollowOtus, Swing, JumpOffSwing }
        GStatus status;
        /// <summary>
        /// Horizontal speed in pixels per frame; movement truncates it to an int, so a value such
        /// as 0.9 moves nothing.
        /// </summary>
        float xSpeed;
        public bool IsRunning;
        public bool IsSad;
        /// <summary>
        /// followRectIndex picks the entry in self.definedRectangles that bounds following;
        /// walkDelay counts frames until the next follow decision; recoverDelay counts still frames
        /// before getting up after a throw.
        /// </summary>
        int followRectIndex, walkDelay, recoverDelay;
        ShakerMovement shakeMove;

        public GeddyBase(Level level, TextureSprite self) : base(level, self) {
            self.SetCollisionDefinition(-13, -50, 22, 46);
            Gravity = MovementCreator.CreateGravityMovement(self, level);
            Gravity.RecalculateDetectors(self, 0);
            Gravity.ShadowRender = level.shadowRender;
            Gravity.PullDelay = Gravity.MaxPull = 0.3f;
            Gravity.AddTo(self);
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            Animator = self.MustGetAnimator<TextureSpriteAnimator>();
            self.setOriginBottom();
        }

        public override void Update(Sprite parent) {

            // While swinging, Update does nothing at all, so position and animation are left alone
            // until StopSwing changes the status.
            if (status == GStatus.Swing)
                return;

            // Thrown state, entered from StopSwing with xSpeed 3: the first grounded frame that
            // still shows thrown switches to fallen, plays the impact effects and arms a 120-frame
            // recovery count.
            if (status == GStatus.JumpOffSwing) {
                // On the ground xSpeed is eased with StepTowards each frame; the impact block runs
                // once, because fallen replaces thrown.
                if (Gravity.BottomCollision) {
                    xSpeed = Utility.StepTowards(xSpeed, 0.1f);
                    if (self.Animator.AnimationPlaying == "thrown") {
                        self.Animator.setAnimation("fallen");
                        AudioManager.PlaySound("MechanicSlideToFloor","hitWall1");
                        AudioManager.PlaySound("MechanicSlideToFloor2","sndHit");
                        level.cam.SetWildShake(6, 0.25f, 3);
                        shakeMove.SetShake(0, 3);
                        level.effects.CreateLandingDust(self.X, self.Y + 8, self.Layer);
                        recoverDelay = 120;
                    }                    
                } else {
                    self.Animator.setAnimation("thrown", false);
                }

                // The recovery count only runs once xSpeed is at most 0.1 in size, so a long slide
                // delays getting up. After 120 such frames status returns to Idle with a Gravity
                // force of -2, the same sign as StopSwing's -4 launch, and the fall animation.
                if (Utility.Abs(xSpeed) <= 0.1f) {
                    --recoverDelay;
                    if (recoverDelay <= 0) {
                        status = GStatus.Idle;
                        xSpeed = 0;
                        Gravity.force = -2;
                        Animator.setAnimation("fall");
                        AudioManager.PlaySound("MechanicFall", "sndOtusJump");
                    }
                }

                // Only wall collisions stop this movement; the follow rectangle is not checked
                // here.
                UpdateMovement();
                return;
            }

            // Applies in every state that gets this far: while gravity is active, leaving the
            // ground shows fall, and landing during fall clears xSpeed and plays land.
            if (Gravity.active) {
                if (Gravity.BottomCollision) {
                    if (self.Animator.AnimationPlaying == "fall") {
                        xSpeed = 0;
                        self.Animator.setAnimation("land");
                    }
                } else {
                    self.Animator.setAnimation("fall");
                }
            }

            // Only animation index 5 is sent back to idle when it finishes; other finished
            // animations are left as they are.
            if (self.Animator.AnimationFinished) {
                switch (self.Animator.CurrentAnimation) {
                    case 5:
                        self.Animator.setAnimation("idle");
                        break;
                }
            }
            
            // A follow decision is made whenever walkDelay has run out and is then held for 30
            // frames. Example: the hero 100 px to the left gives diff -100, over 96, so xSpeed -3,
            // run, and a flipped sprite; at 60 px it would walk at 1; within 48 it idles and
            // decides again on the next frame.
            if (status == GStatus.FollowOtus) {
                if (walkDelay <= 0) {
                    xSpeed = 0;
                    int diff = level.hero.X - self.X;
                    if (Math.Abs(diff) > 48) {
                        bool shouldRun = false;
                        walkDelay = 30;
                        if (Math.Abs(diff) > 96) {
                            shouldRun = true;
                        }

                        int forward = 1;
                        self.IsFlipped = false;
                        if (diff < 0) {
                            forward = -1;
                            self.IsFlipped = true;
                        }

                        if (shouldRun) {
                            xSpeed = 3 * forward;
                            Animator.setAnimation("run");
                        }else{
                            xSpeed = forward;
                            Animator.setAnimation("walk");
                        }
                    } else {
                        Animator.setAnimation("idle");
                    }
                } else {
                    --walkDelay;
                }
            
                // Each one-pixel step is kept only if no wall is hit and the sprite stays inside
                // the follow rectangle. Otherwise the step is undone, speed drops to zero and idle
                // plays until the next decision.
                if (Math.Abs(xSpeed) > 0) {
                    int hSpeed = (int)xSpeed;
                    while (hSpeed > 0) {
                        --hSpeed;
                        ++self.X;
                        if (!Gravity.CheckRight(self)) {
                            if (self.X <= self.definedRectangles[followRectIndex].Right) {
                                continue;
                            }
                        }
                        hSpeed = 0;
                        xSpeed = 0;
                        --self.X;

                        Animator.setAnimation("idle");
                    }

                    while (hSpeed < 0) {
                        ++hSpeed;
                        --self.X;
                        if (!Gravity.CheckLeft(self)) {
                            if (self.X >= self.definedRectangles[followRectIndex].Left) {
                                continue;
                            }
                        }
                        hSpeed = 0;
                        xSpeed = 0;
                        ++self.X;

                        Animator.setAnimation("idle");
                    }
                }
            } else {
                // Idle path: wall-checked movement, then the base controller update. The follow
                // branch never calls base.Update.
                UpdateMovement();
                base.Update(parent);
            }

        }

        /// <summary>
        /// Moves by the truncated xSpeed one pixel per step, undoing the step and zeroing xSpeed at
        /// the first wall collision.
        /// </summary>
        public void UpdateMovement() {
            if (Math.Abs(xSpeed) > 0) {
                int hSpeed = (int)xSpeed;
                while (hSpeed > 0) {
                    --hSpeed;
                    ++self.X;
                    if (Gravity.CheckRight(self)) {
                        hSpeed = 0;
                        xSpeed = 0;
                        --self.X;
                    }
                }

                while (hSpeed < 0) {
                    ++hSpeed;
                    --self.X;
                    if (Gravity.CheckLeft(self)) {
                        hSpeed = 0;
                        xSpeed = 0;
                        ++self.X;
                    }
                }
            }
        }

        public void Jump(float xSpd, float jumpSpd) {
            Gravity.force = jumpSpd;
            xSpeed = xSpd;
        }

        /// <summary>
        /// The base animation runs first and is then replaced. IsRunning wins over IsSad, and
        /// animation indices 17 and 8 are used for the running and plain cases.
        /// </summary>
        public override void PlayWalkingAnimation() {
            base.PlayWalkingAnimation();
            if (IsRunning) {
              Animator.setAnimation(17);
            } else if (IsSad) {
              Animator.setAnimation("sadWalk");
            } else {
              Animator.setAnimation(8);
            }
        }

        public override void RestoreAnimation() {
            Animator.setAnimation("idle");
            base.RestoreAnimation();
        }

        /// <summary>
        /// followRectI has to index self.definedRectangles, because every moving step while
        /// following reads that rectangle.
        /// </summary>
        public void FollowOtus(int followRectI){
            status = GStatus.FollowOtus;
            followRectIndex = followRectI;
        }

        public void Idle() {
            status = GStatus.Idle;
            xSpeed = 0;
        }

        /// <summary>
        /// Freezes the sprite on climbPart2 by switching off both the animator and gravity, then
        /// places it at a fixed position. RemoveFromD3Stairs turns both back on.
        /// </summary>
        public void PlaceOnD3Stair() {
            Animator.setAnimation("climbPart2", true, 3);
            Animator.active = false;
            Gravity.active = false;
            self.IsFlipped = false;
            self.SetPosition(1720, 4710);
        }

        public void RemoveFromD3Stairs() {
            RestoreAnimation();
            Animator.active = true;
            Gravity.active = true;
        }

        public void Swing() {
            status = GStatus.Swing;
            Animator.setAnimation("thrown");
        }

        public void StopSwing() {
            status = GStatus.JumpOffSwing;
            Jump(3, -4);
        }

    }


}
