/*
 * Drives a body that falls under its own gravity movement, slides sideways one pixel at a time,
 * and can be held still on a swing. Update branches on a private status. Swing freezes everything.
 * JumpOffSwing plays the fall and land animations until the body touches down, then switches to
 * Idle. Idle reacts only to falling and landing and is the only state that reaches base.Update.
 * Jump and StopSwing set the vertical force and horizontal speed that Update later uses through
 * UpdateMovement. Every landing the camera can see gets the same feedback: a sound, a camera shake
 * and landing dust.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements
{
    public class AlphonseBase : AnimationController
    {
        public AlphonseBase(Level level, TextureSprite self) : base(level, self)
        {
            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
                
            self.SetCollisionDefinition(-12, -74, 24, 63);
            Gravity = MovementCreator.CreateGravityMovement(self, level);
            Gravity.RecalculateDetectors(self);
            Gravity.ShadowRender = level.shadowRender;
            // The chained assignment sets both pull values to 0.3.
            Gravity.PullDelay = Gravity.MaxPull = 0.3f;
            Gravity.AddTo(self);
            Animator = self.MustGetAnimator<TextureSpriteAnimator>();
            self.setOriginBottom();
        }

        public override void Update(Sprite parent)
        {
            // While swinging, neither the sideways movement nor the base update runs, so position
            // and animation stay as the swing left them.
            if (status == GStatus.Swing) return;
            if (status == GStatus.JumpOffSwing)
            {
                if (Gravity.BottomCollision)
                {
                    if (self.Animator.AnimationPlaying == "fall")
                    {
                        xSpeed = 0;
                        // Landing from the jump plays "land" instead of "idle" and hands later
                        // frames to the Idle branch.
                        self.Animator.setAnimation("land");
                        status = GStatus.Idle;
                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySound("TwigD1Land", "crush");
                            level.cam.SetWildShake(6, 0.5f, 3);
                            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        }
                    }
                }
                else
                {
                    self.Animator.setAnimation("fall");
                }
                // This branch returns before base.Update.
                UpdateMovement();
                return;
            }
            if (Gravity.BottomCollision)
            {
                // Any landing that follows a "fall" animation gets the same feedback as a landing
                // from the jump, including stepping off a ledge.
                if (self.Animator.AnimationPlaying == "fall")
                {
                    xSpeed = 0;
                    self.Animator.setAnimation("idle");
                    if (self.IsInsideView(level))
                    {
                        AudioManager.PlaySound("TwigD1Land", "crush");
                        level.cam.SetWildShake(6, 0.5f, 3);
                        level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                    }
                }
            }
            else
            {
                self.Animator.setAnimation("fall");
            }
            UpdateMovement();
            base.Update(parent);
        }

        private void UpdateMovement()
        {
            // The cast truncates xSpeed to whole pixels. A speed of 2.7 moves 2 pixels a frame,
            // and a speed between -1 and 1 moves nothing but stays set until a landing or a wall
            // clears it.
            if (Utility.Abs(xSpeed) > 0)
            {
                int amount = (int)xSpeed;
                while (amount > 0)
                {
                    amount--;
                    self.X ++;
                    // Moving one pixel at a time and stepping back on a hit leaves the body flush
                    // against the wall and cancels its sideways speed.
                    if (Gravity.CheckRight(self))
                    {
                        amount = 0;
                        xSpeed = 0;
                        self.X --;
                    }
                }
                while (amount < 0)
                {
                    amount++;
                    self.X --;
                    if (Gravity.CheckLeft(self))
                    {
                        amount = 0;
                        xSpeed = 0;
                        self.X ++;
                    }
                }
            }
        }

        private enum GStatus
        {
            Idle,
            Swing,
            JumpOffSwing,
        }

        private GStatus status;
        private float xSpeed;

        public void Jump(float xSpd, float jumpSpd)
        {
            // StopSwing passes -4 as the force here.
            Gravity.force = jumpSpd;
            xSpeed = xSpd;
        }

        public override void PlayWalkingAnimation()
        {
            Animator.setAnimation(5);
            base.PlayWalkingAnimation();
        }

        public override void RestoreAnimation()
        {
            Animator.setAnimation("idle");
            base.RestoreAnimation();
        }

        public void Swing()
        {
            status = GStatus.Swing;
        }

        public void StopSwing()
        {
            status = GStatus.JumpOffSwing;
            // Launches the body with 2 pixels of rightward travel per frame until it lands or
            // meets a wall.
            Jump(2, -4);
        }
    }
}
