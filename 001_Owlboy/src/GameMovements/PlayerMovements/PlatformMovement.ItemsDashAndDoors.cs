/*
 * Applies inventory items, locks and unlocks hero input, drives the hero's animation chains and
 * dash attack, and runs teleport, crush, web and door handling for the hero's platform controller.
 * UseItem applies a potion or canteen by name, then plays a sound and a pickup effect and updates
 * the inventory. Most timed potions call RemovePowerups first, then set powerUpCooldown and a GUI
 * cooldown icon of the same length. DisableMovement and EnableMovement add and cancel named
 * requests on InputDisabled. CheckDashAttack starts a dash that SlowDownDash later winds down, and
 * CheckAnimationEnd picks the next animation when one finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.SavedGames;
using static Owlboy.ScreenManagement.AudioManager;

namespace Owlboy.GameMovements.PlayerMovements
{
    public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, IGravityCrushable, ISpriteWatcher
    {
        /// <summary>
        /// Looks up itemName in the switch; a name with no case reaches default and changes
        /// nothing, with no sound and no inventory change. With GameInfo.rpgStyle the stat potions
        /// give small lasting gains that stack on the current values. Otherwise they give a timed
        /// powerup; for example YELLOW_ISH sets maxRunningSpeed to 3 and flyForce to 0.6 for a
        /// powerUpCooldown of 1800.
        /// </summary>
        private void UseItem(string itemName)
        {
            // itemUsed marks a potion that loses one unit after use; canteenUsed marks a canteen,
            // which stays in the inventory and is flagged unusable instead.
            var itemUsed = false;
            var canteenUsed = false;
            switch (itemName)
            {
                case "GREEN_ISH":
                    // Stored health and the GUI health display are raised by the same amount in
                    // separate calls, a pattern every healing case below repeats.
                    level.CurrentPlayerInfo.currentHealth += 25;
                    level.guiRender.setHealth(25);
                    itemUsed = true;
                    break;

                case "YELLOW_ISH":
                    if (GameInfo.rpgStyle)
                    {
                        // In rpgStyle the gain is added to the current speed, so three uses raise
                        // maxRunningSpeed by 0.75 in total.
                        level.heroMove.maxRunningSpeed += 0.25f;
                    }
                    else
                    {
                        // Each timed powerup calls RemovePowerups before setting its own fields,
                        // then sets the cooldown, a tint on the hero sprite and the matching icon.
                        level.heroMove.RemovePowerups();
                        level.heroMove.maxRunningSpeed = 3f;
                        level.heroMove.flyForce = 0.6f;
                        level.heroMove.powerUpCooldown = 1800;
                        level.hero.Tint = new Color(1f, 1f, 0.25f, 1f);
                        level.guiRender.SetCooldownIcon("boot", 1800);
                    }
                    itemUsed = true;
                    break;

                case "BLUE_ISH":
                //DDefense up
                    if (GameInfo.rpgStyle)
                    {
                        level.heroMove.currentDefence++;
                    }
                    else
                    {
                        level.heroMove.RemovePowerups();
                        // Outside rpgStyle defence goes up by 3 from its current value, while
                        // AQUAMARINE_ISH below sets it to exactly 3.
                        level.heroMove.currentDefence += 3;
                        level.heroMove.powerUpCooldown = 1800;
                        level.hero.Tint = new Color(0.25f, 0.75f, 1f, 1f);
                        level.guiRender.SetCooldownIcon("shield", 1800);
                    }
                    itemUsed = true;
                    break;

                case "RED_ISH":
                    if (GameInfo.rpgStyle)
                    {
                        level.heroMove.currentAttack++;
                    }
                    else
                    {
                        level.heroMove.RemovePowerups();
                        level.heroMove.currentAttack += 3;
                        level.heroMove.powerUpCooldown = 1800;
                        level.hero.Tint = new Color(1f, 0.75f, 0.5f, 1f);
                        level.guiRender.SetCooldownIcon("sword", 1800);
                    }
                    itemUsed = true;
                    break;

                case "CHARTREUSE_ISH":
                //health recovery
                    level.heroMove.RemovePowerups();
                    level.heroMove.recovery = true;
                    // Turns recovery on with recoveryCooldown starting at 1, alongside the usual
                    // 1800 powerup timer.
                    level.heroMove.recoveryCooldown = 1;
                    level.heroMove.powerUpCooldown = 1800;
                    level.hero.Tint = new Color(0.5f, 1f, 0.5f, 1f);
                    level.guiRender.SetCooldownIcon("hp", 1800);
                    itemUsed = true;
                    break;

                case "AQUAMARINE_ISH":
                //Health and defense
                    if (GameInfo.rpgStyle)
                    {
                        // In rpgStyle this raises both MaxHealth and current health by 5 and
                        // defence by 1; the other branch heals 25 and starts a timed defence
                        // powerup instead.
                        level.CurrentPlayerInfo.MaxHealth += 5;
                        level.CurrentPlayerInfo.currentHealth += 5;
                        level.guiRender.setHealth(5);
                        level.heroMove.currentDefence++;
                    }
                    else
                    {
                        level.CurrentPlayerInfo.currentHealth += 25;
                        level.guiRender.setHealth(25);
                        level.heroMove.RemovePowerups();
                        level.heroMove.currentDefence = 3;
                        level.heroMove.powerUpCooldown = 1800;
                        level.hero.Tint = new Color(0.25f, 0.5f, 1f, 1f);
                        level.guiRender.SetCooldownIcon("shield", 1800);
                    }
                    itemUsed = true;
                    break;

                case "OLIVE_ISH":
                //Vampirism
                level.heroMove.RemovePowerups();
                    // Sets the vampirism flag for the length of the powerup, with no stat change
                    // of its own.
                    level.heroMove.vampirism = true;
                    level.heroMove.powerUpCooldown = 1800;
                    level.hero.Tint = new Color(1f, 1f, 0.5f, 1f);
                    level.guiRender.SetCooldownIcon("hp", 1800);
                    itemUsed = true;
                    break;

                case "DEEPGREEN_ISH":
                //projectile shield
                    level.heroMove.RemovePowerups();
                    // Sets reflectProjectiles for the length of the powerup.
                    level.heroMove.reflectProjectiles = true;
                    level.heroMove.powerUpCooldown = 1800;
                    level.hero.Tint = new Color(0.25f, 1f, 0.75f, 1f);
                    level.guiRender.SetCooldownIcon("shield", 1800);
                    itemUsed = true;
                    break;

                case "ORANGE_ISH":
                //fire rate
                    if (GameInfo.rpgStyle)
                    {
                        // In rpgStyle fire rate rises by 25 for good; outside it, rapidFire runs
                        // on a shorter timer of 600 rather than 1800.
                        level.heroMove.fireRate += 25;
                    }
                    else
                    {
                        level.heroMove.RemovePowerups();
                        level.heroMove.rapidFire = true;
                        level.heroMove.powerUpCooldown = 600;
                        level.hero.Tint = new Color(1f, 0.8f, 0.1f, 1f);
                        level.guiRender.SetCooldownIcon("sword", 600);
                    }
                    itemUsed = true;
                    break;

                case "PURPLE_ISH":
                    // Changes no stat, yet counts as used, so it still plays the use sound, shows
                    // the pickup effect and loses one unit.
                    itemUsed = true;
                    break;

                case "REPLENT_ISH":
                    // The rpgStyle block has no else, so in rpgStyle both it and the lines after
                    // it run: MaxHealth rises by 10 and current health by 10 plus 20, for 30 in
                    // total, and the recovery powerup starts as well.
                    if (GameInfo.rpgStyle)
                    {
                        level.CurrentPlayerInfo.MaxHealth += 10;
                        level.CurrentPlayerInfo.currentHealth += 10;
                        level.guiRender.setHealth(10);
                    }
                    level.CurrentPlayerInfo.currentHealth += 20;
                    level.guiRender.setHealth(20);
                    level.heroMove.RemovePowerups();
                    level.heroMove.recovery = true;
                    level.heroMove.recoveryCooldown = 1;
                    level.heroMove.powerUpCooldown = 1800;
                    level.hero.Tint = new Color(0.5f, 1f, 0.5f, 1f);
                    level.guiRender.SetCooldownIcon("hp", 1800);
                    itemUsed = true;
                    break;

                case "VOID_ISH":
                    //Invincible
                    level.heroMove.RemovePowerups();
                    // Gives the shortest timer in this switch, 300, and the tint is the only one
                    // here with alpha below 1.
                    level.heroMove.powerUpCooldown = 300;
                    level.hero.Tint = new Color(0.2f, 0.2f, 0.2f, 0.8f);
                    level.heroMove.invincible = true;
                    level.guiRender.SetCooldownIcon("shield", 300);
                    itemUsed = true;
                    break;

                case "CANTEEN_1":
                case "CANTEEN_2":
                case "CANTEEN_3":
                    // All three canteen names share one case and heal 60.
                    level.CurrentPlayerInfo.currentHealth += 60;
                    level.guiRender.setHealth(60);
                    canteenUsed = true;
                    break;

                default:
                    break;
            }
            // Runs for every potion case above, after its effect has been applied.
            if (itemUsed)
            {
                AudioManager.PlaySound("HeroUsedItem", "CDEnergy");

                var hero = level.hero;

                // The effect is created 40 pixels left of and 84 above the hero's position, and
                // FollowTarget uses the same offsets to keep it there as the hero moves; it gets
                // the largest int as its zOrder.
                var effect = level.effects.CreateItemPickupEffect(hero.X - 40, hero.Y - 84);
                var follow = new FollowTarget(_spriteHandler, effect, hero, -40, -84)
                {
                    zOrder = int.MaxValue
                };
                // CreateItemPickupEffect can return null, so the follower is attached only when an
                // effect exists.
                if (effect != null)
                {
                    effect.AddAnimator(follow);
                }
                // One unit of the named item is taken away after its effect, sound and pickup
                // visual have been applied.
                level.CurrentPlayerInfo.SubtractItem(itemName, 1);
            }
            if (canteenUsed)
            {
                AudioManager.PlaySound("HeroEmptiedItem", "CDEnergy");

                // Scans CurrentItems for the first entry whose itemName matches and sets its
                // canUse to false, storing the changed entry back at the same index; only that
                // first match is changed.
                for (var i = 0; i < level.CurrentPlayerInfo.CurrentItems.Count; i++)
                {
                    if (itemName == level.CurrentPlayerInfo.CurrentItems[i].itemName)
                    {
                        var item = level.CurrentPlayerInfo.CurrentItems[i];
                        item.canUse = false;
                        level.CurrentPlayerInfo.CurrentItems[i] = item;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Disables movement of the controlled sprite. In particular this will halt
        /// horizontal movement, as well as animations involving horizontal locomotion.
        /// </summary>
        public void DisableMovement(string reason)
        {
            // Horizontal speed stops at once; when flying, gravity.force is cleared too so the
            // hero does not keep moving vertically.
            horizontalSpeed = 0;
            if (IsFlying)
            {
                gravity.force = 0;
            }
            // The reason is kept so that EnableMovement with the same reason can cancel just this
            // request.
            InputDisabled.AddRequest(reason);
            // Ideally we wouldn't have to do this, but we're using the state
            // machine basically as a state machine, which is dumb.
            if (isDashing)
            {
                // A dash in progress is ended and replaced with animation 2 (fly in Anim) so it
                // does not carry on while input is locked.
                isDashing = false;
                SetAnim(2);
            }
            else if (animator.CurrentAnimation == 25 || animator.CurrentAnimation == 26)
            {
                // Animation 25 or 26 is also replaced with the fly animation when movement is
                // disabled.
                SetAnim(2);
            }
        }

        /// <summary>
        /// Allow movement to be dictated by input again.
        /// </summary>
        public void EnableMovement(string reason, bool force = false)
        {
            // force cancels every outstanding request; otherwise only the request with this reason
            // is cancelled.
            if (force)
            {
                InputDisabled.CancelAllRequests();
            }
            else
            {
                InputDisabled.CancelRequest(reason);
            }
            // interactCooldown is set to 10 on every call, forced or not.
            interactCooldown = 10;
        }

        /// <summary>
        /// Gives the camera back to the hero: a set focusPoint regains focus through its own
        /// method, otherwise the camera targets self directly.
        /// </summary>
        public void Focus()
        {
            
            if (focusPoint != null)
            {
                focusPoint.RegainFocus();
            }
            else
            {
                level.cam.setTarget(self);
            }
        }

        #region Animation

        /// <summary>
        /// The hero's animation slots that are picked by number, as AnimationCreator.CreateHeroAnims
        /// defines them: fly 2, descend 3, flyCarry 6, descendCarry 7, hurtFly 18, hurtCarry 19,
        /// fall 28 and the one-frame flying pose 43.
        /// </summary>
        static class Anim
        {
            public const int fly = 2;
            public const int descend = 3;
            public const int fly_carry = 6;
            public const int descend_carry = 7;
            /// <summary>
            /// fall_straight and fall_carry are the hurt-while-flying slots 18 and 19; the plain
            /// fall is 28.
            /// </summary>
            public const int fall_straight = 18;
            public const int fall_carry = 19;
            public const int fall = 28;
            public const int flyIdle = 43;
        }

        public void SetAnim(string name, bool force = false, int frame = 0)
        {
            // Unlike the numeric overload below, this one does not set animator.active here.
            animator.PlayAnimation(name, force, frame);
        }

        public void SetAnim(int animNumb, bool force = false, int frame = 0)
        {
            // Also sets animator.active to true, so a stopped animator resumes when an animation
            // is picked by number.
            animator.setAnimation(animNumb, force, frame);
            animator.active = true;
        }

        /// <summary>
        /// Only while animation 2 or 6 (fly or flyCarry) plays: sets that animation's speed to 0.04
        /// and maps the current frame to a speed factor that rises from 0.4 to a peak of 1.5 on
        /// frames 5 and 6, then eases back to 0.6 by frame 10. For frame 3 it returns 0.8; any
        /// other animation, or a frame above 10, returns the passed-in value unchanged.
        /// </summary>
        private float AdjustFlyingOffset(float flightSpeedFactor)
        {
            if (animator.CurrentAnimation == 2 || animator.CurrentAnimation == 6)
            {
                animator.setAnimationSpeed(animator.CurrentAnimation, 0.04f);
                switch (animator.CurrentFrame)
                {
                    case 0:
                        flightSpeedFactor = 0.4f;
                        break;

                    case 1:
                        flightSpeedFactor = 0.5f;
                        break;

                    case 2:
                        flightSpeedFactor = 0.6f;
                        break;

                    case 3:
                        flightSpeedFactor = 0.8f;
                        break;

                    case 4:
                        flightSpeedFactor = 1f;
                        break;

                    case 5:
                    case 6:
                        flightSpeedFactor = 1.5f;
                        break;

                    case 7:
                        flightSpeedFactor = 1f;
                        break;

                    case 8:
                        flightSpeedFactor = 0.8f;
                        break;

                    case 9:
                        flightSpeedFactor = 0.7f;
                        break;

                    case 10:
                        flightSpeedFactor = 0.6f;
                        break;
                }
            }
            return flightSpeedFactor;
        }

        /// <summary>
        /// Only during animation 1: frames 1, 2, 5 and 6 give 1.2, frames 3 and 7 give 0.5, and
        /// every other frame or animation gives 1.
        /// </summary>
        private float AdjustRunFactor()
        {
            var runFactor = 1f;
            if (animator.CurrentAnimation == 1)
            {
                switch (animator.CurrentFrame)
                {
                    case 1:
                    case 2:
                    case 5:
                    case 6:
                        runFactor = 1.2f;
                        break;

                    case 3:
                    case 7:
                        runFactor = 0.5f;
                        break;
                }
            }
            return runFactor;
        }

        private void CheckDashAttack()
        {
            // A dash is allowed when GameInfo.ishDashEnabled is set and the hero is either not
            // dashing or is dashing below a horizontal speed of 3. A side dash starting at 12
            // therefore blocks a new one until SlowDownDash has brought it under 3. A downward
            // dash has zero horizontal speed, so it never blocks another dash.
            var dashPermitted = GameInfo.ishDashEnabled && (!isDashing || (isDashing && Utility.Abs(horizontalSpeed) < 3f));
            if (input.LTPressed && dashPermitted && !isCarrying && dashingIsEnabled)
            {
                // The three directions are separate ifs, so Down together with Right runs both:
                // the side dash runs last and sets gravity.force back to 0, sets horizontalSpeed
                // to 12 and replaces the animation.
                if (input.Down)
                {
                    // A downward dash drives the hero down through gravity.force 14 with no
                    // horizontal speed.
                    gravity.force = 14f;
                    horizontalSpeed = 0f;
                    isDashing = true;
                    SetAnim(32, true); // dashDown
                    // Particles spray at 90 degrees; with screen y growing downward, that points
                    // below the hero.
                    CreatePixelEffect(this.self.X, this.self.Y - 32, 50,
                        Utility.ToRadians(90), 30, 8);
                    AudioManager.PlaySound("HeroDashDown", "sndDashAttack");
                }
                if (input.Right && dashPermitted)
                {
                    gravity.force = 0f;
                    // A side dash clears gravity.force so the hero moves level at speed 12.
                    horizontalSpeed = 12f;
                    isDashing = true;
                    SetAnim(40, true); // dashSide
                    CreatePixelEffect(this.self.X, this.self.Y - 32, 50,
                        Utility.ToRadians(0), 30, 8);
                    CreateLandingDust(this.self.X, this.self.Y - 32, 270f);
                    camera.SetShakeAmount(4, 0.5f);
                    AudioManager.PlaySound("HeroDashRight", "sndDashAttack");
                }
                if (input.Left && dashPermitted)
                {
                    gravity.force = 0f;
                    horizontalSpeed = -12f;
                    // A left dash flips the sprite; the right dash does not reset the flip here.
                    self.flipped = SpriteEffects.FlipHorizontally;
                    isDashing = true;
                    SetAnim(40, true); // dashSide
                    CreatePixelEffect(this.self.X, this.self.Y - 32, 50,
                        Utility.ToRadians(180), 30, 8);
                    CreateLandingDust(this.self.X, this.self.Y - 32, 270f);
                    camera.SetShakeAmount(4, 0.5f);
                    AudioManager.PlaySound("HeroDashLeft", "sndDashAttack");
                }
            }
        }

        private void CheckAnimationEnd()
        {
            // Runs only once the animation has finished and randomAnimationDelay has fallen to 0
            // or below, so the idle variants wait between steps. Each idle step sets a delay of 60
            // plus Next(90), i.e. 60 to 149.
            if (animator.AnimationFinished && randomAnimationDelay <= 0)
            {
                switch (animator.CurrentAnimation)
                {
                    case 25: // win
                        // After the win animation: with only controls disabled the hero goes to
                        // idle; with input disabled, the hero flies or plays jumpDown if no ground
                        // is found below, and goes to idle otherwise.
                        if (DisableOnlyControls)
                        {
                            PlayIdleAnimation();
                        }
                        if (InputDisabled)
                        {
                            // With no ground below, the break skips the idle call that follows.
                            if (!level.col.CheckBottom(this.self, PlayerGravity, null))
                            {
                                if (CanFly)
                                {
                                    PlayFlyingAnimation();
                                }
                                else
                                {
                                    SetAnim("jumpDown");
                                }
                                break;
                            }
                            PlayIdleAnimation();
                        }
                        break;

                    case 27: //stun
                        PlayIdleAnimation();
                        break;

                    case 37: // jetStart
                        // jetStart moves on to animation 38, forced so it restarts.
                        SetAnim(38, true);
                        break;

                    case 46: //idle1
                        // Idle 1 moves to 47, and 47 and 48 then alternate, each step waiting for
                        // a new random delay.
                        SetAnim(47);
                        randomAnimationDelay = 60 + GameInfo.random.Next(90);
                        break;

                    case 47: //idle1b In
                        SetAnim(48);
                        randomAnimationDelay = 60 + GameInfo.random.Next(90);
                        break;

                    case 48: //idle1b Out
                        SetAnim(47);
                        randomAnimationDelay = 60 + GameInfo.random.Next(90);
                        break;

                    case 50: // idle2
                        // Idle 2 loops through 51 and 52 the same way as idle 1.
                        SetAnim(51);
                        randomAnimationDelay = 60 + GameInfo.random.Next(90);
                        break;

                    case 51: //idle2b In
                        SetAnim(52);
                        randomAnimationDelay = 60 + GameInfo.random.Next(90);
                        break;

                    case 52: //idle2b Out
                        SetAnim(51);
                        randomAnimationDelay = 60 + GameInfo.random.Next(90);
                        break;

                    case 49: //idle2 into idle2b
                    case 53: //idle2b to idle2
                        // Both idle2 transitions end in the one-frame flying pose 43 (flyIdle in
                        // Anim).
                        SetAnim(43, true); //fly
                        break;

                    case 55: // punch
                        // A finished punch leads into the fly punch animation 56.
                        SetAnim(56); // fly punch
                        break;

                    case 57: // Take hit
                        PlayIdleAnimation();
                        break;

                    case 62: // Put item in chest
                        // After the chest animation the hero returns to flyCarry (6) or fly (2)
                        // depending on isCarrying, starting at frame 6 rather than 0.
                        if (isCarrying)
                        {
                            SetAnim(6, false);
                            animator.CurrentFrame = 6;
                        }
                        else
                        {
                            SetAnim(2, false);
                            animator.CurrentFrame = 6;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Called while dashing to wind the dash down, one step per call. A downward dash
        /// (horizontalSpeed 0) moves gravity.force 0.5 toward zero each call: from 14 it takes 28
        /// calls to snap to 0. A side dash loses 0.6 of speed per call: from 12 it drops below 3
        /// after about 15 calls.
        /// </summary>
        private void SlowDownDash()
        {
            if (horizontalSpeed == 0f)
            {
                if (gravity.force > 0)
                {
                    gravity.force -= 0.5f;
                }
                else
                {
                    gravity.force += 0.5f;
                }
                // Once the force is within 0.5 of zero it is cleared and the dash ends.
                if (Math.Abs(gravity.force) < 0.5f)
                {
                    gravity.force = 0f;
                    horizontalSpeed = 0f;
                    isDashing = false;
                    // A flying hero leaves flight into animation 5 at frame 2.
                    if (IsFlying)
                    {
                        IsFlying = false;
                        SetAnim(5);
                        animator.CurrentFrame = 2;
                    }
                }
            }
            else
            {
                if (horizontalSpeed > 0f)
                {
                    horizontalSpeed -= 0.6f;
                }
                if (horizontalSpeed < 0f)
                {
                    horizontalSpeed += 0.6f;
                }
                // isDashing is cleared below 3, but the remaining speed is kept here rather than
                // zeroed.
                if (Math.Abs(horizontalSpeed) < 3f)
                {
                    isDashing = false;
                    if (IsFlying)
                    {
                        // Ending a side dash in flight gives a small downward force of 0.1 and
                        // starts animation 5 at frame 1.
                        gravity.force = 0.1f;
                        IsFlying = false;
                        SetAnim(5, false);
                        animator.CurrentFrame = 1;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Hides the hero and plays the teleport sound, then adds a looping beam at the target
        /// point and a one-shot effect at the hero's centre. It also adds 5 dust puffs and 100
        /// particles. Each particle starts on a 16-pixel ring around the hero's centre, and
        /// TeleportationParticleMovement receives the target point. The hero's own position is not
        /// changed here.
        /// </summary>
        public void UseTeleportation(int targetX, int targetY)
        {
            // Each particle takes one of these three tints at random, the same set
            // CreatePixelEffect uses.
            var pixelColors = new List<Color>
            {
                new Color(125, 48, 26),
                new Color(69, 41, 43),
                new Color(224, 182, 124)
            };
            self.Visible = false;
            AudioManager.PlaySound("HeroUseTeleportation", "sndTeleport2");
                
            //Creating Beam
            var beam = new TextureSprite(_spriteHandler, 135, 135, "Effects\\sprBeamLight_135x135_strip4");
            beam.SpriteRenderer.loadTexture();
            beam.setOriginMiddle();
            beam.spriteID = "beam";
            beam.X = targetX;
            beam.Y = targetY;

            // The beam is registered in the level's NPC list as well as being added to the sprite
            // layer.
            level.AddToNpcList(beam);
            var beamAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            beamAnim.setAnimationDetails(0, 4, -1, 0, 0.03f, -1, "");
            beamAnim.active = true;
            beam.AddAnimator(beamAnim);
            level.spriteLayer.AddSprite(beam);

            //Creating Effect
            var effect = new TextureSprite(_spriteHandler, "teleporteffect", 139, 116);
            effect.setOriginMiddle();
            effect.SpriteRenderer.loadTexture();
            var effectAnim = new TextureSpriteAnimator(_spriteHandler, 1);
            effectAnim.active = true;
            effectAnim.setAnimationDetails(0, 13, 0, 0, 0.06f, -1, "");
            effect.AddAnimator(effectAnim);
            // DestroyAfterAnimation is tied to effectAnim, so the effect sprite is removed once
            // its animation ends.
            var destroyEffect = new DestroyAfterAnimation(_spriteHandler, effectAnim);
            effect.AddAnimator(destroyEffect);
            level.spriteLayer.AddSprite(effect);
            effect.X = self.CenterX;
            effect.Y = self.CenterY;

            for (var i = 0; i < 5; i++)
            {
                level.effects.CreateDustEffect(self.CenterX, self.CenterY, 16,
                    level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
            }
            //Creating Particles
            for (var i = 0; i < 100; i++)
            {
                var part = new TextureSprite(_spriteHandler, 2, 2, "spr_whitePixel_2x2");
                part.SpriteRenderer.loadTexture();
                part.setOriginMiddle();
                part.SetScale(1f + Utility.Random(1f));
                // A random value below the list count is floored to an index into pixelColors.
                var colorIndex = (int)Math.Floor(Utility.Random(pixelColors.Count));
                part.Tint = pixelColors[colorIndex];
                // The same random angle sets both the start point and the direction, so particles
                // fly outward: at angle 0 a particle starts 16 pixels right of centre with HSpeed
                // between 3 and 6 and VSpeed 0.
                var partAngle = Utility.ToRadians(Utility.Randomize(360));
                part.X = (int)(self.CenterX + 16 * Math.Cos(partAngle));
                part.Y = (int)(self.CenterY + 16 * Math.Sin(partAngle));
                level.spriteLayer.AddSprite(part);
                part.zOrder = 200001;
                var partMove = new TeleportationParticleMovement(level, part, new Vector2(targetX, targetY));
                var partSpeed = 3 + Utility.Random(3);
                partMove.HSpeed = partSpeed * (float)Math.Cos(partAngle);
                partMove.VSpeed = partSpeed * (float)Math.Sin(partAngle);
                part.AddAnimator(partMove);
            }
        }

        /// <summary>
        /// Sprays amount particles in a cone of plus or minus angleOffset around angle, starting
        /// offsetCoord pixels from (x, y). Each moves outward at speed 3 to 7 with friction 0.2 on
        /// both axes and fades by 0.025 per step until destroyed. angle is in radians while
        /// angleOffset is in degrees; the downward dash passes 90 degrees and 30, giving directions
        /// from 60 to 120 degrees, 8 pixels out.
        /// </summary>
        private void CreatePixelEffect(int x, int y, int amount, float angle, float angleOffset, int offsetCoord)
        {
            var pixelColors = new List<Color>();
            pixelColors.Add(new Color(125, 48, 26));
            pixelColors.Add(new Color(69, 41, 43));
            pixelColors.Add(new Color(224, 182, 124));
            for (var i = 0; i < amount; i++)
            {
                var sprite = new TextureSprite(_spriteHandler, 2, 2, "spr_whitePixel_2x2");
                sprite.SpriteRenderer.loadTexture();
                sprite.setOriginMiddle();
                sprite.SetScale(1f + Utility.Random(1f));
                var index = (int)Math.Floor(Utility.Random(pixelColors.Count));
                sprite.Tint = pixelColors[index];
                // Adds angleOffset and then subtracts a random value up to twice it, giving an
                // angle within angle plus or minus angleOffset.
                var totalAngle = angle + (Utility.ToRadians(angleOffset) - Utility.Random(Utility.ToRadians(angleOffset) * 2));
                sprite.X = (int)(x + offsetCoord * Math.Cos(totalAngle));
                sprite.Y = (int)(y + offsetCoord * Math.Sin(totalAngle));
                var fade = new FadeOutAndDestroy(level.sprites, 0.025f, sprite);
                sprite.AddAnimator(fade);
                level.spriteLayer.AddSprite(sprite);
                sprite.zOrder = 200001;
                var mover = new ParticleMovement(level, sprite, false, 0f, 0f, 0f, 0.12f);
                var speed = 3 + Utility.Random(4);
                mover.hspeed = speed * (float)Math.Cos(totalAngle);
                mover.vspeed = speed * (float)Math.Sin(totalAngle);
                mover.frictionX = 0.2f;
                mover.frictionY = 0.2f;
                sprite.AddAnimator(mover);
            }
        }

        /// <summary>
        /// Pushes the hero down by how far the crusher's bottom detector overlaps the hero's top
        /// detector. If ground is found beneath the hero after a step, the crush outcome is
        /// applied: a push to the side, crusher-defined damage, or a forced kill.
        /// </summary>
        public void CrushFromAbove(Gravity source)
        {
            var upperBound = Gravity.detectorTop.WithOffset(self.Pos).Top;
            var lowerBound = source.detectorBottom.WithOffset(source.self.Pos).Bottom;
            
            // Positive only when the crusher's bottom is below the hero's top; for a hero top at
            // 100 and a crusher bottom at 110 this is 10.
            var ammountToMove = lowerBound - upperBound;

            while (ammountToMove > 0)
            {
                // Each pass moves by the larger of 16 and what remains; with the 10-pixel overlap
                // the hero moves 16, the remainder becomes -6 and the loop ends.
                var maxMove = Utility.Max(16, ammountToMove);
                ammountToMove -= maxMove;
                self.Y += maxMove;
                if (Gravity.CheckBottom(null))
                {
                    // The crusher's rules come from an IGravityCrusher animator on the source
                    // sprite; with no source sprite the option stays empty and the forced kill
                    // below is used.
                    var crusherOption = source.self != null
                        ? source.self.TryGetAnimator<IGravityCrusher>()
                        : default(Option<IGravityCrusher>);
                    if (crusherOption.HasValue)
                    {
                        var crusher = crusherOption.Value;
                        if (crusher.PushesAway)
                        {
                            // Builds a box from the crusher's obstacle collision boxes, then
                            // extends it down in 16-pixel steps from its bottom until the centre
                            // column meets an obstacle. The hero is shifted horizontally out of
                            // that column and stunned with a push of 4 away from its centre.
                            var enemyCollisionRect = Geometry.BoundingBox(source.self.ObstacleCollisionList).WithOffset(source.self.Pos);
                            var centerX = enemyCollisionRect.Center.X;
                            var pushRect = enemyCollisionRect;
                            var floorY = pushRect.Bottom;
                            while (!level.col.IsObstacle(centerX, floorY))
                            {
                                floorY += 16;
                            }
                            var topBound = pushRect.Y;
                            pushRect.Height = floorY - topBound;
                            level.col.ShiftAwayFromRectangle(pushRect, Shift.Horizontal, self);
                            // A hero exactly at the centre is pushed left, since only X greater
                            // than the centre gives +4.
                            var pushBack = new Vector2(self.X > centerX ? 4 : -4, 0);
                            level.heroMove.StunHeroWithVelocity(pushBack);
                        }
                        else
                        {
                            // A crusher that reports 0 or less damage leaves the hero unhurt.
                            var hurtAmount = crusher.GetCrushDamage(this);
                            if (hurtAmount > 0)
                            {
                                HurtPlayer(
                                    hurtAmount,
                                    true,
                                    true,
                                    true,
                                    30,
                                    source.self,
                                    30,
                                    0,
                                    0,
                                    0,
                                    false,
                                    "sndHit",
                                    false
                                );
                            }
                        }
                    }
                    else
                    {
                        // mustKill with 10000 damage is meant to kill regardless of defence or
                        // invincibility when the crusher gives no damage rule of its own.
                        HurtPlayer(10000, true, false, true, 30, null, 30, 0, 0, 0, dontKill: false, mustKill: true);
                    }
                }
            }
        }

        public void TrapInWeb(int x, int y, int x2, int y2)
        {
            // Traps the hero's sprite in a web spanning the two given points and sets
            // PlayerIsCaughtInWeb on the object returned.
            var grabbed = MovementCreator.TrapSpriteInWeb(self, x, y, x2, y2);
            grabbed.PlayerIsCaughtInWeb = true;
        }

        /// <summary>
        /// Tests whether ground lies within 16 pixels below the door's bottom edge, probing from
        /// the hero's own bottom if that is already lower. For a hero bottom at 180 and a door
        /// bottom at 190 the hero is first moved 10 down. It then checks one pixel further down
        /// each attempt for up to 16 attempts. self.Y is restored before returning, so the hero
        /// does not end up moved.
        /// </summary>
        private bool IsAboveDoorLedge(Rectangle doorRect, Gravity heroGrav)
        {
            var targetY = doorRect.Bottom;
            var boundsBottom  = self.Y + heroGrav.detectorBottom.Bottom;
            var targetBottom = Math.Max(boundsBottom, targetY);
            var movementDistance = targetBottom - boundsBottom;
            var origY = self.Y;
            self.Y += movementDistance;
            var attempts = 0;
            var onDoor = false;
            while (attempts < 16 && !onDoor)
            {
                // The check comes before the one-pixel step, so the first probe is at the moved
                // position itself.
                if (heroGrav.CheckBottom())
                {
                    onDoor = true;
                }
                self.Y++;
                attempts++;
            }
            self.Y = origY;
            return onDoor;
        }

        private void CheckPressedDoor(ref bool currentInputEnabled, bool checkButtonPressed, bool pickedUp)
        {
            // Skipped entirely while the hero is carrying something.
            if (!pickedUp)
            {
                // The area tested is the hero's bottom detector raised by 10 pixels.
                var checkCollisionRect = gravity.detectorBottom.WithOffset(self.Pos).WithOffset(0, -10);
                foreach (var dv in doorListCheck.Values)
                {
                    // A door counts only when its active value is 1, it overlaps the raised
                    // detector and the ledge test finds ground near its bottom.
                    if (dv.AlterableValues["active"] == 1 &&
                        dv.collisionRect.Intersects(checkCollisionRect) && 
                        IsAboveDoorLedge(dv.collisionRect, gravity))
                    {
                        // The enter tooltip names the right mouse button or LT depending on the
                        // input device in use.
                        if (usingMouse)
                        {
                            guiUpdater.SetTooltipRight("enter", "mouseRight");
                        }
                        else
                        {
                            guiUpdater.SetTooltipLeft("enter", "LT");
                        }
                        if (checkButtonPressed)
                        {
                            // Only a door carrying a StandardCheckDoor animator opens; then the
                            // caller's input flag is cleared and the method returns without saving
                            // gunner positions.
                            var door = dv.TryGetAnimator<StandardCheckDoor>();
                            if (door.HasValue)
                            {
                                door.Value.Open();
                                // Disabling input for when the hero enters the door.
                                currentInputEnabled = false;
                                return;
                            }
                        }

                        // Saving gunner positions when the hero enters a door
                        // so that they're not taken from the wrong spot when reloading
                        //
                        // Essentialy, if they currently exist in the same map as
                        // the hero, and they have a position, save it!
                        foreach (var g in level.gunnerList)
                        {
                            // the only time g.X will equal 0 is for bosses
                            if (g.X > 0 && g.Y > 0) 
                            {
                                // Runs on every call while the hero stands at an active door
                                // without entering it. Each gunner with both coordinates above 0
                                // has its position and the current map name written into
                                // gunnerData under its spriteID.
                                var gunnerName = g.spriteID;
                                var gunnerData = level.CurrentPlayerInfo.gunnerData[gunnerName];
                                gunnerData.x = g.X;
                                gunnerData.y = g.Y;
                                gunnerData.mapName = level.fileName;
                                level.CurrentPlayerInfo.gunnerData[gunnerName] = gunnerData;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if the sprite is touching a standard door.
        /// </summary>
        /// <param name="currentInputEnabled">Whether or not the sprite should be controllable, set false if touching.</param>
        public void CheckTouchDoor(ref bool currentInputEnabled)
        {

            // Door contact is ignored while the screen is still in the Created state.
            if (currentScreen.ScreenState != ScreenState.Created)
            {
                foreach (var v in doorListTouch.Values)
                {
                    // Touch doors need only overlap with the hero's collision rect and an active
                    // value of 1, with no button press.
                    if (v.AlterableValues["active"] == 1 && v.collisionRect.Intersects(self.collisionRect))
                    {
                        currentInputEnabled = false;
                        // Adds a "movingThroughDoor" request, which EnableMovement with that
                        // reason, or a forced call, cancels.
                        inputDisabled.AddRequest("movingThroughDoor");
                        // Only a door carrying a StandardTouchDoor animator is opened, but input
                        // is disabled for any active door touched.
                        var idoorTouch = v.TryGetAnimator<StandardTouchDoor>();
                        if (idoorTouch.HasValue)
                        {
                            idoorTouch.Value.Open();
                        }
                    }
                }
            }
        }
    }
}
