/*
 * Implements much of the hero's combat and companion behaviour: carrying and throwing PickUpNPC
 * gunners, choosing and calling gunners, contact damage from enemies, hazards and enemy-thrown
 * items, the spin and dash attack, flash and shader effects, powerup expiry, cutscene fast-forward
 * and camera zoom. The methods share movement state rather than passing values. gravity.force and
 * horizontalSpeed carry the hero's motion, flashingDelay gates all three contact checks and
 * delayAttack gates the enemy and hazard ones. attackAnimationActive and the animator's current
 * index decide whether a contact hurts the hero or the enemy, and spunEnemies records sprites an
 * ordinary spin has already struck. CheckHurtAnimation starts the flashingDelay grace period that
 * UpdateFlashing counts down, and the spectre fade in UpdateFlashing pins that delay so contact
 * damage stays off.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.PlayerMovements
{
    public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, IGravityCrushable, ISpriteWatcher
    {
        /// <summary>
        /// Switches to animation 60 unless the animator is playing the animation named "fall", so a
        /// throw made while falling keeps the falling animation.
        /// </summary>
        private void PlayThrowAnimation()
        {
            if (animator.AnimationPlaying != "fall")
            {
                animator.setAnimation(60);
            }
        }

        /// <summary>
        /// Hands the throw to every PickUpNPC animator on the carried sprite; nothing happens when
        /// nothing is carried. The velocity is divided by 10 with integer division, so 35 becomes 3
        /// and any value from -9 to 9 becomes 0. The angle arrives in degrees and is converted with
        /// Geometry.Rad before the call.
        /// </summary>
        public void ThrowGunner(int velocity, int angle)
        {
            if (carryingSprite != null)
            {
                foreach (SpriteAnimator animator in carryingSprite.SpriteAnimators)
                {
                    PickUpNPC npc = animator as PickUpNPC;
                    if (npc != null)
                    {
                        npc.Throw(velocity / 10, Geometry.Rad(angle));
                    }
                }
            }
        }

        public Gravity PlayerGravity
        {
            get
            {
                return gravity;
            }
        }

        /// <summary>
        /// The stored NegotiatedBool is read elsewhere in this class through an explicit cast to
        /// bool, as in UpdateDream and AdjustCamera.
        /// </summary>
        public NegotiatedBool InputDisabled
        {
            get
            {
                return
                    inputDisabled;
            }
            set
            {
                inputDisabled = value;
            }
        }

        /// <summary>
        /// Upward impulses in this class are written as negative force: Jump sets -5, BounceUp -3
        /// and FlapWings -1, while Push uses 1 for the downward case.
        /// </summary>
        public float VerticalForce()
        {
            return
                gravity.force;
        }

        public int GetMaxHeight()
        {
            return
                gravity.MaxHeight;
        }

        /// <summary>
        /// Applies a fixed -3 impulse and marks the hero as flying with wings flapped. Unlike
        /// FlapWings, it does not check collision[3] first, so it lifts the hero from any contact
        /// state.
        /// </summary>
        public void BounceUp()
        {
            gravity.force =
                -3f;
            IsFlying =
                true;
            flappedWings =
                true;
        }

        /// <summary>
        /// Refused while gravity.collision[3] is set; CheckSpinAttack ends an air spin on that same
        /// flag. The -1 impulse is a third of BounceUp's.
        /// </summary>
        public void FlapWings()
        {
            if (!gravity.collision[3])
            {
                IsFlying = true;
                flappedWings = true;
                gravity.force = -1f;
            }
        }

        /// <summary>
        /// Knocks the hero away from a source point measured against the parent's
        /// collision-rectangle centre. A source below the centre (larger Y) lifts with -2;
        /// otherwise force becomes 1. Horizontally the speed is raised to at least 3 when the
        /// source lies left of centre, or lowered to at most -3 otherwise, so a faster speed
        /// already in that direction is kept: with speed 5 a left source leaves 5, with speed -1 it
        /// becomes 3.
        /// </summary>
        public void Push(Sprite parent, int sourceX, int sourceY)
        {
            if (sourceY > parent.collisionRect.Center.Y)
            {
                gravity.force =
                    -2f;
            }
            else
            {
                gravity.force =
                    1f;
            }

            if (sourceX < parent.collisionRect.Center.X)
            {
                horizontalSpeed =
                    Math.Max(horizontalSpeed, 3f);
                runningDelay =
                    1f;

                delayMovement =
                    3;
            }
            else
            {
                horizontalSpeed =
                    Math.Min(horizontalSpeed, -3f);
                runningDelay =
                    1f;
                delayMovement =
                    3;
            }
        }

        /// <summary>
        /// Raises the flying-music volume by 1 per call while doScale and IsFlying are both true,
        /// and lowers it by 0.1 otherwise, so a fade-out takes ten times as many calls as a
        /// fade-in. The value is clamped between -96 and the current ground-music volume before
        /// being sent: with ground volume 0 and a current value of -0.5 while flying, the raised
        /// value 0.5 is clamped to 0.
        /// </summary>
        public void AdjustFlyingMusicVolume()
        {
            if (doScale &&
                IsFlying)
            {
                musicFlyingVolume++;
            }
            else
            {
                musicFlyingVolume -= 0.1f;
            }

            float groundVolume =
                AudioManager.GetMusicGroundVolume();

            musicFlyingVolume =
                Utility.Clamp(
                    musicFlyingVolume,
                    -96f,
                    groundVolume);
            AudioManager.SetFlyingVolume(musicFlyingVolume, true);
        }

        /// <summary>
        /// Sets only the upward force of -5; unlike Jump(float) it leaves pull delay, flight delay,
        /// hover position and zoom delay untouched.
        /// </summary>
        public void Jump()
        {
            gravity.force =
                -5f;
        }

        /// <summary>
        /// Applies an upward force equal to the argument, so a force of 4 sets gravity.force to -4.
        /// It also fills PullDelay to MaxPull, blocks flying by clearing canFly and setting
        /// flyDelay to 16, and zeroes jumpDelay. The current Y is recorded as hoverYPosition, and
        /// clearing delayZoom lets AdjustCameraZoom take a step on its next call.
        /// </summary>
        public void Jump(float force)
        {
            gravity.force =
                -force;
            gravity.PullDelay =
                gravity.MaxPull;
            flyDelay =
                16;
            canFly =
                false;
            jumpDelay =
                0f;
            hoverYPosition =
                self.Y;
            delayZoom =
                0;
        }

        /// <summary>
        /// CallGunner requires callGunners.active, so clearing it here stops auto-teleport calls
        /// until EnableTeleport sets it again; gunner selection itself still works.
        /// </summary>
        public void DisableTeleport()
        {
            level.callGunners.active =
                false;
        }

        public void EnableTeleport()
        {
            level.callGunners.active =
                true;
        }

        /// <summary>
        /// Plays one of the two big wing-flap sounds under the HeroTakeOffSound key when flapSounds
        /// is set. UpdateDream calls it when the hero leaves the dream and starts flying.
        /// </summary>
        public void TakeOffSound()
        {
            if (flapSounds != null)
            {
                AudioManager.PlayRandomSound(
                    "HeroTakeOffSound",
                    "sndWingFlapBig01",
                    "sndWingFlapBig02");
            }
        }

        /// <summary>
        /// Counts powerUpCooldown down by one per call while it is positive; nothing runs once it
        /// is 0. On the call that brings it to zero, RemovePowerups strips every bonus and no
        /// healing happens. On other calls, with recovery on, recoveryCooldown also counts down,
        /// and each time it reaches zero the player heals 1 and the counter restarts at 60, so
        /// healing repeats every 60 calls. A recoveryCooldown that is already 0 never starts that
        /// cycle.
        /// </summary>
        public void CheckPowerupCooldowns()
        {
            if (powerUpCooldown > 0)
            {
                --powerUpCooldown;
                if (powerUpCooldown <= 0)
                {
                    RemovePowerups();
                }
                else if (recovery &&
                         recoveryCooldown > 0)
                {
                    --recoveryCooldown;
                    if (recoveryCooldown <= 0)
                    {
                        level.CurrentPlayerInfo.HealBy(1);
                        recoveryCooldown = 60;
                    }
                }
            }
        }

        /// <summary>
        /// Restores the base stats: attack and defence 0, running speed 3, flying speed 2.5 and
        /// flyForce 0.5, with both speed bonuses cleared. It turns off recovery, vampirism,
        /// reflectProjectiles, rapidFire and invincible, then resets the tint of level.hero to
        /// white. powerUpCooldown is not touched here.
        /// </summary>
        public void RemovePowerups()
        {
            currentDefence =
                0;
            currentAttack =
                0;
            maxRunningSpeed =
                3f;
            bonusRunningSpeed =
                0f;
            maxFlyingSpeed =
                2.5f;
            bonusFlyingSpeed =
                0f;
            flyForce =
                0.5f;
            recovery =
                false;
            recoveryCooldown =
                0;
            vampirism =
                false;
            reflectProjectiles =
                false;
            rapidFire =
                false;
            invincible =
                false;
            level.hero.Tint =
                Color.White;
            // The item particle effect appears 8 pixels left of X when the sprite is flipped and 8
            // pixels right of X otherwise, at the sprite's vertical centre.
            if (
                self.IsFlipped)
            {
                level.effects.CreateItemParticleEffect(
                    self.X - 8,
                    self.CenterY);
            }
            else
            {
                level.effects.
                    CreateItemParticleEffect(self.X + 8, self.CenterY);
            }
        }

        /// <summary>
        /// True only when a carried sprite exists and at least one of its animators is a PickUpNPC,
        /// the same animators ThrowGunner throws. The isCarrying flag is not consulted.
        /// </summary>
        public bool IsCarryingGunner()
        {
            return
                CarryingSprite !=
                null &&
                CarryingSprite.
                SpriteAnimators.OfType<PickUpNPC>().Any();
        }

        /// <summary>
        /// Writes the same position to the movement's own field and to the sprite, which keeps the
        /// two in step.
        /// </summary>
        public void SetPosition(Vector2 pos)
        {
            position = pos;
            self.SetPosition(pos);
        }

        public bool IsAtX(int x)
        {
            return self.X == x;
        }

        /// <summary>
        /// "Above" means a larger X and "under" a smaller one: a hero at X 100 is above 90 and
        /// under 110, and IsAtX is true only for exactly 100.
        /// </summary>
        public bool IsAboveX(int x)
        {
            return self.X > x;
        }

        public bool IsUnderX(int x)
        {
            return self.X < x;
        }

        /// <summary>
        /// Scans every pickup item that overlaps the hero and reacts only to PickUpItem animators
        /// flagged EnemyThrown with HeroDamage above 0. While flashingDelay is positive or the hero
        /// is invincible, nothing is hurt or reflected. When the current animation is one of the
        /// three spin indices, the item is reflected; otherwise the hero takes the item's damage.
        /// </summary>
        private void CheckHurtThrownItem()
        {
            foreach (Sprite pickup in pickUpItemsList.Values)
            {
                if (pickup.collisionRect.Intersects(
                    self.collisionRect))
                {
                    foreach (SpriteAnimator spriteAnimator in
                        pickup.SpriteAnimators)
                    {
                        if (
                            spriteAnimator is PickUpItem pickUpItem &&
                            (pickUpItem.EnemyThrown &&
                             pickUpItem.HeroDamage > 0))
                        {
                            // Same grace-period test as CheckHurt, except that this one uses <= 0
                            // where CheckHurt requires exactly 0.
                            if (flashingDelay <= 0 &&
                                !invincible)
                            {
                                int current =
                                    animator.CurrentAnimation;
                                // Only 25, 80 and 81 count as spinning here. Animations 26 and 32,
                                // which CheckSpinAttack also drives, are not in this list, so an
                                // enemy-thrown item hurts the hero during them.
                                bool isSpinning =
                                    current ==
                                    25 ||
                                    current ==
                                    80 ||
                                    current ==
                                    81;
                                if (!isSpinning)
                                {
                                    // An empty sound name means the item has no collision sound.
                                    if (pickUpItem.heroCollisionSoundEffect !=
                                        "")
                                    {
                                        AudioManager.PlaySound(
                                            "HeroCollisionEffect",
                                            pickUpItem.
                                            heroCollisionSoundEffect);
                                    }

                                    // Items with HeroDamage over 10 knock the hero out and pass
                                    // their own sprite as the knock-out source; 10 or less gives a
                                    // plain hit with no source. Damage 12 passes knockOut true and
                                    // the item sprite, while damage 8 passes false and null.
                                    // HeroDamage is passed as it stands, with no currentDefence
                                    // subtracted as CheckHurt does.
                                    TextureSprite knockOutSource =
                                        pickUpItem.HeroDamage > 10 ?
                                            pickup as TextureSprite :
                                            null;
                                    bool knockOut =
                                        pickUpItem.HeroDamage > 10;
                                    HurtPlayer(
                                        pickUpItem.HeroDamage,
                                        knockOut,
                                        false,
                                        knockOut,
                                        30,
                                        knockOutSource);
                                    // Only items marked destroyOnImpact are destroyed, and only
                                    // after hurting the hero; a reflected item is not destroyed
                                    // here.
                                    if (pickUpItem.destroyOnImpact)
                                    {
                                        pickUpItem.
                                            CreateDefaultDestroyEffect();
                                        pickup.destroy();
                                    }
                                }
                                else
                                {
                                    // Reflecting stops the hero in both axes before the effects
                                    // play.
                                    pickUpItem.PerformPlayerReflect();
                                    horizontalSpeed =
                                        0f;
                                    gravity.force =
                                        0f;
                                    // Only the 80 and 81 spins go on to PerformSpinAttack when
                                    // reflecting; 25 only reflects.
                                    if (current ==
                                        80 ||
                                        current ==
                                        81)
                                    {
                                        PerformSpinAttack();
                                    }
                                    {
                                        // The gold tint, reflect sprite, camera shake and sound in
                                        // this block run for every reflect, whatever the spin
                                        // animation. tintTimer 7 is set together with the gold
                                        // tint.
                                        tintTimer =
                                            7;
                                        self.Tint =
                                            Color.Gold;
                                        TextureSprite
                                             reflectEffect =
                                                 EffectCreator.
                                                 CreateSpriteAnimationEffect(
                                                    level,
                                                    "Bullets\\sprReflect_36x52_strip4",
                                                    pickUpItem.self.X,
                                                    pickUpItem.self.Y,
                                                    0.06f,
                                                    level.spriteLayer);
                                        reflectEffect.setOriginMiddle();
                                        // The reflect sprite is left unflipped when the hero is
                                        // left of the item and mirrored otherwise.
                                        reflectEffect.flipped =
                                            self.X < pickUpItem.self.X ?
                                                SpriteEffects.None :
                                                SpriteEffects.
                                                FlipHorizontally;
                                        reflectEffect.zOrder =
                                            10000000;
                                        level.cam.SetWildShake(
                                            6,
                                            0.5f,
                                            3);
                                        // The counter is advanced first; the sound name is then
                                        // "sndReflect0" followed by the value of
                                        // GameInfo.currentReflectSound.
                                        GameInfo.CurrentReflectSound =
                                            GameInfo.CurrentReflectSound + 1;
                                        AudioManager.PlaySound(
                                            "HeroReflectPickupItem",
                                            "sndReflect0" +
                                            GameInfo.currentReflectSound);
                                    }
                                }
                            }

                            // Set for every qualifying overlapping item on every call, including
                            // calls in the grace period where no damage or reflect happens.
                            runningDelay =
                                1f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets the player speed up a cutscene by raising the screen frame rate while a button is
        /// held. V on mouse control or RB on a pad gives 200; adding LeftAlt or LB gives 1000;
        /// anything else returns to 60. Holding is ignored unless GameInfo.FastForwardEnabled is
        /// set. Outside cutscenes, or with no input object, only the first check runs.
        /// </summary>
        private void CheckFastForwardCutscene()
        {
            // Runs before the cutscene check, so the rate returns to 60 on any call where
            // AdjustedFps is false. Every write to AdjustedFps in this method stores false.
            if (!GameInfo.AdjustedFps)
            {
                GameInfo.ScreenManager.SetFrameRate(
                    60f);
                GameInfo.AdjustedFps =
                    false;
            }
            if (level.CutsceneIsPlaying &&
                input != null)
            {
                bool fastForward =
                    false;
                bool fastestForward =
                    false;
                // fastestForward is only read while fastForward is held, so LeftAlt or LB alone
                // does nothing.
                if (Input.mouseControl)
                {
                    fastForward =
                        input.KeyHeld(Keys.V);
                    if (fastForward)
                    {
                        fastestForward =
                            input.KeyHeld(Keys.LeftAlt);
                    }
                }
                else
                {
                    fastForward =
                        input.RB;
                    if (fastForward)
                    {
                        fastestForward =
                            input.LB;
                    }
                }
                // Applied after reading input, so with the option off the rate drops to the 60
                // branch even while the buttons are held.
                if (!GameInfo.FastForwardEnabled)
                {
                    fastForward =
                        false;
                }

                if (fastForward)
                {
                    if (fastestForward)
                    {
                        GameInfo.ScreenManager.SetFrameRate(
                            1000f);
                        GameInfo.AdjustedFps =
                            false;
                    }
                    else
                    {
                        GameInfo.ScreenManager.SetFrameRate(
                            200f);
                        GameInfo.AdjustedFps =
                            false;
                    }
                }
                else
                {
                    GameInfo.ScreenManager.SetFrameRate(
                        60f);
                }
            }
        }

        /// <summary>
        /// Chooses a gunner by number key or by stepping with RB and LB, then calls the chosen one.
        /// Nothing happens unless teleport is ready, at least one gunner is unlocked and
        /// teleportCooldown is 0 or below. After a step, the index is passed through ExceedsTo over
        /// 0 to gunnersUnlocked-1 and the drawer icon is updated with false. The call then goes
        /// through CallGunner with the ID looked up from the drawer's name.
        /// </summary>
        private void CheckSwitchGunner()
        {
            int gunnersUnlocked =
                level.NumberOfGunnersUnlocked();

            if (level.IsTeleportReady &&
                gunnersUnlocked >
                0 &&
                teleportCooldown <=
                0)
            {
                int previousIndex =
                    currentGunnerIndex;
                bool switchRequested =
                    false;
                // Key 1 is accepted whenever any gunner is unlocked, because the outer check
                // already requires more than 0. Keys 2, 3 and 4 need more than 1, 2 and 3 unlocked
                // respectively.
                if (input.KeyPressed(Keys.D1))
                {
                    currentGunnerIndex =
                        0;
                    switchRequested =
                        true;
                }
                if (gunnersUnlocked >
                    1)
                {
                    if (input.KeyPressed(Keys.D2))
                    {
                        currentGunnerIndex =
                            1;
                        switchRequested =
                            true;
                    }

                    if (gunnersUnlocked >
                        2 &&
                        input.KeyPressed(Keys.D3))
                    {
                        currentGunnerIndex =
                            2;
                        switchRequested =
                            true;
                    }

                    if (gunnersUnlocked >
                        3 &&
                        input.KeyPressed(Keys.D4))
                    {
                        currentGunnerIndex =
                            3;
                        switchRequested =
                            true;
                    }
                }
                // RB and LB move the index by one. On mouse control they also set teleportCooldown
                // to 5, and it must fall to 0 or below before the outer check passes again.
                if (input.RBPressed)
                {
                    currentGunnerIndex++;
                    switchRequested =
                        true;
                    if (Input.mouseControl)
                    {
                        teleportCooldown =
                            5;
                    }
                }

                if (input.LBPressed)
                {
                    currentGunnerIndex--;
                    switchRequested =
                        true;
                    if (Input.mouseControl)
                    {
                        teleportCooldown =
                            5;
                    }
                }

                // Only a changed index is normalised and shown. Pressing 1 while already at index
                // 0 leaves the icon alone but still requests the call below. With 3 unlocked and
                // index 2, RB makes it 3, which ExceedsTo brings back inside 0 to 2 before the
                // icon update.
                if (currentGunnerIndex !=
                    previousIndex)
                {
                    currentGunnerIndex =
                        Utility.ExceedsTo(
                            currentGunnerIndex,
                            0,
                            gunnersUnlocked -
                            1);
                    level.guiUpdater.SetGunnerIcon(
                        currentGunnerIndex,
                        false);
                }

                // The bounds test keeps the drawer lookups below to indices inside the unlocked
                // range; an index left outside it skips the call.
                if (switchRequested &&
                    currentGunnerIndex >=
                    0 &&
                    currentGunnerIndex <
                    gunnersUnlocked)
                {
                    string activeGunnerName =
                        level.activeGunnerName;
                    string nameFromDrawerIndex =
                        level.guiUpdater.
                        GetNameFromDrawerIndex(currentGunnerIndex);
                    int gunnerNumberID =
                        level.guiUpdater.
                        GetGunnerNumberID(nameFromDrawerIndex);
                    // When not carrying, any selection calls a gunner. When carrying, the call is
                    // skipped if the chosen drawer holds the name already stored in
                    // level.activeGunnerName, so reselecting the current gunner does nothing.
                    if (!isCarrying ||
                        isCarrying &&
                        activeGunnerName !=
                        nameFromDrawerIndex)
                    {
                        // currentGunner, the active icon position and CallGunner all come from the
                        // drawer's name rather than from the drawer index itself.
                        level.currentGunner =
                            gunnerNumberID;
                        int drawerIconPosition =
                            level.guiUpdater.
                            GetDrawerIconPosition(nameFromDrawerIndex);
                        level.guiUpdater.SetGunnerIcon(
                            drawerIconPosition,
                            true);
                        int gunnerID =
                            level.guiUpdater.
                            GetGunnerNumberID(nameFromDrawerIndex);
                        CallGunner(gunnerID);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the selection and the stored gunner name only; unlike CheckSwitchGunner and
        /// CallGunner, it never attempts a teleport.
        /// </summary>
        public void SetGunnerIndex(int index)
        {
            int gunnersUnlocked =
                level.NumberOfGunnersUnlocked();
            // The new index passed in is wrapped and stored. The icon is set from the
            // wrapped value, while currentGunner and the name come from the index argument.
            currentGunnerIndex =
                Utility.ExceedsTo(
                    index,
                    0,
                    gunnersUnlocked -
                    1);
            string nameFromDrawerIndex =
                level.guiUpdater.GetNameFromDrawerIndex(index);
            level.guiUpdater.SetGunnerIcon(currentGunnerIndex, false);
            level.currentGunner =
                index;
            level.activeGunnerName =
                nameFromDrawerIndex;
        }

        /// <summary>
        /// Records the gunner as current and stores its name from the drawer. A teleport is
        /// attempted only when auto-teleport is on, canTeleport is set and callGunners is active,
        /// through the hero's CallGunnerMovement animator. With any of those off, the selection
        /// still changes but no teleport happens, and a missing animator is skipped.
        /// </summary>
        public void CallGunner(int gunnerIndex)
        {
            level.currentGunner =
                gunnerIndex;
            level.activeGunnerName =
                level.guiUpdater.GetGunnerName(gunnerIndex);
            if (GameInfo.autoTeleport &&
                canTeleport &&
                level.callGunners.active)
            {
                CallGunnerMovement animator =
                    self.GetAnimator<CallGunnerMovement>();
                if (animator != null)
                {
                    animator.TryTeleport(
                        self);
                }
            }
        }

        /// <summary>
        /// Applies contact damage from enemies and then from hazards, and is skipped entirely while
        /// invincible. An enemy counts when it is visible and overlaps either the hero or, while
        /// carrying, the carried sprite. Damage is EnemyDamage minus currentDefence with a floor of
        /// 1: damage 5 against defence 2 deals 3, and damage 2 against defence 4 still deals 1.
        /// Enemies with zero damage still get CollisionWithPlayer.
        /// </summary>
        private void CheckHurt()
        {
            if (!invincible)
            {
                for (int i = 0; i < enemyList.Count; i++)
                {
                    Sprite sprite =
                        enemyList[i];
                    bool collideWithGunner =
                        sprite.collisionRect.Intersects(
                            self.collisionRect);
                    if (
                        sprite.Visible &&
                        (collideWithGunner ||
                         (isCarrying &&
                          CarryingSprite !=
                          null &&
                          CarryingSprite.
                          collisionRect.Intersects(
                              sprite.collisionRect))))
                    {
                        for (int j =
                                0;
                            j <
                            sprite.SpriteAnimators.
                            Count;
                            j++)
                        {
                            SpriteAnimator
                            spriteAnimator =
                                sprite.
                                SpriteAnimators[
                                    j];
                            // An enemy animator qualifies when it is neither shrunk nor ignoring
                            // collision, and when it has CollideWithGunner set or itself overlaps
                            // the hero. A carried-sprite overlap therefore only counts for
                            // CollideWithGunner enemies. The hero also needs no grace time left
                            // and no pending delayAttack, and must not be mid-attack unless the
                            // enemy is InvulnerableToPunch.
                            if (
                                spriteAnimator is
                                BaseEnemyMovement baseEnemyMovement &&
                                (!baseEnemyMovement.Shrunk &&
                                 !baseEnemyMovement.IgnoreCollision) &&
                                (baseEnemyMovement.CollideWithGunner ||
                                 (!baseEnemyMovement.CollideWithGunner &&
                                  self.
                                  collisionRect.
                                  Intersects(
                                      sprite.
                                      collisionRect))) &&
                                (flashingDelay == 0 &&
                                 delayAttack == 0 &&
                                 (baseEnemyMovement.
                                  InvulnerableToPunch ||
                                  !attackAnimationActive)))
                            {
                                if (baseEnemyMovement.
                                    EnemyDamage >
                                    0)
                                {
                                    int damage =
                                        baseEnemyMovement.
                                        EnemyDamage -
                                        currentDefence;
                                    if (damage <
                                        1)
                                    {
                                        damage =
                                            1;
                                    }

                                    // Only enemies flagged KnockOutHero pass their sprite as the
                                    // knock-out source; the others pass null.
                                    TextureSprite enemy =
                                        null;
                                    if (baseEnemyMovement.
                                        KnockOutHero)
                                    {
                                        enemy =
                                            sprite as
                                                TextureSprite;
                                    }
                                    HurtPlayer(
                                        damage,
                                        true,
                                        false,
                                        true,
                                        60,
                                        enemy,
                                        30,
                                        baseEnemyMovement.
                                        fireDamage,
                                        baseEnemyMovement.
                                        lightningDamage);
                                    // OnHurtHero runs only when damage was dealt, while
                                    // CollisionWithPlayer below runs for every qualifying contact,
                                    // including zero-damage ones.
                                    baseEnemyMovement.
                                        OnHurtHero();
                                    if (baseEnemyMovement.
                                        heroCollisionSoundEffect !=
                                        "")
                                    {
                                        AudioManager.PlaySound(
                                            "HeroHurtByEnemySound",
                                            baseEnemyMovement.
                                            heroCollisionSoundEffect);
                                    }
                                }

                                baseEnemyMovement.
                                    CollisionWithPlayer(self);
                            }
                        }
                    }
                }
                // Hazards follow different rules from enemies. They must overlap the hero itself,
                // and carried sprites are ignored. Shrunk and CollideWithGunner are not checked,
                // and zero-damage hazards are skipped entirely. Every hazard passes its own sprite
                // as the knock-out source, and neither OnHurtHero nor CollisionWithPlayer is
                // called.
                foreach (Sprite hazard in level.hazardList.Values)
                {
                    if (hazard.Visible &&
                        hazard.collisionRect.Intersects(self.collisionRect))
                    {
                        for (int l = 0;
                            l <
                            hazard.SpriteAnimators.
                            Count;
                            l++)
                        {
                            SpriteAnimator
                            hazardAnimator =
                                hazard.
                                SpriteAnimators[
                                    l];
                            if (
                                hazardAnimator is
                                BaseEnemyMovement hazardMovement &&
                                (!hazardMovement.IgnoreCollision &&
                                 flashingDelay == 0 &&
                                 delayAttack == 0 &&
                                 (hazardMovement.
                                  InvulnerableToPunch ||
                                  !attackAnimationActive) &&
                                 hazardMovement.
                                 EnemyDamage >
                                 0))
                            {
                                int hazardDamage =
                                    hazardMovement.
                                    EnemyDamage -
                                    currentDefence;
                                if (hazardDamage <
                                    1)
                                {
                                    hazardDamage =
                                        1;
                                }

                                HurtPlayer(
                                    hazardDamage,
                                    true,
                                    false,
                                    true,
                                    60,
                                    hazard as
                                        TextureSprite,
                                    30,
                                    hazardMovement
                                    .
                                    fireDamage,
                                    hazardMovement
                                    .
                                    lightningDamage);
                                if (hazardMovement.
                                    heroCollisionSoundEffect !=
                                    "")
                                {
                                    AudioManager.PlaySound(
                                        "HeroHurtByEnemySound",
                                        hazardMovement.
                                        heroCollisionSoundEffect);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a running animation from Mood: Serious and Stern share 72, Blank uses 78 and Sad
        /// uses 79, while any other mood leaves the animation unchanged. Nothing follows the
        /// switch, so return and break end the method alike.
        /// </summary>
        private void RunAnimationByMood()
        {
            switch (
                Mood)
            {
                case Mood.Serious:
                case Mood.Stern:
                    SetAnim(72);
                    return;
                case Mood.Blank:
                    SetAnim(78);
                    return;
                case Mood.Sad:
                    SetAnim(79);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets jumpToAnimation of both 66 and 67 to the given index; every other field of those
        /// two entries is written back as it was fetched.
        /// </summary>
        private void SetRunningAnimation(
            int index)
        {
            AnimationDetails animationDetails =
                animator.GetAnimationDetails(66);
            AnimationDetails otherAnimationDetails =
                animator.GetAnimationDetails(67);
            animationDetails.jumpToAnimation =
                index;
            otherAnimationDetails.jumpToAnimation =
                index;
            animator.SetAnimationDetailsAt(66, animationDetails);
            animator.SetAnimationDetailsAt(67, otherAnimationDetails);
        }

        /// <summary>
        /// Same mood mapping as RunAnimationByMood, for walking: 63 for Serious and Stern, 64 for
        /// Blank, 65 for Sad, and no change for other moods.
        /// </summary>
        private void WalkAnimationByMood()
        {
            switch (
                Mood)
            {
                case Mood.Serious:
                case Mood.Stern:
                    SetAnim(63);
                    return;
                case Mood.Blank:
                    SetAnim(64);
                    return;
                case Mood.Sad:
                    SetAnim(65);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs the post-hit flash, then chooses which shader the hero, arm overlay and hat use.
        /// While flashingDelay counts down and the player still has health, green and gold flashes
        /// recolour the flash shader every fourth count for a short shader step. The spectre flash
        /// keeps the hero visible, and the default flash toggles visibility every third count. When
        /// a non-default flash ends, the type returns to Default, the shader colour to white and
        /// the hero's effect is switched off.
        /// </summary>
        public void UpdateFlashing()
        {
            if (flashingDelay > 0)
            {
                --flashingDelay;
                if (level.CurrentPlayerInfo.currentHealth > 0)
                {
                    switch (flashType)
                    {
                        case FlashType.Green:
                            // The check runs after the decrement: from 120 it fires at 116, 112
                            // and so on, down to 0.
                            if (flashingDelay %
                                4 ==
                                0)
                            {
                                ShaderFlashDelay =
                                    2;
                                flashShader.SetColor(Color.Lime);
                            }
                            break;
                        case FlashType.Gold:
                            if (flashingDelay %
                                4 ==
                                0)
                            {
                                ShaderFlashDelay =
                                    2;
                                flashShader.SetColor(Color.Yellow);
                            }
                            break;
                        case FlashType.Spectre:
                            self.Visible =
                                true;
                            break;
                        default:
                            // The toggles can leave the hero hidden when the count runs out; the
                            // else branch below shows it again on a later call once flashingDelay
                            // is 0 and Alpha is above 0.
                            if (flashingDelay %
                                3 ==
                                0)
                            {
                                self.Visible =
                                    !self.Visible;
                            }
                            break;
                    }
                }
                if (flashingDelay <= 0 &&
                    flashType !=
                    FlashType.Default)
                {
                    flashType =
                        FlashType.Default;
                    flashShader.SetColor(Color.White);
                    self.
                        UseEffect =
                        false;
                    ShaderFlashDelay =
                        0;
                }
            }
            else if (self.Alpha >
                     0f)
            {
                self.Visible = true;
            }

            // This write comes after every other visibility change in this method, so with
            // aaa_ShowOtus off the hero stays hidden.
            if (!GameInfo.aaa_ShowOtus)
            {
                self.Visible =
                    false;
            }
            // Shader priority: an active flash-shader step first, then the fading spectre shader,
            // then an effect shader set through SetEffectShader, and otherwise the hat copies the
            // hero's shader state. A ShaderFlashDelay of 2 is stepped to 1 on the same call, which
            // leaves the effect on, and to 0 on the next call, which turns it off.
            if (ShaderFlashDelay >
                0)
            {
                ShaderFlashDelay =
                    Utility.StepTowards(
                        ShaderFlashDelay,
                        1,
                        0);
                self.Shader =
                    flashShader;
                self.
                    UseEffect =
                    ShaderFlashDelay >
                    0;
            }
            else if (spectreShaderAlpha >
                     0f)
            {
                // While spectreShaderAlpha is above 0, it holds for spectreShaderDelay calls and
                // then drops by 0.05 per call; CheckSpinAttack sets the hold to 30. An alpha of
                // 0.35 reaches 0 seven calls after the hold ends.
                if (spectreShaderDelay >
                    0)
                {
                    spectreShaderDelay--;
                }
                else
                {
                    spectreShaderAlpha =
                        Utility.StepTowards(
                            spectreShaderAlpha,
                            0.05f,
                            0f);
                }
                // Pinning flashingDelay at 10 for the whole fade keeps all three contact checks,
                // which need it at 0 or below, from hurting the hero until the fade ends.
                flashingDelay =
                    10;
                spectreShader.Alpha =
                    spectreShaderAlpha;
                self.Shader =
                    spectreShader;
                sprArmOverlay.Shader =
                    spectreShader;
                hat.sprHat.Shader =
                    spectreShader;
                self.UseEffect =
                    spectreShaderAlpha >
                    0f;
                sprArmOverlay.UseEffect =
                    spectreShaderAlpha >
                    0f;
                hat.sprHat.UseEffect =
                    spectreShaderAlpha >
                    0f;
            }
            else if (effectShader !=
                     null)
            {
                // The effect shader covers the hero and arm overlay; the hat keeps whatever shader
                // it had before.
                self.Shader =
                    effectShader;
                sprArmOverlay.Shader =
                    effectShader;
                self.UseEffect =
                    true;
                sprArmOverlay.UseEffect =
                    true;
            }
            else
            {
                // Only this fallback branch copies the hero's shader state to the hat; the
                // flash-shader branch leaves the hat as it was.
                hat.sprHat.Shader =
                    self.Shader;
                hat.sprHat.UseEffect =
                    self.UseEffect;
            }
        }

        /// <summary>
        /// The hat sprite has its own destroy call, so it is removed first and the base teardown
        /// runs after it.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            hat.sprHat.destroy();
            base.OnDestroy(parent);
        }

        /// <summary>
        /// Stores the shader that UpdateFlashing falls back to. Passing null switches the effect
        /// off on the hero and arm overlay at once, because UpdateFlashing's last branch only
        /// copies state to the hat and never clears those two.
        /// </summary>
        public void SetEffectShader(SpriteShader shader)
        {
            effectShader =
                shader;
            if (
                effectShader ==
                null)
            {
                self.UseEffect =
                    false;
                sprArmOverlay.UseEffect =
                    false;

            }
        }

        /// <summary>
        /// While hurtDelay is positive and animation 28 is not playing, counts hurtDelay down. On
        /// the step that reaches zero, it starts the 120-count flashingDelay that UpdateFlashing
        /// runs. Unless 17, 18, 19, 37 or 38 is already playing, it forces animation 19 while
        /// carrying, 18 while flying and 17 otherwise. Animation 28 pauses the whole countdown.
        /// </summary>
        private void CheckHurtAnimation()
        {
            if (animator.CurrentAnimation !=
                28 &&
                hurtDelay >
                0)
            {
                hurtDelay--;
                if (hurtDelay ==
                    0)
                {
                    flashingDelay =
                        120;
                }
                if (animator.CurrentAnimation !=
                    37 &&
                    animator.CurrentAnimation !=
                    38 &&
                    animator.CurrentAnimation !=
                    17 &&
                    animator.CurrentAnimation !=
                    18 &&
                    animator.CurrentAnimation !=
                    19)
                {
                    if (isCarrying)
                    {
                        SetAnim(
                            19,
                            true);
                    }
                    else if (IsFlying)
                    {
                        SetAnim(
                            18,
                            true);
                    }
                    else
                    {
                        SetAnim(
                            17,
                            true);
                    }
                }
            }
        }

        /// <summary>
        /// Handles leaving the dream state, and only while input is enabled. Pressing Up during
        /// animation 33 switches to 29 and removes the showShades flag. When 29 has finished,
        /// inDream is cleared, gravity is re-enabled, the take-off sound plays, and the hero starts
        /// flying with a force of -2. AddNextEvent is then called on the intro_otus_started_flying
        /// event.
        /// </summary>
        private void UpdateDream()
        {
            Input state =
                Input.State;
            if (!(bool)inputDisabled)
            {
                if (state.Up &&
                    animator.CurrentAnimation ==
                    33)
                {
                    SetAnim(
                        29,
                        true);
                    if (level.CurrentPlayerInfo.
                        gameFlags.
                        ContainsKey("showShades"))
                    {
                        level.CurrentPlayerInfo.
                            gameFlags.
                            Remove("showShades");
                    }
                    if (level.CurrentPlayerInfo.
                        gameFlags.
                        ContainsKey("showShades"))
                    {
                        level.CurrentPlayerInfo.
                            gameFlags.
                            Remove("showShades");
                    }
                }
                // Checked on every call with input enabled, not only right after Up, so the
                // wake-up completes on whichever call finds 29 finished.
                if (animator.CurrentAnimation ==
                    29 &&
                    animator.AnimationFinished)
                {
                    SetAnim(
                        2,
                        true);
                    inDream =
                        false;
                    gravity.
                        active =
                        true;
                    TakeOffSound();
                    IsFlying =
                        true;
                    flappedWings =
                        true;
                    gravity.
                        force =
                        -2f;
                    level.availableEvents["intro_otus_started_flying"].
                        AddNextEvent(null, null);
                }
            }
        }

        /// <summary>
        /// While attackAnimationActive is set, ends or chains the spin when animation 25 finishes
        /// or reaches frame 4 in the air. During the attack it steers the hero, damages overlapping
        /// enemies and shootables, runs the held spin 26, and stops the attack on a collision[3]
        /// contact. With no attack active it only counts delayAttack down. Afterwards, any
        /// animation other than 25 or 26 clears the ground-attack and was-flying flags.
        /// </summary>
        private void CheckSpinAttack()
        {
            // Only read while animation 26 plays, where releasing X ends the held spin.
            bool attackReleased =
                !input.X;
            if (attackAnimationActive)
            {
                if (animator.CurrentAnimation ==
                    25)
                {
                    if (animator.
                            AnimationFinished)
                    {
                        // An air spin that finishes goes straight into flight when flight is
                        // enabled, CanFly holds and flightDelay has run out, and otherwise to
                        // animation 5. A ground spin returns to idle and clears delayAttack, which
                        // CheckHurt needs at 0 before contact damage applies.
                        if (!attackingOnGround)
                        {
                            IsFlying =
                                false;
                            attackingFinished =
                                true;
                            if (flightEnabled &&
                                CanFly &&
                                flightDelay <=
                                0)
                            {
                                StartFlight();
                            }
                            else
                            {
                                SetAnim(
                                    5);
                            }
                        }
                        else
                        {
                            attackingOnGround =
                                false;
                            wasFlyingBeforeSpin =
                                false;
                            PlayIdleAnimation();
                            delayAttack =
                                0;
                        }
                    }
                    else
                    {
                        attackingFinished =
                            false;
                    }
                    // In the air, the change to frame 4 of animation 25 is the branch point.
                    // Holding X while not carrying sets the loop count of 26 to -1 and switches to
                    // it. Otherwise the spin ends, landing into 5 or starting flight according to
                    // flightEnabled, the StartFlightAfterSpin option and LandAfterSpin.
                    if (!gravity.
                            BottomCollision &&
                        animator.
                            ChangedFrameTo(4))
                    {
                        if (input.X &&
                            !isCarrying)
                        {
                            animator.
                                setAnimLoops(
                                    26,
                                    -1);
                            SetAnim(
                                26);
                            attackingFinished =
                                false;
                            IsFlying =
                                false;
                        }
                        else
                        {
                            IsFlying =
                                false;
                            attackingFinished =
                                true;
                            if (!flightEnabled ||
                                !GameInfo.Options.
                                StartFlightAfterSpin ||
                                LandAfterSpin)
                            {
                                SetAnim(
                                    5);
                            }
                            else
                            {
                                StartFlight();
                            }
                        }
                    }
                }
                // Animation 40 keeps attackingFinished false, so steering and hits stay enabled
                // while it plays.
                if (animator.CurrentAnimation ==
                    40)
                {
                    attackingFinished =
                        false;
                }
                // Steering during an unfinished attack works like this. On the ground, pressing
                // against the current direction first zeroes speed; then speed steps by 0.2 toward
                // the running limit. On the ground at 2, pressing Left drops to 0 and then to
                // -0.2; in the air at 2 it goes to 1.8.
                if (!attackingFinished)
                {
                    if (input.Left)
                    {
                        if (gravity.
                                BottomCollision &&
                            horizontalSpeed >
                            0f)
                        {
                            horizontalSpeed =
                                0f;
                        }
                        horizontalSpeed =
                            Utility.
                            StepTowards(
                                horizontalSpeed,
                                0.2f,
                                -maxRunningSpeed);
                    }
                    if (input.Right)
                    {
                        if (gravity.
                                BottomCollision &&
                            horizontalSpeed <
                            0f)
                        {
                            horizontalSpeed =
                                0f;
                        }
                        horizontalSpeed =
                            Utility.
                            StepTowards(
                                horizontalSpeed,
                                0.2f,
                                maxRunningSpeed);
                    }
                }
                if (
                    !attackingFinished &&
                    !SpinAttackIneffective)
                {
                    // Hits are checked from frame 1 onward of any attack animation, and on every
                    // frame of 26, 32 and 40. heroBullet's angle follows the flip, pi when flipped
                    // and 0 otherwise, and heroBullet is what damaged enemies receive.
                    if (animator.
                            CurrentFrame >
                        0 ||
                        animator.
                            CurrentAnimation ==
                        26 ||
                        animator.
                            CurrentAnimation ==
                        32 ||
                        animator.
                            CurrentAnimation ==
                        40)
                    {
                        Rectangle spinAttackRect =
                            SpinAttackRect;
                        heroBullet.Angle =
                            self.
                                IsFlipped ?
                                (float)Rad.Pi :
                                0f;
                        // With the Spectre Cloak, the cyclone effect is created once at
                        // -1000,-1000 and reused afterwards. On each change to frame 1 it attacks
                        // from the hero's position, raises spectreShaderAlpha by 0.35 toward 1 and
                        // sets a 30-call hold. It also switches the flash type to Spectre, and
                        // UpdateFlashing then fades the shader.
                        if (SpectreCloakEquipped &&
                            animator.
                                ChangedFrameTo(
                                    1))
                        {
                            if (spectreAttackMove ==
                                null)
                            {
                                TextureSprite
                                     textureSprite =
                                         TextureSprite.
                                         CreateSprite(
                                            level,
                                            "Characters\\Owlboy\\sprOwlboyCyclone_191x72_strip4",
                                            191,
                                            72,
                                            -1000,
                                            -1000,
                                            self
                                            .
                                            Layer,
                                            true);
                                textureSprite.zOrder =
                                    -10000;
                                spectreAttackMove =
                                    new SpectreAttackMove(
                                        level,
                                        textureSprite);
                                spectreAttackMove.AddTo(textureSprite);
                            }
                            spectreAttackMove.
                                PerformAttack(
                                    self.X,
                                    self.CenterY,
                                    0,
                                    -1f);
                            spectreShaderAlpha =
                                Utility.
                                StepTowards(
                                    spectreShaderAlpha,
                                    0.35f,
                                    1f);
                            spectreShaderDelay =
                                30;
                            flashType =
                                FlashType.
                                Spectre;
                        }
                        // For each visible enemy overlapping SpinAttackRect, an active
                        // BaseEnemyMovement that is not InvulnerableToPunch is damaged. Animation
                        // 32 deals 100 plus currentAttack through bulletDamage on every
                        // overlapping call, and dashing deals 100. An ordinary spin calls
                        // HurtEnemy once per sprite, falls back to a zero-damage bulletDamage when
                        // it returns false, and records the sprite in spunEnemies so it is not
                        // struck again.
                        for (int i = 0;
                            i <
                            enemyList.Count;
                            i++)
                        {
                            Sprite sprite =
                                enemyList[
                                    i];
                            if (
                                sprite.Visible &&
                                sprite.
                                    collisionRect.Intersects(
                                        spinAttackRect))
                            {
                                for (int j =
                                        0;
                                    j <
                                    sprite.
                                    SpriteAnimators.
                                    Count;
                                    j++)
                                {
                                    SpriteAnimator
                                    spriteAnimator =
                                        sprite.
                                        SpriteAnimators[
                                            j];
                                    if (
                                        spriteAnimator is
                                        BaseEnemyMovement baseEnemyMovement &&
                                        baseEnemyMovement.
                                            active &&
                                        !baseEnemyMovement.
                                            InvulnerableToPunch)
                                    {
                                        if (animator.
                                                CurrentAnimation ==
                                            32)
                                        {
                                            baseEnemyMovement.
                                                bulletDamage(
                                                    heroBullet,
                                                    sprite,
                                                    100 +
                                                    currentAttack);
                                        }
                                        else if (isDashing)
                                        {
                                            baseEnemyMovement.
                                                bulletDamage(
                                                    heroBullet,
                                                    sprite,
                                                    100);
                                        }
                                        else if (!spunEnemies.
                                                 Contains(
                                                     sprite))
                                        {
                                            bool
                                                hurtEnemy =
                                                    baseEnemyMovement.
                                                    HurtEnemy(
                                                        0,
                                                        "heroSpin",
                                                        this);
                                            if (!hurtEnemy)
                                            {
                                                baseEnemyMovement.
                                                    bulletDamage(
                                                        heroBullet,
                                                        sprite,
                                                        0);
                                            }
                                            spunEnemies.
                                                Add(
                                                    sprite);
                                        }
                                        // Vampirism heals 5 on every qualifying contact in this
                                        // loop, including contacts with sprites already in
                                        // spunEnemies and with the 32 and dash damage paths.
                                        if (vampirism)
                                        {
                                            level.CurrentPlayerInfo.
                                                HealBy(
                                                    5);
                                        }
                                        // The hit sound is skipped while sndHit is still playing,
                                        // so several enemies hit together produce one sound.
                                        if (!AudioManager.isSoundPlaying(
                                            "sndHit"))
                                        {
                                            AudioManager.PlaySound(
                                                "HeroSpunOnEnemy",
                                                "sndHit");
                                        }
                                        // Outside cutscenes, an enemy with knockBackAmount above 0
                                        // and collision enabled pushes the hero back. The angle
                                        // from the hero's centre to the enemy's centre is turned
                                        // by 180 degrees, and knockBackAmount is moved along it
                                        // from the origin. The resulting vector replaces both
                                        // horizontalSpeed and gravity.force, so an enemy straight
                                        // to one side sends the hero the other way at that speed.
                                        if (
                                            !baseEnemyMovement.
                                                IgnoreCollision &&
                                            baseEnemyMovement.
                                                knockBackAmount >
                                            0f &&
                                            !level.
                                                CutsceneIsPlaying)
                                        {
                                            TextureSprite targetSprite =
                                                sprite as
                                                    TextureSprite;
                                            float
                                                knockBackAngle =
                                                    Geometry.
                                                    PointDirection(
                                                        
                                                        self.CenterX,
                                                        
                                                        self.CenterY,
                                                        
                                                        targetSprite.
                                                        CenterX,
                                                        
                                                        targetSprite.
                                                        CenterY);
                                            knockBackAngle +=
                                                Utility.
                                                ToRadians(180);
                                            Vector2
                                                knockBack =
                                                    new
                                                        Vector2(
                                                        0f,
                                                        0f);
                                            Geometry.MoveInDirection(
                                                ref knockBack,
                                                baseEnemyMovement.
                                                    knockBackAmount,
                                                knockBackAngle);
                                            horizontalSpeed =
                                                knockBack.X;
                                            gravity.force
                                            = knockBack.Y;
                                        }
                                    }
                                    else
                                    {
                                        // Any animator that fails the test above, including an
                                        // inactive or punch-proof enemy movement, is tried as
                                        // IShootable. It gets the same three damage rules, with
                                        // false as the extra bulletDamage argument, but no
                                        // vampirism, hit sound or knockback.
                                        IShootable
                                        shootable =
                                            spriteAnimator as
                                            IShootable;
                                        if (shootable !=
                                            null)
                                        {
                                            if (animator.
                                                    CurrentAnimation ==
                                                32)
                                            {
                                                shootable.
                                                    bulletDamage(
                                                        heroBullet,
                                                        sprite,
                                                        100 +
                                                        currentAttack,
                                                        false);
                                            }
                                            else if (isDashing)
                                            {
                                                shootable.
                                                    bulletDamage(
                                                        heroBullet,
                                                        sprite,
                                                        100,
                                                        false);
                                            }
                                            else if (!spunEnemies.
                                                     Contains(
                                                         sprite))
                                            {
                                                bool
                                                    shootableHurt =
                                                        shootable.
                                                        HurtEnemy(
                                                            0,
                                                            "heroSpin",
                                                            this);
                                                if (!shootableHurt)
                                                {
                                                    shootable.
                                                        bulletDamage(
                                                            heroBullet,
                                                            sprite,
                                                            0,
                                                            false);
                                                }
                                                spunEnemies.
                                                    Add(
                                                        sprite);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // While the held spin plays, releasing X marks the attack finished. The swoosh
                // plays once each time the animation returns to frame 0, and swooshSoundPlayed is
                // reset on other frames so the next loop can play it again. A ground attack that
                // reaches 26 is cut back to idle straight away.
                if (animator.CurrentAnimation ==
                    26)
                {
                    if (attackReleased)
                    {
                        attackingFinished =
                            true;
                    }
                    if (animator.
                            CurrentFrame ==
                        0)
                    {
                        if (!swooshSoundPlayed)
                        {
                            swooshSoundPlayed =
                                true;
                            AudioManager.PlaySound(
                                "HeroAttackSwoosh",
                                "sndSwoosh3");
                        }
                    }
                    else
                    {
                        swooshSoundPlayed =
                            false;
                    }
                    if (attackingOnGround)
                    {
                        attackingOnGround =
                            false;
                        wasFlyingBeforeSpin =
                            false;
                        PlayIdleAnimation();
                        delayAttack =
                            0;
                    }
                }
                // Outside a ground attack, a collision[3] contact ends the attack by returning to
                // idle. If it happens during 32, the dash also ends with a boulder-landing sound,
                // landing dust at the hero's position and a camera shake.
                if (
                    !attackingOnGround &&
                    gravity.
                        collision[3])
                {
                    if (animator.
                            CurrentAnimation ==
                        32)
                    {
                        AudioManager.PlaySound(
                            "HeroDashIntoWall",
                            "sndBoulderLand");
                        CreateLandingDust(
                            self.X,
                            self.Y);
                        level.cam.
                            SetShakeAmount(
                                4f,
                                0.5f);
                        isDashing =
                            false;
                    }
                    PlayIdleAnimation();
                }
            }
            else if (delayAttack >
                     0)
            {
                // delayAttack only counts down while no attack is active; CheckHurt needs it at 0
                // before enemies or hazards can hurt the hero.
                delayAttack--;
            }
            // Runs whether or not an attack is active, so leaving 25 and 26 by any route clears
            // both flags.
            if (animator.CurrentAnimation !=
                25 &&
                animator.CurrentAnimation !=
                26)
            {
                attackingOnGround =
                    false;
                wasFlyingBeforeSpin =
                    false;
            }
        }

        /// <summary>
        /// Lets other code add to the same spunEnemies collection the spin attack uses, so a sprite
        /// registered here is skipped by an ordinary spin's HurtEnemy call; HasBeenSpun queries it.
        /// </summary>
        public void RegisterSpinHit(
            Sprite sprite)
        {
            spunEnemies.Add(sprite);
        }

        public bool HasBeenSpun(Sprite sprite)
        {
            return
                spunEnemies.Contains(
                    sprite);
        }

        /// <summary>
        /// Zooms only when scaling while flying, zoom-on-focus and input are all on, or when the
        /// camera always zooms out. The camera must also be targeting the hero outside a cutscene,
        /// or targeting the focus point with no active focus points. Because &amp;&amp; binds
        /// tighter than ||, that focus-point case applies even during a cutscene. delayZoom only
        /// counts down on calls that reach AdjustCameraZoom.
        /// </summary>
        private void AdjustCamera(
            bool
            currentInputEnabled)
        {
            if (scaleWhenFlying &&
                zoomInWhenFocus &&
                currentInputEnabled ||
                camera.alwaysZoomOut)
            {
                ICameraTarget target =
                    camera.getTarget();
                if (!level.CutsceneIsPlaying &&
                    target == self ||
                    target == focusPoint &&
                    focusPoint.ActiveFocusPoints <=
                    0)
                {
                    AdjustCameraZoom();
                    if (delayZoom >
                        0)
                    {
                        delayZoom--;
                    }
                }
            }
            // The crosshair shows the animation for the current cursorType while input is enabled,
            // and animation 0 while input is disabled.
            if (crossHairAnimations !=
                null)
            {
                if (!(bool)inputDisabled)
                {
                    crossHairAnimations.setAnimation((int)cursorType);
                    return;
                }
                crossHairAnimations.
                    setAnimation(
                        0);
            }
        }

        /// <summary>
        /// Once delayZoom has run out, eases the layer scale toward 1, or toward camera.maxZoom
        /// while flying or always zooming out. Raising the scale moves a thirtieth of the gap per
        /// call, clamped to 0.005 to 0.5; lowering it moves a fifteenth, clamped to 0.001 to 0.5.
        /// Either way the scale snaps to the target once it reaches or passes it. From 1 toward 0.7
        /// the first step is 0.02, giving 0.98, and the next is about 0.0187.
        /// </summary>
        public void AdjustCameraZoom()
        {
            float targetZoom =
                1f;
            if (
                IsFlying ||
                camera.alwaysZoomOut)
            {
                targetZoom =
                    camera.
                        maxZoom;
            }
            // ZoomWithoutPerspective is cleared on every call, including calls where no zoom step
            // is taken.
            camera.
                ZoomWithoutPerspective =
                false;
            if (camera.
                    LayerScale !=
                targetZoom &&
                delayZoom <=
                0)
            {
                if (camera.
                        LayerScale <
                    targetZoom)
                {
                    float zoomInStep =
                        Utility.Abs(
                            camera.LayerScale -
                            targetZoom);
                    zoomInStep /=
                        30f;
                    zoomInStep =
                        Utility.
                        Clamp(
                            zoomInStep,
                            0.005f,
                            0.5f);
                    camera.
                        LayerScale +=
                        zoomInStep;
                    if (camera.
                            LayerScale >=
                        targetZoom)
                    {
                        camera.
                            LayerScale =
                            targetZoom;
                        return;
                    }
                }
                else
                {
                    float zoomOutStep =
                        camera.
                            LayerScale -
                        targetZoom;
                    zoomOutStep /=
                        15f;
                    zoomOutStep =
                        Utility.
                        Clamp(
                            zoomOutStep,
                            0.001f,
                            0.5f);
                    camera.
                        LayerScale -=
                        zoomOutStep;
                    if (camera.
                            LayerScale <=
                        targetZoom)
                    {
                        camera.
                            LayerScale =
                            targetZoom;
                    }
                }
            }
        }

        /// <summary>
        /// Spawns a one-off dust sprite at the given point, anchored at its bottom and at 60%
        /// alpha, with its texture loaded before it joins the sprite layer. A looping strip
        /// animator and a FadeOutAndDestroy animator with delay 0.015 are attached to it. No
        /// reference to it is kept here, so the sprite layer and its animators are all that hold
        /// it.
        /// </summary>
        public void CreateFlappingDust(
            int x,
            int y)
        {
            TextureSprite textureSprite =
                new TextureSprite(
                    _spriteHandler,
                    "sprFlappingDust_79x50_strip8",
                    79,
                    50);
            textureSprite.
                SpriteRenderer.
                loadTexture();
            textureSprite.
                setOriginBottom();
            level.spriteLayer.
                AddSprite(
                    textureSprite);
            textureSprite.X =
                x;
            textureSprite.Y =
                y;
            textureSprite.Alpha =
                0.6f;
            TextureSpriteAnimator
            textureSpriteAnimator =
                new TextureSpriteAnimator(
                    _spriteHandler,
                    1);
            textureSpriteAnimator.
                setAnimationDetails(
                    0,
                    8,
                    0,
                    0,
                    0.12f,
                    -1,
                    "");
            textureSpriteAnimator.active =
                true;
            textureSpriteAnimator.
                setAnimation(
                    0,
                    true,
                    0);
            textureSprite.
                AddAnimator(
                    textureSpriteAnimator);
            float delay =
                0.015f;
            FadeOutAndDestroy
            fadeOutAndDestroy =
                new FadeOutAndDestroy(
                    _spriteHandler,
                    delay,
                    textureSprite);
            textureSprite.
                AddAnimator(
                    fadeOutAndDestroy);
        }
    }
}
