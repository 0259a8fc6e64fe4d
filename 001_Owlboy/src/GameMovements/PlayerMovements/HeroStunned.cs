/*
 * Runs the hero while it is knocked out of normal control. A launch through SetVelocity sets the
 * velocity and tunes the Gravity passed in. Each Update then tumbles the sprite through the air,
 * crashes it into walls or lets it slide down them, and bounces it on landing. The stun ends on
 * one of two paths. On the ground path, a second touchdown starts a 30-tick timer, then the
 * "recoverFromStun" animation plays, then a jump hands control back. On the air path, a direction
 * press after the cooldown plays "flip" and the hero drifts with decaying velocity until the flip
 * ends or held input cuts it short. Control goes back by setting heroMove.active and clearing this
 * animator's own active flag.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using GamedevUtility;

using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.PlayerMovements
{
    /// <summary>
    /// Animator on the hero sprite; while active is false, Update only runs the base update.
    /// </summary>
    public class HeroStunned : SpriteAnimator
    {
        /// <summary>
        /// The cooldown starts at 60 ticks, which blocks manual recovery for that long unless
        /// SetVelocity lowers it to 10 first.
        /// </summary>
        public HeroStunned(Level level, TextureSprite self, Gravity grav, AnimatedParticleController dustParticles, PlatformMovement heroMove)
            : base(level, self)
        {
            this.grav = grav;
            this.dustParticles = dustParticles;
            this.heroMove = heroMove;
            airRecoveryCooldown = 60;
        }

        /// <summary>
        /// Blocks direction-press recovery until PerformRecover or RestoreHeroControl sets the flag
        /// back to true.
        /// </summary>
        public void DisableManualRecover()
        {
            this.canRecoverManually = false;
        }

        /// <summary>
        /// False only while the "flip" air recovery plays; Update uses this to choose between
        /// tumbling physics and the flip drift.
        /// </summary>
        public bool CanRecover()
        {
            return this.self.Animator.AnimationPlaying != "flip";
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                Input input = Input.State;
                bool touchedDoor = false;
                // Door and flashing checks run on every active tick, whichever branch follows.
                this.heroMove.CheckTouchDoor(ref touchedDoor);
                this.heroMove.UpdateFlashing();

                if (CanRecover())
                {
                    CheckFall();
                    Move();
                    CheckRecover();

                    // Counts the manual-recovery cooldown down by one per tick, stopping at zero.
                    this.airRecoveryCooldown = this.airRecoveryCooldown.StepTowards(1, 0);

                    // Reads the ...Pressed flags, unlike the held Left/Right/Up/Down flags read in
                    // the flip branch; the hero's input lock blocks it as well.
                    bool manuallyRecovering = !this.level.heroMove.InputDisabled
                        && (input.DownPressed ||
                        input.UpPressed ||
                        input.LeftPressed ||
                        input.RightPressed);

                    // Recovery needs all three: manual recovery still allowed, a direction pressed
                    // with input enabled, and the cooldown at zero.
                    if (this.canRecoverManually && manuallyRecovering && this.airRecoveryCooldown <= 0)
                    {
                        this.PerformRecover(input);
                    }
                }
                else
                {
                    // Flip branch: the hero moves on velocityX and velocityY through plain axis
                    // stepping instead of the tumble movement.
                    this.MoveDuringAirRecovery();

                    // Per-tick deceleration is 0.1 by default. Holding the direction of travel
                    // lowers it to 0.08, so the drift lasts longer, and holding the opposite
                    // direction raises it to 0.12. If both directions are held, Right is checked
                    // last and wins. Example: velocityX 5 with Right held takes about 63 ticks to
                    // reach zero, against 50 with no input.
                    float xSpeed = 0.1f;
                    float ySpeed = 0.1f;

                    if (!this.level.heroMove.InputDisabled)
                    {
                        if (input.Left)
                        {
                            if (this.velocityX < 0)
                                xSpeed = 0.08f;
                            else
                                xSpeed = 0.12f;
                        }
                        if (input.Right)
                        {
                            if (this.velocityX > 0)
                                xSpeed = 0.08f;
                            else
                                xSpeed = 0.12f;
                        }
                    }

                    this.velocityX = this.velocityX.StepTowards(xSpeed, 0);
                    this.velocityY = this.velocityY.StepTowards(ySpeed, 0);

                    // Any held direction lets the player end the flip early once the hero animator
                    // reaches frame 10.
                    bool stopOnceActionFinished = !this.level.heroMove.InputDisabled
                        && (input.Left || input.Right || input.Up || input.Down);

                    // The flip ends when its animation runs out, or from frame 10 on when a
                    // direction is held.
                    if (this.self.Animator.AnimationFinished ||
                        (this.heroMove.animator.CurrentFrame >= 10 && stopOnceActionFinished))
                    {
                        this.heroMove.active = true;
                        this.heroMove.PlayIdleAnimation();
                        this.heroMove.hurtDelay = 0;
                        this.heroMove.flashingDelay = 60;
                        // Copying velocityX into horizontalSpeed keeps the drift speed once normal
                        // flight takes over.
                        this.heroMove.horizontalSpeed = this.velocityX;
                        this.heroMove.StartFlight();

                        if (stopOnceActionFinished)
                        {
                            // Picks the opening flight animation from the held keys. Holding the
                            // direction already travelled plays "turnFly", otherwise "startFly"; a
                            // held Up or Down then replaces it with a vertical start.
                            if (input.Left || input.Right)
                            {
                                if (input.Right)
                                {
                                    if (this.velocityX > 0)
                                        this.heroMove.animator.setAnimation("turnFly", false);
                                    else
                                        this.heroMove.animator.setAnimation("startFly", false);
                                }

                                if (input.Left)
                                {
                                    if (this.velocityX < 0)
                                        this.heroMove.animator.setAnimation("turnFly", false);
                                    else
                                        this.heroMove.animator.setAnimation("startFly", false);
                                }
                            }
                            if (input.Up)
                            {
                                this.heroMove.animator.setAnimation("startFlyUp", false);
                                // Hands the remaining vertical drift to the flight gravity force
                                // and its target so vertical motion carries on under flight
                                // control.
                                this.heroMove.gravity.force = this.velocityY;
                                this.heroMove.SetTargetGravityForce(this.velocityY);
                            }

                            if (input.Down)
                            {
                                this.heroMove.animator.setAnimation("startDescend", false);
                                this.heroMove.gravity.force = this.velocityY;
                                this.heroMove.SetTargetGravityForce(this.velocityY);
                            }
                        }

                        // Restores the fall cap and platform collision that the launch changed,
                        // then deactivates this animator.
                        this.grav.MaxFallSpeed = 7f;
                        this.grav.active = true;
                        this.grav.IgnorePlatforms = false;
                        this.active = false;
                    }
                }

                // The quit and restart keys stay live during the stun, whichever branch ran.
                if (input.BackPressed)
                    this.level.heroMove.OpenQuitScreen();

                if (input.KeyPressed(Keys.F6))
                {
                    AudioManager.StopAllSounds();
                    AudioManager.StopMusic();

                    this.heroMove.RestartLevel();
                }
            }

            // The base update runs even while this animator is inactive.
            base.Update(parent);
        }

        /// <summary>
        /// Starts the air recovery: it plays "flip", which makes CanRecover false, resets the
        /// tumble pose, reverses facing and sets a fresh velocity. A null input means the current
        /// Input.State is read.
        /// </summary>
        public void PerformRecover(Input input = null)
        {
            if (input == null)
                input = Input.State;

            this.self.Animator.active = true;
            AudioManager.PlaySound("HeroStunnedPerformRecover", "sndHit");
            AudioManager.PlaySound("HeroStunnedPerformRecover2", "sndHeavyFlap01");

            this.self.Animator.setAnimation("flip", true, 5);
            this.self.Animator.setAnimationSpeed(29, 0.06f);
            this.level.MainGameFrame.SetScreenFlashEffect(Color.Gold, 0.25f, 0.05f);

            // Zeroing the force and restoring origin 96 and offset 0 undo the tumble pose set by
            // SetVelocity.
            this.grav.force = 0;
            this.level.heroMove.IsFlying = true;
            this.self.angle = 0;
            this.self.SetOriginY(96);
            this.self.offsetY = 0;
            // Facing is reversed first, and the new facing then sets the sign of velocityX:
            // flipped moves right, unflipped moves left.
            this.self.IsFlipped = !this.self.IsFlipped;
            this.canRecoverManually = true;

            // The base speed is 4. A press toward the travel direction raises it to 5, and a press
            // against it lowers it to 3; if both are pressed, the later check decides. Example:
            // flipped with LeftPressed gives 3.
            if (this.self.IsFlipped)
            {
                this.velocityX = 4;

                if (input.RightPressed) // move forward when recover key is being held horizontally
                    this.velocityX = 5;

                if (input.LeftPressed) // move backward when recover key is being held horizontally going the wrong way
                    this.velocityX = 3;
            }
            else
            {
                this.velocityX = -4;

                if (input.LeftPressed) // move forward when recover key is being held horizontally
                    this.velocityX = -5;

                if (input.RightPressed) // move backward when recover key is being held horizontally going the wrong way
                    this.velocityX = -3;

            }

            // Vertical push of 4 up or down from the pressed key, with Up taking precedence; with
            // neither, there is no vertical drift.
            if (input.UpPressed)
            {
                this.velocityY = -4;
            }
            else if (input.DownPressed)
            {
                this.velocityY = 4;
            }
            else
            {
                this.velocityY = 0;
            }
        }

        /// <summary>
        /// Per-tick physics for the tumbling phase (falling true) and for the bounce after the
        /// first landing (falling false).
        /// </summary>
        private void CheckFall()
        {
            if (this.falling)
            {
                // Horizontal speed decays by 0.1 per tick while tumbling.
                this.velocityX = this.velocityX.StepTowards(0.1f, 0);

                // Runs on the first tick after a launch only. It reverses facing, raises the fall
                // cap to 11 and plays the hit feedback; clearing the flag limits it to once per
                // launch.
                if (this.flipOnUpdate)
                {
                    this.self.IsFlipped = !this.self.IsFlipped;
                    this.flipOnUpdate = false;
                    this.grav.MaxFallSpeed = 11f;

                    AudioManager.PlaySound("HeroStunnedFlip", "crush", -4);
                    this.level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.25f, 0.05f);
                    this.level.cam.SetShakeAmount(3, 1);

                    if (this.level.Flags["DungeonVellie/completedDungeon"] == 1)
                    {
                        this.heroMove.TeleportGunnerOut();
                    }
                }

                // Motion vector made of horizontal velocity and the gravity force as vertical
                // speed.
                Vector2 vec = new Vector2(this.velocityX, this.grav.force);

                if (this.hitWall)
                {
                    // After a crash the hero clings to the wall. Once CheckWallSlide finds no wall
                    // beside it, slideOffWall restores the 0.2 pull. Because of the MaxPull guard,
                    // the flag is cleared only on the tick that actually changes the pull.
                    if (this.slideOffWall)
                    {
                        if (grav.MaxPull != 0.2f)
                        {
                            this.grav.PullDelay = this.grav.MaxPull = 0.2f;
                            this.slideOffWall = false;
                        }
                    }
                    else
                    {
                        this.CheckWallSlide();
                    }
                }
                else
                {
                    // Rotates the sprite to follow its motion, adding 270 degrees to the vector's
                    // angle; the sprite is not rotated while against a wall.
                    this.self.angle = GamedevUtility.Geometry.GetAngle(vec) + 270.ToRadians();
                }

                // Touching ground ends the tumble through LandOnGround, which starts the bounce.
                if (!this.grav.IgnoreCollisions && this.grav.CheckBottom(this.self))
                {
                    this.LandOnGround();
                }
            }
            else
            {
                // Bounce phase: a faster horizontal decay of 0.2 per tick.
                this.velocityX = this.velocityX.StepTowards(0.2f, 0);

                // Animation 38 paused on frame 9 is the pose LandOnGround leaves. This check fires
                // when the bounce comes back down; it then resumes the animation from frame 10 and
                // arms the 30-tick recover timer.
                if (this.self.Animator.CurrentAnimation == 38 && this.self.Animator.CurrentFrame == 9)
                {
                    if (!this.grav.IgnoreCollisions && this.grav.CheckBottom(this.self))
                    {
                        this.recoverTimer = 30;

                        this.self.Animator.active = true;
                        this.self.Animator.CurrentFrame = 10;

                        AudioManager.PlaySound("HeroStunnedLand", "sndOtusLand");
                        this.dustParticles.CreateNewParticle(this.self.collisionRect.Center.X, this.self.collisionRect.Bottom, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Stops a pending countdown, so recoverFromStun starts only when set from outside, for
        /// example through RecoverCutscene.
        /// </summary>
        public void ResetRecoverTimer()
        {
            this.recoverTimer = 0;
        }

        /// <summary>
        /// Counts recoverTimer down only while hero input is enabled, so locked input pauses it.
        /// Example: a timer of 30 set at the second touchdown starts recoverFromStun 30 enabled
        /// ticks later. When that animation finishes, RecoverJump returns control.
        /// </summary>
        private void CheckRecover()
        {
            if (this.recoverTimer > 0 && !this.heroMove.InputDisabled)
            {
                recoverTimer--;
                if (this.recoverTimer <= 0)
                {
                    this.self.Animator.setAnimation("recoverFromStun");
                }
            }

            if (this.self.Animator.AnimationPlaying == "recoverFromStun" && this.self.Animator.AnimationFinished)
            {
                this.RecoverJump();
            }
        }

        /// <summary>
        /// CheckRecover runs RecoverJump once this animation finishes, provided this animator is
        /// still active and not flipping.
        /// </summary>
        public void RecoverCutscene()
        {
            this.self.Animator.setAnimation("recoverFromStun");
        }

        /// <summary>
        /// Nothing in this class returns control when recoverSlowly ends; RestoreHeroControl does
        /// that when called.
        /// </summary>
        public void RecoverSlow()
        {
            this.self.Animator.setAnimation("recoverSlowly");
        }

        /// <summary>
        /// Returns control, then resets hurtDelay, sets a flashing delay of 60 and jumps with
        /// strength 3.
        /// </summary>
        public void RecoverJump()
        {
            this.RestoreHeroControl();

            this.heroMove.hurtDelay = 0;
            this.heroMove.flashingDelay = 60;
            this.heroMove.Jump(3f);
        }

        /// <summary>
        /// Undoes the launch changes. It re-enables manual recovery, swaps control back to
        /// heroMove, restores the fall cap of 7, platform collision and gravity, and resets
        /// rotation, origin and offset.
        /// </summary>
        public void RestoreHeroControl()
        {
            this.canRecoverManually = true;
            this.active = false;
            this.heroMove.active = true;
            this.heroMove.PlayIdleAnimation();
            this.grav.MaxFallSpeed = 7f;
            this.grav.IgnorePlatforms = false;
            this.grav.active = true;
            this.self.angle = 0;
            this.self.SetOriginY(96);
            this.self.offsetY = 0;
        }

        /// <summary>
        /// Runs only on every fifth level tick. It probes 32 px left and right of the hero at its
        /// vertical centre. A tile on either side keeps slideOffWall false; no tile on either side
        /// sets it, so CheckFall restores the normal pull.
        /// </summary>
        private void CheckWallSlide()
        {
            if (this.level.ticks % 5 == 0)
            {
                bool setSlideOffWall = false;
                if (this.level.col.IsObstacleTile(this.self.X - 32, this.self.CenterY, this.grav))
                {
                    // Dust and sound appear only while sliding down faster than 1; a slower slide
                    // still counts as touching the wall.
                    if (this.grav.force > 1)
                    {
                        // A random variant number is built into the dust sprite name.
                        int vari = 1 + Utility.Randomize(1);
                        string spriteName = "Effects\\directDust" + vari + "_40x26_strip6";

                        AudioManager.PlaySound("HeroStunnedWallSlide", "throw");
                        var dust = TextureSprite.CreateSprite(level, spriteName, 40, 26, this.self.X + 6 + Utility.Randomize(4), this.self.CenterY, this.self.Layer, true);
                        dust.angle = 90.ToRadians();
                        dust.IsFlipped = true;
                        // The dust carries its own animators, so this method does not track it
                        // afterwards.
                        dust.AddAnimator(new LightweightAnimator(this.level, dust, 6, 0.08f, false, false));
                        dust.AddAnimator(new FadeOutAndDestroy(this.level, dust, 0.05f, 15, false));
                    }

                    setSlideOffWall = true;
                }

                if (this.level.col.HasTile(this.self.X + 32, this.self.CenterY, this.grav))
                {
                    if (this.grav.force > 1)
                    {
                        int vari = 1 + Utility.Randomize(1);
                        string spriteName = "Effects\\directDust" + vari + "_40x26_strip6";

                        AudioManager.PlaySound("HeroStunnedWallSlide", "throw");

                        var dust = TextureSprite.CreateSprite(level, spriteName, 40, 26, this.self.X - 6 - Utility.Randomize(4), this.self.CenterY, this.self.Layer, true);
                        dust.angle = 270.ToRadians();
                        dust.AddAnimator(new LightweightAnimator(this.level, dust, 6, 0.08f, false, false));
                        dust.AddAnimator(new FadeOutAndDestroy(this.level, dust, 0.05f, 15, false));
                    }

                    setSlideOffWall = true;
                }

                this.slideOffWall = !setSlideOffWall;
            }
        }

        /// <summary>
        /// Moves the sprite horizontally one pixel at a time for the whole-pixel part of velocityX.
        /// The fraction is dropped, so a speed with magnitude below 1 moves nothing. Example: 3.7
        /// gives up to 3 steps right, and -3.7 up to 3 steps left.
        /// </summary>
        private void Move()
        {
            float amount;

            // Moves towards right
            {
                amount = (int)this.velocityX;
                while (amount > 0)
                {
                    amount--;
                    this.self.X++;

                    // On a collision the remaining steps are dropped, and the step into the wall
                    // is undone at the end of this block.
                    if (!this.grav.IgnoreCollisions && this.grav.CheckRight(this.self))
                    {
                        amount = 0;

                        // Probes the detector's leading edge at its top and 2 px below its bottom;
                        // a slope at either point counts as ground, not wall.
                        int top = this.grav.detectorRight.Top + this.self.Y;
                        int bottom = this.grav.detectorRight.Bottom + this.self.Y + 2;
                        int x = this.grav.detectorRight.Right + this.self.X;

                        bool hitUpperSlope = Collisions.IsSlope(x, top, this.grav);
                        bool hitLowerSlope = Collisions.IsSlope(x, bottom, this.grav);
                        if (hitUpperSlope || hitLowerSlope)
                        {
                            this.LandOnGround();
                            this.velocityX = 0;
                        }
                        else if (this.falling)
                        {
                            // A hit above speed 2 while falling crashes. The hero is first pulled
                            // back up to 12 px, stopping short of anything on the other side. A
                            // slower hit keeps velocityX, so the hero presses against the wall
                            // again next tick.
                            if (this.velocityX > 2)
                            {
                                for (int i = 12; i > 0; i--)
                                {
                                    this.self.X--;
                                    if (this.grav.CheckLeft(null))
                                    {
                                        this.self.X++;
                                        break;
                                    }
                                }
                                this.CrashWithWall(270.ToRadians());
                            }
                        }
                        else
                        {
                            // Once the hero has landed, any wall stops horizontal movement.
                            this.velocityX = 0;
                        }

                        // Undoes the step that overlapped the wall.
                        this.self.X--;
                    }
                }
            }

            // Moves back towards left
            {
                // Mirror of the right-hand case, using the left detector and a 90 degree crash
                // angle.
                amount = (int)this.velocityX;
                while (amount < 0)
                {
                    amount++;
                    this.self.X--;

                    if (!this.grav.IgnoreCollisions && this.grav.CheckLeft(this.self))
                    {
                        amount = 0;

                        int top = this.grav.detectorLeft.Top + this.self.Y;
                        int bottom = this.grav.detectorLeft.Bottom + this.self.Y + 2;
                        int x = this.grav.detectorLeft.Left + this.self.X;

                        bool hitUpperSlope = Collisions.IsSlope(x, top, this.grav);
                        bool hitLowerSlope = Collisions.IsSlope(x, bottom, this.grav);

                        if (hitUpperSlope || hitLowerSlope)
                        {
                            this.LandOnGround();
                            this.velocityX = 0;
                        }
                        else if (this.falling)
                        {
                            if (this.velocityX < -2)
                            {
                                for (int i = 12; i > 0; i--)
                                {
                                    this.self.X++;
                                    if (this.grav.CheckRight(null))
                                    {
                                        this.self.X--;
                                        break;
                                    }
                                }

                                this.CrashWithWall(90.ToRadians());
                            }
                        }
                        else
                        {
                            this.velocityX = 0;
                        }

                        this.self.X++;
                    }
                }
            }
        }

        /// <summary>
        /// Pixel stepping on both axes for the flip, with velocities truncated as in Move;
        /// horizontal runs before vertical. A collision zeroes that axis's velocity and undoes the
        /// step. The loop still runs its remaining steps, each stepping in and back out, so the
        /// sprite ends flush against the obstacle.
        /// </summary>
        private void MoveDuringAirRecovery()
        {
            float amount;

            // Moves towards right
            {
                amount = (int)this.velocityX;
                while (amount > 0)
                {
                    amount--;
                    this.self.X++;

                    if (!this.grav.IgnoreCollisions && this.grav.CheckRight(this.self))
                    {
                        this.velocityX = 0;
                        this.self.X--;
                    }
                }
            }

            // Moves back towards left
            {
                amount = (int)this.velocityX;
                while (amount < 0)
                {
                    amount++;
                    this.self.X--;

                    if (!this.grav.IgnoreCollisions && this.grav.CheckLeft(this.self))
                    {
                        this.velocityX = 0;
                        this.self.X++;
                    }
                }
            }

            // Moves down
            {
                amount = (int)this.velocityY;
                while (amount > 0)
                {
                    amount--;
                    this.self.Y++;

                    if (!this.grav.IgnoreCollisions && this.grav.CheckBottom(this.self))
                    {
                        this.velocityY = 0;
                        this.self.Y--;
                    }
                }
            }

            // Moves up
            {
                amount = (int)this.velocityY;
                while (amount < 0)
                {
                    amount++;
                    this.self.Y--;

                    if (!this.grav.IgnoreCollisions && this.grav.CheckTop(this.self))
                    {
                        this.velocityY = 0;
                        this.self.Y++;
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts hp from the current player's health. The dead flag makes the death sequence
        /// start only once, even if later calls leave health at or below zero.
        /// </summary>
        private void Hurt(int hp)
        {
            this.level.CurrentPlayerInfo.currentHealth -= hp;

            if (this.level.CurrentPlayerInfo.currentHealth <= 0 && !this.dead)
            {
                this.dead = true;

                // Hero and camera positions are stored in GameInfo before the DeathScreen is
                // added.
                GameInfo.heroPos = new Vector2(this.self.X, this.self.Y);
                GameInfo.cameraPos = new Vector2(this.level.cam.x, this.level.cam.y);

                AudioManager.StopAllSounds();
                AudioManager.StopMusic();

                GameInfo.ScreenManager.AddScreen(new DeathScreen(this.level, DeathEffect.Normal));
            }
        }

        /// <summary>
        /// Ends the tumble: it freezes animation 38 on frame 9, resets rotation, origin and offset,
        /// and bounces with force -2 so CheckFall can detect the second touchdown.
        /// </summary>
        private void LandOnGround()
        {
            this.self.Animator.setAnimation(38);
            this.self.Animator.CurrentFrame = 9;
            this.self.Animator.active = false;

            AudioManager.PlaySound("HeroStunnedLandOnGround", "jumpHard");
            AudioManager.PlaySound("HeroStunnedLandOnGround2", "sndHit2");
            this.level.effects.CreateLandingDust(this.self.X, this.self.Y, null);
            this.self.angle = 0;
            this.self.SetOriginY(96);
            this.self.offsetY = 0;

            // A crash has already reversed facing, so facing is reversed here only when no wall
            // was hit.
            if (!this.hitWall)
                this.self.IsFlipped = !this.self.IsFlipped;

            this.falling = false;

            this.grav.force = -2;
            this.heroMove.ShaderFlashDelay = 7;

            this.level.cam.SetShakeAmount(3, 0.5f);
            this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.25f, 0.05f);

            this.hitWall = false;
            // Clears the wall state and restores the 0.2 pull that a crash lowered to 0.08.
            this.grav.PullDelay = this.grav.MaxPull = 0.2f;

            // Fast landings snap to speed 5 in their own direction, and slower ones keep their
            // speed. Example: -2.5 becomes -5, while 1.5 stays 1.5.
            if (Utility.Abs(velocityX) > 2)
            {
                if (velocityX < 0f)
                {
                    this.velocityX = -5f;
                }
                else
                {
                    this.velocityX = 5f;
                }
            }
        }

        /// <summary>
        /// angle is the sprite rotation in radians for the wall side. Zero force and a pull lowered
        /// to 0.08 let the hero slide down the wall. hitWall makes CheckFall run wall checks
        /// instead of rotating the sprite.
        /// </summary>
        private void CrashWithWall(float angle)
        {
            this.heroMove.ShaderFlashDelay = 7;

            this.velocityX = 0;
            this.hitWall = true;
            this.slideOffWall = false;
            this.self.IsFlipped = !this.self.IsFlipped;
            this.self.Animator.setAnimation(38);
            this.self.Animator.CurrentFrame = 9;
            this.self.Animator.active = false;
            this.self.angle = angle;
            this.grav.PullDelay = this.grav.MaxPull = 0.08f;
            this.grav.force = 0;

            // Sound, shake and the HurtWallScreen are skipped during cutscenes; the physics
            // changes still apply.
            if (!this.level.CutsceneIsPlaying)
            {
                AudioManager.PlaySound("HeroStunnedCrashWithWall", "hitWall1");
                AudioManager.PlaySound("HeroStunnedCrashWithWall2", "sndHit");
                this.level.cam.SetWildShake(6, 0.25f);
                GameInfo.ScreenManager.AddScreen(new HurtWallScreen(this.level, 0, 3f));
            }
        }

        /// <summary>
        /// Launches the hero into the tumble. With xSpeed 0 the hero is thrown at 7 per tick away
        /// from other, and to the left when other shares its X; a non-zero xSpeed is used as given.
        /// flipOnUpdate reverses the facing set here on the next CheckFall.
        /// </summary>
        public void SetVelocity(TextureSprite other, float xSpeed = 0f)
        {
            if (xSpeed == 0f)
            {
                if (other.X < this.self.X)
                {
                    this.velocityX = 7f;
                    this.self.IsFlipped = true;
                }
                else
                {
                    this.velocityX = -7f;
                    this.self.IsFlipped = false;
                }
            }
            else
            {
                this.velocityX = xSpeed;
                this.self.IsFlipped = this.velocityX > 0f;
            }

            // An upward force of 3 starts the arc; platforms stay ignored until control returns to
            // heroMove.
            this.grav.force = -3f;
            this.grav.MaxPull = this.grav.PullDelay = 0.2f;
            this.grav.active = true;
            this.grav.IgnorePlatforms = true;
            this.falling = true;
            // Origin 48 with offset -48 is the tumble pose; LandOnGround, PerformRecover and
            // RestoreHeroControl restore origin 96 and offset 0.
            this.self.SetOriginY(48);
            this.level.heroMove.StopShake();
            this.self.offsetY = -48;
            this.flipOnUpdate = true;
            this.hitWall = false;
            // Manual air recovery becomes possible 10 ticks after the launch.
            this.airRecoveryCooldown = 10;
        }

        /// <summary>
        /// angle is in degrees. Speed is split along it into both velocities, and the vertical part
        /// becomes the starting gravity force. The rest sets up the same tumble as the other
        /// overload, with facing taken from the sign of velocityX.
        /// </summary>
        public void SetVelocity(float angle, float speed)
        {
            var vec = Geometry.ToVector(speed, angle.ToRadians());
            this.velocityX = vec.X;
            this.velocityY = vec.Y;

            this.grav.force = vec.Y;
            this.grav.MaxPull = this.grav.PullDelay = 0.2f;
            this.grav.active = true;
            this.grav.IgnorePlatforms = true;
            this.falling = true;
            this.self.SetOriginY(48);
            this.self.offsetY = -48;
            this.level.heroMove.StopShake();
            this.flipOnUpdate = true;
            this.hitWall = false;
            this.airRecoveryCooldown = 10;
            this.self.IsFlipped = this.velocityX > 0f;
        }

        /// <summary>
        /// Emits the dust at the second touchdown.
        /// </summary>
        private readonly AnimatedParticleController dustParticles;
        /// <summary>
        /// The hero's normal movement; control passes back to it when the stun ends.
        /// </summary>
        private readonly PlatformMovement heroMove;
        /// <summary>
        /// This class changes the gravity's force, pull, fall cap and platform handling, and
        /// restores them on recovery.
        /// </summary>
        private readonly Gravity grav;

        /// <summary>
        /// Horizontal speed in pixels per tick; only its whole part moves the sprite.
        /// </summary>
        private float velocityX;
        /// <summary>
        /// Vertical speed; it is read only in the flip branch.
        /// </summary>
        private float velocityY;
        /// <summary>
        /// Ticks left before a direction press can start air recovery.
        /// </summary>
        private int airRecoveryCooldown;

        /// <summary>
        /// Ticks until recoverFromStun starts; 0 means no countdown is pending.
        /// </summary>
        private int recoverTimer;
        /// <summary>
        /// True from launch until the first landing.
        /// </summary>
        private bool falling;
        /// <summary>
        /// Set once in Hurt when health reaches zero.
        /// </summary>
        private bool dead;
        /// <summary>
        /// Set by SetVelocity so the first CheckFall does the launch flip and feedback.
        /// </summary>
        private bool flipOnUpdate;
        /// <summary>
        /// True from a wall crash until LandOnGround.
        /// </summary>
        private bool hitWall;
        /// <summary>
        /// Set by CheckWallSlide when no wall is beside the hero.
        /// </summary>
        private bool slideOffWall;

        /// <summary>
        /// Cleared only by DisableManualRecover.
        /// </summary>
        private bool canRecoverManually = true;
    }
}
