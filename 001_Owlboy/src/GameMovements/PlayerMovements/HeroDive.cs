/*
 * Runs the hero's dive. SetVelocity starts it by marking the hero as falling and dropping the
 * Gravity component's pull. Each active Update then steers the body by rotation, integrates a
 * velocity built from lift, drag and constant gravity, and steps the hero pixel by pixel against
 * walls. Landing, or a fast wall hit, costs health and freezes a stunned pose, which ends in a
 * timed stun recovery or a button-triggered roll. Control returns to the shared PlatformMovement
 * through RestoreHeroControl, or through a partial-control path while a flip animation plays.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class HeroDive : SpriteAnimator
    {
        Gravity grav;
        float velocityX;
        float velocityY;
        AnimatedParticleController dustParticles;
        /// <summary>
        /// Counts the updates left in the stunned pose on the floor before recoverFromStun plays;
        /// it is set to 30 on touchdown.
        /// </summary>
        int recoverTimer;
        /// <summary>
        /// Set by SetVelocity and cleared by LandOnGround; it selects which half of CheckFall runs.
        /// </summary>
        bool falling;
        public float FlySpeed => velocity.Length();
        public float FlyAngle => Geometry.GetAngle(velocity);
        PlatformMovement heroMove;
        /// <summary>
        /// Makes the first falling update mirror the sprite, raise MaxFallSpeed to 11, and play the
        /// crash sound, flash and shake once.
        /// </summary>
        bool flipOnUpdate;
        /// <summary>
        /// Set by CrashWithWall while the hero slides down the wall. Move is skipped during that
        /// time, since IsFlying requires this to be false.
        /// </summary>
        bool hitWall;
        /// <summary>
        /// Becomes true when CheckWallSlide finds no tile on either side, after which CheckFall
        /// raises the gravity pull once to 0.2.
        /// </summary>
        bool slideOffWall;
        /// <summary>
        /// Counts updates of the solid-white shader after an impact; a value of 7 keeps the effect
        /// on for six updates.
        /// </summary>
        int flashDelay;
        bool dead;
        public bool IsFlying => !hitWall && falling;

        Vector2 velocity;
        /// <summary>
        /// Recovery input is ignored until this reaches zero. It is 60 at construction and 10 after
        /// each SetVelocity.
        /// </summary>
        int airRecoveryCooldown;
        /// <summary>
        /// The ground check in CheckFall waits until this reaches zero; SetVelocity sets it to 3.
        /// </summary>
        int checkBotTimer;


        public HeroDive(Level level, TextureSprite self, Gravity grav, AnimatedParticleController dustParticles, PlatformMovement heroMove) : base(level, self)
        {
            this.grav = grav;
            this.dustParticles = dustParticles;
            this.heroMove = heroMove;

            self.TexRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.TexRenderer.shader.LoadEffect();
            airRecoveryCooldown = 60;
        }


        public override void Update(Sprite parent)
        {
            if (active)
            {
                Input input = Input.State;

                checkBotTimer = Utility.StepTowards(checkBotTimer, 1);
                UpdateFlash();

                // While the flip animation plays, only the drift and hand-back logic in the else
                // branch runs; any other animation means the dive itself is updated.
                if (self.Animator.AnimationPlaying != "flip")
                {
                    CheckFall(input);
                    if (IsFlying)
                    {
                        Move(input);
                    }

                    CheckRecover();
                    airRecoveryCooldown = Utility.StepTowards(airRecoveryCooldown, 1);


                    bool airRecoveryButton = false;
                    // After a wall crash, any new direction press triggers the roll; in open
                    // flight only X or B does.
                    if (hitWall)
                    {
                        airRecoveryButton = input.DownPressed || input.UpPressed || input.LeftPressed || input.RightPressed;
                    }
                    else
                    {
                        airRecoveryButton = input.XPressed || input.BPressed;
                    }

                    if (airRecoveryButton && airRecoveryCooldown <= 0)
                    {
                        PerformRecover(input);
                    }

                }

                // After performing air recovery:
                else
                {

                    MoveDuringAirRecovery();


                    // let the hero move during air recovery flip, though he's stoping down
                    const float idleSpeedX = 0.1f, idleSpeedY = 0.1f;

                    // Holding a direction caps horizontal speed at 0.08 when already moving that
                    // way and at 0.12 otherwise. Right is checked last, so it wins when both are
                    // held.
                    float maxSpeedX = idleSpeedX;
                    if (input.Left)
                    {
                        maxSpeedX = velocityX < 0 ? 0.08f : 0.12f;
                    }
                    if (input.Right)
                    {
                        maxSpeedX = velocityX > 0 ? 0.08f : 0.12f;
                    }
                    velocityX = Utility.StepTowards(velocityX, maxSpeedX);
                    velocityY = Utility.StepTowards(velocityY, idleSpeedY);
                    bool stillPressing = input.Left || input.Right || input.Up || input.Down;


                    // Move animation is done or we're still arcing and a direction is pressed
                    if (self.Animator.AnimationFinished || heroMove.animator.CurrentFrame >= 10 && stillPressing)
                    {
                        // Grant partial control
                        heroMove.active = true;
                        // Reached when the animation finishes, or from hero frame 10 onward if a
                        // direction is held, because && binds tighter than || in the condition.
                        heroMove.PlayIdleAnimation();
                        heroMove.hurtDelay = 0;
                        heroMove.flashingDelay = 60;
                        heroMove.horizontalSpeed = velocityX;
                        heroMove.StartFlight();

                        // And start moving when the player presses the buttons.
                        if (stillPressing)
                        {
                            if (input.Left || input.Right)
                            {
                                // The chosen animation depends on whether the held direction
                                // matches the sign of velocityX. Left is applied after Right, so
                                // Left wins when both are held.
                                if (input.Right)
                                {
                                    heroMove.animator.setAnimation(velocityX > 0 ? "turnFly" : "startFly", false, 0);
                                }
                                if (input.Left)
                                {
                                    heroMove.animator.setAnimation(velocityX < 0 ? "turnFly" : "startFly", false, 0);
                                }
                            }

                            if (input.Up)
                            {
                                heroMove.animator.setAnimation("startFlyUp", false, 0);
                                // Seeds heroMove's gravity with the current vertical drift, so
                                // rising or descending continues from it.
                                heroMove.gravity.force = velocityY;
                                heroMove.SetTargetGravityForce(velocityY);
                            }
                            if (input.Down)
                            {
                                heroMove.animator.setAnimation("startDescend", false, 0);
                                heroMove.gravity.force = velocityY;
                                heroMove.SetTargetGravityForce(velocityY);
                            }
                        }

                        grav.MaxFallSpeed = 7;
                        grav.active = true;
                        this.active = false;
                    }
                }

                if (input.BackPressed)
                {
                    level.heroMove.OpenQuitScreen();
                }

            }
            // The base update runs every frame, whether or not the dive is active, after this
            // class's own logic.
            base.Update(parent);
        }

        /// <summary>
        /// Performs the roll that ends the dive. Facing flips, rotation and origin return to their
        /// standing values, heroMove takes control and continues the roll from the dive velocity,
        /// and the flash shader stops. onGround is passed when landing while moving toward a held
        /// direction, and it leaves heroMove not flying.
        /// </summary>
        public void PerformRecover(Input input, bool onGround = false)
        {
            self.Animator.active = true;
            AudioManager.PlaySound("HeroDivePerformRecover", "sndHit");
            AudioManager.PlaySound("HeroDivePerformRecover2", "sndHeavyFlap01");
            self.Animator.setAnimation("roll", true, 0);
            level.MainGameFrame.SetScreenFlashEffect(Color.Gold, 0.25f, 0.05f);
            grav.force = 0;
            self.angle = 0;
            self.SetOriginY(96);
            self.offsetY = 0;
            self.IsFlipped = !self.IsFlipped;
            heroMove.IsFlying = !onGround;
            RestoreHeroControl();
            heroMove.PerformRollMoveAfterFlight(velocity.X, velocity.Y, false);
            self.TexRenderer.SetUseEffect(false);
        }


        /// <summary>
        /// Counts flashDelay down and keeps the shader on until it reaches zero; at zero the effect
        /// is left untouched.
        /// </summary>
        void UpdateFlash()
        {
            if (flashDelay > 0)
            {
                flashDelay--;
                self.TexRenderer.SetUseEffect(flashDelay > 0);
            }
        }


        /// <summary>
        /// While falling, this handles flight collisions and landing. Otherwise the hero lies in
        /// the stunned pose, waiting for the frozen landing frame to touch the floor.
        /// </summary>
        void CheckFall(Input input)
        {
            if (falling)
            {
                velocityX = Utility.StepTowards(velocityX, 0.1f);
                if (flipOnUpdate)
                {
                    self.IsFlipped = !self.IsFlipped;
                    flipOnUpdate = false;
                    grav.MaxFallSpeed = 11;
                    AudioManager.PlaySound("HeroDiveFlip", "crush");
                    level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.05f);
                    level.cam.SetShakeAmount(3f, 1);
                    heroMove.TeleportGunnerOut();
                }

                if (hitWall)
                {
                    if (slideOffWall)
                    {
                        // Applied once after leaving the wall: the pull rises from the 0.08
                        // wall-slide value to 0.2, and the flag clears.
                        if (grav.MaxPull != 0.2f)
                        {
                            grav.PullDelay = grav.MaxPull = 0.2f;
                            slideOffWall = false;
                        }
                    }
                    else
                    {
                        CheckWallSlide();
                    }

                }

                if (checkBotTimer <= 0 && grav.CheckBottom(self))
                {
                    // Touching ground while holding the direction of travel turns the crash into a
                    // roll on the ground; otherwise the hero crash-lands.
                    if (input.Left && velocity.X < 0 || input.Right && velocity.X > 0)
                    {
                        PerformRecover(input, true);
                    }
                    else
                    {
                        LandOnGround();
                    }
                }


                // A ceiling hit counts as a landing too.
                if (grav.CheckTop(self))
                {
                    LandOnGround();
                }
            }

            else
            {
                velocityX = Utility.StepTowards(velocityX, 0.2f);
                // Animation 38 frozen at frame 9 is the pose that LandOnGround leaves. Once it
                // rests on the floor, the animation resumes at frame 10, dust spawns, and the
                // 30-update recovery countdown starts.
                if (self.Animator.CurrentAnimation == 38 && self.Animator.CurrentFrame == 9)
                {
                    if (grav.CheckBottom(self))
                    {
                        recoverTimer = 30;
                        self.Animator.active = true;
                        self.Animator.CurrentFrame = 10;
                        AudioManager.PlaySound("HeroDiveLand", "sndOtusLand");
                        dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom, 0f);
                    }
                }
            }
        }


        /// <summary>
        /// When recoverTimer runs out, recoverFromStun plays. Once it finishes, control returns to
        /// heroMove with 60 flashing updates and a call to heroMove.Jump(3).
        /// </summary>
        void CheckRecover()
        {
            if (recoverTimer > 0)
            {
                recoverTimer--;
                if (recoverTimer <= 0)
                {
                    self.Animator.setAnimation("recoverFromStun", false, 0);
                }
            }

            if (self.Animator.AnimationPlaying == "recoverFromStun" && self.Animator.AnimationFinished)
            {
                RestoreHeroControl();
                heroMove.hurtDelay = 0;
                heroMove.flashingDelay = 60;
                heroMove.Jump(3);
            }
        }


        /// <summary>
        /// Ends the dive and undoes its pose. The origin goes back to 96 with no offset, replacing
        /// SetVelocity's 48 and -48; rotation is cleared and the fall cap is reset to 7.
        /// </summary>
        public void RestoreHeroControl()
        {
            active = false;
            heroMove.active = true;
            heroMove.PlayIdleAnimation();
            grav.MaxFallSpeed = 7;
            self.angle = 0;
            self.SetOriginY(96);
            self.offsetY = 0;
        }


        /// <summary>
        /// Probes 32 pixels to each side, at the hero's centre height, every fifth level tick. A
        /// tile on either side keeps the slide going and, when grav.force exceeds 1, spawns a
        /// rotated dust strip with a sound. The local flag shadows the field, and the field ends up
        /// true only when neither side has a tile.
        /// </summary>
        void CheckWallSlide()
        {
            if (level.ticks % 5 == 0)
            {
                bool slideOffWall = false;
                if (level.col.IsObstacleTile(self.X - 32, self.CenterY, grav))
                {

                    if (grav.force > 1)
                    {
                        int rand = 1 + Utility.Randomize(1);
                        string dust = "Effects\\directDust" + rand + "_40x26_strip6";
                        AudioManager.PlaySound("HeroDiveWallSlide", "throw");
                        TextureSprite hit = TextureSprite.CreateSprite(level, dust, 40, 26, self.X + 6 + Utility.Randomize(4), self.CenterY, self.Layer);
                        hit.angle = Utility.ToRadians(90);
                        hit.IsFlipped = true;
                        hit.AddAnimator(new LightweightAnimator(level, hit, 6, 0.08f, false, false));
                        hit.AddAnimator(new FadeOutAndDestroy(level, hit, 0.05f, 15, false));
                    }

                    slideOffWall = true;
                }
                if (level.col.HasTile(self.X + 32, self.CenterY, grav))
                {
                    if (grav.force > 1)
                    {
                        int rand = 1 + Utility.Randomize(1);
                        string dust = "Effects\\directDust" + rand + "_40x26_strip6";
                        AudioManager.PlaySound("HeroDiveWallSlide", "throw");
                        TextureSprite hit = TextureSprite.CreateSprite(level, dust, 40, 26, self.X - 6 - Utility.Randomize(4), self.CenterY, self.Layer);
                        hit.angle = Utility.ToRadians(270);
                        hit.AddAnimator(new LightweightAnimator(level, hit, 6, 0.08f, false, false));
                        hit.AddAnimator(new FadeOutAndDestroy(level, hit, 0.05f, 15, false));
                    }
                    slideOffWall = true;
                }

                this.slideOffWall = !slideOffWall;

            }
        }


        /// <summary>
        /// Steers and integrates the flight. Holding Left or Right turns the body 2.5° per update;
        /// with neither held, it eases back toward 0° by 2° per update.
        /// </summary>
        void Move(Input input)
        {
            bool left = input.Left;
            bool right = input.Right;
            if (left)
            {
                self.angle += Utility.ToRadians(2.5f);
            }
            else if (right)
            {
                self.angle -= Utility.ToRadians(2.5f);
            }
            else
            {
                float angle = self.angle;
                Geometry.MoveTowardsAngle(ref angle, Utility.ToRadians(0), Utility.ToRadians(2));
                self.angle = angle;
            }

            // Horizontal pixel steps use the previous update's velocity, truncated, so a
            // |velocity.X| below 1 moves nothing. Vertical motion is handed to grav.force.
            int steps = (int)velocity.X;
            grav.force = velocity.Y;

            if (velocity.X > 0.1)
            {
                self.IsFlipped = true;
            }
            if (velocity.X < -0.1)
            {
                self.IsFlipped = false;
            }


            Rad flightAngle = new Rad(Geometry.GetAngle(velocity));
            Rad heroAngle = new Rad(self.angle + Utility.ToRadians(90));
            float speedAngle = 0;
            speedAngle = (float)(heroAngle + Utility.ToRadians(90));
            Rad diffAngle = flightAngle - heroAngle + new Deg(180);
            // diffAngle2 is twice the absolute angle between flight and body facing after a 180°
            // shift, and it scales the lift speedFacing. The unshifted difference then adds a
            // tenth of itself to the drag factor angleAccel.
            Rad diffAngle2 = diffAngle.Abs() * 2;
            float angleAccel = 1;
            diffAngle = flightAngle - heroAngle; // (i.e. 0 when hero is facing into flying direction)
            angleAccel += (float)(diffAngle.Abs() / 10f);

            // Example: FlySpeed 4 and diffAngle2 0.5 give speedFacing 4 × 0.5 × 0.75 = 1.5. With
            // angleAccel 1.2, the drag is 4 × 1.2 × 0.25 × (1.5 / 5) = 0.36, pushed against the
            // flight direction, and 0.25 of gravity is added along +Y.
            float speedFacing = FlySpeed * (float)diffAngle2 *0.75f;
            float actualAccel = FlySpeed * angleAccel * 0.25f * (speedFacing / 5);

            Vector2 speedOffset = Geometry.ToVector(speedFacing, speedAngle);
            Vector2 actualAccelVec = Geometry.ToVector(actualAccel, flightAngle + Geometry.Rad(180));
            Vector2 gravVec = Geometry.ToVector(0.25f, Geometry.Rad(90));
            velocity += speedOffset + actualAccelVec + gravVec;
            velocity = Utility.Clamp(velocity, 12);

            velocityX = velocity.X;
            // Moves one pixel at a time so contact is found at the first overlapping pixel. On
            // contact, the remaining steps are dropped and the overlapping pixel is undone.
            while (steps > 0)
            {
                steps--;
                self.X++;

                if (grav.CheckRight(self))
                {
                    steps = 0;
                    Rectangle rectRight = grav.detectorRight;
                    int top = rectRight.Top + self.Y, bot = rectRight.Bottom + self.Y + 2;
                    int rightpoint = rectRight.Right + self.X;
                    bool slopeTop = Collisions.IsSlope(rightpoint, top, grav);
                    bool slopeBot = Collisions.IsSlope(rightpoint, bot, grav);


                    // A slope at the detector's top, or 2 pixels below its bottom, counts as
                    // ground, so the hero crash-lands instead. In flight, only a speed above 2
                    // crashes into the wall, which first pushes the hero 12 pixels back.
                    if (slopeTop || slopeBot)
                    {
                        LandOnGround();
                        velocityX = 0;
                    }
                    else if (falling)
                    {
                        if (velocityX > 2)
                        {
                            self.X -= 12;
                            CrashWithWall(Utility.ToRadians(270));
                        }
                    }
                    else
                    {
                        velocity.X = 0;
                    }
                    self.X--;
                }
            }

            while (steps < 0)
            {
                steps++;
                self.X--;

                if (grav.CheckLeft(self))
                {
                    steps = 0;
                    Rectangle rectLeft = grav.detectorLeft;
                    int top = rectLeft.Top + self.Y, bot = rectLeft.Bottom + self.Y + 2;
                    int leftpoint = rectLeft.Left + self.X;
                    bool slopeTop = Collisions.IsSlope(leftpoint, top, grav);
                    bool slopeBot = Collisions.IsSlope(leftpoint, bot, grav);


                    if (slopeTop || slopeBot)
                    {
                        LandOnGround();
                        velocityX = 0;
                    }
                    else if (falling)
                    {
                        if (velocityX < -2)
                        {
                            self.X += 12;
                            CrashWithWall(Utility.ToRadians(90));
                        }
                    }
                    else
                    {
                        velocityX = 0;
                    }
                    self.X++;

                }
            }
        }

        /// <summary>
        /// Uses the same pixel stepping as Move, but for both axes, driven by velocityX and
        /// velocityY. A blocked step zeroes that axis and is undone, while the loop still runs its
        /// remaining count.
        /// </summary>
        void MoveDuringAirRecovery()
        {
            int steps = (int)velocityX;
            while (steps > 0)
            {
                steps--;
                self.X++;

                if (grav.CheckRight(self))
                {
                    velocityX = 0;
                    self.X--;
                }
            }
            while (steps < 0)
            {
                steps++;
                self.X--;

                if (grav.CheckLeft(self))
                {
                    velocityX = 0;
                    self.X++;
                }
            }

            steps = (int)velocityY;
            while (steps > 0)
            {
                steps--;
                self.Y += 1;

                if (grav.CheckBottom(self))
                {
                    velocityY = 0;
                    self.Y--;
                }
            }

            while (steps < 0)
            {
                steps++;
                self.Y--;

                if (grav.CheckTop(self))
                {
                    velocityY = 0;
                    self.Y++;
                }
            }

        }


        /// <summary>
        /// The dead flag makes the death screen open only once, after the hero and camera positions
        /// are stored in GameInfo.
        /// </summary>
        void Hurt(int hp)
        {
            level.CurrentPlayerInfo.currentHealth -= hp;
            if (level.CurrentPlayerInfo.currentHealth <= 0 && !dead)
            {
                dead = true;
                GameInfo.heroPos = new Vector2(self.X, self.Y);
                GameInfo.cameraPos = new Vector2(level.cam.x, level.cam.y);
                AudioManager.StopAllSounds();
                AudioManager.StopMusic();
                GameInfo.ScreenManager.AddScreen(new DeathScreen(level, DeathEffect.Normal));
            }
        }


        /// <summary>
        /// Crash landing: 5 damage, the frozen stun pose, shakes, a white flash and a -2 upward
        /// kick through grav.force. Clearing falling switches CheckFall to waiting for the floor.
        /// Facing flips only when not coming from a wall crash, which has already flipped it.
        /// </summary>
        void LandOnGround()
        {
            Hurt(5);
            self.Animator.setAnimation(38);
            self.Animator.CurrentFrame = 9;
            self.Animator.active = false;
            AudioManager.PlaySound("HeroDiveLandOnGround", "jumpHard");
            AudioManager.PlaySound("HeroDiveLandOnGround2", "sndHit2");
            level.effects.CreateLandingDust(self.X, self.Y);
            self.angle = 0;
            self.SetOriginY(96);
            self.offsetY = 0;
            level.cam.SetWildShake(6, 0.25f, 3);
            if (!hitWall)
            {
                self.IsFlipped = !self.IsFlipped;
            }
            falling = false;
            grav.force = -2;
            flashDelay = 7;
            level.cam.SetShakeAmount(3f, 0.5f);
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.05f);
            hitWall = false;
            grav.PullDelay = grav.MaxPull = 0.2f;

            // Fast slides are set to a fixed speed: -3.4 becomes -5 and 2.5 becomes 5, while 1.5
            // stays unchanged.
            if (Utility.Abs(velocityX) > 2)
            {
                velocityX = velocityX < 0 ? -5 : 5;
            }
        }


        /// <summary>
        /// Handles fast flight into a wall: 15 damage, the stun pose rotated by angle to lie
        /// against the wall, and gravity pull dropped to 0.08 for a slow slide. falling stays set,
        /// so CheckFall's wall-slide checks take over.
        /// </summary>
        void CrashWithWall(float angle)
        {
            AudioManager.PlaySound("HeroDiveCrashWithWall", "hitWall1");
            AudioManager.PlaySound("HeroDiveCrashWithWall2", "sndHit");
            level.cam.SetWildShake(6, 0.25f, 3);
            flashDelay = 7;
            velocityX = 0;
            hitWall = true;
            slideOffWall = false;
            self.IsFlipped = !self.IsFlipped;
            self.Animator.setAnimation(38);
            self.Animator.CurrentFrame = 9;
            self.Animator.active = false;
            self.angle = angle;
            grav.PullDelay = grav.MaxPull = 0.08f;
            grav.force = 0;
            GameInfo.ScreenManager.AddScreen(new HurtWallScreen(level, 0, 3));
            Hurt(15);
        }


        /// <summary>
        /// Starts a dive from rest. Velocity is cleared, the Gravity component is made inactive
        /// with zero pull, the origin moves to 48 with a -48 offset, and the ground check and
        /// recovery input are briefly held off. flipOnUpdate schedules the start effects for the
        /// next falling update.
        /// </summary>
        public void SetVelocity()
        {
            velocity = new Vector2();
            grav.MaxPull = grav.PullDelay = 0;
            grav.active = false;
            falling = true;
            self.SetOriginY(48);
            self.offsetY = -48;
            level.heroMove.StopShake();
            flipOnUpdate = true;
            hitWall = false;
            checkBotTimer = 3;
            airRecoveryCooldown = 10;
        }
    }
}
