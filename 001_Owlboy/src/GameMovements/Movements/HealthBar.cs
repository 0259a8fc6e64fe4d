/*
 * Turns the hero health, max health and added max health in the shared save data into pixel
 * widths, scaled by a show ratio eased through EaseOutSine, and exposes them as properties.
 * HealthBar's Update must run once per frame. It lets a displayed health value trail the real one
 * and plays a pitched bip while it catches up. It also starts a vertical shake when health drops
 * and drives a low-health blink colour. HealthBarBoss is a separate boss meter with its own HP,
 * shake, delayed depletion trail and fade, and it draws itself from regions of one texture.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements {

    /// <summary>
    /// Visual representation of the player's Health,
    /// </summary>
    public class HealthBar {
        /// <summary>
        /// The highest value of HP expressed in this type's max pixel width.
        /// </summary>
        public const float HighestPossibleHP = 160f;

        /// <summary>
        /// When encounting higher number than HighestPossibleHP,
        /// we need a way to work with that many pixels as simply as
        /// before with the 160 hp limit.
        /// </summary>
        const float PixelsPerHealth = 0.5f;

        public Color BarTint { get; private set; }

        /// <summary>
        /// Only this constructor turns on the bip sound and supplies the level and GUI updater.
        /// Update needs the level to snap the tween on the first ticks and the updater to position
        /// the bar with its shake offset. The save data comes from the level's current player info.
        /// </summary>
        public HealthBar(Level level, GuiUpdater updater) : this(level.CurrentPlayerInfo) {
            this.updater = updater;
            this.level = level;
            makeSound = true;
        }

        /// <summary>
        /// Easing applied to showRatio. Every width is multiplied by its value, so the bar grows
        /// and shrinks with the show and hide fade.
        /// </summary>
        readonly TweenFunction showFunction;


        readonly Option<GuiUpdater> updater;
        readonly Option<Level> level;

        readonly SaveGameStructure save;
        readonly bool makeSound;

        public bool Hide { get; set; }

        /// <summary>
        /// Displayed health, which follows Health in steps of 2 after a delay. The gap between it
        /// and Health is the part of the bar that is draining or filling.
        /// </summary>
        int tweenedHealth;
        Vector2 basePos, offset;
        /// <summary>
        /// Updates left before tweenedHealth starts moving. It is held at 30 while the tween is
        /// caught up.
        /// </summary>
        int delay;

        /// <summary>
        /// Updates since the current shake began. GetShakeOffset reads it in pairs.
        /// </summary>
        int stirStep;
        /// <summary>
        /// Health seen on the previous Update, used to detect a drop.
        /// </summary>
        int lastHealth;
        /// <summary>
        /// Counts down from 60 to below zero in each blink cycle.
        /// </summary>
        int blinkCooldown;
        readonly Vector2 baseOffset = new Vector2(-5 + 48, 16);
        float showRatio;

        public Color BlinkColor { get; private set; }
        bool blinkOnce;

        /// <summary>
        /// Warning: This has unexpected behaviour. Be careful when using it, and check out the code.
        /// </summary>
        [Obsolete("Warning: This has unexpected behaviour. Be careful when using it, and check out the code.")]
        public Point DrawPosition {
            // Reading returns the base position plus the current shake and HUD offset, but writing
            // only replaces the base. A value read back therefore differs from the one written
            // whenever offset is non-zero.
            get { return (basePos + offset).AsPoint(); }
            set { basePos = value.AsVector2(); }
        }

        public bool Visible { get { return showRatio > 0f; } }

        public HealthBar(SaveGameStructure save) {
            this.save = save;
            showFunction = Tween.EaseOutSine;
            showRatio = 0f;
            tweenedHealth = HealthWidth;
            willShake = true;
            BarTint = Color.White;
        }

        public void SetBarTint(byte r, byte g, byte b) {
            BarTint = new Color(r, g, b);
        }
        public bool TakingDamage {
            // True while the displayed health is still above the real health, which is during the
            // drain after a hit.
            get { return tweenedHealth > Health; }
        }
        public bool Blinking {
            // Blinks when health is under 30 or BlinkOnce was called, but only once the tween has
            // caught up, so a blink never overlaps a drain or fill.
            get { return (Health < 30 || blinkOnce) && TweenedWidth == HealthWidth; }
        }
        public int MaxHealthWidth {
            // Example: max health 120 gives 120 * 0.5 = 60 pixels before the eased show ratio
            // scales it. Min(0f) bounds the result the same way Update bounds showRatio.
            get { return (int)((MaxHealth * PixelsPerHealth) * showFunction.AtPoint(showRatio)).Min(0f); }
        }
        public int HealthWidth {
            get { return (int)((Health * PixelsPerHealth) * showFunction.AtPoint(showRatio)).Min(0f); }
        }
        public int BlueBarWidth {
            // Added max health up to 100 fills the blue segment and anything above 100 fills the
            // red one. Added health of 140 gives blue 100 * 0.5 = 50 and red 40 * 0.5 = 20 pixels.
            // Below 100 the red term is negative and Min(0f) bounds it.
            get { return (int)(AddedHealth.Max(100) * PixelsPerHealth * showFunction.AtPoint(showRatio)).Min(0f); }
        }

        public int RedBarWidth {
            get { return (int)((AddedHealth - 100) * PixelsPerHealth * showFunction.AtPoint(showRatio)).Min(0f); }
        }

        public int HealthBarWidth {
            get { return MaxHealthWidth + RedBarWidth + BlueBarWidth; }
        }

        public int TweenedWidth {
            // Uses the same scale as HealthWidth, so Blinking can compare the two directly.
            get { return (int)((tweenedHealth * PixelsPerHealth) * showFunction.AtPoint(showRatio)); }
        }

        /// <summary>
        /// Read live from the save structure on each access, so changes made elsewhere show on the
        /// next Update.
        /// </summary>
        int Health {
            get {
                return save.heroHealth;
            }
        }

        int MaxHealth {
            get {
                return save.MaxHealth;
            }
        }

        int AddedHealth {
            get {
                return save.addedMaxHealth;
            }
        }

        public void Update() {
            if (level.HasValue) {
                // During the level's first ticks the tween jumps to the real health, so the bar
                // doesn't drain or fill on load.
                if (level.Value.ticks <= 1) {
                    tweenedHealth = Health;
                }
            }

            // Fades out at 0.05 per update, taking 20 updates from full, and fades in at 0.02,
            // taking 50 updates. The bar hides either through Hide or when the debug HUD flag is
            // off.
            if (Hide || DebugInfo.HUDEnabled == false) {
                showRatio -= 0.05f;
                showRatio = showRatio.Min(0f);
            } else {
                showRatio += 0.02f;
                showRatio = showRatio.Max(1f);
            }

            // While the tween is caught up, the delay is held at 30, so 30 updates pass after a
            // change before the tween moves. FillInstantly skips that reset and lets the delay run
            // below zero, so the tween moves every update. Example: health going from 100 to 80
            // waits 30 updates, then takes 10 steps of 2 with one bip each.
            if (tweenedHealth == Health && !FillInstantly) {
                delay = 30;
            } else {
                delay--;
                if(delay <= 0){
                    tweenedHealth = tweenedHealth.StepTowards(2, Health);
                    // Pitch follows the fraction of max health currently displayed.
                    float pitchPercent = tweenedHealth / (float)MaxHealth;
                    if(makeSound) AudioManager.PlaySoundPitched("HealthBarBip", "bip", pitchPercent, 0f, true);
                }
            }

            // Compares against the previous update's health, so only a drop restarts the shake.
            // SetWillShake(false) disables this path, but Shake still restarts it.
            if(Health < lastHealth && willShake) {
                stirStep = 0;
            }

            stirStep++;

            if (updater.HasValue) {
                // Offset is only recomputed when a GUI updater is present. It combines the base
                // offset, the shake and a shift based on the gunner HUD width.
                offset = baseOffset + GetShakeOffset();
                offset.X += Utility.Min(updater.Value.GetGunnerHudWidth - 19, -5);
            }

            // Must come after the drop check above, or that comparison would always see equal
            // values.
            lastHealth = Health;

            // Each blink cycle recolours every update while the cooldown runs from 60 down below
            // zero. A low-health blink then restarts at 60, while a BlinkOnce cycle clears its
            // flag and leaves the cooldown where it is.
            if (Blinking) {
                BlinkColor = GetBlinkColor(blinkCooldown);
                blinkCooldown--;
                if (blinkCooldown < 0) {
                    if (blinkOnce) {
                        blinkOnce = false;
                        return;
                    }
                    blinkCooldown = 60;
                }
            }
        }

        bool willShake;
        public void SetWillShake(bool w) {
            willShake = w;
        }

        private static Color GetBlinkColor(int cooldown) {
            // time rises from 0 at cooldown 60 to 1 at cooldown 20 and is then held by Max(1f).
            // For example, cooldown 30 gives (1 - 0.5) * 1.5 = 0.75. The colour reaches the
            // translucent red in the first 40 updates of a cycle and stays there.
            float time = 1f - cooldown / 60f;
            time *= 1.5f;
            time = time.Max(1f);
            Color blinkingColor = Tween.ByFunction(Color.White, Color.FromNonPremultiplied(255, 100, 100, 180), time, Tween.EaseOutSine);
            return blinkingColor;
        }

        Vector2 GetShakeOffset() {
            // stirStep is reset to 0 and incremented before this runs. With strength 4, the first
            // update gives 0, then +8, -8, +8, -8, +4, -4, +4 are each held for two updates, then
            // 0. stirStep values of 18 or more match no case and also give 0.
            int strength = shakeMagnitude;

            int shake = 0;
            switch (stirStep / 2) {
                case 0:
                    shake = 0;
                    break;
                case 1:
                    shake = strength * 2;
                    break;
                case 2:
                    shake = -strength * 2;
                    break;
                case 3:
                    shake = strength * 2;
                    break;
                case 4:
                    shake = -strength * 2;
                    break;
                case 5:
                    shake = strength;
                    break;
                case 6:
                    shake = -strength;
                    break;
                case 7:
                    shake = strength;
                    break;
                case 8:
                    shake = 0;
                    break;
            }

            return new Vector2(0, shake);
        }
        /// <summary>
        /// Strength used by GetShakeOffset, set through SetShakeMagnitude, whose default argument
        /// is 4.
        /// </summary>
        int shakeMagnitude;

        public void SetShakeMagnitude(int m = 4) {
            shakeMagnitude = m;
        }

        public bool FillInstantly = false;

        public void Shake() {
            stirStep = 0;
        }

        public void BlinkOnce() {
            // Restarts the cycle at 60. The blink only shows once the tween has caught up, and it
            // stops after one cycle unless health is below 30.
            blinkOnce = true;
            blinkCooldown = 60;
        }
    }

    public class HealthBarBoss {
        private int HP { get; set; }
        private int HPMax { get; set; }
        private int offsetX;
        private int offsetY;
        private float shakeX;
        private float shakeY;
        /// <summary>
        /// Updates after a hit before the trailing deplete bar starts shrinking.
        /// </summary>
        private int depleteDelay;
        /// <summary>
        /// Trailing width that steps 1 pixel per update toward hpBarWidth, showing recently lost
        /// health.
        /// </summary>
        private int depleteBarWidth;
        /// <summary>
        /// Set from HP in Draw, so the trail in Update follows the width from the last draw.
        /// </summary>
        private int hpBarWidth;
        private int hideDelay;
        /// <summary>
        /// Green and blue channels of the tint. A value of 0 makes the bar red, and it recovers by
        /// 0.1 per update.
        /// </summary>
        private float tintGreen;
        private float alpha;
        private Color tint;

        public HealthBarBoss(int hp) {
            HP = hp;
            HPMax = hp;
            hpBarWidth = 126;
            depleteBarWidth = 0;
            tint = new Color(1f, 1f, 1f, alpha);
        }

        public void DecreaseHp(int hpToLose) {
            HP -= hpToLose;
            // Any hit starts a vertical shake from 5 and restarts the 5-update pause before the
            // trail shrinks. HP is floored at 0.
            shakeY = 5f;

            depleteDelay = 5;
            if (HP <= 0) {
                HP = 0;
            }
        }

        public void SetHealth(int hp) {
            HP = hp;
            shakeY = 5f;

            depleteDelay = 5;
            if (HP <= 0) {
                HP = 0;
            }
        }

        public void ErrorShake() {
            // Flashes the bar red and shakes it on both axes from 5, choosing the sign of each
            // axis at random.
            AudioManager.PlaySoundPitched("BossHpError", "sndItemFull", 0.25f, 2f, true);
            tintGreen = 0f;

            shakeX = 5f;
            offsetX = 5;
            if (Utility.Randomize(100) < 50) {
                offsetX = -5;
            }

            shakeY = 5f;
            offsetY = 5;
            if (Utility.Randomize(100) < 50) {
                offsetY = -5;
            }
        }

        public void SetShake(int x, int y) {
            shakeX = x;
            shakeY = y;
        }

        public void SetMaxHealth(int hp, int hpMax) {
            // Sets both values without shaking or restarting the depletion pause.
            HP = hp;
            HPMax = hpMax;
        }

        public void ResetHideDelay() {
            // Keeps the bar fading in and visible for 120 updates while HP is above 0.
            hideDelay = 120;
        }

        public void SetHideDelay(int h) {
            hideDelay = h;
        }

        public void Update() {
            if (tintGreen < 1f) {
                // Recovers from the red flash in 10 steps of 0.1.
                tintGreen = Utility.StepTowards(tintGreen, 0.1f, 1f);
            }

            // The offset flips sign every update while its size decays by 0.5 and is truncated by
            // the cast. Starting from offsetY 5 and shakeY 5, it goes -4, 4, -3, 3, -2, 2, -1, 1,
            // 0.
            if (shakeY > 0f) {
                shakeY = Utility.StepTowards(shakeY, 0.5f, 0f);
                if (offsetY > 0) {
                    offsetY = (int)(-shakeY);
                } else {
                    offsetY = (int)shakeY;
                }
            }

            if (shakeX > 0f) {
                shakeX = Utility.StepTowards(shakeX, 0.5f, 0f);
                if (offsetX > 0) {
                    offsetX = (int)(-shakeX);
                } else {
                    offsetX = (int)shakeX;
                }
            }

            // While the pause runs and HP remains, the trail holds. After the pause, or at once
            // when HP is 0, it shrinks toward the live width, but only while the bar is visible.
            if (depleteDelay > 0 && HP > 0) {
                depleteDelay--;
            } else {
                if (alpha > 0f) {
                    depleteBarWidth = Utility.StepTowards(depleteBarWidth, 1, hpBarWidth);
                }
            }

            // Fades in by 0.01 per update, taking 100 updates to become opaque, while the hide
            // delay lasts and HP is above 0; otherwise it fades out at the same rate.
            if (hideDelay > 0 && HP > 0) {
                hideDelay--;
                alpha = Utility.StepTowards(alpha, 0.01f, 1);
            } else {
                alpha = Utility.StepTowards(alpha, 0.01f, 0);
            }

            tint = new Color(1f, tintGreen, tintGreen, alpha);
        }

        public void Draw(Texture2D tex, ScaledSpriteBatch sb) {
            // HPMax above 0 also keeps the percentage below from dividing by zero.
            if (HPMax > 0) {
                if (GameInfo.Options.ShowBossHp) {
                    int y = 332;

                    // The frame is drawn first, then the trail, then the live bar from source row
                    // 27 on top. Only the part of the trail past the live width stays visible.
                    sb.Draw(tex, new Rectangle(247 + offsetX, y + offsetY, 146, 27), new Rectangle(0, 0, 146, 27), tint);
                    sb.Draw(tex, new Rectangle(257 + offsetX, y + 5 + offsetY, depleteBarWidth, 16), new Rectangle(10, 44, depleteBarWidth, 16), tint);

                    float hpPercent = HP / (float)HPMax;
                    // Example: 50 of 200 HP gives 126 * 0.25 = 31 pixels.
                    hpBarWidth = (int)(126f * hpPercent);

                    sb.Draw(tex, new Rectangle(257 + offsetX, y + 5 + offsetY, hpBarWidth, 16), new Rectangle(10, 27, hpBarWidth, 16), tint);
                }
            }
        }
    }
}
