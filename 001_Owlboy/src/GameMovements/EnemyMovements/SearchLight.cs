/*
 * A searchlight enemy that sweeps a light beam between two angles. When the beam finds the hero it
 * turns red, tracks the hero, alerts its cannons and, if configured, raises the level alarm.
 * Assigning CurrentState runs the matching Start method once, and Update calls the matching Update
 * method each tick. They share timer, pz, currentAngle, previousAngle and goingDown. Cannons added
 * through AddCannon are switched on and off each tick depending on whether the hero is in the
 * shoot area. Both cannon kinds are alerted when targeting starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace Owlboy.GameMovements.EnemyMovements {
    public class SearchLight : SpriteAnimator {
        protected enum State {
            Searching,
            ReachedTarget,
            Targeting,
            FakeTargeting,
            BackToSearching,
        }

        private readonly List<PirateAutoCannon> cannons;
        private List<ProxBombCannon> proxCannonList;
        protected readonly TextureSprite light;
        protected TextureSprite lightCaster;
        protected ShakerMovement shakeLightCaster;
        private readonly PreciseCollisionChecker colChecker;
        private readonly Rectangle shootArea;
        private readonly Rectangle[] otusVisibleArea;
        private readonly Rad minAngle;
        private readonly Rad maxAngle;
        private readonly bool raisesAlarm;
        private Option<AlarmSystem> alarmSystem;
        protected Rad currentAngle;
        protected Rad previousAngle;
        protected int timer;
        protected float pz;
        private bool goingDown;
        private bool m_cannonsActive;
        private State m_state;

        public SearchLight(Level level, TextureSprite self, Arguments args) : base(level, self) {
            // The arguments are given in degrees and stored in radians.
            minAngle = Parse.AsDeg(args.Get<float>("minAngle")).Rad;
            maxAngle = Parse.AsDeg(args.Get<float>("maxAngle")).Rad;
            raisesAlarm = args.GetMaybe<bool>("raisesAlarm").OrElse(false);
            var layerName = args.GetMaybe<string>("lightLayer");
            var spriteList =
                layerName.HasValue
                    ? level.layerDictionary[layerName.Value]
                    : level.layerDictionary.GetMaybe("aboveLayer", "frontLayer").Value;

            // The first defined rectangle is the shoot area. The hero must be in one of the
            // otusVisibleArea rectangles before UpdateSearching tests the beam against the hero.
            // That set includes the shoot area only when raisesAlarm is true.
            shootArea = self.definedRectangles[0];
            otusVisibleArea = raisesAlarm
                ? self.definedRectangles.ToArray()
                : self.definedRectangles.Skip(1).ToArray();

            lightCaster = TextureSprite.CreateSprite(level, "ship_search_light",
                68, 16,
                self.X, self.Y - 30, self.Layer, true);
            // The light caster is placed 30 pixels above self and rotates about (26,8) within its
            // 68x16 texture.
            lightCaster.origin = new Vector2(26, 8);
            shakeLightCaster = new ShakerMovement(level, lightCaster);
            lightCaster.AddAnimator(shakeLightCaster);

            light = TextureSprite.CreateSprite(level, "Misc\\Lights\\yellowSearchLight_237x82",
                237, 82,
                lightCaster.X, lightCaster.Y, spriteList, true);
            // The pivot is 30 pixels before the texture's left edge and at its vertical middle
            // (82/2 = 41), so the beam starts a little away from the point it turns about.
            light.origin = new Vector2(-30, 82 / 2);
            light.Alpha = 0.6f;
            // Uses self's zOrder before it is reset to -10 further down.
            light.zOrder = self.zOrder + 1;
            colChecker = new PreciseCollisionChecker(level, light);

            self.addLinkedSprite(light);
            self.addLinkedSprite(lightCaster);

            cannons = new List<PirateAutoCannon>();

            currentAngle = minAngle;
            // Must come before the Searching state is set below, because StartSearching reads the
            // caster's angle as the sweep's starting point.
            SetAngle(minAngle);
            self.zOrder = -10;
            ReachedTargetBounceTime = 90;

            level.AddToInteractors(this);
            CurrentState = State.Searching;
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            alarmSystem = level.Interactors.GetMaybe<AlarmSystem>();
        }

        /// <summary>
        /// Calls SetActive on the cannons only when the value changes, although Update assigns it
        /// every tick. Cannons added through AddProxCannon are only alerted and never toggled here.
        /// </summary>
        protected bool CannonsActive {
            get => m_cannonsActive;
            set {
                if (value != CannonsActive) {
                    foreach (var cannon in cannons) {
                        cannon.SetActive(value);
                    }
                }

                m_cannonsActive = value;
            }
        }

        public bool DisableChildAutoFire { get; set; }

        /// <summary>
        /// Every assignment runs the Start method, even when the state is unchanged, so assigning
        /// the same state again restarts its timer.
        /// </summary>
        protected State CurrentState {
            get => m_state;
            set {
                m_state = value;
                switch (m_state) {
                    case State.Searching:
                        StartSearching();
                        break;
                    case State.ReachedTarget:
                        StartReachedTarget();
                        break;
                    case State.Targeting:
                        StartTargeting();
                        break;
                    case State.FakeTargeting:
                        StartFakeTargeting();
                        break;
                    case State.BackToSearching:
                        GoBackToSearching();
                        break;
                }
            }
        }

        /// <summary>
        /// Without an AlarmSystem in the level this reads false and writes are ignored.
        /// </summary>
        public bool AlarmActive {
            get => alarmSystem.HasValue && alarmSystem.Value.AlarmActive;
            set {
                if (alarmSystem.HasValue) {
                    alarmSystem.Value.AlarmActive = value;
                }
            }
        }

        /// <summary>
        /// FakeTargeting shares UpdateTargeting with Targeting, but its Start method neither starts
        /// a cutscene nor alerts the cannons.
        /// </summary>
        public void TargetHero() {
            CurrentState = State.FakeTargeting;
        }

        /// <summary>
        /// Aims at the endpoint that is farther away and records the direction in goingDown. For
        /// example, with min 0, max 1 and current 0.8, the distance to min (0.8) is larger than to
        /// max (0.2), so goingDown becomes true and min is returned.
        /// </summary>
        protected virtual Rad IdleAngle() {
            var riseTime = Geometry.AngleDistance(currentAngle, minAngle);
            var fallTime = Geometry.AngleDistance(currentAngle, maxAngle);

            goingDown = riseTime > fallTime;

            var targetAngle = goingDown
                ? minAngle
                : maxAngle;

            return targetAngle;
        }

        public void AddCannon(PirateAutoCannon cannon) {
            cannons.Add(cannon);
        }

        public void AddProxCannon(ProxBombCannon cannon) {
            if (proxCannonList == null) {
                proxCannonList = new List<ProxBombCannon>();
            }

            proxCannonList.Add(cannon);
        }

        /// <summary>
        /// Does nothing while inactive or while the level reports this enemy as disabled.
        /// </summary>
        public override void Update(Sprite parent) {
            base.Update(parent);

            if (!active || !level.CheckEnemyEnabled(self)) {
                return;
            }

            CannonsActive = HeroInShootArea();

            switch (CurrentState) {
                case State.Searching:
                    UpdateSearching();
                    // The alarm is checked only in Searching, so an alarm raised elsewhere
                    // interrupts a sweep but not the other states.
                    if (raisesAlarm && AlarmActive) {
                        CurrentState = State.Targeting;
                    }
                    break;
                case State.ReachedTarget:
                    UpdateReachedTarget();
                    break;
                case State.Targeting:
                case State.FakeTargeting:
                    UpdateTargeting();
                    break;
                case State.BackToSearching:
                    UpdateBackToSearching();
                    break;
            }

            // Copies the caster's jitter or shake offset to the light so the two move together.
            light.Offset = lightCaster.Offset;
        }

        /// <summary>
        /// The requests are keyed "searchlight", and EndCutscene cancels them with the same key.
        /// </summary>
        private void StartCutscene() {
            level.heroMove.Stop();
            level.CutsceneManager.RequestCutsceneBars("searchlight");
            level.heroMove.InputDisabled.AddRequest("searchlight");
        }

        private void EndCutscene() {
            level.CutsceneManager.CancelCutsceneBarRequest("searchlight");
            level.heroMove.InputDisabled.CancelRequest("searchlight");
            level.FocusHero();
        }

        /// <summary>
        /// Raises the alarm if configured, schedules the end of the cutscene after 120, and hides
        /// the light. UpdateSearching then fades the light back in at 0.01 per tick, so it takes 60
        /// ticks to reach 0.6 before sweeping resumes.
        /// </summary>
        protected virtual void GoBackToSearching() {
            ReleaseChasers();
            Delay(120, EndCutscene);

            timer = 120;
            previousAngle = currentAngle;
            pz = 0.0f;

            light.Alpha = 0f;
        }

        /// <summary>
        /// The sweep keeps easing from the last targeted angle until pz reaches 1. When raisesAlarm
        /// is set, the countdown runs only while the alarm is off, so the light stays in this state
        /// for as long as the alarm lasts.
        /// </summary>
        protected virtual void UpdateBackToSearching() {
            if (pz < 1) {
                var currentLightAngle = Parse.AsRad(light.angle);
                MoveTowardsAngle(ref currentLightAngle, ref currentAngle, ref goingDown, ref pz);
                SetAngle(currentLightAngle);
            }

            if (raisesAlarm) {
                if (!AlarmActive) {
                    timer--;
                    if (timer <= 0) {
                        CurrentState = State.Searching;
                    }
                }
            } else {
                timer--;
                if (timer <= 0) {
                    CurrentState = State.Searching;
                }
            }
        }

        protected virtual void StartFakeTargeting() {
            timer = 30;
            previousAngle = currentAngle;
        }

        /// <summary>
        /// The cutscene starts only if the alarm is not already active, so a new detection during
        /// an alarm does not start it again.
        /// </summary>
        protected virtual void StartTargeting() {
            if (raisesAlarm && !AlarmActive) {
                StartCutscene();
            }
            timer = 30;
            previousAngle = currentAngle;
            AlertCannons();
        }

        /// <summary>
        /// Points at the hero with a wobble of sin(timer) times 5° times clamp((timer-10)/30, 0,
        /// 1). At timer 30 the multiplier is 0.667, so the wobble is at most about 3.3°. From timer
        /// 10 down the aim is steady. currentAngle keeps the unwobbled aim, and GoBackToSearching
        /// starts its sweep from there.
        /// </summary>
        protected virtual void UpdateTargeting() {
            light.Tint = Color.Red;

            var targetAngle = RadExtensions.Direction(self, level.hero);
            var amt = (float) Math.Sin(timer);
            var multiplier = Utility.Clamp((timer - 10) / 30f, 0, 1);

            var randomValue = Rad.FromDeg(5 * multiplier) * amt;

            SetAngle(targetAngle + randomValue);
            currentAngle = targetAngle;

            timer--;

            if (timer <= 0) {
                CurrentState = State.BackToSearching;
            }
        }

        /// <summary>
        /// Restarts the easing from wherever the caster points now, with pz reset to 0. The
        /// direction is left in goingDown, which MoveTowardsAngle flipped at the last endpoint.
        /// </summary>
        protected virtual void StartSearching() {
            light.Tint = Color.White;
            pz = 0;
            currentAngle = Parse.AsRad(lightCaster.angle);
            previousAngle = currentAngle;
        }

        /// <summary>
        /// Sweeping and detection wait until the light has faded back up to 0.6. If an endpoint is
        /// reached and the hero is found on the same tick, the later Targeting assignment wins,
        /// although both Start methods have run.
        /// </summary>
        protected virtual void UpdateSearching() {
            var alpha = light.Alpha;
            alpha = alpha.StepTowards(0.01f, 0.6f);
            light.Alpha = alpha;
            if (alpha.IsCloseTo(0.6f)) {
                var currentLightAngle = Parse.AsRad(light.angle);
                var isClose = MoveTowardsAngle(ref currentLightAngle, ref currentAngle, ref goingDown, ref pz);
                SetAngle(currentLightAngle);

                if (isClose) {
                    CurrentState = State.ReachedTarget;
                }

                var heroInAttackArea = level.hero.CollidesWith(otusVisibleArea);

                var foundHero = heroInAttackArea && CheckFoundHero();
                if (foundHero) {
                    CurrentState = State.Targeting;
                }
            }
        }

        public int ReachedTargetBounceTime { get; set; }

        protected virtual void StartReachedTarget() {
            timer = ReachedTargetBounceTime;
        }

        /// <summary>
        /// With the default bounce time of 90 the multiplier is (timer-70)/30. At timer 89 it is
        /// about 0.63, and from timer 70 down it is 0, so the wobble fades over about 20 ticks and
        /// the light then holds still until the timer ends. Detection here needs the hero in the
        /// shoot area and skips the visible-area check.
        /// </summary>
        protected virtual void UpdateReachedTarget() {
            timer--;
            var amt = (float) Math.Sin(timer);
            var multiplier = Utility.Clamp((timer - (ReachedTargetBounceTime - 20)) / 30f, 0, 1);
            var randomValue = Rad.FromDeg(5 * multiplier) * amt;

            SetAngle(currentAngle + randomValue);

            if (timer <= 0) {
                CurrentState = State.Searching;
            }

            if (CannonsActive) {
                if (CheckFoundHero()) {
                    CurrentState = State.Targeting;
                }
            }
        }

        /// <summary>
        /// DisableChildAutoFire keeps the cannons inactive wherever the hero is.
        /// </summary>
        private bool HeroInShootArea() {
            return !DisableChildAutoFire && level.hero.CollidesWith(shootArea);
        }

        protected void AlertCannons() {
            foreach (var cannon in cannons) {
                cannon.Alert();
            }

            if (proxCannonList != null) {
                foreach (var cannon in proxCannonList) {
                    cannon.Alert();
                }
            }
        }

        private void ReleaseChasers() {
            if (raisesAlarm) {
                AlarmActive = true;
            }
        }

        protected void SetAngle(Rad angle) {
            lightCaster.angle = (float) angle;
            light.angle = (float) angle;
        }

        /// <summary>
        /// Eases from previousAngle toward minAngle or maxAngle, depending on goingDown, using
        /// EaseInSine. cogRatio grows by 0.02 per call, so a full sweep takes 50 calls.
        /// previousAngle is not changed here, so callers reset it, as StartSearching does, before a
        /// new sweep.
        /// </summary>
        private bool MoveTowardsAngle(ref Rad angle, ref Rad currentAngle, ref bool goingDown, ref float cogRatio) {
            const float increment = 0.02f;
            var targetAngle = goingDown
                ? minAngle
                : maxAngle;

            cogRatio += increment;

            currentAngle = new Rad((float) Tween.ByFunction(previousAngle, targetAngle, cogRatio, Tween.EaseInSine));

            angle = currentAngle;

            // Check if the sound is within the view.
            // If it is not, don't play the sound.
            var shouldPlaySound = self.IsInsideView(level);

            // Moves the caster 1 pixel in a random direction on every call, which makes it jitter
            // while moving.
            lightCaster.Offset = Geometry.ToVector(1f, Geometry.Rad(Utility.Randomize(360)));
            if (shouldPlaySound && level.ticks % 7 == 0) {
                // The sound plays at most every 7th tick, with the pitch rising as cogRatio goes
                // from 0 to 1.
                AudioManager.PlaySoundPitched("SearchLightMoveTowardsAngle", "crushSmall", cogRatio, 3);
            }

            // On arrival the angle snaps exactly to the endpoint and goingDown flips, so the next
            // sweep goes the other way.
            var reachedTarget = currentAngle.CloseTo(targetAngle, 0.001f) || cogRatio >= 1;

            if (reachedTarget) {
                currentAngle = targetAngle;
                angle = targetAngle;
                goingDown = !goingDown;

                if (shouldPlaySound) {
                    shakeLightCaster.SetShakeAmount(2, 2, true);
                    AudioManager.PlaySound("SearchLightReachedTarget", "crush", 3);
                }
            }

            return reachedTarget;
        }

        /// <summary>
        /// Returns false when the hero is within 50 of self. Otherwise the beam's transform is
        /// recalculated so the precise check uses its current angle.
        /// </summary>
        protected bool CheckFoundHero() {
            var s = level.hero;
            var a = light.RealDestRect;
            var b = s.collisionRect;

            var distanceToLight = self.DistanceTo(s);

            if (distanceToLight > 50) {
                colChecker.RecalculateTransform();
                return colChecker.CollidesWith(level.hero.collisionRect);
            }

            return false;
        }
    }
}
