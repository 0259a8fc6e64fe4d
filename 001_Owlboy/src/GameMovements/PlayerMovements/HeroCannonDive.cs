/*
 * Two sprite animators run the hero through a cannon dive and what follows it. HeroCannonDive
 * needs SetVelocity to start the fall and Activate to turn on updating. Each update, left/right
 * input bends flyAngle and the speed rises or settles with that angle. The hero then moves
 * sideways one pixel at a time, while vertical speed goes to the shared Gravity. The dive ends by
 * reaching the goal rectangle, landing, hitting a wall or ceiling, or an LB/RB retry. Crashes and
 * delayed landings attach a HeroDiveFaint to the same sprite; it flings the hero with gravity and
 * starts the return-to-base event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework.Input;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class HeroCannonDive : SpriteAnimator
    {
        /// <summary>
        /// Flight direction in radians. 90° is the neutral heading that the steering code centres
        /// on and eases back to.
        /// </summary>
        float flyAngle;
        float flySpeed;
        /// <summary>
        /// Horizontal speed in pixels per update. Move overwrites it each update from the computed
        /// velocity; it also picks the crash direction, and LandOnGround limits it.
        /// </summary>
        float velocityX;
        float velocityY;
        /// <summary>
        /// Frames left in which steering is ignored and the heading is pulled back toward 90°.
        /// SetVelocity(angle, speed) sets it to 90 and Update lowers it by 1 per update.
        /// </summary>
        float regainControlTimer;
        /// <summary>
        /// Steering amount in the range -1 to 1, mapped to a heading of 90° + 135° × factor. At 1
        /// it is 225°, at -1 it is -45°.
        /// </summary>
        float flyAngleFactor;
        /// <summary>
        /// Updates left before ground checks start. SetVelocity sets it to 3, and Update lowers it
        /// before CheckFall, so the first two updates of a launch skip CheckBottom.
        /// </summary>
        int checkBotTimer;
        /// <summary>
        /// Frames from a landing until the return-to-base handover in CheckReturnToBase.
        /// </summary>
        int recoverTimer;
        /// <summary>
        /// Frames the white solid-colour shader stays on after a crash or landing.
        /// </summary>
        int flashDelay;

        bool dead = false;
        bool falling = false;
        bool flipOnUpdate = false;

        bool crashedRight = false;
        bool hitWall = false;
        /// <summary>
        /// Set together with hitWall on a ceiling crash. It stops CheckTop from firing again and
        /// picks the ceiling fling angles in CheckFall.
        /// </summary>
        bool hitCeiling;
        /// <summary>
        /// Countdown after a wall or ceiling crash, 60 for a wall and 70 for a ceiling, before
        /// control passes to HeroDiveFaint.
        /// </summary>
        int wallTimer;
        /// <summary>
        /// False until the first landing or crash; while false, Update keeps showing the left/right
        /// steering tooltips.
        /// </summary>
        bool hasCollided;

        Gravity grav;
        GameCue sndGust;
        Vector2 velocity;
        PlatformMovement heroMove;
        AnimatedParticleController dustParticles;

        /// <summary>
        /// Non-zero while the LB or RB retry prompt is on show. The first press sets 180 and a
        /// second LB or RB press confirms the retry.
        /// </summary>
        int showRetryDelayLB;
        int showRetryDelayRB;

        /// <summary>
        /// Rectangle that ends the dive in Move when the sprite touches it. goalEvent is the event
        /// started at that moment.
        /// </summary>
        Rectangle goalRect;
        string goalEvent;

        public float FlySpeed { get { return flySpeed; } }
        public float FlyAngle { get { return flyAngle; } }
        /// <summary>
        /// False once any wall or ceiling crash sets hitWall, or after landing clears falling.
        /// Update calls Move only while this is true.
        /// </summary>
        public bool IsFlying { get { return (!hitWall && falling); } }

        public HeroCannonDive(Level level, TextureSprite self, Gravity grav, AnimatedParticleController dustParticles, PlatformMovement heroMove)
            : base(level, self)
        {
            // The Gravity, dust controller and PlatformMovement passed in here are the ones a
            // HeroDiveFaint gets after a crash, so both animators change the same gravity
            // settings.
            this.grav = grav;
            this.dustParticles = dustParticles;
            this.heroMove = heroMove;
        }

        /// <summary>
        /// Defines a rectangle designating the goal and a string referencing the event that will run when the hero reaches the goal.
        /// </summary>
        public void SetGoal(Rectangle goalRectangle, string eventName)
        {
            goalRect = goalRectangle;
            goalEvent = eventName;
        }
        public void Activate()
        {
            // Resets only the per-attempt counters and prompts. The flight state itself comes from
            // SetVelocity, so both calls are needed before a dive does anything.
            active = true;
            hasCollided = false;
            wallTimer = 0;
            recoverTimer = 0;
            showRetryDelayLB = 0;
            showRetryDelayRB = 0;
            heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.DiveFocus);
        }

        /// <summary>
        /// Content to be loaded during the LoadData phase goes here.
        /// This is separate from the Load phase so that initial data
        /// may be loaded to set up loading screens in the LoadContent virtual function
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Looping wind cue. Its volume and pitch follow flySpeed while flying, and it is
            // stopped on landing, crash, retry and recover.
            sndGust = new GameCue("sndGustyWindLoop");

            // A white solid-colour shader. UpdateFlash switches it on and off to flash the hero
            // after impacts.
            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
        }

        public override void Update(Sprite parent)
        {
            // Order matters here. Timers tick and the flash updates first, then the fall and
            // ground state, then horizontal movement, then the recover and retry checks. All of
            // the movement logic waits while the "flip" animation plays.
            if (active)
            {
                heroMove.UpdateFlashing();

                Input input = Input.State;

                // Both timers step toward 0 by 1 per update and stop there, so they never go
                // negative.
                checkBotTimer = Utility.StepTowards(checkBotTimer, 1, 0);
                regainControlTimer = Utility.StepTowards(regainControlTimer, 1f, 0f);

                UpdateFlash();
                if (self.Animator.AnimationPlaying != "flip")
                {
                    CheckFall(input);

                    if (IsFlying)
                    {
                        bool shouldQuitFunction = Move(input);

                        // some things (such as touching a target) will change gameplay state enough that the rest of this function should not run. Use shouldQuitFunction to check this.
                        if (shouldQuitFunction)
                            return;
                    }

                    CheckReturnToBase(input);
                }

                if (input.BackPressed)
                {
                    level.heroMove.OpenQuitScreen();
                }

                // The steering hint shows keyboard keys under mouse control and stick directions
                // otherwise.
                if(!hasCollided)
                {
                    if (Input.mouseControl)
                    {
                        level.guiUpdater.SetTooltipLeft("left", "key", "a", true, false, true);
                        level.guiUpdater.SetTooltipRight("right", "key", "d", true, false, true);
                    }
                    else
                    {
                        level.guiUpdater.SetTooltipLeft("left", "left");
                        level.guiUpdater.SetTooltipRight("right", "right");
                    }
                }
            }

            base.Update(parent);
        }
        /// <summary>
        /// Ends the dive from outside into a roll that keeps the current dive velocity.
        /// RestoreHeroControl gives control back before PerformRollMoveAfterFlight uses velocity.X
        /// and velocity.Y. onGround decides whether the platform movement starts out flying.
        /// </summary>
        public void PerformRecover(Input input, bool onGround = false)
        {
            self.Animator.active = true;
            AudioManager.PlaySound("HeroDiveStart", "sndHit");
            AudioManager.PlaySound("HeroDiveStart2", "sndHeavyFlap01");
            self.Animator.setAnimation("roll");
            level.MainGameFrame.SetScreenFlashEffect(Color.Gold, 0.25f, 0.05f);
            // Clears the vertical speed that Move had been writing into grav.force, so the roll
            // starts from the velocity passed below, not from the dive's leftover gravity.
            grav.force = 0;
            self.angle = 0f;
            self.SetOriginY(96);
            self.offsetY = 0;
            self.IsFlipped = !self.IsFlipped;
            heroMove.IsFlying = !onGround;
            RestoreHeroControl();
            heroMove.PerformRollMoveAfterFlight(velocity.X, velocity.Y, false);
            heroMove.HideSpeedlines();
            sndGust.Stop();
        }
        /// <summary>
        /// flashDelay is set to 7 on impact, and the effect stays on while the count after each
        /// decrement is above 0. That keeps the flash for 6 updates, and the 7th switches it off.
        /// </summary>
        void UpdateFlash()
        {
            if (flashDelay > 0)
            {
                flashDelay--;

                self.TexRenderer.SetUseEffect(flashDelay > 0);
            }
        }
        void CheckFall(Input input)
        {
            // While falling, the first update applies the launch flip. Then, in this order: the
            // velocity is rebuilt from speed and angle, the post-crash timer runs, the ground is
            // checked, and the ceiling is checked.
            if (falling)
            {
                velocityX = Utility.StepTowards(velocityX, 0.1f, 0);

                // flipOnUpdate is set only by the no-argument SetVelocity. This block therefore
                // runs once, on the first falling update of a cannon launch, and raises
                // MaxFallSpeed to 11 until RestoreHeroControl sets it back to 7.
                if (flipOnUpdate)
                {
                    self.IsFlipped = !self.IsFlipped;
                    flipOnUpdate = false;

                    grav.MaxFallSpeed = 11;

                    AudioManager.PlaySound("HeroDiveFlip", "crush");
                    level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.05f);
                    level.cam.SetShakeAmount(3f, 1f);

                    heroMove.TeleportGunnerOut();  // cause the gunner assisting the hero to leave, as the cannon was reset.
                }

                velocity = Geometry.ToVector(flySpeed, flyAngle);

                // After a crash the hero hangs until wallTimer runs out or a face button is
                // pressed, then a HeroDiveFaint takes over. Example: a wall crash sets 60, so with
                // no input the handover happens on the 60th update.
                if (hitWall)
                {
                    if (wallTimer > 0)
                    {
                        wallTimer--;
                        bool pressed = input.XPressed || input.BPressed || input.APressed || input.YPressed;
                        if (pressed || wallTimer <= 0)
                        {
                            wallTimer = 0;
                            active = false;

                            HeroDiveFaint dive = new HeroDiveFaint(level, self, grav, heroMove);
                            dive.AddTo(self);

                            // A ceiling crash flings the hero at 325° or 215° at random with a
                            // 50/50 split (Randomize(100) < 50), using the "hurtFly" animation. A
                            // wall crash flings at 335°, or 205° after crashing into a right-hand
                            // wall. Both use speed 14.
                            if (hitCeiling)
                            {
                                int angle = 325;

                                if (Utility.Randomize(100) < 50)
                                {
                                    angle = 215;
                                }

                                dive.SetVelocity(angle, 14);
                                level.heroMove.animator.setAnimation("hurtFly", false, 0);
                            }
                            else
                            {
                                int angle = 335;
                                
                                if (crashedRight)
                                {
                                    angle = 205;
                                }

                                dive.SetVelocity(angle, 14);
                            }
                        }
                    }
                }
                else
                {
                    if (grav.BottomCollision == false)
                    {
                        // follow the angle of the velocity during the free-fall
                        self.angle = Geometry.GetAngle(velocity) + Utility.ToRadians(270);
                    }
                }

                // LandOnGround sets falling to false, so from the next update CheckFall takes the
                // on-ground branch.
                if (checkBotTimer <= 0)
                {
                    if (grav.CheckBottom(self))
                    {
                        LandOnGround();
                    }
                }

                // The ceiling can only be hit once per dive. The return skips nothing else in the
                // method because it is the last step.
                if(!hitCeiling)
                {
                    if(grav.CheckTop(self))
                    {
                        CrashWithCeiling();
                        return;
                    }
                }
            }
            else
            {
                velocityX = Utility.StepTowards(velocityX, 0.2f, 0);

                // A face button, or the held roll frame 9 once CheckBottom finds the ground,
                // restarts the roll from frame 10. LandOnGround froze that frame and pushed the
                // hero up with force -2. Moving to frame 10 stops the frame-9 test from matching
                // again.
                bool pressed = input.XPressed || input.BPressed || input.APressed || input.YPressed;
                if (pressed || ((self.Animator.CurrentAnimation == (int)HeroAnim.Action.Roll) && self.Animator.CurrentFrame == 9 && grav.CheckBottom(self)))
                {
                    // CheckReturnToBase runs later in the same update and sees the same button
                    // press, clears this timer and hands over at once. Without a press, the
                    // 30-frame countdown runs.
                    recoverTimer = 30;

                    self.Animator.active = true;
                    self.Animator.CurrentFrame = 10;

                    AudioManager.PlaySound("HeroDiveLand", "sndOtusLand");

                    dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom, 0f);
                }
            }
        }
        void CheckReturnToBase(Input input)
        {
            if (recoverTimer > 0)
            {
                // When the count reaches 0, whether by timing out or by a face button, the dive
                // hands over to a HeroDiveFaint that starts the return-to-base event straight
                // away.
                recoverTimer--;

                if (input.XPressed || input.YPressed || input.BPressed || input.APressed)
                {
                    recoverTimer = 0;
                }

                if (recoverTimer <= 0)
                {
                    active = false;

                    HeroDiveFaint dive = new HeroDiveFaint(level, self, grav, heroMove);
                    dive.AddTo(self);

                    dive.StartReturnToBase();
                }
            }

            // A single LB or RB press retries at once while recoverTimer is running. Otherwise the
            // first press only sets the 180-frame prompt in the else branch, and a second press is
            // needed.
            if (showRetryDelayLB > 0 || showRetryDelayRB > 0 || recoverTimer > 0)
            {
                if (Input.mouseControl)
                {
                    if (showRetryDelayLB > 0)
                    {
                        level.guiUpdater.SetTooltipLeftTop("retry", "key", "q", true, false);
                    }

                    if (showRetryDelayRB > 0)
                    {
                        level.guiUpdater.SetTooltipRightTop("retry", "key", "e", true, false);
                    }
                }
                else
                {
                    if (showRetryDelayLB > 0)
                    {
                        level.guiUpdater.SetTooltipLeftTop("retry", "LB");
                    }

                    if (showRetryDelayRB > 0)
                    {
                        level.guiUpdater.SetTooltipRightTop("retry", "RB");
                    }
                }

                if (input.LBPressed || input.RBPressed)
                {
                    active = false;
                    grav.force = 0;

                    showRetryDelayLB = 0;
                    showRetryDelayRB = 0;

                    // Pins the camera to its current spot so it stays put while the retry event
                    // runs.
                    level.cam.setTarget(level.cam.x, level.cam.y);
                    level.cam.fixTarget();

                    heroMove.HideSpeedlines();
                    sndGust.Stop();

                    AudioManager.stopSound("musicShootingRangeLoop01");
                    heroMove.flashingDelay = 60;
                    // MustGetAnimator suggests an exception if the scores manager is missing.
                    // Landing, wall and ceiling crashes all stop the same timer.
                    CannonScoresManager manager = level.npcList["CannonScoresManager"].MustGetAnimator<CannonScoresManager>();
                    manager.StopTimer();

                    level.guiUpdater.StartEvent(@"Tropos\Cannon\Retry");

                    AudioManager.PlaySoundPitched("retryBoguin", "bonanzaHeadShake", 0.5f, 0f, true);
                }
            }
            else
            {
                if (input.LBPressed)
                {
                    showRetryDelayLB = 180;
                }

                if (input.RBPressed)
                {
                    showRetryDelayRB = 180;
                }
            }
        }

        /// <summary>
        /// Undoes the dive's changes: it turns this animator off and platform movement back on,
        /// returns the fall speed to 7, restores platform collisions, turns off the flash shader,
        /// and resets the rotation pivot (origin 96, offset 0). The animator itself stays attached
        /// to the sprite.
        /// </summary>
        public void RestoreHeroControl()
        {
            active = false;
            heroMove.active = true;
            heroMove.PlayIdleAnimation();
            grav.MaxFallSpeed = 7;
            grav.IgnorePlatforms = false;
            level.callGunners.active = true;
            self.TexRenderer.SetUseEffect(false);
            self.angle = 0f;
            self.SetOriginY(96);
            self.offsetY = 0;
        }

        /// <summary>
        /// Same steering and speed rules as CalculateVelocity, plus a brake that is only read under
        /// mouse control. While the heading is within 45°–135°, the brake scales down the steering
        /// step by min(flySpeed/16, 1) and pulls speed toward 16. Example: at flySpeed 8 the
        /// steering step halves to 0.00925 per update.
        /// </summary>
        protected virtual Vector2 CalculateVelocityWithBrake(Input input, Vector2 velocity)
        {
            bool left = input.Left;
            bool right = input.Right;
            bool brake = false;
            if(Input.mouseControl)
            {
                brake = input.B;
            }

            float slowMove = 1f;

            // The speed-zone test is made on the heading before this update's steering, so the
            // brake's steering scale uses last update's angle.
            Rad rad = new Rad(flyAngle);
            float wrappedAngle = rad.Wrapped;
            bool speedZone = (wrappedAngle >= Utility.ToRadians(45) && wrappedAngle <= Utility.ToRadians(135));
            
            if(brake && speedZone)
            {
                slowMove = MathHelper.Min(FlySpeed / 16f, 1f);
            }

            // Each update the factor moves 0.0185 × slowMove toward the held direction's target.
            // Without the brake, going from 0 to full lock takes about 54 updates (1 / 0.0185).
            if (regainControlTimer <= 0f)
            {
                if (left)
                {
                    flyAngleFactor = Utility.StepTowards(flyAngleFactor, 0.0185f * slowMove, 1f);
                }
                else if (right)
                {
                    flyAngleFactor = Utility.StepTowards(flyAngleFactor, 0.0185f * slowMove, -1f);
                }
                else
                {
                    flyAngleFactor = Utility.StepTowards(flyAngleFactor, 0.0185f * slowMove, 0);
                }

                flyAngle = Geometry.Rad(90f + (135f * flyAngleFactor));
            }
            else
            {
                flyAngleFactor = 0f;
                // During the control lockout, the heading turns toward 90° by at most 2° per
                // update. A heading 30° off takes about 15 updates to recover.
                Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(90), Utility.ToRadians(2));
            }
            velocity = Geometry.ToVector(flySpeed, flyAngle);

            rad = new Rad(flyAngle);
            wrappedAngle = rad.Wrapped;
            float degrees = Geometry.ToDegrees(wrappedAngle);
            if (degrees < 0)
            {
                degrees += 360;
            }

            // The sprite's facing follows the horizontal direction only while the player is
            // steering. A small dead zone of ±0.1 stops flicker near straight up or down.
            if (regainControlTimer <= 0f && (left | right))
            {
                if (velocity.X > 0.1)
                {
                    self.IsFlipped = true;
                }
                if (velocity.X < -0.1)
                {
                    self.IsFlipped = false;
                }
            }

            speedZone = (wrappedAngle >= Utility.ToRadians(45) && wrappedAngle <= Utility.ToRadians(135));
            if (speedZone)
            {
                float maxSpeed = 24;
                float upPower = 1f - (flySpeed / maxSpeed);

                // Braking steps speed toward 16 by 0.25. Without the brake, the step shrinks as
                // speed grows, 0.25 × (1 − speed/24). Example: at speed 6 the step is 0.1875, at
                // 12 it is 0.125, so 24 is only approached, never passed.
                if(brake)
                {
                    flySpeed = Utility.StepTowards(flySpeed, 0.25f, 16f);
                }
                else
                {
                    flySpeed = Utility.StepTowards(flySpeed, 0.25f * upPower, maxSpeed);
                }
            }
            else
            {
                flySpeed = Utility.StepTowards(flySpeed, 0.1f, 6);
            }

            if(!sndGust.IsPlaying())
            {
                sndGust.Play();
            }

            // Speedlines appear only above a vertical speed of 5. The value passed is the excess
            // as a negative number, so a Y speed of 9 sends -4.
            if (velocity.Y > 5)
            {
                heroMove.CheckSpeedlines(-(velocity.Y - 5));
            }

            // Both volume and pitch follow speed. At speed 6 the volume is -3 and the pitch about
            // 0.35; at 24 the volume is 15 and the pitch about 1.41.
            float volume = -9 + flySpeed;
            float pitch = flySpeed / 17;
            sndGust.SetVolume(volume);
            sndGust.SetPitch(pitch);

            float diveSlowdown = 0.2f;
            float normalSlowdown = 0f;

            int minPossibleFlySpeed = 0;
            int maxPossibleFlySpeed = 28;

            // t runs from 0 to 1 across a speed of 0–28, and slowdown falls from 0.2 to 0.
            // Example: speed 14 gives t 0.5 and an animation speed of 0.1.
            float t = (flySpeed - minPossibleFlySpeed) / (maxPossibleFlySpeed - minPossibleFlySpeed);  // where between the under- and upper-bound is the current speed value.
            t = Utility.Clamp(t, 0f, 1f);

            float slowdown = diveSlowdown + ((normalSlowdown - diveSlowdown) * t);

            heroMove.animator.setCustomSpeed(slowdown);

            return velocity;
        }

        /// <summary>
        /// Computes this update's velocity from input. Holding left moves flyAngleFactor toward 1,
        /// which turns the heading toward 225°. Holding right moves it toward -1, which turns it
        /// toward -45°. Releasing moves the factor back toward 0, which is 90°. It also updates
        /// flySpeed, facing, the wind sound and the animation speed.
        /// </summary>
        protected virtual Vector2 CalculateVelocity(Input input, Vector2 velocity)
        {
            bool left = input.Left;
            bool right = input.Right;

            if (regainControlTimer <= 0f)
            {
                if (left)
                {
                    flyAngleFactor = Utility.StepTowards(flyAngleFactor, 0.0185f, 1f);
                }
                else if (right)
                {
                    flyAngleFactor = Utility.StepTowards(flyAngleFactor, 0.0185f, -1f);
                }
                else
                {
                    flyAngleFactor = Utility.StepTowards(flyAngleFactor, 0.0185f, 0);
                }

                // Geometry.Rad takes degrees. Example: a factor of 0.5 gives 90 + 67.5 = 157.5°.
                flyAngle = Geometry.Rad(90f + (135f * flyAngleFactor));
            }
            else
            {
                flyAngleFactor = 0f;
                Geometry.MoveTowardsAngle(ref flyAngle, Utility.ToRadians(90), Utility.ToRadians(2));
            }
            velocity = Geometry.ToVector(flySpeed, flyAngle);

            Rad rad = new Rad(flyAngle);
            float wrappedAngle = rad.Wrapped;
            float degrees = Geometry.ToDegrees(wrappedAngle);
            if (degrees < 0)
            {
                degrees += 360;
            }

            // Facing follows the horizontal direction only while steering is allowed and a
            // direction is held. The ±0.1 dead zone keeps the facing steady near a straight
            // vertical heading.
            if (regainControlTimer <= 0f && (left | right))
            {
                if (velocity.X > 0.1)
                {
                    self.IsFlipped = true;
                }
                if (velocity.X < -0.1)
                {
                    self.IsFlipped = false;
                }
            }

            // Inside the 45°–135° band, speed climbs toward 24 with a step of 0.25 × (1 −
            // speed/24). At speed 6 that is 0.1875 and at 18 only 0.0625. Outside the band, speed
            // moves 0.1 per update toward 6.
            bool speedZone = (wrappedAngle >= Utility.ToRadians(45) && wrappedAngle <= Utility.ToRadians(135));
            if (speedZone)
            {
                float maxSpeed = 24;
                float upPower = 1f - (flySpeed / maxSpeed);

                flySpeed = Utility.StepTowards(flySpeed, 0.25f * upPower, maxSpeed);
            }
            else
            {
                flySpeed = Utility.StepTowards(flySpeed, 0.1f, 6);
            }

            if (!sndGust.IsPlaying())
            {
                sndGust.Play();
            }

            if (velocity.Y > 5)
            {
                // The speedline strength is the negated vertical speed above 5. Example:
                // velocity.Y 8 passes -3.
                heroMove.CheckSpeedlines(-(velocity.Y - 5));
            }

            // At speed 6 the wind plays at volume -3 and pitch about 0.35; at 24 it plays at
            // volume 15 and pitch about 1.41.
            float volume = -9 + flySpeed;
            float pitch = flySpeed / 17;
            sndGust.SetVolume(volume);
            sndGust.SetPitch(pitch);

            float diveSlowdown = 0.2f;
            float normalSlowdown = 0f;

            int minPossibleFlySpeed = 0;
            int maxPossibleFlySpeed = 28;

            float t = (flySpeed - minPossibleFlySpeed) / (maxPossibleFlySpeed - minPossibleFlySpeed);  // where between the under- and upper-bound is the current speed value.
            t = Utility.Clamp(t, 0f, 1f);

            // Animation speed scales down linearly with flySpeed across 0–28: 0.2 at rest, 0.1 at
            // speed 14, and 0 at 28 or more.
            float slowdown = diveSlowdown + ((normalSlowdown - diveSlowdown) * t);

            heroMove.animator.setCustomSpeed(slowdown);

            return velocity;
        }

        /// <summary>
        /// returns whether the update function should stop here.
        /// </summary>
        bool Move(Input input)
        {
            // The goal check comes before any movement. The hero is placed at fixed level
            // coordinates and the goal event starts, and returning true tells Update to stop for
            // this update.
            if(self.CollidesWith(goalRect))
            {
                active = false;
                level.heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.NormalFocus);
                level.heroMove.HideSpeedlines();
                self.X = 3925;
                self.Y = 10160;
                StartEvent(goalEvent, self);
                return true;
            }

            // Falling below this height deals overwhelming damage. Movement still continues for
            // this update.
            if(self.Y > 10360)
            {
                level.heroMove.HurtPlayer(100000, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
            }

            velocity = CalculateVelocity(input, velocity);

            // Casting to int truncates toward zero, so horizontal speeds between -1 and 1 move
            // nothing. 2.9 moves 2 pixels and -2.9 moves -2. Vertical motion is left to Gravity
            // through grav.force.
            int moveX = (int)velocity.X;
            grav.force = velocity.Y;

            velocityX = velocity.X;

            // The sprite moves one pixel at a time so a wall is found at the exact pixel it
            // touches. Speeds above 2 count as a crash, shown rotated 270° and pushed 12 pixels
            // back out. The X-- after it undoes the step into the wall in either case.
            while (moveX > 0)
            {
                moveX--;
                self.X++;

                if (grav.CheckRight(self))
                {
                    moveX = 0;

                    if (falling)
                    {
                        if (velocityX > 2)
                        {
                            self.X -= 12;
                            crashedRight = true;

                            CrashWithWall(Utility.ToRadians(270));
                        }
                    }
                    else
                    {
                        velocity.X = 0;
                    }

                    self.X--;

                    break;
                }
            }

            // Mirrors the rightward loop. A speed below -2 counts as a crash into a left-hand
            // wall, pushed 12 pixels back and shown rotated 90°.
            while (moveX < 0)
            {
                moveX++;
                self.X--;

                if (grav.CheckLeft(self))
                {
                    moveX = 0;

                    if (falling)
                    {
                        if (velocityX < -2)
                        {
                            self.X += 12;
                            crashedRight = false;

                            CrashWithWall(Utility.ToRadians(90));
                        }
                    }
                    else
                    {
                        velocityX = 0;
                    }

                    self.X++;

                    break;
                }
            }

            float zoom = 1.0f;
            {
                CameraMovement cam = level.cam;
                zoom = cam.maxZoom;

                cam.ZoomWithoutPerspective = false;

                // Eases the camera scale toward maxZoom. Growing uses 1/30 of the gap, clamped to
                // 0.005–0.5; shrinking uses 1/15, clamped to 0.001–0.5. It snaps to maxZoom once
                // it passes. Example: scale 1.0 toward 1.6 grows by 0.02 on this update.
                if (cam.LayerScale != zoom)
                {
                    if (cam.LayerScale < zoom)
                    {
                        float diff = Math.Abs(cam.LayerScale - zoom);
                        diff /= 30;
                        diff = Utility.Clamp(diff, 0.005f, 0.5f);

                        cam.LayerScale += diff;

                        if (cam.LayerScale >= zoom)
                        {
                            cam.LayerScale = zoom;
                        }
                    }
                    else
                    {
                        float diff = cam.LayerScale - zoom;
                        diff /= 15;
                        diff = Utility.Clamp(diff, 0.001f, 0.5f);

                        cam.LayerScale -= diff;

                        if (cam.LayerScale <= zoom)
                        {
                            cam.LayerScale = zoom;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// do the basic action of landing on the ground without calling animations or events.
        /// </summary>
        void LandOnGround()
        {
            // Runs from CheckFall when the ground is found after the start-up delay. The roll is
            // frozen on frame 9, which the on-ground branch of CheckFall then waits on to start
            // the recovery.
            level.cam.setWeightY(1f);
            heroMove.HideSpeedlines();
            sndGust.Stop();
            AudioManager.stopSound("musicShootingRangeLoop01");
            heroMove.flashingDelay = 60;
            CannonScoresManager manager = level.npcList["CannonScoresManager"].MustGetAnimator<CannonScoresManager>();
            manager.StopTimer();

            self.Animator.setAnimation((int)HeroAnim.Action.Roll);
            self.Animator.CurrentFrame = 9;
            self.Animator.active = false;

            AudioManager.PlaySound("HeroDiveLandOnGround", "jumpHard");
            AudioManager.PlaySound("HeroDiveLandOnGround2", "sndHit2");
            level.effects.CreateLandingDust(self.X, self.Y);

            self.angle = 0f;
            self.SetOriginY(96);
            self.offsetY = 0;

            // After a wall crash the facing was already reversed in CrashWithWall, so it is
            // flipped only for a clean landing.
            if (!hitWall)
            {
                self.IsFlipped = !self.IsFlipped;
            }

            falling = false;
            // A small upward push, together with a light pull of 0.2, gives the landing a short
            // hop.
            grav.force = -2;
            flashDelay = 7;
            level.cam.SetShakeAmount(3f, 0.5f);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.05f);
            hitWall = false;
            hasCollided = true;
            grav.PullDelay = grav.MaxPull = 0.2f;
            // Horizontal speed is set to a fixed 5 in the direction of travel whenever its size is
            // above 2, and smaller speeds are left alone. Example: 3.4 becomes 5, -7 becomes -5,
            // and 1.5 stays 1.5.
            if (Math.Abs(velocityX) > 2)
            {
                if (velocityX < 0)
                {
                    velocityX = -5;
                }
                else
                {
                    velocityX = 5;
                }
            }

            heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.NormalFocus);
        }

        /// <summary>
        /// Ceiling crash. Setting hitWall makes IsFlying false, so Move stops. CheckFall then runs
        /// the 70-frame hang, and hitCeiling picks the ceiling fling angles for the HeroDiveFaint
        /// that follows. Animation 18 is the one HeroDiveFaint.Move spins while falling.
        /// </summary>
        void CrashWithCeiling()
        {
            level.cam.setWeightY(1f);
            heroMove.HideSpeedlines();
            sndGust.Stop();
            AudioManager.stopSound("musicShootingRangeLoop01");

            AudioManager.PlaySound("HeroDiveCrashWithWall", "hitWall1");
            AudioManager.PlaySound("HeroDiveCrashWithWall2", "sndHit");
                                
            CannonScoresManager manager = level.npcList["CannonScoresManager"].MustGetAnimator<CannonScoresManager>();
            manager.StopTimer();

            level.cam.SetWildShake(32, 0.5f, 3);
            flashDelay = 7;
            velocityX = 0;
            hitCeiling = true;
            hitWall = true;
            hasCollided = true;
            wallTimer = 70;

            self.IsFlipped = !self.IsFlipped;
            self.Animator.setAnimation(18);
            self.Animator.active = false;
            self.angle = 0f;
            // Origin 48 with offset -48 is the same pivot that SetVelocity uses during flight. It
            // is kept while the hero hangs, and RestoreHeroControl or LandOnGround sets it back to
            // 96 and 0.
            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();

            grav.PullDelay = grav.MaxPull = 0.08f;
            grav.force = 0f;
            // Gravity is turned off so the hero hangs at the crash point until CheckFall hands
            // over, and HeroDiveFaint.SetVelocity turns it back on.
            grav.active = false;
            heroMove.SetShake(6, 0f);
            heroMove.flashingDelay = 60;

            heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.NormalFocus);
        }

        void CreateHurtScreen()
        {
            Screens.HurtWallScreen hurtScreen = new Screens.HurtWallScreen(level, 0f, 3f);
            GameInfo.ScreenManager.AddScreen(hurtScreen);
        }

        /// <summary>
        /// Wall crash, called from Move with 270° for a right wall and 90° for a left wall. It
        /// freezes the roll on frame 9 at that rotation, turns gravity off, sets the 60-frame
        /// wallTimer, unlocks camera tracking and pushes a HurtWallScreen.
        /// </summary>
        void CrashWithWall(float angle)
        {
            level.cam.setWeightY(1f);
            heroMove.HideSpeedlines();
            sndGust.Stop();
            AudioManager.stopSound("musicShootingRangeLoop01");

            AudioManager.PlaySound("HeroDiveCrashWithWall", "hitWall1");
            AudioManager.PlaySound("HeroDiveCrashWithWall2", "sndHit");

            level.cam.SetWildShake(32, 0.5f, 3);
            flashDelay = 7;
            velocityX = 0;
                                            
            CannonScoresManager manager = level.npcList["CannonScoresManager"].MustGetAnimator<CannonScoresManager>();
            manager.StopTimer();

            hitWall = true;
            wallTimer = 60;
            hasCollided = true;

            self.IsFlipped = !self.IsFlipped;
            self.Animator.setAnimation((int)HeroAnim.Action.Roll);
            self.Animator.CurrentFrame = 9;
            self.Animator.active = false;
            self.angle = angle;

            grav.PullDelay = grav.MaxPull = 0.08f;
            grav.force = 0f;
            grav.active = false;
            // Releases any camera axis locks for the rest of this run, since the dive ends at this
            // crash.
            level.cam.lockX = false;
            level.cam.lockY = false;

            heroMove.focusPoint.SetFocusType(FocusPointHero.FocusType.NormalFocus);

            Screens.HurtWallScreen hurtScreen = new Screens.HurtWallScreen(level, 0f, 3f);
            GameInfo.ScreenManager.AddScreen(hurtScreen);

            heroMove.flashingDelay = 60;
        }

        /// <summary>
        /// Sets the angle and speed according to the direction the hero is facing.
        /// </summary>
        public void SetVelocity()
        {
            sndGust.Play();
            sndGust.SetPitch(0f);

            if (!self.IsFlipped)
            {
                flyAngle = Utility.ToRadians(315);
            }
            else
            {
                flyAngle = Utility.ToRadians(225);
            }

            flySpeed = 6;
            velocity = Geometry.ToVector(flySpeed, flyAngle);

            // Clearing MaxPull and PullDelay together with turning gravity off means grav.force
            // holds exactly the velocity.Y that Move writes each update.
            grav.MaxPull = grav.PullDelay = 0f;
            grav.active = false;
            grav.IgnorePlatforms = true;
            falling = true;

            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();

            flipOnUpdate = true;
            hitWall = false;
            hitCeiling = false;
            // Delays the first ground check by two updates (see checkBotTimer).
            checkBotTimer = 3;
        }

        /// <summary>
        /// Sets the angle and speed according to the parameters.
        /// </summary>
        public void SetVelocity(float angle, float speed)
        {
            sndGust.Play();
            sndGust.SetPitch(0f);

            flyAngle = angle;
            flySpeed = speed;
            Input input = Input.State;
            bool left = input.Left;
            bool right = input.Right;

            if (right)
            {
                flyAngle = angle + Geometry.Rad(1);
            }

            regainControlTimer = 90f;

            velocity = Geometry.ToVector(flySpeed, flyAngle);

            grav.MaxPull = grav.PullDelay = 0f;
            grav.active = false;
            grav.IgnorePlatforms = true;
            falling = true;

            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();

            hitWall = false;
            hitCeiling = false;
            checkBotTimer = 3;
        }
    }

    /// <summary>
    /// Controls the hero after a dive ends badly. It reuses the sprite, Gravity and
    /// PlatformMovement. SetVelocity flings the hero with gravity on and collisions off, and the
    /// camera holds on a marker sprite. Update starts the return-to-base event once.
    /// RestoreHeroControl detaches the animator and gives control back.
    /// </summary>
    public class HeroDiveFaint : SpriteAnimator
    {
        PlatformMovement heroMove;
        Gravity grav;
        float velocityX;
        bool flipOnUpdate;

        bool playedEvent;
        string eventOnOffscreen;

        TextureSprite camPoint;
        bool isReturned;

        bool pressedToSkip = false;

        /// <summary>
        /// Updates before the return event starts. The constructor sets it to 1, so with no earlier
        /// skip the event starts on the first update outside the "flip" animation.
        /// </summary>
        int faintDelay = 0;

        public HeroDiveFaint(Level level, TextureSprite self, Gravity grav, PlatformMovement heroMove)
            : base(level, self)
        {
            this.grav = grav;
            this.heroMove = heroMove;
            // The sprite must keep updating while out of view, because the offscreen test in
            // Update needs it once the hero drops below the camera.
            self.UpdateOffscreen = true;

            // One marker sprite named "CamPointFaint" is shared through npcList. It is made and
            // registered on first use and moved to the hero on later uses. The camera targets it
            // and this class never moves it again, so the view holds where the faint began.
            if(level.npcList.ContainsKey("CamPointFaint"))
            {
                camPoint = level.npcList["CamPointFaint"] as TextureSprite;

                if(camPoint != null)
                {
                    camPoint.SetPosition(self.Pos);
                }
            }
            else
            {
                camPoint = TextureSprite.CreateSprite(level, "sprite", 32, 32, self.Layer);
                camPoint.Visible = false;
                camPoint.spriteID = "CamPointFaint";
                camPoint.AddToNPCList(level);
                camPoint.SetPosition(self.Pos);
            }

            level.cam.setTarget(camPoint);
            self.UseEffect = false;
            level.heroMove.flashingDelay = 0;
            level.heroMove.UpdateFlashing();

            faintDelay = 1;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                Input input = Input.State;

                heroMove.UpdateFlashing();
                // Update runs CheckFall before Move, so the launch flip and velocity decay happen
                // before this update's sideways step.
                if (self.Animator.AnimationPlaying != "flip")
                {
                    CheckFall();
                    Move();

                    // A face-button press is latched and remembered until this animator ends.
                    if(!pressedToSkip)
                    {
                        pressedToSkip = input.XPressed || input.BPressed || input.APressed || input.YPressed;
                    }

                    if (!playedEvent)
                    {
                        faintDelay--;

                        // The start condition counts as offscreen only when the sprite is out of
                        // view and below the camera's bottom edge.
                        bool wentOFfscreen = !self.IsInsideView(level) && self.Y > level.cam.ViewRect.Bottom;
                        // playedEvent, set in StartReturnToBase, makes this fire only once. A
                        // HeroDiveFaint made by CheckReturnToBase calls StartReturnToBase straight
                        // away, so it never reaches this point.
                        if (pressedToSkip || wentOFfscreen || faintDelay <= 0)
                        {
                            faintDelay = 0;
                            StartReturnToBase();
                        }
                    }
                }
                if (input.BackPressed)
                {
                    level.heroMove.OpenQuitScreen();
                }

                // F6 stops all audio and restarts the level from the faint state.
                if(input.KeyPressed(Keys.F6))
                {
                    AudioManager.StopAllSounds();
                    AudioManager.StopMusic();
                    heroMove.RestartLevel();
                }
            }

            base.Update(parent);
        }

        public void StartReturnToBase()
        {
            playedEvent = true;
            StartEvent("Tropos\\Cannon\\RecoverHeroAtBase");
        }
        /// <summary>
        /// Public hook that moves the hero to a fixed spot at base, shown at animation 38 frame 12.
        /// It turns collisions back on and sets isReturned, which stops Move from rotating the
        /// sprite.
        /// </summary>
        public void ReturnToBase()
        {
            grav.IgnoreCollisions = false;
            isReturned = true;

            self.Alpha = 1f;
            self.Visible = true;
            self.Animator.setAnimation(38);
            self.Animator.CurrentFrame = 12;
            self.Animator.active = true;

            self.angle = 0f;

            self.SetPosition(3521, 10233);
        }
        void CheckFall()
        {
            // Horizontal speed decays by 0.25 per update toward 0. A speed of 12 dies out over 48
            // updates.
            velocityX = Utility.StepTowards(velocityX, 0.25f, 0);

            // Set by SetVelocity, so the flip, red flash, shake and gunner exit happen on the
            // first update after the fling.
            if (flipOnUpdate)
            {
                self.IsFlipped = !self.IsFlipped;
                flipOnUpdate = false;

                grav.MaxFallSpeed = 11;

                AudioManager.PlaySound("HeroStunnedFlip", "crush", -4);
                level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.05f);
                level.cam.SetShakeAmount(3f, 1f);

                heroMove.TeleportGunnerOut();
            }
        }

        public void RecoverCutscene()
        {
            self.Animator.setAnimation("recoverFromStun");
        }
        public void RecoverSlow()
        {
            self.Animator.setAnimation("recoverSlowly");
        }
        /// <summary>
        /// Jump recovery: hands control back, clears the hurt delay, starts a 60-frame flash and
        /// jumps with a strength of 3.
        /// </summary>
        public void RecoverJump()
        {
            RestoreHeroControl();
            heroMove.hurtDelay = 0;
            heroMove.flashingDelay = 60;
            heroMove.Jump(3);
        }
        /// <summary>
        /// Undoes the fling: fall speed back to 7, platforms and gravity on, pivot back to origin
        /// 96 and offset 0. Removing this animator from the sprite means it gets no more updates.
        /// </summary>
        public void RestoreHeroControl()
        {
            self.UseEffect = false;
            level.heroMove.flashingDelay = 0;
            level.heroMove.UpdateFlashing();
            active = false;
            heroMove.active = true;
            heroMove.PlayIdleAnimation();
            grav.MaxFallSpeed = 7;
            grav.IgnorePlatforms = false;
            grav.active = true;
            level.callGunners.active = true;
            self.angle = 0f;
            self.SetOriginY(96);
            self.offsetY = 0;

            self.SpriteAnimators.Remove(this);
        }
        void Move()
        {
            // No wall checks here. SetVelocity turned collisions off, so the pixel loop only moves
            // the sprite.
            int moveX = (int)velocityX;

            while (moveX > 0)
            {
                moveX--;
                self.X++;
            }

            while (moveX < 0)
            {
                moveX++;
                self.X--;
            }

            if (!isReturned)
            {
                // While the hero animator shows animation 18 (the ceiling-crash pose), the sprite
                // spins 15° per update. Otherwise it points along the current velocity while
                // airborne.
                if (level.heroMove.animator.CurrentAnimation == 18)
                {
                    self.angle += Geometry.Rad(15);
                }
                else if (!grav.BottomCollision)
                {
                    // follow the angle of the velocity during the free-fall
                    Vector2 velocity = new Vector2(velocityX, grav.force);
                    self.angle = Geometry.GetAngle(velocity) + Utility.ToRadians(270);
                }
            }
            else
            {
                self.angle = 0f;
            }
        }
        /// <summary>
        /// angle is in degrees, unlike HeroCannonDive.SetVelocity. The X part drives the pixel loop
        /// in Move and the Y part goes to gravity. Pull 0.5 and a fall cap of 24 give a steep arc
        /// with no collisions. Example: 335° at 14 flings along a 335° heading.
        /// </summary>
        public void SetVelocity(float angle, float speed)
        {
            Vector2 velocity = Geometry.ToVector(speed, Utility.ToRadians(angle));

            velocityX = velocity.X;
            grav.force = velocity.Y;

            grav.MaxPull = grav.PullDelay = 0.5f;
            grav.MaxFallSpeed = 24;
            grav.active = true;
            grav.IgnorePlatforms = true;
            grav.IgnoreCollisions = true;

            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();

            flipOnUpdate = true;
            // Facing is set from the direction of the fling, and CheckFall's one-time flip then
            // reverses it on the next update.
            self.IsFlipped = (velocityX > 0);

            level.heroMove.animator.setAnimation("fall", false);
        }
    }
}
