/*
 * Handles the hero's interaction and airborne logic. It finds the nearby NPC, sign or carryable
 * object to talk to, examine or grab, showing a mouse or controller button tooltip and acting on
 * the check button. It steers flight, take-off, landing, spin attacks, throwing and dropping, plus
 * the matching animations and cursor. It also spawns wing dust above the ground and starts dodge
 * rolls. The methods share the gravity, animator, input and carrying state of this partial class,
 * and pass pickedUp and currentInputEnabled by reference so later checks in the same update can
 * see that an action was taken.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
namespace Owlboy.GameMovements.PlayerMovements
{
    public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, NPCMovements.IGravityCrushable, ISpriteWatcher
    {
        /// <summary>
        /// Scans npcList for the first usable target overlapping a box in front of the hero. It
        /// either shows its tooltip or, when checkButtonPressed, starts the interaction.
        /// currentInputEnabled is cleared through the reference when a check event is played
        /// directly.
        /// </summary>
        private void CheckTalkToNPC(ref bool currentInputEnabled, bool checkButtonPressed, bool pickedUp)
        {
            // The cooldown is stepped toward 0 on every call, even while nothing is checked. The
            // cooldown of 5 set after an interaction therefore blocks new interactions for several
            // calls.
            interactCooldown = interactCooldown.StepTowards(1, 0);
            // Despite its name, animPlaying is true when neither animation 25 nor 26 (the ones
            // PerformSpinAttack starts and configures) is current. Pressing check during a spin
            // does nothing.
            bool animPlaying = animator.CurrentAnimation != 25 && animator.CurrentAnimation != 26;
            // The collision flag at index 3 must be set and the hero must not be flying. Talking
            // and INPC interactions without IsFlyingInteraction depend on this.
            bool enoughCollision = gravity.collision[3] && !IsFlying;

            // When pickedUp is true, as CheckPickup sets it after grabbing something, the grab
            // wins and no talk target is checked.
            if (interactCooldown <= 0 && !pickedUp)
            {
                if (currentInputEnabled && gameEventHandler.isEmpty() && !level.CutsceneIsPlaying)
                {
                    // The box is twice the hero's width and extends toward the facing side. With
                    // collisionRect X=100 and Width=20 it covers 100 to 140 facing right. When
                    // flipped, it is shifted to 80 to 120.
                    var interactionRect = self.collisionRect.WithWidth(self.collisionRect.Width * 2);
                    if (self.flipped == SpriteEffects.FlipHorizontally)
                    {
                        interactionRect.X -= self.collisionRect.Width;
                    }

                    foreach (Sprite npc in npcList)
                    {
                        npc.X = npc.X; //update bounding box
                        // Invisible sprites are normally skipped, except a TextureSprite whose
                        // texture is "sprite", which is still treated as visible.
                        var visible = npc.Visible;
                        if (visible == false)
                        {
                            if (npc is TextureSprite textureSprite)
                            {
                                if (textureSprite.Texture == "sprite")
                                {
                                    visible = true;
                                }
                            }
                        }
                        if (npc.Active && visible && interactionRect.Intersects(npc.collisionRect))
                        {
                            // NPCs with an INPC animator use its own interaction and tooltips. All
                            // other sprites fall to the eventOnCheck branch below.
                            var maybeNpcAnimator = npc.TryGetAnimator<INPC>();
                            if (maybeNpcAnimator.HasValue)
                            {
                                // While something is carried, INPC NPCs are skipped but the loop
                                // goes on, so signs and talkers can still be checked.
                                if (CarryingSprite != null)
                                {
                                    continue;
                                }

                                var npcAnimator = maybeNpcAnimator.Value;
                                // An INPC that is not interactable, or that needs ground contact
                                // the hero lacks, does not end the loop, so a later NPC can still
                                // be chosen.
                                if (npcAnimator.IsInteractable && (enoughCollision || npcAnimator.IsFlyingInteraction))
                                {
                                    if (checkButtonPressed && animPlaying)
                                    {
                                        // With a talk position the hero is first walked there by
                                        // moveToNpc. Otherwise Interact runs at once and the
                                        // 5-step cooldown starts.
                                        if (moveToNpc.HasTalkPosition(npc))
                                        {
                                            moveToNpc.ActivateWith(npcAnimator, npc);
                                        }
                                        else
                                        {
                                            npcAnimator.Interact();
                                            interactCooldown = 5;
                                        }

                                    }
                                    else
                                    {
                                        // Mouse players see the primary tooltip on the right with
                                        // the right mouse button and the secondary on the left.
                                        // Controller players see the primary on the left with LT
                                        // and the secondary on the right with RT. A secondary
                                        // tooltip of "spin" uses X instead.
                                        if (usingMouse)
                                        {
                                            if (npcAnimator.Tooltip.IsNotNull())
                                            {
                                                guiUpdater.SetTooltipRight(npcAnimator.Tooltip, "mouseRight", "", false, true, false);
                                            }
                                            if (npcAnimator.SecondaryTooltip.IsNotNull())
                                            {
                                                guiUpdater.SetTooltipLeft(npcAnimator.SecondaryTooltip, "mouseLeft", "", false, true, false);
                                            }
                                        }
                                        else
                                        {
                                            if (npcAnimator.Tooltip.IsNotNull())
                                            {
                                                guiUpdater.SetTooltipLeft(npcAnimator.Tooltip, "LT", "", false, true, false);
                                            }
                                            if (npcAnimator.SecondaryTooltip.IsNotNull())
                                            {
                                                if (npcAnimator.SecondaryTooltip == "spin")
                                                {
                                                    guiUpdater.SetTooltipRight(npcAnimator.SecondaryTooltip, "X", "", false, true, false);
                                                }
                                                else
                                                {
                                                    guiUpdater.SetTooltipRight(npcAnimator.SecondaryTooltip, "RT", "", false, true, false);
                                                }
                                            }
                                        }
                                    }
                                    // The first interactable INPC in range ends the scan, whether
                                    // it was only tooltipped or interacted with. At most one such
                                    // NPC is handled per call.
                                    break;
                                }
                            }
                            else
                            {
                                string eventOnCheck = ""; //we call the same function for all the signs we examine
                                // The lookup is only attempted when AlterableStrings holds values.
                                // Otherwise eventOnCheck keeps its initial value.
                                if (npc.AlterableStrings.Values.Count > 0)
                                {
                                    eventOnCheck = npc.AlterableStrings["eventOnCheck"];
                                }

                                if (npc.canTalk)
                                {
                                    // Talking, unlike examining, also needs the ground contact
                                    // held in enoughCollision.
                                    if (eventOnCheck.IsNotNull() && enoughCollision)
                                    {
                                        var pickUpNPC = npc.GetAnimator<PickUpNPC>();
                                        // An active PickUpNPC is left for CheckPickup while
                                        // CanPickUpGunners holds, so its grab prompt is not
                                        // replaced by a talk prompt.
                                        if (pickUpNPC != null && pickUpNPC.active && CanPickUpGunners)
                                        {
                                            continue;
                                        }

                                        if (usingMouse)
                                        {
                                            guiUpdater.SetTooltipRight("talk", "mouseRight", "", false, false, false);
                                        }
                                        else
                                        {
                                            guiUpdater.SetTooltipLeft("talk", "LT", "", false, false, false);
                                        }

                                        // Only an actual button press ends the scan. Showing the
                                        // tooltip alone lets later NPCs in the list still be
                                        // examined.
                                        if (checkButtonPressed)
                                        {
                                            if (moveToNpc.HasTalkPosition(npc))
                                            {
                                                moveToNpc.ActivateWith(npc, eventOnCheck);
                                            }
                                            else
                                            {
                                                // Clearing input through the reference tells the
                                                // caller not to process further input in this
                                                // update.
                                                currentInputEnabled = false;
                                                PlayCheckEvent(npc, eventOnCheck);
                                            }
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Sprites that cannot talk but carry a check event get an
                                    // "examine" prompt. It has no ground contact requirement, so
                                    // signs can be examined while flying.
                                    if (eventOnCheck.IsNotNull())
                                    {
                                        if (usingMouse)
                                        {
                                            guiUpdater.SetTooltipRight("examine", "mouseRight", "", false, false, false);
                                        }
                                        else
                                        {
                                            guiUpdater.SetTooltipLeft("examine", "LT", "", false, false, false);
                                        }
                                        if (checkButtonPressed)
                                        {
                                            if (moveToNpc.HasTalkPosition(npc))
                                            {
                                                moveToNpc.ActivateWith(npc, eventOnCheck);

                                            }
                                            else
                                            {
                                                currentInputEnabled = false;
                                                PlayCheckEvent(npc, eventOnCheck);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the named event in level.availableEvents, marks npc as its caller and hands it
        /// to AddNextEvent. It then starts the same 5-step interaction cooldown that the direct
        /// INPC path uses.
        /// </summary>
        public void PlayCheckEvent(Sprite npc, string eventOnCheck)
        {
            var evt = level.availableEvents[eventOnCheck];
            evt.CallerSprite = npc;
            evt.AddNextEvent(null, null);
            interactCooldown = 5;
        }
        /// <summary>
        /// Looks for something to grab, first NPCs with a PickUpNPC animator and then carry items.
        /// On success it sets isCarrying and pickedUp and puts the hero into flight. It runs only
        /// while nothing is carried and CanFly holds.
        /// </summary>
        private void CheckPickup(ref bool currentInputEnabled, ref bool pickedUp, bool checkButtonPressed)
        {
            if (!isCarrying && CanFly)
            {
                bool somethingPickedUp = false;
                foreach (Sprite npc in npcList)
                {
                    // The NPC's box is lengthened downward by 13 and then inflated by 24
                    // horizontally and 16 vertically. A 20x30 box at (100,200) becomes 20x43 and
                    // then 68x75 at (76,184), so NPCs can be grabbed from some distance.
                    var rect = npc.collisionRect;
                    rect.Height += 13;
                    rect.Inflate(24, 16);
                    if (rect.Intersects(self.collisionRect))
                    {
                        var maybePickupNPC = npc.TryGetAnimator<PickUpNPC>();
                        if (maybePickupNPC.HasValue)
                        {
                            var pickupNPC = maybePickupNPC.Value;
                            // Inactive PickUpNPCs give no prompt and cannot be grabbed.
                            if (pickupNPC.active)
                            {
                                if (usingMouse)
                                {
                                    guiUpdater.SetTooltipRight("grab", "mouseRight", "", false, true, false);
                                }
                                else
                                {
                                    guiUpdater.SetTooltipLeft("grab", "LT", "", false, true, false);
                                }

                                // Grabbing an NPC also needs flightEnabled. The grab itself is
                                // requested by setting performPickup on the NPC's animator.
                                // DropCooldown 5 keeps it from being dropped straight away.
                                if (checkButtonPressed && flightEnabled)
                                {
                                    currentInputEnabled = false;
                                    pickedUp = true;
                                    pickupNPC.performPickup = true;
                                    pickupNPC.DropCooldown = 5;
                                    isCarrying = true;
                                    somethingPickedUp = true;
                                    // Vertical force is zeroed. A grounded hero plays the take-off
                                    // sound and animation 6 before being switched to flying.
                                    gravity.force = 0;
                                    if (!IsFlying)
                                    {
                                        TakeOffSound();
                                        SetAnim(6, true);
                                    }
                                    IsFlying = true;
                                    flappedWings = true;
                                    level.TooltipCheck("grab");
                                    // Only one NPC can be grabbed per call, and a grabbed NPC
                                    // skips the item pass below through somethingPickedUp.
                                    break;
                                }
                            }
                        }
                    }
                }
                if (flightEnabled && !somethingPickedUp)
                {
                    foreach (Sprite pickupItemSprite in pickUpItemsList.Values)
                    {
                        // Item boxes are only lengthened downward by 13 and not inflated, so items
                        // must be nearly touched.
                        var rect = pickupItemSprite.collisionRect;
                        rect.Height += 13;
                        if (rect.Intersects(self.collisionRect))
                        {
                            var maybeIt = pickupItemSprite.TryGetAnimator<ICarryItem>();
                            if (maybeIt.HasValue)
                            {
                                var it = maybeIt.Value;
                                // The carry item decides by itself whether the hero's box is close
                                // enough. Items with a PickUpItem animator must also allow pickup
                                // and have no WebAnchor. Items without one only need CanPickUp.
                                if (it.CanPickUp(self.collisionRect))
                                {
                                    bool boolNoWebAnchor = true;
                                    var maybeItemPick = pickupItemSprite.TryGetAnimator<PickUpItem>();
                                    if (maybeItemPick.HasValue)
                                    {
                                        boolNoWebAnchor = maybeItemPick.Value.CanBePickedUp && maybeItemPick.Value.WebAnchor == null;
                                    }

                                    if (boolNoWebAnchor)
                                    {
                                        if (usingMouse)
                                        {
                                            guiUpdater.SetTooltipRight("grab", "mouseRight", "", false, true, false);
                                        }
                                        else
                                        {
                                            guiUpdater.SetTooltipLeft("grab", "LT", "", false, true, false);
                                        }
                                        if (checkButtonPressed)
                                        {
                                            // PickUp may still refuse. A refusal plays an error
                                            // sound and the loop continues, so another overlapping
                                            // item can be tried in the same call.
                                            bool success = it.PickUp(self);
                                            if (success)
                                            {
                                                currentInputEnabled = false;
                                                // Only this item path sets carryingSprite here and
                                                // switches the hero's sprite to the "flyCarry"
                                                // animation.
                                                carryingSprite = pickupItemSprite;
                                                pickedUp = true;
                                                self.Animator.setAnimation("flyCarry");
                                                isCarrying = true;
                                                break;
                                            }
                                            else
                                            {
                                                AudioManager.PlaySound("PlatformMovementPickupFailed", "sndError");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // This is reached only when no NPC was grabbed in this call, so it lifts off
                    // after an item pickup or when pickedUp was already true on entry. Force -1
                    // matches the first upward flap in ControlHeroInAir, and zeroing PullDelay and
                    // MaxPull keeps gravity from pulling the hero down.
                    if (pickedUp)
                    {
                        gravity.force = -1;
                        gravity.PullDelay = 0;
                        gravity.MaxPull = 0;
                        IsFlying = true;
                        flappedWings = true;
                    }
                }
            }
        }

        /// <summary>
        /// Picks up the given item on the hero's behalf, if PickUpByHero accepts it. On success the
        /// item is drawn one layer above the hero, gets a short throw cooldown, and the hero lifts
        /// off with the same gravity settings CheckPickup uses after an item pickup.
        /// </summary>
        public void PerformPickup(PickUpItem pickupItem)
        {
            bool success = pickupItem.PickUpByHero();
            if (success)
            {
                pickupItem.throwCooldown = 2;
                isCarrying = true;
                pickupItem.self.zOrder = self.zOrder + 1;
                gravity.force = -1;
                gravity.PullDelay = 0;
                gravity.MaxPull = 0;
                IsFlying = true;
                flappedWings = true;
            }
        }

        /// <summary>
        /// Per-update airborne control, covering spin attacks, take-off, up, down and hover
        /// steering, and throwing, dropping or landing on button releases. It also covers the jump
        /// climb window, hover re-flaps, cursor choice and animation selection. Most of it runs
        /// only while the hero is off the ground or carrying. The wing dust and roll checks at the
        /// end run on every call.
        /// </summary>
        private void ControlHeroInAir(bool currentInputEnabled, bool wasFlipped)
        {
            if (!gravity.CheckBottom() || isCarrying)
            {
                // The collision flag at index 1 starts a 10-step flyDelay, which blocks take-off
                // below until it reaches 0.
                if (gravity.collision[1] && flyDelay == 0)
                {
                    flyDelay = 10;
                }

                bool dashingOrStun = StunMove.active || DiveMove.active;
                // With the mouse, the left button starts a spin. While carrying with the mouse it
                // is kept for item use (LTReleased below), so spinning is blocked.
                bool pickUpMouse = usingMouse && isCarrying;

                bool animationIsSpin = Input.mouseControl ? input.LeftMousePressed : input.XPressed;

                if (currentInputEnabled && delayAttack == 0)
                {
                    int[] spinAnims = { 25, 26 };
                    bool doingSpinAnim = animator.IsAnimationPlaying(spinAnims);

                    // Spins need no cooldown, no stun or dive move in progress, no spin animation
                    // already playing, and CanSpinWhileFlying.
                    if (animationIsSpin && !dashingOrStun && attackCooldown <= 0 && !doingSpinAnim && !pickUpMouse && CanSpinWhileFlying)
                    {
                        PerformSpinAttack();
                    }
                    else if (attackingFinished && !attackingOnGround && animator.CurrentAnimation == 26 && !isCarrying)
                    {
                        // This is skipped on an update where the spin button is pressed while not
                        // flying.
                        if (!animationIsSpin || IsFlying)
                        {
                            if (flightEnabled)
                            {
                                // If the hero was flying before the spin, flight resumes.
                                // Otherwise the hero falls with animation 5. The flag is cleared
                                // so the next spin records it afresh.
                                if (wasFlyingBeforeSpin)
                                {
                                    StartFlight();
                                    DetermineFlightAnim();
                                }
                                else
                                {
                                    IsFlying = false;
                                    SetAnim(5, false);
                                }
                                wasFlyingBeforeSpin = false;
                            }
                            else
                            {
                                IsFlying = false;
                                SetAnim(5, false);
                            }
                        }
                    }
                }

                // While either spin animation plays, downward force is capped at 2. A force of 3.4
                // becomes 2, so a spin slows a fall.
                if (animator.CurrentAnimation == 25 || animator.CurrentAnimation == 26)
                {
                    if (gravity.force > 2)
                    {
                        gravity.force = 2;
                    }
                }

                bool canIncreaseForce = false;
                // A button counts only on the update it goes from released, as recorded in
                // lastButtonsP1, to held.
                if (input.Up && Input.lastButtonsP1.up == ButtonState.Released)
                {
                    canIncreaseForce = true;
                }
                if (input.A && Input.lastButtonsP1.A == ButtonState.Released)
                {
                    canIncreaseForce = true;
                }

                // && binds tighter than ||. canFly turns on while flying with force above -3, or
                // while not flying on a fresh Up or A press. It is cleared again when the climb
                // window ends further down.
                if (IsFlying && gravity.force > -3 || (!IsFlying && canIncreaseForce))
                {
                    canFly = true;
                }

                bool jumpButtonPressed = false;
                if (!IsFlying)
                {
                    bool jumpButton = input.APressed;
                    bool jumpButtonUp = input.UpPressed;
                    bool tapToFlyAllowed = !GameInfo.Options.DisableTapToFly;
                    bool inputUp;

                    // With mouse control either A or Up starts flight. On a controller, Up counts
                    // only when tap-to-fly is not disabled in the options.
                    if (Input.mouseControl)
                    {
                        inputUp = jumpButton || jumpButtonUp;
                    }
                    else
                    {
                        inputUp = jumpButton || (tapToFlyAllowed && jumpButtonUp);
                    }

                    bool animationIsSpinning = animator.CurrentAnimation == 26 || animator.CurrentAnimation == 25;
                    // Take-off needs no spin animation, no collision flag at index 1 and no
                    // flyDelay. It also needs canFly, a jumpDelay still below maxFlyingStrength
                    // and flight enabled.
                    if (!animationIsSpinning && currentInputEnabled && inputUp && !gravity.collision[1] && flyDelay == 0 && canFly && jumpDelay < maxFlyingStrength && flightEnabled && !IsFlying)
                    {
                        // jumpButtonPressed stops the A press that started flight from also
                        // counting as a fly-button release later in this update.
                        jumpButtonPressed = true;
                        StartFlight();
                        if (input.APressed)
                        {
                            // aBtnFlightCheck records that A started this flight. It is cleared
                            // whenever this runs while already flying, and a set flag is consumed
                            // at the A-press check below instead of ending flight.
                            aBtnFlightCheck = true;
                        }
                    }
                }
                else
                {
                    aBtnFlightCheck = false;
                }

                if (isDashing)
                {
                    SlowDownDash();
                }

                if (IsFlying)
                {
                    momentum = momentum.EaseTowards(0.1f, 0f);

                    CheckDashAttack();

                    // Steering is ignored while input is disabled, at zero health or during a
                    // dash, so forces from those states are kept.
                    if (currentInputEnabled && level.CurrentPlayerInfo.currentHealth > 0 && !isDashing)
                    {
                        // Up climbs. When IsAirThin holds, A climbs as well.
                        if (input.Up || (IsAirThin && input.A))
                        {
                            // Any downward target is dropped first, so climbing starts from at
                            // most 0 instead of working off a descent.
                            if (targetGravityForce > 0)
                            {
                                targetGravityForce = 0;
                            }
                            float invertSpeedOnSteer = 1;
                            bool boolAnimFlyingUp = animator.CurrentAnimation == 70 || animator.CurrentAnimation == 76;
                            // A new flap starts when the hero is not rising or Up was just
                            // pressed. If a climb animation (70, or 76 while carrying) already
                            // plays, it only restarts from frame 4 on, so flaps are not restarted
                            // every update.
                            if (gravity.force >= 0 || input.UpPressed)
                            {
                                if (boolAnimFlyingUp && animator.CurrentFrame >= 4 || !boolAnimFlyingUp) //if ascending
                                {
                                    targetGravityForce = -1;
                                    gravity.force = -1;
                                    if (flapSounds != null)
                                    {
                                        AudioManager.PlaySound("HeroFlyUp", "sndHeavyFlap01");
                                    }

                                    setOffsetYDuringFlyAnim = false;

                                    // The animation is not replaced during "melee". Without
                                    // GraphicsInfo.HeroAnimations the basic animation 2 is used
                                    // instead.
                                    if (animator.AnimationPlaying != "melee")
                                    {
                                        if (GraphicsInfo.HeroAnimations)
                                        {
                                            if (isCarrying) { SetAnim(76, true); }
                                            else { SetAnim(70, true); }
                                        }
                                        else { SetAnim(2, false); }
                                    }
                                }
                            }
                            // During a climb animation the lift follows its frames: the target
                            // becomes at most -4 on frame 1 and at most -5.5 when frame 2 starts.
                            // Without it, the target grows 0.25 per update toward the limit. With
                            // a limit of 4, a target of -1 reaches -4 after 12 updates.
                            if (boolAnimFlyingUp)
                            {
                                if (animator.CurrentFrame == 1 && targetGravityForce > -4)
                                {
                                    targetGravityForce = -4;
                                }
                                if (animator.ChangedFrameTo(2) && targetGravityForce > -5.5f)
                                {
                                    targetGravityForce = -5.5f;
                                }
                            }
                            else if (targetGravityForce > -(maxFlyingSpeed + bonusFlyingSpeed))
                            {
                                targetGravityForce -= 0.25f;
                            }


                            // A target beyond the limit, for example -5.5 from a flap burst, is
                            // eased back 0.25 per update, so each flap gives a short surge above
                            // top speed.
                            if (targetGravityForce < -(maxFlyingSpeed + bonusFlyingSpeed))
                            {
                                targetGravityForce = targetGravityForce.StepTowards(0.25f, -(maxFlyingSpeed + bonusFlyingSpeed));
                            }

                            // While hurtDelay runs, the hurt knockback force is left untouched.
                            // Otherwise flyRunSpeed is taken off the target, which adds to the
                            // upward speed.
                            if (hurtDelay <= 0)
                            {
                                gravity.force = (targetGravityForce - flyRunSpeed) * invertSpeedOnSteer;
                            }
                        }
                        else if (input.Down)
                        {
                            bool boolAnimFlyingDown = animator.CurrentAnimation == 71 || animator.CurrentAnimation == 77;
                            // Descending mirrors climbing: animation 71 (77 while carrying) starts
                            // when not falling or on a fresh Down press, and only restarts from
                            // its frame 4.
                            if (gravity.force <= 0 || input.DownPressed)
                            {
                                if (boolAnimFlyingDown && animator.CurrentFrame >= 4 || !boolAnimFlyingDown) //if descending
                                {
                                    if (flapSounds != null)
                                    {
                                        AudioManager.PlaySound("HeroFlyDown", "sndHeavyFlap01");
                                    }

                                    setOffsetYDuringFlyAnim = false;

                                    gravity.force = 1;
                                    targetGravityForce = 1;

                                    if (animator.AnimationPlaying != "melee")
                                    {
                                        if (GraphicsInfo.HeroAnimations)
                                        {
                                            if (isCarrying) { SetAnim(77, true); }
                                            else { SetAnim(71, true); }
                                        }
                                        else { SetAnim(2, false); }
                                    }
                                }
                            }
                            // Once the descend animation is past frame 0, the target is at least
                            // 3. Otherwise it grows 0.25 per update toward maxDescendSpeed.
                            if (boolAnimFlyingDown && animator.CurrentFrame >= 1)
                            {
                                if (targetGravityForce < 3)
                                {
                                    targetGravityForce = 3;
                                }
                            }
                            else if (targetGravityForce < maxDescendSpeed)
                            {
                                targetGravityForce += 0.25f;
                            }
                            if (hurtDelay <= 0)
                            {
                                float invertSpeedOnSteer = 1;
                                gravity.force = (targetGravityForce + flyRunSpeed) * invertSpeedOnSteer;
                            }
                            // The force was set from the target before this easing, so an
                            // overshoot beyond maxDescendSpeed takes effect for one more update.
                            if (targetGravityForce > maxDescendSpeed)
                            {
                                targetGravityForce = targetGravityForce.StepTowards(0.25f, maxDescendSpeed);
                            }
                        }
                        else
                        {
                            // With no vertical input, speeds beyond either limit are pulled back
                            // by 0.5 per update. The force then settles toward 0 by 0.25 per
                            // update, except during "meleeLoop", so the hero hovers.
                            if (gravity.force < -(maxFlyingSpeed + bonusFlyingSpeed))
                            {
                                gravity.force = gravity.force.StepTowards(0.5f, maxFlyingSpeed + bonusFlyingSpeed);
                            }
                            if (gravity.force > maxDescendSpeed)
                            {
                                gravity.force = gravity.force.StepTowards(0.5f, maxDescendSpeed);
                            }
                            if (CurrentAnim != "meleeLoop")
                            {
                                gravity.force = gravity.force.StepTowards(0.25f, 0f);
                            }
                            // The target follows the current force, so the next Up or Down press
                            // accelerates from the present speed instead of an old target.
                            targetGravityForce = gravity.force;

                            if (animator.CurrentAnimation == 2 || animator.CurrentAnimation == 6)
                            {
                                // In the base flying animations the flap rate is slowed to 0.06,
                                // unless a sprint is possible: dodge is held, sprint is not
                                // disabled and the hero is not walking.
                                bool dodgePressed = Input.mouseControl ? input.KeyHeld(Keys.Space) : input.DodgeBtn;
                                bool canSprintFlying = dodgePressed && !DisableSprint && !Walking;
                                if (!canSprintFlying) //A base flying animation, slow down
                                {
                                    animator.setAnimationSpeed(animator.CurrentAnimation, 0.06f);
                                }
                            }
                        }

                        if (Input.P2active)
                        {
                            if (carryingSprite != null)
                            {
                                // A second player throws only when the right stick's squared
                                // length is above 0.6, about 0.775 in length. Stick (0.6,0.6)
                                // gives 0.72 and throws. B pressed on that player's buttons drops
                                // instead.
                                bool throwVelocity = (input.RightThumbstick.X * input.RightThumbstick.X + input.RightThumbstick.Y * input.RightThumbstick.Y) > 0.6f;
                                if (throwVelocity && input.RTReleased)
                                {
                                    Throw(true);
                                }
                                if (Input.buttonsP2.B == ButtonState.Pressed && Input.lastButtonsP2.B == ButtonState.Released)
                                {
                                    Drop();
                                }
                            }
                        }
                        else
                        {
                            bool RTReleased;
                            bool LTReleased;
                            // On a controller the variable RTReleased holds the left trigger's
                            // release and LTReleased the right trigger's. With the mouse they hold
                            // the right and left buttons.
                            if (usingMouse)
                            {
                                RTReleased = input.RightMouseReleased;
                                LTReleased = input.LeftMouseReleased;
                            }
                            else
                            {
                                RTReleased = input.LTReleased;
                                LTReleased = input.RTReleased;
                            }
                            bool keyboardThrow = false;
                            if (RTReleased)
                            {
                                if (carryingSprite != null)
                                {
                                    if (Input.P2active)
                                    {
                                        Throw(true);
                                    }
                                    else if (Input.mouseControl)
                                    {
                                        // keyboardThrow marks that this update already threw, so
                                        // the fly-button release below does not also throw or
                                        // drop.
                                        keyboardThrow = true;
                                        Throw(true);
                                    }
                                    else if (input.RightThumbstick.Length() < 0.5f)
                                    {
                                        Drop();
                                    }
                                    else
                                    {
                                        Throw(true);
                                    }
                                }
                                else
                                {
                                    bool okrelease = true;
                                    if (!Input.mouseControl)
                                    {
                                        okrelease = !input.LTReleased;
                                    }
                                    // Without a carried sprite the release ends flight into
                                    // animation 5, unless Down is held.
                                    if (!input.Down && okrelease)
                                    {
                                        IsFlying = false;
                                        SetAnim(5, false);
                                    }
                                }
                            }

                            // The other release uses the carried sprite's special action, but not
                            // while cutsceneActionDelay is still running.
                            if (LTReleased && cutsceneActionDelay <= 0 && carryingSprite != null)
                            {
                                UseItemSpecial();
                            }

                            bool flyButtonReleased = false;
                            if (!Input.mouseControl)
                            {
                                // On a controller a fresh A press ends flight when nothing is
                                // carried, unless it is the take-off press or consumes
                                // aBtnFlightCheck. With the mouse, releasing B does this.
                                if (input.APressed && !jumpButtonPressed)
                                {
                                    if (aBtnFlightCheck)
                                    {
                                        aBtnFlightCheck = false;
                                    }
                                    else if (!isCarrying)
                                    {
                                        flyButtonReleased = true;
                                    }
                                }
                            }
                            else
                            {
                                flyButtonReleased = input.BReleased;
                            }
                            if (!flyButtonReleased && Input.mouseControl)
                            {
                                flyButtonReleased = input.BReleased;
                            }
                            if (flyButtonReleased)
                            {
                                // carriedLastStep lets the release act on what was carried in the
                                // previous update. The mouse throws, a controller drops, and a
                                // second player always drops.
                                if (carriedLastStep)
                                {
                                    if (Input.P2active)
                                    {
                                        Drop();
                                    }
                                    else if (!keyboardThrow)
                                    {
                                        if (usingMouse)
                                        {
                                            Throw(true);
                                        }
                                        else
                                        {
                                            Drop();
                                        }
                                    }
                                }
                                else
                                {
                                    // On a controller, landing is skipped on any update where B is
                                    // pressed or released.
                                    if (Input.mouseControl || (!Input.mouseControl && (!input.BPressed && !input.BReleased)))
                                    {
                                        if (animator.AnimationPlaying != "roll")
                                        {
                                            // Leaving flight while dreaming caps the upward force
                                            // at -0.5. An active flightDelay stops vertical
                                            // motion. PullDelay and MaxPull 0.16 let gravity act
                                            // again.
                                            if (isDreaming && gravity.force < -0.5f)
                                            {
                                                gravity.force = -0.5f;
                                            }
                                            if (flightDelay > 0)
                                            {
                                                gravity.force = 0;
                                            }

                                            IsFlying = false;
                                            gravity.MaxPull = gravity.PullDelay = 0.16f;
                                            SetAnim(5, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Outside flight, MaxPull is kept at 0.16 so gravity always pulls.
                    gravity.MaxPull = 0.16f;
                }

                if (currentInputEnabled)
                {
                    //Jump input
                    bool inputUp;
                    // Unlike the take-off check, held buttons are read here, since this governs
                    // how long a climb may last.
                    bool jumpButton = input.A;
                    bool jumpButtonUp = input.Up;
                    bool tapToFlyAllowed = !GameInfo.Options.DisableTapToFly;

                    if (Input.mouseControl)
                    {
                        inputUp = jumpButton || jumpButtonUp;
                    }
                    else
                    {
                        inputUp = jumpButton || (tapToFlyAllowed && jumpButtonUp);
                    }

                    // && binds before ||. The climb window closes when A and Up are released after
                    // jumpDelay has started and jumpCooldown has run out, or at once when
                    // jumpDelay reaches maxFlyingStrength or the rise is faster than
                    // maxFlyingStrength.
                    bool forceIsUnderMax = jumpDelay >= maxFlyingStrength || gravity.force < -maxFlyingStrength;
                    if (!isJumping && !inputUp && jumpDelay != 0 && jumpCooldown <= 0 || forceIsUnderMax)
                    {
                        gravity.PullDelay = gravity.MaxPull;
                        flyDelay = 16;
                        canFly = false;
                        jumpDelay = 0;
                        // The height where the window closed is kept in hoverYPosition and used by
                        // the hover re-flap below. flyDelay 16 and canFly false block another
                        // take-off for a while.
                        hoverYPosition = self.Y;
                        delayZoom = 0;
                    }

                }
                // The collision flag at index 1 restores the gravity pull delay from MaxPull.
                if (gravity.collision[1])
                {
                    gravity.PullDelay = gravity.MaxPull;
                }

                //Update animations
                if (animator.AnimationFinished && animator.CurrentAnimation == 31)
                {
                    // After animation 31 finishes, descending or flying continues depending on
                    // whether Down is held.
                    if (input.Down)
                    {
                        PlayDescendAnimation();
                    }
                    else
                    {
                        PlayFlyingAnimation();
                    }
                }

                if (currentInputEnabled)
                {
                    // Despite its name, animationSpinning is true unless an airborne spin
                    // animation (25 or 26) is playing.
                    bool animationSpinning = attackingOnGround || (animator.CurrentAnimation != 25 && animator.CurrentAnimation != 26);

                    // A hovering flyer that sinks below hoverYPosition (a larger Y) gets a 20-step
                    // flyDelay and a flap mark, unless a base flying animation already plays.
                    if (IsFlying && animationSpinning && isHovering && self.Y > hoverYPosition && flyDelay == 0 && animator.CurrentAnimation != 2 && animator.CurrentAnimation != 6)
                    {
                        flyDelay = 20;
                        flappedWings = true;
                    }
                    else if (CheckBottomFlight && self.Y - 60 > camera.currentRoom.maxY)
                    {
                        if (!IsFlying)
                        {
                            TakeOffSound();
                        }
                        IsFlying = true;
                        flappedWings = true;
                        gravity.force = -3;
                    }
                }

                // The cursor follows the carried sprite's animators. A PickUpNPC gives the Gunner
                // cursor and ends the check. For player one, a PickUpItem gives Arrow when not
                // throwable and Gunner otherwise.
                if (carryingSprite != null)
                {
                    if (Input.P2active)
                    {
                        // For a second player every animator before the first PickUpNPC sets
                        // Arrow, so Gunner wins only if a PickUpNPC is found.
                        foreach (var animator in carryingSprite.SpriteAnimators)
                        {
                            if (animator is PickUpNPC)
                            {
                                camera.SetCursorAnimation(CrossHairType.Gunner);
                                break;
                            }
                            else
                            {
                                camera.SetCursorAnimation(CrossHairType.Arrow);
                            }
                        }
                    }
                    else
                    {
                        foreach (var animator in carryingSprite.SpriteAnimators)
                        {
                            if (animator is PickUpNPC)
                            {
                                camera.SetCursorAnimation(CrossHairType.Gunner);
                                break;
                            }
                            else if (animator is PickUpItem puItem)
                            {
                                if (!puItem.throwable)
                                {
                                    camera.SetCursorAnimation(CrossHairType.Arrow);
                                }
                                else
                                {
                                    camera.SetCursorAnimation(CrossHairType.Gunner);
                                }
                            }
                        }
                    }
                }
                else if (Input.mouseControl)
                {
                    camera.SetCursorAnimation(CrossHairType.Arrow);
                }

                // Animations 2 and 6 are swapped to match isCarrying, keeping the current frame so
                // the flap cycle does not restart.
                if (animator.CurrentAnimation == 2 && isCarrying)
                {
                    int frame = animator.CurrentFrame;
                    SetAnim(6, false);
                    animator.CurrentFrame = frame;
                }
                else if (animator.CurrentAnimation == 6 && !isCarrying)
                {
                    int frame = animator.CurrentFrame;
                    SetAnim(2, false);
                    animator.CurrentFrame = frame;
                }

                if (level.CurrentPlayerInfo.currentHealth > 0)
                {
                    bool boolAnimRunControlAir = animator.IsAnimationPlaying(runAnimsControlInAir);
                    bool boolAnimFlyTurn = animator.IsAnimationPlaying(flyTurnAnims);
                    // Besides the listed animation sets, animations 44 to 57 count as idle. Below
                    // 11 they are always controllable, 17 to 19 only once hurtDelay is 0, and 50
                    // to 53 only while Mood is Nervous.
                    bool animationIdle = animator.IsAnimationPlaying(idleAnims) || animator.CurrentAnimation >= 44 && animator.CurrentAnimation <= 57;
                    bool animationControllable = animator.CurrentAnimation < 11
                        || (hurtDelay == 0 && animator.CurrentAnimation >= 17 && animator.CurrentAnimation <= 19)
                        || (animator.CurrentAnimation >= 50 && animator.CurrentAnimation <= 53 && Mood == Mood.Nervous);
                    if (animationControllable || boolAnimRunControlAir || animator.IsAnimationPlaying(turnAnims) || boolAnimFlyTurn || animationIdle)
                    {
                        // This branch covers not sinking (force 0 or upward).
                        if (gravity.force <= 0)
                        {
                            if (IsFlying)
                            {
                                bool flyingMode = animator.IsAnimationPlaying(2, 6);
                                // The base flying animation (6 carrying, 2 otherwise) restarts
                                // when it has finished or when another animation that is not a fly
                                // turn plays. Otherwise steering is checked.
                                if ((flyingMode && animator.AnimationFinished) || (!flyingMode && !boolAnimFlyTurn))
                                {
                                    if (isCarrying)
                                    {
                                        SetAnim(6, true);
                                    }
                                    else
                                    {
                                        SetAnim(2, true);
                                    }
                                }
                                else
                                {
                                    CheckSteer();
                                }
                            }
                            else
                            {
                                if (!isCarrying)
                                {
                                    // A non-carrying hero that is not flying shows animation 5
                                    // while falling and only once force is not negative (here
                                    // exactly 0). Otherwise it shows 4, while gravity is active.
                                    if (isFalling)
                                    {
                                        if (animator.CurrentAnimation != 5 && gravity.force >= 0)
                                        {
                                            SetAnim(5, false);
                                        }
                                    }
                                    else
                                    {
                                        if (animator.CurrentAnimation != 4 && gravity.active)
                                        {
                                            SetAnim(4, false);
                                        }
                                    }
                                }
                            }
                        }
                        else if (gravity.active)
                        {
                            if (IsFlying)
                            {
                                CheckSteer();
                                bool boolAnimFlyingUp = animator.IsAnimationPlaying(2, 6);
                                // The single | evaluates both sides. From a base flying animation
                                // or a finished 68, 69, 74 or 75, the sinking animation 3 (7 while
                                // carrying) is set.
                                bool boolAnimFlyingDown = animator.IsAnimationPlaying(68, 69, 74, 75) && animator.AnimationFinished;
                                if (boolAnimFlyingDown | boolAnimFlyingUp)
                                {
                                    int animToApply = 3;
                                    if (isCarrying) { animToApply = 7; }
                                    SetAnim(animToApply, false);
                                }
                            }
                            else
                            {
                                // A non-flying hero sinking under active gravity shows animation
                                // 5, unless input is disabled.
                                if (animator.CurrentAnimation != 5 && !inputDisabled)
                                {
                                    SetAnim(5, false);
                                }
                            }
                        }
                    }
                }
            }

            // This is outside the airborne block, so wing dust is also checked when flying close
            // to the ground.
            if (IsFlying && enableWingDust)
            {
                CheckWingsDust();
            }
            if (!inputDisabled && level.CurrentPlayerInfo.currentHealth > 0)
            {
                CheckRollMove();
            }
        }

        /// <summary>
        /// Starts a spin attack. It records whether the hero was flying so ControlHeroInAir can
        /// restore that state when the spin ends. Carrying blocks the spin, except for a carried
        /// gunner, which is first teleported out (canTeleport with callGunners active) or dropped.
        /// No spin starts during a dash. On the ground attackingOnGround is set from the bottom
        /// collision, which keeps the end-of-spin flight restore from running. Both cases start
        /// animation 25, play the spin sound unless the Spectre Cloak is equipped, and clear
        /// spunEnemies so each spin starts with an empty list.
        /// </summary>
        public void PerformSpinAttack()
        {
            wasFlyingBeforeSpin = IsFlying;
            bool performMelee = true;
            if (isCarrying)
            {
                performMelee = false;
                if (IsCarryingGunner())
                {
                    performMelee = true;

                    if (canTeleport && level.callGunners.active)
                    {
                        TeleportGunnerOut();
                    }
                    else
                    {
                        Drop();
                    }
                }
            }

            if (!isDashing && performMelee)
            {
                if (IsFlying)
                {
                    animator.setAnimLoops(26, -1);
                    SetAnim(25, true);
                    if (!SpectreCloakEquipped)
                    {
                        AudioManager.PlaySound("HeroSpin", soundSpinAttack);
                    }
                    spunEnemies.Clear();
                }
                else
                {
                    attackingOnGround = gravity.BottomCollision;
                    wasFlyingBeforeSpin = IsFlying;
                    SetAnim(25, true);
                    if (!SpectreCloakEquipped)
                    {
                        AudioManager.PlaySound("HeroSpin", soundSpinAttack);
                    }
                    spunEnemies.Clear();
                }
            }

        }

        /// <summary>
        /// Spawns dust on the ground below the hero when a flying animation listed in symmetric or
        /// asymmetric reaches its trigger frame. frames holds the symmetric animations' trigger
        /// frames first, and the asymmetric ones start at index 3. Dust appears only on the update
        /// the frame is entered (LastFrame differs), so once per flap. Only the first matching
        /// animation in each array is checked, and no dust appears if FindGround finds nothing.
        /// Symmetric flaps make feet dust at ground level. Asymmetric ones make run dust 12 above
        /// it at 0.7.
        /// </summary>
        private void CheckWingsDust()
        {
            for (int i = 0; i < symmetric.Length; i++)
            {
                int anim = symmetric[i];
                if (animator.CurrentAnimation == anim)
                {
                    int framePos = i;
                    int currentFrame = frames[framePos];
                    if (animator.CurrentFrame == currentFrame && animator.LastFrame != currentFrame)
                    {
                        var maybeY = FindGround();
                        if (!maybeY.HasValue)
                        {
                            break;
                        }
                        var bottom = maybeY.Value;
                        CreateFeetDust(self.X, bottom, 0);
                    }
                    break;
                }
            }
            for (int i = 0; i < asymmetric.Length; i++)
            {
                int anim = asymmetric[i];
                if (animator.CurrentAnimation == anim)
                {
                    int framePos = i + 3;
                    int currentFrame = frames[framePos];
                    if (animator.CurrentFrame == currentFrame && animator.LastFrame != currentFrame)
                    {
                        var maybeY = FindGround();
                        if (!maybeY.HasValue)
                        {
                            break;
                        }
                        var bottom = maybeY.Value;
                        CreateRunDust(self.X, bottom - 12, 0.7f);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the Y of the first solid tile in the column at the hero's X within 40 pixels
        /// below the hero's Y, or None. A coarse pass samples only Y, Y+16 and Y+32. After a hit it
        /// steps back 16 and scans pixel by pixel. With Y=100 and ground starting at 125, rows 100
        /// and 116 miss and 132 hits. The fine scan from 116 then stops at 125.
        /// </summary>
        private Option<int> FindGround()
        {
            int y = self.Y;
            int attemptToFindY = y + 40;

            bool passedY = false;

            for (; y < attemptToFindY; y += 16)
            {
                if (level.col.HasTile(self.X, y, PlayerGravity))
                {
                    passedY = true;
                    break;
                }
            }
            if (passedY)
            {
                // The fine scan always stops at or before the coarse hit row, since that row had a
                // tile. It may start above the hero's Y when the first sample already hit.
                y -= 16;

                for (; y < attemptToFindY; y++)
                {
                    if (level.col.HasTile(self.X, y, PlayerGravity))
                    {
                        break;
                    }
                }
            }

            if (!passedY)
            {
                return Option<int>.None;
            }

            return y;
        }

        /// <summary>
        /// Sets the steering target directly. ControlHeroInAir then accelerates or eases the force
        /// from this value when Up or Down is held.
        /// </summary>
        public void SetTargetGravityForce(float newTarget)
        {
            targetGravityForce = newTarget;
        }

        /// <summary>
        /// Starts a dodge roll from double taps or the dodge button, once dodgeCooldown has run
        /// out. canRollHere is passed on when the "jumpDown" or "jumpUp" animation plays.
        /// </summary>
        private void CheckRollMove()
        {
            bool canRollHere = animator.AnimationPlaying == "jumpDown" || animator.AnimationPlaying == "jumpUp";
            // The speed factor is updated before the unlock check, so it follows the Spectre Cloak
            // even while rolling is locked.
            if (SpectreCloakEquipped)
            {
                dodgeSpeedFactor = 1.3f;
            }
            else
            {
                dodgeSpeedFactor = 1;
            }
            if (!level.Unlocks.CanDodge || !CanDodge)
            {
                return;
            }
            // rollVol decays by 0.2 per call toward 0, but only while dodging is unlocked.
            rollVol = rollVol.StepTowards(0.2f, 0);
            if (dodgeCooldown <= 0)
            {
                if (GameInfo.Options.DodgeDoubleTap)
                {
                    // Double taps are checked in the order right, left, up, down, each giving a
                    // speed of 8 on one axis, with negative Y for up. The first match wins. Down
                    // is ignored while the collision flag at index 3 is set.
                    if (input.RightDoubleTapped)
                    {
                        PerformRollMove(1 * 8, 0, canRollHere);
                        return;
                    }
                    if (input.LeftDoubleTapped)
                    {
                        PerformRollMove(-1 * 8, 0, canRollHere);
                        return;
                    }
                    if (input.UpDoubleTapped)
                    {
                        PerformRollMove(0, 1 * -8, canRollHere);
                        return;
                    }
                    if (input.DownDoubleTapped && !gravity.collision[3])
                    {
                        PerformRollMove(0, 1 * 8, canRollHere);
                        return;
                    }
                }
                else
                {
                    bool rollPressed = Input.mouseControl ? input.KeyPressed(Keys.Space) : input.DodgeBtnPressed;

                    if (rollPressed)
                    {
                        int speed = 8;
                        int direction = 0;

                        // Directions are in degrees with Y downward: 0 right, 90 down, 180 left,
                        // 270 up. With Right or Left, a held Down overrides Up because it is
                        // checked later. With no direction held the roll goes the way the hero
                        // faces.
                        if (input.Right)
                        {
                            direction = 0;
                            if (input.Up)
                            {
                                direction = 315;
                            }
                            if (input.Down)
                            {
                                direction = 45;
                            }

                        }
                        else if (input.Left)
                        {
                            direction = 180;
                            if (input.Up)
                            {
                                direction = 225;
                            }
                            if (input.Down)
                            {
                                direction = 135;
                            }
                        }
                        else if (input.Up)
                        {
                            direction = 270;
                        }
                        else if (input.Down)
                        {
                            direction = 90;
                        }
                        else if (self.IsFlipped)
                        {
                            direction = 180;
                        }
                        var resultRoll = Geometry.ToVector(speed, Geometry.Rad(direction));

                        // Components under 0.5 are zeroed, so straight rolls have no small
                        // cross-axis drift from the angle conversion.
                        if (resultRoll.X.Abs() < 0.5f)
                        {
                            resultRoll.X = 0;
                        }

                        if (resultRoll.Y.Abs() < 0.5f)
                        {
                            resultRoll.Y = 0;
                        }

                        // A straight vertical roll on the ground, outside the jump animations and
                        // flight, becomes a horizontal roll in the facing direction. Pressing Down
                        // there gives direction 90, X is zeroed, and X then becomes 8 or -8 while
                        // Y keeps the downward part.
                        bool performRollInPlace = resultRoll.X == 0 && !canRollHere && !IsFlying;

                        if (performRollInPlace)
                        {
                            resultRoll.X = self.IsFlipped ? -speed : speed;
                        }

                        PerformRollMove(resultRoll.X, resultRoll.Y, canRollHere);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the cooldown CheckRollMove tests. No roll starts until it reaches 0 or less.
        /// </summary>
        public void SetDodgeCooldown(int d)
        {
            dodgeCooldown = d;
        }
    }
}
