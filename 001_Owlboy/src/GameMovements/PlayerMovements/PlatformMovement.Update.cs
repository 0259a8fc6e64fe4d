/*
 * Runs the hero's per-update movement logic. It first handles skip-level and cutscene timing,
 * then, when the sprite is an active TextureSprite, runs either the dream routine or the ground
 * routine; the ground routine waits until DelaySeconds have passed since StartSeconds. The ground
 * routine reads input into shared fields and builds a local hasControl flag, which the pickup,
 * door and NPC checks receive by ref and may revoke. Jump, drop-through, running, spin and
 * collision steps then adjust horizontalSpeed, gravity and the animator, and the summed position.X
 * is applied through MoveHelper.HorizontalMovement. Values stored at the end, such as
 * oldHorizontalSpeed, feed the next update's turn-around checks; menu, sound and debug-key
 * handling follow.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using System;

namespace Owlboy.GameMovements.PlayerMovements
{
    public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, IGravityCrushable, ISpriteWatcher
    {
        /// <summary>
        /// Called once per update with the sprite this controller drives. The skip-level,
        /// cutscene-delay, fast-forward, shader and debug-key steps run whether or not the hero is
        /// active, unless the stun/dive check inside the control block returns early.
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Null when parent is not a TextureSprite, which switches off the whole movement block
            // below for this update.
            TextureSprite texturedParent = parent as TextureSprite;

            // Only ever sets invincible to true here, so turning either option off later does not
            // clear it through this line.
            if (GameInfo.Options.EnableLocalization && GameInfo.Options.GodMode) invincible = true;
            // The map tester, when present, is advanced even while the hero is inactive or
            // dreaming.
            if (GameInfo.MapTesterSystem != null) GameInfo.MapTesterSystem.Update();
            UpdateFlightDelay();

            #region Cutscene

            //Skip current level
            if (level.SkipCurrentLevel)
            {
                // The flag is cleared before acting so one request skips exactly once. Queued
                // events are cleared first so they cannot run alongside SkipLevelEvent.
                level.SkipCurrentLevel = false;
                level.gameEvents.clearEvents();
                StartEvent(level.SkipLevelEvent);
            }

            // cutsceneActionDelay is pinned at 30 while a cutscene plays, then drops by one per
            // update, so it reaches 0 thirty updates after the cutscene ends.
            if (level.CutsceneIsPlaying) cutsceneActionDelay = 30;
            else if (cutsceneActionDelay > 0) cutsceneActionDelay--;

            #endregion
            if (texturedParent != null && active)
            {

                // The gravity detectors hold offsets relative to the sprite, so adding self.X and
                // self.Y gives world coordinates. The rectangle spans from the left detector's X
                // to the right detector's Right edge and from the top detector's Y to the bottom
                // detector's Bottom edge.
                PickupRect = new Rectangle(
                         Gravity.detectorLeft.X + self.X,
                         Gravity.detectorTop.Y + self.Y,
                         Gravity.detectorRight.Right - Gravity.detectorLeft.X,
                         Gravity.detectorBottom.Bottom - Gravity.detectorTop.Y);

                // Called with a step of 1 and a target of 0, once per active update.
                teleportCooldown = Utility.StepTowards(teleportCooldown, 1, 0);

                #region Initial Variables

                // These fields are refreshed once per update and then read by the Check methods
                // called below, so each of those methods sees the same input snapshot and sprite
                // lists.
                CurrentAnim = animator.AnimationPlaying;
                input = Input.State;
                usingMouse = Input.mouseControl;
                // NPCs are searched around the body's collisionRect, while enemies are searched
                // around SpinAttackRect, so enemy checks in this update only see sprites near the
                // spin area.
                npcList = level.npcSearcher.GetCloseSprites(self.collisionRect);
                enemyList = level.enemySearcher.GetCloseSprites(SpinAttackRect);

                // With HeroAnimations off, animation 0 never shows a frame past 3; for example,
                // frame 5 is pulled back to 3.
                if (!GraphicsInfo.HeroAnimations && self.Animator.CurrentAnimation == 0 && self.Animator.CurrentFrame > 3)
                {
                    self.Animator.CurrentFrame = 3;
                }

                //Movement in dreams
                if (inDream)
                {
                    // A dream update replaces the whole ground routine for this update, including
                    // the DelaySeconds gate, the menus and the death check.
                    UpdateDream();
                }
                else
                {
                    // Under mouse control, dodging is read from the Space key held down; otherwise
                    // it comes from the input's DodgeBtn. The dash is also refused while
                    // DisableSprint or Walking is set.
                    bool keyboardDodge = Input.mouseControl ? input.KeyHeld(Keys.Space) : input.DodgeBtn;
                    bool dashing = keyboardDodge && !DisableSprint && !Walking;

                    // The audio listener follows the parent's position, with 0 as its depth.
                    AudioManager.UpdateListener(new Vector3(parent.X, parent.Y, 0));

                    // Compares the sprite handler's elapsed time against StartSeconds; until
                    // DelaySeconds have passed, nothing below runs except UpdateThrowArc.
                    double secondsElapsed = _spriteHandler.CurrentElapsedTime - StartSeconds;

                    #endregion
                    if (secondsElapsed >= DelaySeconds)
                    {
                        #region Update Colors

                        if (tintTimer > 0)
                        {
                            // The tint lasts tintTimer updates and is then reset to white. A timer
                            // of 3 restores white on the third update.
                            tintTimer--;
                            if (tintTimer <= 0) self.Tint = Color.White;
                        }

                        #endregion

                        // Cached once per update because the left and right speed changes further
                        // down pick their step size from this flag.
                        attackAnimationActive = IsInAttackAnimation();

                        CheckPowerupCooldowns();

                        //Fix some collision bugs
                        if ((int)position.X != parent.X) position.X = parent.X;

                        //Make crashing animation speed at its lowest value  
                        if (animator.CurrentAnimation == 37)
                        {
                            // Animation 37's speed rises by 0.001 per update while it is below
                            // 0.12. Starting from 0.1, it stops rising after twenty updates.
                            float speed = animator.GetAnimationSpeed(37);
                            if (speed < 0.12f) animator.setAnimationSpeed(37, speed + 0.001f);
                        }

                        if (spriteToLookAt != null)
                        {
                            // While spriteToLookAt is set, it overrides facing each update: the
                            // sprite faces left when the target is to its left and right
                            // otherwise.
                            self.flipped = (spriteToLookAt.X < self.X) ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                        }

                        // Both flags start each update cleared. carryingThingOrOtus can only
                        // become true through CheckPickup, which receives it by ref.
                        flappedWingsLastUpdate = false;
                        bool carryingThingOrOtus = false;

                        #region Initial Checks

                        // hasControl is computed before the delay counters below are stepped, so
                        // it uses the delayMovement and hurtDelay values left by the previous
                        // update. The pickup, door, talk and spin steps may set it to false later
                        // in this update.
                        bool hasControl = (!(bool)inputDisabled && currentScreen.ScreenState == ScreenState.Active &&
                                           hurtDelay == 0 && delayMovement == 0 && level.CurrentPlayerInfo.currentHealth > 0 &&
                                           !StunMove.active && !DiveMove.active && GameInfo.aaa_CanMove);

                        // The hurt animation and flashing are updated before the counters step and
                        // before input is read, so a hit taken this update is reflected before
                        // movement.
                        CheckHurtAnimation();
                        UpdateFlashing();

                        //Update Delays/Cooldownss
                        delayMovement = Utility.StepTowards(delayMovement, 1, 0);
                        // Each of these counters is stepped once per update, with a step of 1 and
                        // a target of 0.
                        randomAnimationDelay = Utility.StepTowards(randomAnimationDelay, 1, 0);
                        dodgeCooldown = Utility.StepTowards(dodgeCooldown, 1, 0);
                        CheckAnimationEnd();

                        #endregion

                        #region Player-Input Related Checks

                        if (hasControl && level.CurrentPlayerInfo.currentHealth > 0)
                        {
                            // DisableOnlyMovement skips the roll, spin, gunner and hurt checks,
                            // but still allows item use, pickups, doors and talking below.
                            if (!DisableOnlyMovement)
                            {
                                CheckForRollableEnemies();
                                CheckSpinAttack();
                                CheckSwitchGunner();
                                CheckHurt();
                                CheckHurtThrownItem();
                            }

                            // Returning here skips the rest of Update for this step, including
                            // UpdateThrowArc, the shader update and the debug keys.
                            if (StunMove.active || DiveMove.active) return;

                            // Item use is checked against the same input snapshot as every other
                            // check in this update.
                            level.guiRender.CheckUseItem(input);

                            // jumpCooldown only drops while the hero has control, so a cooldown
                            // set when a menu opens outlasts the time the menu spends without
                            // control.
                            if (jumpCooldown > 0) jumpCooldown--;
                            bool carrying = usingMouse ? input.BReleased : input.LTReleased;
                            bool carryingOld = usingMouse ? input.BReleased : input.LTReleased;

                            // Pickup runs first and may set carryingThingOrOtus, which the door
                            // and talk checks then read. Any of the three may clear hasControl for
                            // every step after it.
                            CheckPickup(ref hasControl, ref carryingThingOrOtus, carrying); //Check for pickup
                            CheckPressedDoor(ref hasControl, carryingOld, carryingThingOrOtus); //Check door interaction
                            CheckTouchDoor(ref hasControl);

                            bool spinInput = false;

                            // The talk input depends on the control scheme. With a mouse it is B
                            // or LT released, and without one it is LT released. When SpinDisabled
                            // is set, an X release also counts, so the spin button doubles as the
                            // talk button.
                            if (usingMouse)
                            {
                                if (SpinDisabled)
                                {
                                    spinInput = input.BReleased || input.LTReleased || input.XReleased;
                                }

                                else
                                {
                                    spinInput = input.BReleased || input.LTReleased;
                                }
                            }

                            else if (SpinDisabled)
                            {
                                spinInput = input.LTReleased || input.XReleased;
                            }

                            else spinInput = input.LTReleased;

                            // spinInput is only used to start NPC conversations and is never
                            // reused by the spin attack below, which reads XPressed instead.
                            CheckTalkToNPC(ref hasControl, spinInput, carryingThingOrOtus); //Check to start talking to NPC

                        }

                        #endregion

                        #region Movement while on the ground

                        // pushingThing holds only the sprite's flipped state at this point in the
                        // update. It is passed to ControlHeroInAir and used later to pick the
                        // turn-around animation.
                        bool pushingThing = texturedParent.IsFlipped;

                        if (!DisableOnlyMovement)
                        {
                            // Runs every update, with or without control, unless
                            // DisableOnlyMovement is set, so air movement can continue while input
                            // is locked.
                            ControlHeroInAir(hasControl, pushingThing);

                        }

                        #region Variable Reset

                        // flyDelay is counted down before the jump checks, which can set it back
                        // to 20 on a drop-through.
                        if (flyDelay > 0) flyDelay--;
                        // The camera is adjusted with the control flag as it stands after the
                        // pickup, door and talk checks.
                        AdjustCamera(hasControl);

                        bool DownReleased = false; //Stop player from going thru one-way platforms

                        if (!hasControl) jumpDelay = 0; //Stop jump height changing with inputs, if you dont have control, fixes edge case bug

                        #endregion

                        #region Jump checks

                        if (!DisableOnlyMovement)
                        {
                            // IsGrounded means able to start a jump: the hero is not flying, has
                            // control, jumpCooldown has run out, and is not in a ground spin.
                            bool IsGrounded = !IsFlying && hasControl && jumpCooldown <= 0 && !attackingOnGround;
                            // gravity.collision[3] is the flag this method treats as standing on
                            // ground. Being mid-jump also allows the jump branch so that the
                            // hold-to-lengthen logic keeps running.
                            bool onGroundOrJumping = gravity.collision[3] || isJumping;

                            bool APressed = input.APressed;
                            bool UpPressed = input.UpPressed;

                            bool APressedOrHeld;
                            bool APressedWhileNotGrounded;
                            // Under mouse control, Up acts as a second jump button for both the
                            // fresh press and the held state. On a gamepad, only A counts.
                            if (Input.mouseControl)
                            {
                                bool AHeld = input.Up || input.A;
                                APressedOrHeld = APressed || UpPressed;
                                APressedWhileNotGrounded = AHeld;
                            }
                            else
                            {
                                bool AHeld = input.A;
                                APressedOrHeld = APressed;
                                APressedWhileNotGrounded = AHeld;
                            }


                            // Enters on a fresh press, or while the button is held in the air. The
                            // hold case keeps the jump-lengthening steps below running after
                            // take-off.
                            if (APressedOrHeld || (APressedWhileNotGrounded && !gravity.collision[3]))
                            {
                                if (CanJump && IsGrounded && onGroundOrJumping) //Jump Start
                                {
                                    // Setting both pull values to JumpGravPull replaces whatever
                                    // pull a previous plummet set, so gravity has a known starting
                                    // point for the jump.
                                    gravity.MaxPull = gravity.PullDelay = JumpGravPull;
                                    canFly = false;
                                    IsFlying = false;
                                    isJumping = true;
                                    isFalling = false;

                                    // Clearing the double-tap state here stops a jump press from
                                    // being counted as half of a later double tap.
                                    Input.ResetDoubleTap();

                                    // ifPedalUp is true while gravity.force is negative. The
                                    // upward force is applied only on ground with non-negative
                                    // force, so a press while already rising does not stack
                                    // another JumpStrength.
                                    bool ifPedalUp = gravity.force < 0;

                                    if (gravity.collision[3] && !ifPedalUp)
                                    {
                                        jumpDelay = 0;
                                        gravity.force = -JumpStrength;

                                        if (!IsFlying && enableFeetDust) //Feetdust on jump
                                        {
                                            AudioManager.PlaySound("HeroDustAtFeet", soundJump);
                                            CreateFeetDust(parent.collisionRect.Center.X, parent.collisionRect.Bottom, 0);
                                        }
                                    }
                                    // While the button stays held and the hero is still rising,
                                    // the lighter sustain pull replaces JumpGravPull, so holding
                                    // longer gives a higher jump.
                                    if (APressedWhileNotGrounded && gravity.force < 0) //holding A jump lengthening
                                    {
                                        gravity.PullDelay = gravity.MaxPull = JumpSustainGravPull;
                                    }
                                    // jumpDelay grows by 0.35 per held update until it reaches
                                    // maxJumpStrength - 3. If that limit were 6, growth would stop
                                    // after nine updates, at 3.15.
                                    if (jumpDelay < maxJumpStrength - 3) //How long you can jump while holding A
                                    {

                                        jumpDelay += 0.35f;
                                    }
                                }
                            }
                            else if (hasControl && !attackingOnGround && gravity.collision[3] && input.DownPressed)//Down tap fall through effect cooldown check
                            {
                                // A first Down press on ground only starts a 20-update window. A
                                // second press while downDelay is still above 0 sets DownReleased.
                                // For example, a press at update 0 leaves downDelay at 19 after
                                // its decrement, and a press ten updates later finds it at 10 and
                                // drops.
                                if (downDelay == 0)
                                {
                                    DownReleased = false;
                                    downDelay = 20;
                                }
                                else DownReleased = true;
                            }
                            else if (hasControl && !attackingOnGround && !gravity.collision[3] && input.Up == false && input.Up == false && !IsFlying && !isFalling)//Plummet fall
                            {
                                // Entered once per fall, because isFalling blocks repeats until
                                // ground clears it. If the hero is still rising, the pull doubles
                                // to cut the ascent short; if falling, it is the normal jump pull.
                                if (gravity.force < 0)
                                {
                                    gravity.PullDelay = gravity.MaxPull = JumpGravPull * 2f;
                                }
                                else
                                {
                                    gravity.PullDelay = gravity.MaxPull = JumpGravPull;
                                }
                                isFalling = true;
                            }


                            //Plummet fall
                            if (gravity.collision[3]) isFalling = false;

                            // downDelay is counted down after the Down check, so a press that sets
                            // it to 20 leaves it at 19 by the end of the same update.
                            if (downDelay > 0) downDelay--; //Down tap effect delay restore

                            if (DownReleased) //Players can let go of down to tap-fall through one-way platforms
                            {
                                // The drop nudges the sprite 2 pixels down and allows gravity to
                                // pass one tile height minus 6 pixels below that point. It also
                                // gives a small downward force and blocks flying for 20 updates
                                // before FixBottom re-resolves the floor.
                                texturedParent.Y += 2;
                                gravity.MaxHeight = texturedParent.Y + Tile.tileHeight - 6;
                                gravity.force = 1;
                                flyDelay = 20;
                                level.col.FixBottom(texturedParent, gravity);
                            }

                            // Releasing both A and Up ends the jump early, but only after
                            // jumpDelay has grown. jumpDelay is nonzero once any held update has
                            // added 0.35.
                            if (isJumping && hasControl && !attackingOnGround && input.A == false && input.Up == false && jumpDelay != 0)
                            {
                                isJumping = false;
                                jumpDelay = 0;
                                canFly = false;
                            }

                            #endregion

                            #region Movemement on the ground

                            //Running Speeds
                            addRunSpeed = 0;
                            flyRunSpeed = 0;

                            // addRunSpeed and flyRunSpeed are reset to 0 every update and raised
                            // to 1 only while dashing. The running-speed cap used below grows by 1
                            // for that update.
                            if (dashing)
                            {
                                addRunSpeed = 1;
                                flyRunSpeed = 1;

                                animator.setAnimationSpeed(1, 0.1f);
                                animator.setAnimationSpeed(2, 0.06f);
                            }
                            else
                            {
                                animator.setAnimationSpeed(1, 0.12f);
                                animator.setAnimationSpeed(2, 0.08f);
                            }

                            //Walking left and right
                            if (!isDashing)
                            {
                                // Input-driven walking is skipped during a ground spin, while
                                // delayMovement runs, and while animation 25 (the one the spin
                                // starts) plays. Speed then only changes through the caps and
                                // collisions below.
                                if (!attackingOnGround && delayMovement == 0 && animator.CurrentAnimation != 25)
                                {
                                    if (hasControl)
                                    {
                                        bool moving = false;

                                        // A thumbstick must pass 0.25 either way to count, so
                                        // small stick drift does not move the hero.
                                        bool walkRight = input.Right || input.LeftThumbstick.X > 0.25f;
                                        bool walkLeft = input.Left || input.LeftThumbstick.X < -0.25f;

                                        // Holding both directions matches neither branch, so
                                        // moving stays false and the speed decays as if nothing
                                        // were held.
                                        if (walkRight && !walkLeft)
                                        {
                                            moving = true;
                                            if (animator.CurrentAnimation != 25 && animator.CurrentAnimation != 26)
                                            {
                                                texturedParent.flipped = SpriteEffects.None;
                                            }

                                            if (!attackAnimationActive)
                                            {
                                                // Outside an attack, turning from leftward motion
                                                // resets the speed to 0.1 at once. During an attack
                                                // animation it climbs by 0.2 per update instead, so
                                                // reversing takes longer. From -0.5, it takes three
                                                // updates to pass zero.
                                                if (horizontalSpeed < 0) horizontalSpeed = 0.1f;
                                                else horizontalSpeed += 0.1f;
                                            }
                                            else
                                            {
                                                if (horizontalSpeed < 0) horizontalSpeed += 0.2f;
                                                else horizontalSpeed += 0.1f;
                                            }

                                            // Once the speed passes 1, it jumps straight to the
                                            // full cap. If the cap were 3, a speed of 1.1 becomes
                                            // 3 in the same update.
                                            if (horizontalSpeed > 1 && horizontalSpeed < (maxRunningSpeed + bonusRunningSpeed + addRunSpeed))
                                            {
                                                horizontalSpeed = maxRunningSpeed + bonusRunningSpeed + addRunSpeed;
                                            }
                                        }
                                        // Mirror of the rightward branch, with signs flipped and
                                        // FlipHorizontally used for facing.
                                        if (walkLeft && !walkRight)
                                        {
                                            moving = true;
                                            if (animator.CurrentAnimation != 25 && animator.CurrentAnimation != 26)
                                            {
                                                texturedParent.flipped = SpriteEffects.FlipHorizontally;
                                            }

                                            if (!attackAnimationActive)
                                            {
                                                if (horizontalSpeed > 0) horizontalSpeed = -0.1f;
                                                else horizontalSpeed -= 0.1f;
                                            }
                                            else
                                            {
                                                if (horizontalSpeed > 0) horizontalSpeed -= 0.2f;
                                                else horizontalSpeed -= 0.1f;
                                            }

                                            if (horizontalSpeed < -1 && horizontalSpeed > -(maxRunningSpeed + bonusRunningSpeed + addRunSpeed))
                                                horizontalSpeed = -(maxRunningSpeed + bonusRunningSpeed + addRunSpeed);
                                        }
                                        // With no direction held, or with InputDisabled set, the
                                        // speed steps toward 0 with a step of 0.25.
                                        if (!moving || (bool)InputDisabled)
                                        {
                                            horizontalSpeed = Utility.StepTowards(horizontalSpeed, 0.25f, 0);
                                        }
                                    }
                                }

                                // Animation 25 gets its own ±6 limit instead of the running cap,
                                // so a fast spin keeps more speed than a run.
                                if (animator.CurrentAnimation == 25)
                                {
                                    horizontalSpeed = Utility.Clamp(horizontalSpeed, -6, 6);
                                }
                                else
                                {
                                    // Above the cap, the speed steps down by 0.25 per update
                                    // instead of snapping. With a cap of 3, a speed of 4 reads
                                    // 3.75, then 3.5, and so on.
                                    if (horizontalSpeed > maxRunningSpeed + bonusRunningSpeed + addRunSpeed) horizontalSpeed = Utility.StepTowards(horizontalSpeed, 0.25f, maxRunningSpeed + bonusRunningSpeed + addRunSpeed);
                                    if (horizontalSpeed < -(maxRunningSpeed + bonusRunningSpeed + addRunSpeed)) horizontalSpeed = Utility.StepTowards(horizontalSpeed, 0.25f, -(maxRunningSpeed + bonusRunningSpeed + addRunSpeed));
                                }

                                //Switch animation switching
                                if (animator.AnimationPlaying == "flip")
                                {
                                    // From frame 10 of "flip", DetermineFlightAnim runs each
                                    // update and can change the animation before it ends. If it
                                    // does not, "fly" is set once the flip finishes.
                                    if (animator.CurrentFrame >= 10)
                                    {
                                        DetermineFlightAnim();
                                    }
                                    if (animator.AnimationFinished)
                                    {
                                        SetAnim("fly", false);
                                    }
                                }

                                // In the air, a roll hands over to the flight animation from frame
                                // 4. On ground, it switches to animation 66 from frame 5. A roll
                                // that finishes untouched falls back to "fly".
                                if (animator.AnimationPlaying == "roll")
                                {
                                    if (IsFlying)
                                    {
                                        if (animator.CurrentFrame >= 4)
                                        {
                                            DetermineFlightAnim();
                                        }
                                    }
                                    else if (animator.CurrentFrame >= 5)
                                    {
                                        SetAnim(66, false);
                                    }
                                    if (animator.AnimationFinished)
                                    {
                                        SetAnim("fly", false);
                                    }
                                }

                                // A finished ground roll leads into the start-run animation and
                                // its effect.
                                if (animator.AnimationPlaying == "rollGround" && animator.AnimationFinished)
                                {
                                    SetAnim("startRun", false);
                                    CheckStartRunEffect();
                                }
                            }

                            #endregion

                            #region Attack

                            bool stunMoving = (StunMove.active || DiveMove.active);

                            bool spinPressed = input.XPressed || (usingMouse && input.XPressed);
                            // A new spin is allowed when no ground spin is active, or when
                            // animation 25 is already past frame 3 or has looped, which lets spins
                            // be chained.
                            bool canSpin = !attackingOnGround || ((animator.CurrentAnimation == 25 && (animator.CurrentFrame > 3 || animator.CurrentLoop > 0)));
                            // Spinning also needs attackCooldown at 0, control, empty hands, not
                            // flying, ground under the hero, no delayAttack, and the spin not
                            // disabled. Walking blocks it unless CanSpinWhileWalking is set.
                            bool pressEnoughTimes = attackCooldown <= 0 && hasControl && !isCarrying && !IsFlying &&
                                                    (!Walking || CanSpinWhileWalking) && (delayAttack == 0 && gravity.CheckBottom()) && !SpinDisabled;

                            if (!stunMoving && pressEnoughTimes && spinPressed && canSpin)
                            {
                                // Clearing the local hasControl makes every later step in this
                                // update treat the hero as uncontrolled.
                                attackingOnGround = true;
                                wasFlyingBeforeSpin = IsFlying;
                                hasControl = false;

                                // The loop count of animation 26 is reset before animation 25
                                // starts.
                                animator.setAnimLoops(26, 0);

                                if (animator.CurrentAnimation == 25)
                                {
                                    // A chained spin halves the carried speed, so repeated spins
                                    // do not keep full momentum.
                                    horizontalSpeed /= 2;
                                }
                                SetAnim(25, true);

                                if (self.Visible)
                                {
                                    AudioManager.PlaySound("HeroSpinOnEnemy", soundSpinAttack);
                                }

                                // spunEnemies is emptied so that each new spin starts with an
                                // empty list.
                                spunEnemies.Clear();
                            }

                            #endregion

                            #region Update Gravity

                            //Check ground
                            gravity.IgnorePlatforms = carryingSprite != null;
                            // While carrying, platforms are ignored. The flying state is cleared
                            // and the side walls are resolved only when standing on ground with
                            // nothing carried.
                            if (active && gravity.CheckBottom() && !carryingThingOrOtus && carryingSprite == null)
                            {
                                if (IsFlying) IsFlying = false;
                                level.col.CheckRight(texturedParent, gravity);
                                level.col.CheckLeft(texturedParent, gravity);
                            }

                            #endregion

                            #region Update if ground

                            // The new X is the sum of walking speed, additionalHSpeed and
                            // momentum. A set CustomSpeed discards that sum and restarts from the
                            // sprite's current X.
                            position.X += horizontalSpeed;
                            position.X += additionalHSpeed;

                            // For animations 2 and 6, the speed is 0.03 while falling and 0.08
                            // while rising or moving. Dashing keeps the rates set earlier in the
                            // dash branch.
                            if (animator.CurrentAnimation == 2 || animator.CurrentAnimation == 6)
                            {
                                if (horizontalSpeed != 0 || gravity.force != 0)
                                {
                                    if (gravity.force > 0)
                                    {
                                        animator.setAnimationSpeed(animator.CurrentAnimation, 0.03f);
                                    }
                                    else
                                    {
                                        if (!dashing)
                                        {
                                            animator.setAnimationSpeed(animator.CurrentAnimation, 0.08f);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!dashing) animator.setAnimationSpeed(animator.CurrentAnimation, 0.09f);

                                    // The bob only begins once a frame past 1 has played, so the
                                    // first frames after entering the animation do not jolt the
                                    // sprite.
                                    if (!setOffsetYDuringFlyAnim)
                                    {
                                        if (animator.CurrentFrame > 1)
                                        {
                                            setOffsetYDuringFlyAnim = true;
                                        }
                                    }
                                    else
                                    {
                                        // Vertical draw offset per frame. Frames 0, 1 and 10 give
                                        // 1, frame 2 gives 0, frame 3 gives -1, frames 4 to 7 give
                                        // -2, frame 8 gives -1 and frame 9 gives 0. This rises and
                                        // settles over one cycle, and other frames keep the last
                                        // offset.
                                        switch (animator.CurrentFrame)
                                        {
                                            case 0:
                                            case 1:
                                            case 10:
                                                self.offsetY = 1;
                                                break;
                                            case 2:
                                                self.offsetY = 0;
                                                break;
                                            case 3:
                                                self.offsetY = -1;
                                                break;
                                            case 4:
                                            case 5:
                                            case 6:
                                            case 7:
                                                self.offsetY = -2;
                                                break;
                                            case 8:
                                                self.offsetY = -1;
                                                break;
                                            case 9:
                                                self.offsetY = 0;
                                                break;
                                            default: break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Outside animations 2 and 6, the sprite's rotation is reset to 0
                                // unless a dash is in progress.
                                if (!isDashing) texturedParent.angle = 0;
                            }

                            position.X += momentum;

                            if (CustomSpeed.HasValue)
                            {
                                position.X = self.X;
                                position.X += CustomSpeed.Value;
                            }

                            // With floatingPrecisionMovement set, fractions carry over between
                            // updates. A cumulative 0.4 plus 0.7 moves 1 pixel and keeps 0.1. The
                            // cast truncates toward zero, so -1.3 moves -1 and keeps -0.3.
                            int moveX;
                            if (floatingPrecisionMovement)
                            {
                                cumulativeX += (position.X - texturedParent.X);
                                moveX = (int)cumulativeX;
                                cumulativeX -= (int)cumulativeX;
                            }
                            else
                            {
                                moveX = ((int)position.X - texturedParent.X);
                            }

                            // The move is skipped while a custom animation runs or the hero is
                            // hurt. When the helper reports a reset, momentum is dropped and
                            // position.X is realigned to the sprite so the blocked distance does
                            // not build up.
                            if (!useCustomAnimation && hurtDelay <= 0)
                            {
                                bool reset = MoveHelper.HorizontalMovement(level, moveX, texturedParent, this);

                                if (reset)
                                {
                                    ResetMomentum();
                                    position.X = self.X;
                                }
                            }

                            // delay is decremented before it is read below. A value of 2 set on
                            // stopping therefore lets the idle branch run on the second update
                            // after the speed reaches 0.
                            if (delay > 0) delay--;

                            // idleDelay restarts from 0 whenever none of the twiddleThumbs
                            // animations is playing, which resets the 240-update idle count.
                            if (!animator.IsAnimationPlaying(twiddleThumbs)) idleDelay = 0;

                            // runAnimsCheck is read once, before the animation changes below, so
                            // they compare against the animation that was playing when this step
                            // began.
                            bool runAnimsCheck = animator.IsAnimationPlaying(runAnimsUpdate);

                            // The floor is resolved after the horizontal move, so the ground flag
                            // read below reflects the new position.
                            level.col.CheckBottom(self, PlayerGravity);

                            #region Collision Effects

                            if (horizontalSpeed != 0)
                            {
                                if (isDashing)
                                {
                                    // A dash stops on the wall it moves toward: index 0 when
                                    // moving right, index 2 when moving left. The hit shakes the
                                    // camera and places dust 24 pixels to that side at 32 above,
                                    // with angle 270 or 90.
                                    if (horizontalSpeed > 0)
                                    {
                                        if (gravity.collision[0])
                                        {
                                            level.cam.SetShakeAmount(4, 0.5f);
                                            CreateLandingDust(parent.X + 24, parent.Y - 32, 270);
                                            AudioManager.PlaySound("HeroDashIntoWall", "sndBoulderLand");
                                            horizontalSpeed = 0;
                                        }
                                    }
                                    else
                                    {
                                        if (gravity.collision[2])
                                        {
                                            level.cam.SetShakeAmount(4, 0.5f);
                                            CreateLandingDust(parent.X - 24, parent.Y - 32, 90);
                                            AudioManager.PlaySound("HeroDashIntoWall", "sndBoulderLand");
                                            horizontalSpeed = 0;
                                        }
                                    }
                                }
                                // Running-animation choices happen only on ground, when not
                                // rising, not carrying and not in a ground spin.
                                if (gravity.collision[3] && gravity.force >= 0 && !isCarrying && !attackingOnGround)
                                {
                                    // A dash that reaches ground while speed lines show in
                                    // animation 32 ends with an impact effect.
                                    if (_speedLinesVisible && animator.CurrentAnimation == 32)
                                    {
                                        AudioManager.PlaySound("HeroDashIntoWall", "sndBoulderLand");
                                        CreateLandingDust(texturedParent.X, texturedParent.Y);
                                        level.cam.SetShakeAmount(4, 0.5f);
                                        isDashing = false;
                                    }

                                    if (hurtDelay <= 0)
                                    {
                                        if (!Walking)
                                        {
                                            if (runAnimsCheck || animator.CurrentAnimation == 67)
                                            {
                                                // A turn is detected from the change since the
                                                // previous update's speed together with facing. When
                                                // it is detected, animation 67 starts with dust, or
                                                // animation 1 when HeroAnimations is off.
                                                if (oldHorizontalSpeed > horizontalSpeed && self.IsFlipped && !pushingThing)
                                                {
                                                    if (GraphicsInfo.HeroAnimations)
                                                    {
                                                        SetAnim(67, true);
                                                        CreateRunDust();
                                                        CheckStartRunEffect();
                                                    }
                                                    else
                                                    {
                                                        SetAnim(1, true);
                                                    }
                                                }

                                                if (oldHorizontalSpeed < horizontalSpeed && !self.IsFlipped && pushingThing)
                                                {
                                                    if (GraphicsInfo.HeroAnimations)
                                                    {
                                                        SetAnim(67, true);
                                                        CreateRunDust();
                                                        CheckStartRunEffect();
                                                    }
                                                    else
                                                    {
                                                        SetAnim(1, true);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // When no running animation plays yet, running
                                                // starts with animation 66. It is not restarted
                                                // while 66 or 67 already play or while animation 80
                                                // or 81 spin.
                                                bool spinning = animator.IsAnimationPlaying(new int[] { 80, 81 });

                                                if (animator.CurrentAnimation != 66 && animator.CurrentAnimation != 67 && !spinning)
                                                {
                                                    if (GraphicsInfo.HeroAnimations)
                                                    {
                                                        SetAnim(66, true);
                                                        CreateRunDust();
                                                        CheckStartRunEffect();
                                                    }
                                                    else
                                                    {
                                                        SetAnim(1, true);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // In walking mode, the mood-based walk animation is
                                            // used instead of the running choices above.
                                            WalkAnimationByMood();
                                        }

                                        // Momentum is dropped each running update on ground.
                                        // Setting delay to 2 holds off the idle branch for two
                                        // updates after the speed reaches 0.
                                        ResetMomentum();
                                        delay = 2;
                                    }
                                }
                                // The animation runs at a custom 0.1 speed only when running
                                // faster than 2 on ground. Otherwise its normal speed is restored
                                // every update.
                                if (Math.Abs(horizontalSpeed) > 2 && gravity.collision[3] && runAnimsCheck)
                                {
                                    animator.setCustomSpeed(0.1f);
                                }
                                else animator.restoreAnimationSpeed();
                            }
                            else if (gravity.collision[3] && !isCarrying &&
                                     delay == 0 && !useCustomAnimation) //Top and Bottom movement
                            {
                                if (hurtDelay <= 0)
                                {
                                    // Animations 2 to 5 are treated as still airborne, so reaching
                                    // ground in one counts as a landing. Landings in the first 15
                                    // level ticks are ignored. Dust and sound also need the sprite
                                    // inside the view, but CheckLandEffect runs regardless.
                                    if (animator.CurrentAnimation >= 2 &&
                                        animator.CurrentAnimation <= 5 && level.ticks > 15) //Landing lands
                                    {
                                        if (self.IsInsideView(level))
                                        {
                                            if (enableFeetDust)
                                            {
                                                CreateFeetDust(parent.collisionRect.Center.X, parent.collisionRect.Bottom, 0);
                                                AudioManager.PlaySound("HeroLand", soundLand);
                                            }
                                        }
                                        CheckLandEffect();
                                    }

                                    // Animations 11 to 16 and 20 to 30 are excluded from idle
                                    // handling, so they are never replaced by an idle animation.
                                    if (animator.CurrentAnimation < 11 || animator.CurrentAnimation > 16) //Idle animations handling

                                    {
                                        if (animator.CurrentAnimation < 20 || animator.CurrentAnimation > 30)
                                        {
                                            if (_speedLinesVisible && animator.CurrentAnimation == 32)
                                            {
                                                level.cam.SetShakeAmount(4, 0.5f);
                                                CreateLandingDust(self.X, self.Y);
                                                CreateFeetDust(parent.collisionRect.Center.X, parent.collisionRect.Bottom, 0);
                                                AudioManager.PlaySound("HeroDashIntoWall", "sndBoulderLand");
                                                isDashing = false;
                                                horizontalSpeed = 0;
                                                texturedParent.angle = 0;
                                            }

                                            // The idle animation is restarted only from animations
                                            // below 34, from 63 to 67, or from 72, and only while
                                            // idleDelay is 0.
                                            if (idleDelay == 0)
                                            {
                                                if (animator.CurrentAnimation < 34 || (animator.CurrentAnimation > 62 && animator.CurrentAnimation < 68) || animator.CurrentAnimation == 72)
                                                {
                                                    PlayIdleAnimation();
                                                }
                                            }

                                            // idleDelay counts up only while animation 0 plays and
                                            // stops at 240. Bumping it to 241 at that point makes
                                            // the timed animation fire once instead of every
                                            // update.
                                            if (animator.CurrentAnimation == 0 && idleDelay < 240) idleDelay++;

                                            if (idleDelay == 240)
                                            {
                                                idleDelay++;
                                                if (!TwiddleThumbs)
                                                {
                                                    SetAnim(8, false);
                                                }
                                                else
                                                {
                                                    // With TwiddleThumbs set, random.Next(2) gives 0 or
                                                    // 1, so animation 8 or 9 is picked with roughly
                                                    // equal odds.
                                                    SetAnim(8 + random.Next(2), false);
                                                }
                                            }

                                            // Animation 9 chains into 10 when it finishes. A
                                            // finished 8 or 10 returns to idle and restarts the
                                            // 240-update count.
                                            if (animator.CurrentAnimation == 9 && animator.AnimationFinished)
                                            {
                                                if (TwiddleThumbs)
                                                {
                                                    SetAnim(10, false);
                                                }
                                            }
                                            else if (animator.AnimationFinished && (animator.CurrentAnimation == 8 || animator.CurrentAnimation == 10))
                                            {
                                                PlayIdleAnimation();
                                                idleDelay = 0;
                                            }
                                        }
                                    }

                                    // A finished animation 23 also returns to idle and restarts
                                    // the count.
                                    if (animator.AnimationFinished && animator.CurrentAnimation == 23)
                                    {
                                        PlayIdleAnimation();
                                        idleDelay = 0;
                                    }
                                }


                                #region Adjust gravity and states on the ground

                                // Both pull values go back to 0.16 while idling on ground, undoing
                                // the heavier pull set by a plummet or jump.
                                gravity.MaxPull = gravity.PullDelay = 0.16f; //Plummet fall restore
                                ResetMomentum(); //Restore Momentum

                                #endregion
                            }

                            #region Death

                            // The death check runs every update that reaches the ground routine,
                            // whether or not the hero has control.
                            CheckHeroDeath(parent);

                            #endregion
                        }

                        #endregion

                        #region Show Pause Menu

                        // attackCooldown and pauseMenuCooldown count down every update that passes
                        // the DelaySeconds gate, even without control.
                        if (attackCooldown > 0) attackCooldown--;

                        if (pauseMenuCooldown > 0) pauseMenuCooldown--;

                        bool btnItemMenu, btnQuitMenu;
                        // CheckOpenedMenus decides which button opens which menu, depending on the
                        // control scheme.
                        CheckOpenedMenus(out btnItemMenu, out btnQuitMenu);

                        // Menus cannot open again within 30 updates of the last one, nor while
                        // exiting. attackCooldown and jumpCooldown are also set so that the button
                        // that closes a menu does not immediately spin or jump.
                        if (pauseMenuCooldown == 0 && !isExiting)
                        {
                            if (btnItemMenu)
                            {
                                OpenGunnerMenu();
                                attackCooldown = 5;
                                jumpCooldown = 10;
                                pauseMenuCooldown = 30;
                            }

                            if (btnQuitMenu)
                            {
                                OpenQuitScreen();
                                attackCooldown = 6;
                                jumpCooldown = 10;
                                pauseMenuCooldown = 30;
                            }

                            // With the sound mixer option on, Left Shift opens the audio screen,
                            // subject to the same cooldown and exit check.
                            if (GameInfo.Options.aaa_SoundMixerEnabled && input.KeyPressed(Keys.LeftShift)) OpenAudioConfigScreen();
                        }

                        #endregion

                        #endregion

                        #endregion

                        PlaySounds();
                        AdjustFlyingMusicVolume();

                        // During a custom animation, the stored position follows the sprite, so
                        // movement code does not pull it back afterwards.
                        if (useCustomAnimation)
                        {
                            position.X = parent.X;
                            position.Y = parent.Y;
                        }

                        // The hat is repositioned after all movement for this update has been
                        // applied.
                        UpdateHat(parent);

                        // Integer division maps positions to 1000-pixel cells. For example, X 2500
                        // and Y 999 give (2, 0). Truncation toward zero makes cell 0 span -999 to
                        // 999. Each cell is added to discoveredCoords only the first time it is
                        // visited.
                        Point point = new Point(self.X / 1000, self.Y / 1000);
                        if (!level.discoveredCoords.Contains(point))
                            level.discoveredCoords.Add(point);

                        //Animation OldSpeeds
                        oldHorizontalSpeed = horizontalSpeed;
                        // These values feed the next update's comparisons, such as the turn-around
                        // checks that compare oldHorizontalSpeed with the new speed.
                        oldFlipped = self.IsFlipped;
                        carriedLastStep = isCarrying;
                    }
                }

                // The throw arc updates whenever the hero is an active TextureSprite, including in
                // dreams and before DelaySeconds have passed.
                UpdateThrowArc();
            }

            #region DEBUG

            // Fast-forward and shader updates run even when the hero is inactive.
            if (GameInfo.Options.FastForwardingAllowed) CheckFastForwardCutscene();
            if (parent.SpriteRenderer.shader != null && parent.SpriteRenderer.shader.Active) parent.SpriteRenderer.shader.UpdateEffect();


            // The debug graphics keys are read only when GameInfo.aaaa_IsNGC is set.
            if (GameInfo.aaaa_IsNGC)
            {

                bool togglePressed = Input.State.KeyPressed(Keys.O);

                if (togglePressed)
                {

                    bool altHeld = Input.State.KeyHeld(Keys.LeftAlt);

                    // Alt+O flips seven graphics flags together, based on whether MovingClouds is
                    // currently on. DayNightCycle is not part of this set. Only the switch to
                    // minimum resets graphicDebugIndex.
                    if (altHeld)
                    {
                        if (GraphicsInfo.MovingClouds)
                        {
                            GraphicsInfo.MovingClouds = false;
                            GraphicsInfo.ScrollingClouds = false;
                            GraphicsInfo.AnimateBackdrops = false;
                            GraphicsInfo.HoverEffects = false;
                            GraphicsInfo.RingsFloat = false;
                            GraphicsInfo.HeroAnimations = false;
                            GraphicsInfo.PrecisePositions = false;

                            graphicDebugIndex = 0;
                            GameInfo.ScreenManager.AddMessage("Graphics MIN");
                        }
                        else
                        {
                            GraphicsInfo.MovingClouds = true;
                            GraphicsInfo.ScrollingClouds = true;
                            GraphicsInfo.AnimateBackdrops = true;
                            GraphicsInfo.HoverEffects = true;
                            GraphicsInfo.RingsFloat = true;
                            GraphicsInfo.HeroAnimations = true;
                            GraphicsInfo.PrecisePositions = true;

                            GameInfo.ScreenManager.AddMessage("Graphics MAX");
                        }
                    }
                    else
                    {
                        // Plain O enables one feature per press, starting from index 0. At index 7
                        // no case matches, the index moves to 8, and every flag is switched off
                        // again.
                        switch (graphicDebugIndex)
                        {
                            case 0:
                                GraphicsInfo.MovingClouds = true;
                                GameInfo.ScreenManager.AddMessage("Cloud Movement ON");
                                break;
                            case 1:
                                GraphicsInfo.ScrollingClouds = true;
                                GameInfo.ScreenManager.AddMessage("Background Scroll ON");
                                break;
                            case 2:
                                GraphicsInfo.HoverEffects = true;
                                GameInfo.ScreenManager.AddMessage("Hover Effects ON");
                                break;
                            case 3:
                                GraphicsInfo.PrecisePositions = true;
                                GameInfo.ScreenManager.AddMessage("Precise Movement ON");
                                break;
                            case 4:
                                GraphicsInfo.HeroAnimations = true;
                                GameInfo.ScreenManager.AddMessage("Hero Animations ON");
                                break;
                            case 5:
                                GraphicsInfo.AnimateBackdrops = true;
                                GameInfo.ScreenManager.AddMessage("Animated Tiles ON");
                                break;
                            case 6:
                                GraphicsInfo.DayNightCycle = true;
                                GameInfo.ScreenManager.AddMessage("Day/Night Cycle ON");
                                break;
                        }

                        // After enabling a feature, the index points one past it. The comma key
                        // below uses that value, so index 1 toggles MovingClouds, which was
                        // enabled at index 0.
                        graphicDebugIndex++;

                        if (graphicDebugIndex > 7)
                        {
                            GraphicsInfo.MovingClouds = false;
                            GraphicsInfo.ScrollingClouds = false;
                            GraphicsInfo.AnimateBackdrops = false;
                            GraphicsInfo.HoverEffects = false;
                            GraphicsInfo.RingsFloat = false;
                            GraphicsInfo.HeroAnimations = false;
                            GraphicsInfo.PrecisePositions = false;
                            GraphicsInfo.DayNightCycle = false;

                            GameInfo.ScreenManager.AddMessage("Graphics MIN");
                            graphicDebugIndex = 0;
                        }

                    }



                }

                bool commaPressed = Input.State.KeyPressed(Keys.OemComma);

                if (commaPressed)
                {
                    // Comma toggles the feature most recently enabled by O. At index 0, after a
                    // reset, no case matches and nothing changes.
                    switch (graphicDebugIndex)
                    {
                        case 1:
                            GraphicsInfo.MovingClouds = !GraphicsInfo.MovingClouds;
                            if (GraphicsInfo.MovingClouds) GameInfo.ScreenManager.AddMessage("Cloud Movement ON");
                            else GameInfo.ScreenManager.AddMessage("Cloud Movement OFF");
                            break;
                        case 2:
                            GraphicsInfo.ScrollingClouds = !GraphicsInfo.ScrollingClouds;
                            if (GraphicsInfo.ScrollingClouds) GameInfo.ScreenManager.AddMessage("Background Scroll ON");
                            else GameInfo.ScreenManager.AddMessage("Background Scroll OFF");
                            break;
                        case 3:
                            GraphicsInfo.HoverEffects = !GraphicsInfo.HoverEffects;
                            if (GraphicsInfo.HoverEffects) GameInfo.ScreenManager.AddMessage("Hover Effects ON");
                            else GameInfo.ScreenManager.AddMessage("Hover Effects OFF");
                            break;
                        case 4:
                            GraphicsInfo.PrecisePositions = !GraphicsInfo.PrecisePositions;
                            if (GraphicsInfo.PrecisePositions) GameInfo.ScreenManager.AddMessage("Precise Movement ON");
                            else GameInfo.ScreenManager.AddMessage("Precise Movement OFF");
                            break;
                        case 5:
                            GraphicsInfo.HeroAnimations = !GraphicsInfo.HeroAnimations;
                            if (GraphicsInfo.HeroAnimations) GameInfo.ScreenManager.AddMessage("Hero Animations ON");
                            else GameInfo.ScreenManager.AddMessage("Hero Animations OFF");
                            break;
                        case 6:
                            GraphicsInfo.AnimateBackdrops = !GraphicsInfo.AnimateBackdrops;
                            if (GraphicsInfo.AnimateBackdrops) GameInfo.ScreenManager.AddMessage("Animated Tiles ON");
                            else GameInfo.ScreenManager.AddMessage("Animated Tiles OFF");
                            break;
                        case 7:
                            GraphicsInfo.DayNightCycle = !GraphicsInfo.DayNightCycle;
                            if (GraphicsInfo.DayNightCycle) GameInfo.ScreenManager.AddMessage("Day/Night Cycle ON");
                            else GameInfo.ScreenManager.AddMessage("Day/Night Cycle OFF"); break;
                    }
                }

            }

            #endregion
        }

        /// <summary>
        /// Positions the hat when the movement is registered, before any Update has run.
        /// </summary>
        public void RegisterMovement(Sprite parent)
        {
            UpdateHat(parent);
        }

        public void DeleteSprite(Sprite parent)
        {
        }

        /// <summary>
        /// On a gamepad, Back opens the item menu and Start opens the quit screen. Under mouse
        /// control the two are swapped. Both results read the input snapshot taken in Update, so
        /// this must be called after input is set.
        /// </summary>
        public void CheckOpenedMenus(out bool btnItemMenu, out bool btnQuitMenu)
        {
            btnItemMenu = input.BackPressed;
            btnQuitMenu = input.StartPressed;

            if (Input.mouseControl)
            {
                btnItemMenu = input.StartPressed;
                btnQuitMenu = input.BackPressed;
            }
        }
    }
}
