/*
 * Covers the hero's roll dodge, mid-air steering, dropping a carried item, the spectre cloak and
 * its cyclone attack, and the water and grab hooks. PerformRollMove turns a dodge input into
 * speed, gravity and animation changes. With the cloak on, it also clears spunEnemies and fires
 * the shared SpectreAttackMove, which hurts each enemy it touches once per roll by checking and
 * filling that same set. CheckSteer reads fresh left or right presses and uses the frames of the
 * steering animations to grant timed speed bursts.
 */
using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;

using GamedevUtility;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.LightSystem;
using Owlboy.GameMovements.EffectCreators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.PlayerMovements {
    public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, IGravityCrushable, ISpriteWatcher {
        /// <summary>
        /// Spectre is set when a roll happens with the cloak equipped.
        /// </summary>
        public enum FlashType {
            Default,
            Green,
            Gold,
            Spectre
        }

        static int[] turnAnims = {66, 67, 82};
        static int[] flyTurnAnims = {68, 69, 70, 71, 74, 75, 76, 77};
        static int[] runAnimsControlInAir = {1, 72, 78, 79};
        static int[] idleAnims = { 11, 12, 13, 20, 44, 45, 54, 55, 56, 57, 101 };
        static int[] twiddleThumbs = { 0, 8, 9, 10};
        static int[] runAnimsUpdate = {1, 72, 78, 79};
        static int[] symmetric = {2, 70};
        static int[] asymmetric = {68, 69};
        static int[] frames = {5, 2, 5, 2, 2};

        public void PerformRollMove(float xSpeed, float ySpeed, bool isJumping)
        {
            if (isJumping && !this.flightEnabled)
            {
                return;
            }

            if (this.IsGrappling)
            {
                IsGrappling = false;
            }

            AudioManager.PlaySound("HeroRoll", "sndHit", rollVol);
            AudioManager.PlaySound("HeroRoll", "sndHeavyFlap01", rollVol);
            // Each roll is quieter than the last, because the volume steps 6 lower toward -24;
            // from 0 it goes to -6, then -12.
            rollVol = Utility.StepTowards(rollVol, 6f, -24f);


            // Rolls are 20% weaker while the hero is hurt, unless the hero has bonus max health or
            // the cloak. For example, xSpeed 5 with dodgeSpeedFactor 1 becomes 4.
            float healthFactor = 0.8f;
            if (level.CurrentPlayerInfo.addedMaxHealth > 0
                || level.CurrentPlayerInfo.currentHealth == level.CurrentPlayerInfo.MaxHealth
                || SpectreCloakEquipped)
            {
                healthFactor = 1.0f;
            }
            xSpeed = xSpeed * dodgeSpeedFactor * healthFactor;
            ySpeed = ySpeed * dodgeSpeedFactor * healthFactor;

            // A ground roll turns the hero to face the roll direction (zero speed keeps the
            // facing), plays rollGround, leaves dust at the feet and cuts horizontal speed by a
            // further 20%.
            if (!isJumping && !IsFlying)
            {
                if (xSpeed < 0f)
                {
                    self.IsFlipped = true;
                }
                else if (xSpeed > 0f)
                {
                    self.IsFlipped = false;
                }
                self.Animator.setAnimation("rollGround", true, 0);
                if (!SpectreCloakEquipped)
                {
                    TextureSprite dirt = TextureSprite.CreateSprite(level, "Effects\\spreadDust_58x52_strip17", 58, 52, self.collisionRect.Center.X, self.collisionRect.Bottom + 8, self.Layer, true);
                    dirt.AddAnimator(new LightweightAnimator(this.level, dirt, 17, 0.08f));
                    dirt.AddAnimator(new FadeOutAndDestroy(this.level, dirt, 0.025f, 35));
                    dirt.setOriginBottom();
                    dirt.IsFlipped = self.IsFlipped;
                }

                xSpeed *= 0.8f;
            }
            else
            {
                // An air roll leaves a fainter, shorter dust puff, and only when moving sideways.
                if (!SpectreCloakEquipped && Math.Abs(xSpeed) > 0)
                {
                    TextureSprite dirt = TextureSprite.CreateSprite(level, "Effects\\spreadDust_58x52_strip17", 58, 52, self.collisionRect.Center.X, self.collisionRect.Bottom + 8, self.Layer, true);
                    dirt.Alpha = 0.75f;
                    dirt.AddAnimator(new LightweightAnimator(level, dirt, 17, 0.06f));
                    dirt.AddAnimator(new FadeOutAndDestroy(level, dirt, 0.025f, 25));
                    dirt.setOriginBottom();
                    dirt.IsFlipped = self.IsFlipped;
                }
                self.Animator.setAnimation("roll", true, 0);
            }

            // A cloak roll does not reset the dodge cooldown here.
            if (!SpectreCloakEquipped)
            {
                dodgeCooldown = maxDodgeCooldown;
            }

            if (Math.Abs(ySpeed) > 0)
            {
                // A vertical roll works by setting the target gravity force to ySpeed. When
                // jumping, the hero also stops moving sideways and enters flight.
                targetGravityForce = ySpeed;
                if (isJumping)
                {
                    horizontalSpeed = 0;
                    IsFlying = true;
                }
            }

            // This runs after the vertical block, so a diagonal jumping roll ends with
            // targetGravityForce 0 and gravity fully cancelled, overwriting the value set from
            // ySpeed.
            if (Math.Abs(xSpeed) > 0)
            {
                horizontalSpeed = xSpeed;
                if (isJumping)
                {
                    targetGravityForce = 0;
                    this.gravity.force = 0;
                    this.gravity.MaxPull = this.gravity.PullDelay = 0f;
                    IsFlying = true;
                }
            }

            if (SpectreCloakEquipped)
            {
                // Clearing spunEnemies lets every enemy be hit once again by this roll's cyclone.
                spunEnemies.Clear();
                spectreShaderAlpha = Utility.StepTowards(spectreShaderAlpha, 0.25f, 1);
                spectreShaderDelay = 30;
                flashType = FlashType.Spectre;
                level.cam.SetWildShake(8, 0.5f, 3);
                // The cyclone angle in degrees is 180 by default and 0 for a negative ySpeed.
                // Horizontal speed overrides either with 90 (positive) or 270 (negative), so
                // xSpeed -3 with ySpeed -2 gives 270.
                int angle = 180;
                if (ySpeed < 0)
                {
                    angle = 0;
                }
                if (xSpeed > 0)
                {
                    angle = 90;
                }
                if (xSpeed < 0)
                {
                    angle = 270;
                }
                spectreAttackMove.PerformAttack(self.X, self.CenterY, angle, 0.25f);
            }
        }

        public void PerformRollMoveAfterFlight(float xSpeed, float ySpeed, bool isJumping)
        {
            PerformRollMove(xSpeed, ySpeed, isJumping);
            // The flag is set even when PerformRollMove returned early.
            recoverAfterDive = true;
        }

        private void CheckSteer()
        {
            if ((bool)InputDisabled) { return; }
            // Don't allow turning with melee attack
            if (animator.AnimationPlaying == "melee")
            {
                return;
            }

            // A direction counts only on the frame it is pressed, and only if the opposite key
            // isn't held.
            bool right = this.input.RightPressed && !this.input.Left;
            bool left = this.input.LeftPressed && !this.input.Right;

            // Steering only starts when no game events are queued, but the speed bursts further
            // down still run while events are queued.
            if (this.level.gameEvents.isEmpty() && (right || left))
            {

                // Pressing against the current facing plays the turn animation: 69, or 75 when
                // carrying.
                if ((right && self.IsFlipped) || (left && !self.IsFlipped))
                {

                    if (GraphicsInfo.HeroAnimations)
                    {
                        if (this.isCarrying)
                        {
                            SetAnim(75, true);
                        }
                        else
                        {
                            SetAnim(69, true);
                        }
                        // if no sound file loaded, dont play.
                        if (this.flapSounds != null)
                        {
                            AudioManager.PlaySound("HeroSteering", "sndHeavyFlap01");
                        }
                    }
                    else
                    {
                        SetAnim("fly");
                    }

                    this.setOffsetYDuringFlyAnim = false;

                }
                else
                {
                    // if no steering animation is playing or it is on its later frames, restart the steering animation
                    if (!this.animator.IsAnimationPlaying(new int[] { 74, 75, 68, 69 }) || (this.animator.IsAnimationPlaying(new int[] { 74, 75, 68, 69 })
                        && this.animator.CurrentFrame > 4))
                    {
                        if (GraphicsInfo.HeroAnimations)
                        {
                            if (this.isCarrying)
                            {
                                SetAnim(74, true);
                            }
                            else
                            {
                                SetAnim(68, true);
                            }
                        }
                        else
                        {
                            SetAnim("fly");
                        }

                        // A restarted dash begins with a small push of 0.5 in the pressed
                        // direction; the real burst comes from the frame checks below.
                        if (right)
                        {
                            this.horizontalSpeed = 0.5f;
                        }
                        else
                        {
                            this.horizontalSpeed = -0.5f;
                        }

                    }
                    // The flap sound plays on every fresh press toward the facing, even when the
                    // animation was not restarted.
                    if (this.flapSounds != null)
                    {
                        AudioManager.PlaySound("HeroSteering", "sndHeavyFlap01");
                    }
                    this.setOffsetYDuringFlyAnim = false;

                }

            }

            // The dash animations give timed bursts while the key for the current facing is held:
            // 1.5× total run speed on every update during frame 2, then 2× once on the change to
            // frame 3. For example, a total of 3 gives 4.5, then 6.
            if (this.animator.IsAnimationPlaying(new int[] { 68, 74 }))
            {
                if (this.animator.CurrentFrame == 2)
                {
                    var total = this.maxRunningSpeed + this.bonusRunningSpeed + this.addRunSpeed;
                    if (self.IsFlipped)
                    {
                        if (this.input.Left)
                        {
                            this.horizontalSpeed = -(total * 1.5f);
                        }
                    }
                    else
                    {
                        if (this.input.Right)
                        {
                            this.horizontalSpeed = total * 1.5f;
                        }
                    }
                }
                if (this.animator.ChangedFrameTo(3))
                {
                    var total = this.maxRunningSpeed + this.bonusRunningSpeed + this.addRunSpeed;
                    if (self.IsFlipped)
                    {
                        if (this.input.Left)
                        {
                            this.horizontalSpeed = -(total * 2.0f);
                        }
                    }
                    else
                    {
                        if (this.input.Right)
                        {
                            this.horizontalSpeed = total * 2.0f;
                        }
                    }
                }

            }

            // The turn animation gives a burst of 1.6× total run speed during frame 3, toward the
            // current facing, if that key is held.
            if (this.animator.IsAnimationPlaying(new int[] { 69, 75 }))
            {
                var total = this.maxRunningSpeed + this.bonusRunningSpeed + this.addRunSpeed;
                if (this.animator.CurrentFrame == 3)
                {
                    if (self.IsFlipped)
                    {
                        if (this.input.Left)
                        {
                            this.horizontalSpeed = -(total * 1.6f);
                        }
                    }
                    else
                    {
                        if (this.input.Right)
                        {
                            this.horizontalSpeed = total * 1.6f;
                        }
                    }
                }
            }

        }

        public void RemoveCarriedItem()
        {
            // Does nothing while the hero is not carrying or is locked to the carried sprite.
            if (this.isCarrying && !lockedToCarriedSprite)
            {
                isCarrying = false;
                this.CarryingSprite = null;
                this.RestoreOriginalCollision();
                this.itemGrabbed = null;

                // Carrying animations are swapped for their plain versions at the same frame, so
                // the pose doesn't jump: 6 to 2, 7 to 3, 19 to 18, and 74–77 to 68–71. Any other
                // animation is left as it is.
                int originalFrameNumber = animator.CurrentFrame;

                switch (self.Animator.CurrentAnimation)
                {
                    case 6:
                        self.Animator.setAnimation(2, true, originalFrameNumber);
                        break;
                    case 7:
                        self.Animator.setAnimation(3, true, originalFrameNumber);
                        break;
                    case 19:
                        self.Animator.setAnimation(18, true, originalFrameNumber);
                        break;
                    case 74:
                    case 75:
                    case 76:
                    case 77:
                        self.Animator.setAnimation(self.Animator.CurrentAnimation - 6, true, originalFrameNumber);
                        break;
                }
            }
        }

        public void EquipSpectreCloak(bool effectOnEquip)
        {
            // The level flag records the cloak state: 1 on equip and 0 on unequip.
            level.Flags["spectreCloakEquip"] = 1;

            SpectreCloakEquipped = true;
            // The cyclone sprite is built only once, parked at -1000,-1000, and reused for every
            // later attack. Unequipping leaves it in place.
            if (spectreAttackMove == null)
            {
                TextureSprite spectreSelf = TextureSprite.CreateSprite(level, "Characters\\Owlboy\\sprOwlboyCyclone_191x72_strip4", 191, 72, -1000, -1000, self.Layer, true);
                spectreSelf.zOrder = -10000;//need to make it render cyclones across the map
                spectreAttackMove = new SpectreAttackMove(level, spectreSelf);
                spectreAttackMove.AddTo(spectreSelf);
            }

            if (effectOnEquip)
            {
                AudioManager.PlaySound("EquipCloak", "");

                // The equip effect fires a cyclone at angle 0, 32 pixels above the hero's Y, with
                // the shader at full strength.
                spectreAttackMove.PerformAttack(self.X, self.Y -32, 0, 0.25f);

                spectreShaderAlpha = 1.0f;
                spectreShaderDelay = 30;
            }
        }

        public void UnequipSpectreCloak()
        {
            level.Flags["spectreCloakEquip"] = 0;
            SpectreCloakEquipped = false;
        }

        #region ISubmergable Members

        public bool IsSubmerged { get; private set; }

        #endregion

        #region IMolstromGrabbable Members

        public bool IsGrappling {
            get;
            set;
        }

        public void Grab(Sprite molstrom)
        {
            // While grabbed, the hero is pinned by a fixed origin: flipped, unrotated and frozen
            // on the first frame of hurtStand.
            self.SetOriginX(52);
            self.SetOriginY(48);
            self.IsFlipped = true;
            self.angle = Geometry.Rad(0);
            this.animator.setAnimation("hurtStand", true);
            this.animator.FreezeFrame = 0;
        }

        public void Throw(Vector2 velocity)
        {
            // The throw is handled as a stun using the throw velocity.
            this.level.heroMove.StunHeroWithVelocity(velocity);
        }

        #endregion

        public bool Submerge()
        {
            this.IsSubmerged = true;
            
            // Extinguish torch if any
            Option<HeroIgniteMovement> ignite = self.TryGetAnimator<HeroIgniteMovement>();
            if (ignite.HasValue) {
                ignite.Value.Extinguish();
            }

            // Returns true.
            return this.IsSubmerged;
        }

        public bool Emerge()
        {
            this.IsSubmerged = false;
            return this.IsSubmerged;
        }
        public bool TouchWater() { return false; }
    }

    /// <summary>
    /// Cyclone bullet fired by cloak rolls. PerformAttack places and sizes it, and Update hurts
    /// touched enemies and then fades it out.
    /// </summary>
    public class SpectreAttackMove : BulletMovement
    {
        private int attackDelay = 0;
        /// <summary>
        /// Rises by 0.25 per attack up to 1, and drops back to 0 once the cyclone has fully faded.
        /// As a result, attacks in quick succession grow larger, linger longer and sound different.
        /// </summary>
        private float pitchFactor = 0f;
        public SpectreAttackMove(Level level, TextureSprite self)
            : base(level, self, BulletType.None)
        {
            self.setOriginMiddle();
            self.SetCollisionDefinition(-100, -50, 200, 100);
            self.CreateAnimations(level, 1);
            self.DefineAnimation(4, -1, 0, 0.06f, -1, "");
            // The type is set after the base constructor, which is given None.
            bulletType = BulletType.HeroSpinAttack;
        }

        public void PerformAttack(int x, int y, int angle, float scaleFactor = -1)
        {
            self.SetPosition(x, y);
            self.angle = Geometry.Rad(angle);
            self.Alpha = 1f;
            self.UpdateOffscreen = true;
            this.level.cam.SetWildShake(8, 0.5f, 3);

            // The first sound uses pitchFactor from before this attack, and the second uses the
            // raised value. For example, the first attack after a rest plays at gain 0, and
            // pitchFactor becomes 0.25.
            float spectreAttack1Gain = -48f * pitchFactor;
            AudioManager.PlaySoundPitched("SpectreAttack1", "sndDashAttack", Utility.Randomize(0.25f), spectreAttack1Gain);
            pitchFactor = Utility.StepTowards(pitchFactor, 0.25f, 1f);
            float spectreAttack2Pitch = 0.9f * pitchFactor + Utility.Randomize(0.1f);

            // With pitchFactor at 0.25, the delay is 5 + (int)7.5 = 12 updates before fading
            // starts.
            attackDelay = 5 + (int)(30 * pitchFactor);
            float scaleSize = pitchFactor;
            // A positive scaleFactor replaces pitchFactor for sizing, while the default of -1
            // leaves pitchFactor in charge. A size of 0.25 gives a scale of 0.25 + 0.1875 =
            // 0.4375.
            if (scaleFactor > 0)
            {
                scaleSize = scaleFactor;
            }
            self.SetScale(0.25f + 0.75f * scaleSize);
            // Angles 0 and 180 get a wide box and the others a tall one. At size 0.25 that is
            // 124×62 or 62×124, centred on the sprite.
            if (angle == 0 || angle == 180)
            {
                int pitchColX = (int)(50 + 50 * scaleSize);//pitch collision x
                int pitchColY = (int)(25 + 25 * scaleSize);//pitch collision y
                self.SetCollisionDefinition(-pitchColX, -pitchColY, pitchColX * 2, pitchColY * 2);
            }
            else
            {
                int rollColX = (int)(25 + 25 * scaleSize);//roll collision x
                int rollColY = (int)(50 + 50 * scaleSize);//roll collision y
                self.SetCollisionDefinition(-rollColX, -rollColY, rollColX * 2, rollColY * 2);
            }
            float spectreAttack2Gain = -16f * pitchFactor;
            AudioManager.PlaySoundPitched("SpectreAttack2", "solusVoidClonesAppear", spectreAttack2Pitch, spectreAttack2Gain);
        }

        public override void Update(Sprite parent)
        {
            // Only sprites near the collision rectangle are tested.
            FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(this.self.collisionRect);
            foreach (Sprite sprite in closeSprites)
            {
                if (self.CollidesWith(sprite))
                {
                    Option<Owlboy.GameMovements.EnemyMovements.IShootable> shootable = sprite.TryGetAnimator<Owlboy.GameMovements.EnemyMovements.IShootable>();
                    if (shootable.HasValue) {
                        bool carrying = false;
                        if (level.heroMove.CarryingSprite != null && sprite == level.heroMove.CarryingSprite)
                        {
                            carrying = true;
                        }
                        // The carried sprite and any enemy already hit since the last cloak roll
                        // are skipped.
                        if (!carrying && !level.heroMove.spunEnemies.Contains(sprite))
                        {
                            var iShootable = shootable.Value;
                            // Each enemy gets a spectreAttack hurt and then a heroSpin hurt;
                            // bullet damage follows only when the heroSpin call returns false.
                            iShootable.HurtEnemy(0, "spectreAttack", this);

                            bool ignoreBullet = iShootable.HurtEnemy(0, "heroSpin", this);
                            if (!ignoreBullet)
                                iShootable.bulletDamage(this, sprite, 0, false);
                            level.heroMove.spunEnemies.Add(sprite);
                        }
                    }
                }
            }

            // Once attackDelay runs out, alpha drops by 0.05 per update (20 updates from full),
            // and then the cyclone is parked off-screen. On the next update pitchFactor resets and
            // off-screen updates stop.
            attackDelay--;
            if (attackDelay <= 0)
            {
                if (self.Alpha > 0)
                {
                    self.Alpha -= 0.05f;
                    if (self.Alpha <= 0)
                    {
                        self.Alpha = 0f;
                        self.SetPosition(-1000, -1000);
                    }
                }
                else
                {
                    pitchFactor = 0;
                    self.UpdateOffscreen = false;
                }
            }

            base.Update(parent);
        }
    }
}
