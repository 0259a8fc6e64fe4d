/*
 * Scripted enemy that cutscene code steers by calling public methods which set a private State.
 * The CurrentState setter runs one-time entry work such as animations, camera shakes and spawned
 * effects, and Update then runs the per-tick behaviour of whichever state is current. Walking
 * states move the sprite by a per-animation-frame distance table, clipped by GetStep so the sprite
 * never passes targetX. Marching pauses at each footfall, checks the x-keyed MarchActions list,
 * and switches to InstaKillOtus when the hero comes within 100 pixels horizontally, where a thrown
 * anchor hurts the hero. Gunners registered through KnockbackMolstrom push the sprite back by a
 * tween at the end of Update until they are removed or thrown off.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class MolstromInAdvent : MolstromBase
    {
        /// <summary>
        /// Ordered list of x thresholds, each paired with an action name, read through a cursor.
        /// The cursor moves only when NextAction is called, so the same pending action keeps being
        /// reported on every query until the caller consumes it.
        /// </summary>
        private class MarchActions
        {
            private readonly List<int> positions;
            private readonly List<string> actions;
            public string lastAction;
            private int currentIndex;

            public MarchActions()
            {
                actions = new List<string>();
                positions = new List<int>();
            }

            public void AddPosition(int x, string action)
            {
                positions.Add(x);
                actions.Add(action);
            }

            /// <summary>
            /// Reports the pending action only once x is strictly past its threshold. For example,
            /// after AddPosition(500, "X"), a query at 500 reports nothing and a query at 501
            /// reports "X". The threshold is compared only when the lookup at the cursor produced a
            /// value.
            /// </summary>
            public Option<string> HasActionAt(int x)
            {
                var index = Option.GetMaybe(positions, currentIndex);
                if (index.HasValue && x > index.Value)
                {
                    lastAction = actions[currentIndex];
                    return actions[currentIndex];
                }

                // With no pending action, a null string is returned through Option's conversion;
                // the marching code only tests HasValue on the result.
                return (string) null;
            }

            public void NextAction()
            {
                currentIndex++;
            }
        }

        /// <summary>
        /// Pooled particle that plays a start animation and then a loop. It does not fade until
        /// Fade is called.
        /// </summary>
        private class Wreath : BaseParticle
        {
            private float fadeOutSpeed;

            public Wreath(Level level, TextureSprite self) : base(level, self)
            {
                self.CreateAnimations(level, 2);
                self.DefineAnimation(6, 0, 0, 0.06f, 1, "start");
                self.DefineAnimation(7, -1, 0, 0.06f, -1, "loop");
                self.spriteID = "Wreath";
            }

            /// <summary>
            /// fadeOutSpeed is zero until Fade runs, so alpha stays constant. After that, alpha
            /// drops by 0.02 each update, so an alpha of 1 reaches zero and destroys the sprite
            /// after 50 updates.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                self.Alpha -= fadeOutSpeed;
                if (self.Alpha <= 0)
                    self.destroy();
            }

            /// <summary>
            /// Replays the start animation each time the pool hands the particle out again.
            /// </summary>
            public override void Reset()
            {
                base.Reset();
                self.Animator.PlayAnimation("start");
            }

            public void Fade()
            {
                fadeOutSpeed = 0.02f;
            }
        }

        /// <summary>
        /// Anchor that flies out to a point, returns, then repeats the trip mirrored to the other
        /// side of its origin, hitting CityDefender interactors it overlaps on the way. It stays
        /// invisible and does nothing until ThrowTo is called.
        /// </summary>
        private class MolstromAdventAnchor : BaseParticle
        {
            private readonly List<Movements.CityDefender> defenders;
            private bool reflected;
            private Vector2 orig;
            private Vector2 target;
            private float ratio;
            private float throwSpeed;

            public MolstromAdventAnchor(Level level, TextureSprite self) : base(level, self)
            {
                self.Visible = false;
                self.spriteID = "Anchor";
                self.SetCollisionDefinition(-40, -40, 80, 80);
                // The defender list is captured once here, so defenders added to the level later
                // are never struck.
                defenders = level.Interactors.Are<Movements.CityDefender>();
            }

            /// <summary>
            /// throwSpeed is added to the progress ratio every update. At the 0.07 used by
            /// InstaKillOtus, each outward half takes about 15 updates and each return half about
            /// 15 more.
            /// </summary>
            public void ThrowTo(Vector2 orig, Vector2 target, float throwSpeed = 0.03f)
            {
                this.target = target;
                this.orig = orig;
                this.throwSpeed = throwSpeed;
                self.Visible = true;
                ob = orig;
                self.SetPosition(orig);
                ratio = 0;
                // Setting Reflected also writes the angle, so the aimed angle on the next line has
                // to come after it or it would be overwritten.
                Reflected = false;
                self.angle = orig.PointDirection(target) - Geometry.Rad(145);
            }

            /// <summary>
            /// Setting this flips the sprite's angle between two fixed values, one for each pass of
            /// the throw.
            /// </summary>
            public bool Reflected
            {
                get => reflected;
                set
                {
                    reflected = value;
                    self.angle = reflected ? Geometry.Rad(35) : -Geometry.Rad(145);
                }
            }

            /// <summary>
            /// True on the return half of each pass, and again once the whole throw has ended,
            /// because ratio is only reset at the mirrored turn.
            /// </summary>
            public bool AtMaxDist => ratio >= 1;

            public bool Finished { get; private set; }

            public bool CloseToFinished { get; private set; }

            /// <summary>
            /// ratio runs 0 to 1 on the outward half (ease-out from orig to target) and 1 to 2 on
            /// the return half (ease-in back). At 2, the first pass mirrors the target and
            /// restarts; the second pass marks Finished.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active || !self.Visible)
                    return;
                // Local copies keep the pre-mirror endpoints for the rest of this update, so the
                // collision direction below still uses the old target on the turning tick.
                var origin = orig;
                var tgt = target;
                ratio += throwSpeed;
                if (ratio < 1)
                {
                    ob = Tween.ByFunction(origin, tgt, ratio, Tween.EaseOutSine);
                }
                else if (ratio < 2)
                {
                    ob = Tween.ByFunction(tgt, origin, ratio % 1, Tween.EaseInSine);
                }
                else if (!Reflected)
                {
                    Reflected = true;
                    // Mirrors the target across the origin's X. For example, orig.X = 100 and
                    // target.X = 300 gives diff 200 and a new target.X of -100. ob is not
                    // recomputed on this tick, so the anchor holds its last position for one
                    // update.
                    var diff = tgt.X - origin.X;
                    target.X = orig.X - diff;
                    ratio = 0;
                }
                else
                {
                    Finished = true;
                }

                // Raised near the end of the mirrored pass, when ratio passes 1.8, so callers can
                // react before Finished.
                if (ratio > 1.8f && Reflected)
                    CloseToFinished = true;
                // Defenders are struck on every overlapping update of either pass, not just once.
                // xDir is true when the pass heads toward larger X.
                if (ratio < 2)
                {
                    var xDir = tgt.X > origin.X;
                    foreach (var defender in defenders)
                    {
                        if (self.CollidesWith(defender.self))
                            defender.Beat(xDir);
                    }
                }

                self.SetPosition(ob);
            }
        }

        /// <summary>
        /// Builds a chain of 15 copies of the sprite. Each copy follows the one before it, and the
        /// first follows the sprite itself, which gives a trailing ghost effect while zipping.
        /// </summary>
        private class MolstromAfterImages : SpriteAnimator
        {
            private readonly List<TextureSprite> afterImages;

            public MolstromAfterImages(Level level, TextureSprite self) : base(level, self)
            {
                afterImages = new List<TextureSprite>();
                var parent = self;
                var shader = new BlendColorShader(_spriteHandler, Color.LightBlue, 0.2f);
                for (var i = 0; i < 15; i++)
                {
                    // factor falls from 1 at i = 0 to 1/15 at i = 14, so later links are fainter.
                    float factor = (15 - i) / 15f;
                    var afterImg = TextureSprite.FromSameTexturedSprite(level, parent, false);
                    var animator = new MolstromInAdvent.MolstromAfterImage(level, afterImg, parent);
                    afterImg.UpdateOffscreen = true;
                    // Even links are fully transparent, which thins the trail to every other copy.
                    // For example, i = 1 gets 0.7 × 14/15 ≈ 0.65 and i = 13 gets 0.7 × 2/15 ≈
                    // 0.09.
                    afterImg.Alpha = i % 2 == 0 ? 0 : 0.7f * factor;
                    afterImg.Shader = shader;
                    afterImg.UseEffect = true;
                    // Each link sorts 100 lower than the one before, starting at -1000, so older
                    // images draw further behind.
                    afterImg.zOrder = -1000 + i * -100;
                    // The fade-out is attached but switched off. Hide turns it on for every link.
                    var fadeOut = new FadeOutAndDestroy(level, afterImg, 0.02f, 0, true);
                    fadeOut.active = false;
                    afterImg.AddAnimators(animator, fadeOut);
                    // The next copy takes this one as its source, which forms the chain.
                    parent = afterImg;
                    afterImages.Add(afterImg);
                }
            }

            public void Show()
            {
                // Layer sorting is turned on so the staggered zOrder values take effect once the
                // links join the sprite's layer.
                self.Layer.sortList = true;
                foreach (var afterImg in afterImages)
                {
                    afterImg.Recover();
                    afterImg.Layer = self.Layer;
                }
            }

            public void Hide()
            {
                foreach (var afterImg in afterImages)
                {
                    var fadeOut = afterImg.MustGetAnimator<FadeOutAndDestroy>();
                    fadeOut.active = true;
                }
            }
        }

        /// <summary>
        /// Copies its source's flip and EarliestX/EarliestY position every update, and destroys
        /// itself when its source is marked for deletion, so deletion follows along the chain.
        /// </summary>
        private class MolstromAfterImage : SpriteAnimator
        {
            private readonly TextureSprite source;

            public MolstromAfterImage(Level level, TextureSprite self, TextureSprite molstrom) : base(level, self)
            {
                source = molstrom;
                self.SetSourceRect(0, 0, source.Width, source.Height);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                self.IsFlipped = source.IsFlipped;
                self.SetPosition(source.EarliestX, source.EarliestY);
                if (source.ShouldDelete())
                    self.destroy();
            }
        }

        private enum State
        {
            Idle,
            Walking,
            WalkingSlowly,
            WalkWithSpeed,
            GrabOtus,
            ThrowOtus,
            JumpToTarget,
            HoldingUpRelic,
            Saiyan,
            Fall,
            ZipToTargetAndGrab,
            Marching,
            EndMarch,
            InstaKillOtus
        }

        /// <summary>
        /// Number of updates the walk animation is held at each StopAtFrame pause while walking
        /// slowly.
        /// </summary>
        private int stepDelayMax = 20;
        /// <summary>
        /// Pixels pushed back, always toward smaller X, by each KnockbackMolstrom call.
        /// </summary>
        public int knockbackDistance = 25;
        private readonly Relic relicMove;
        /// <summary>
        /// Gunners currently holding the sprite back. While this list is non-empty, Update applies
        /// the knockback tween and periodic shakes.
        /// </summary>
        private readonly List<StrugglingGunner> currentlyStruggling;
        private readonly Pool<ReuseSprite> wreath;
        private readonly MolstromAfterImages afterImages;
        private readonly MarchActions marchActions;
        private readonly SpriteList aboveLayer;
        private readonly HeroCrawling heroCrawl;
        private MolstromAdventAnchor anchor;
        private Vector2 tweenStart;
        private Vector2 tweenTarget;
        /// <summary>
        /// Destination for Walking, WalkWithSpeed and ZipToTargetAndGrab. Entering Idle clears it.
        /// </summary>
        private Option<int> targetX;
        /// <summary>
        /// Ramps toward 1 with each footfall and scales both the camera shake and the footstep
        /// sound; see ShakeAtFrame.
        /// </summary>
        private float audioFootstepFactor = 1;
        /// <summary>
        /// Sub-pixel X accumulator for WalkWithSpeed and JumpToTarget. self.X is an int, so speeds
        /// such as 3.2 would otherwise be lost to truncation.
        /// </summary>
        private float xPos;
        private float hSpeed;
        private float jumpForce;
        /// <summary>
        /// Shared progress value. It is the knockback tween fraction, and entering InstaKillOtus
        /// resets it to zero.
        /// </summary>
        private float ratio;
        /// <summary>
        /// Shared countdown reused by Marching, ThrowOtus, InstaKillOtus and StopAtFrame. Its
        /// meaning depends on the current state.
        /// </summary>
        private int timer;
        /// <summary>
        /// Strides left in WalkingSlowly. In Marching it is 0 right after a footfall and 1 while a
        /// step is allowed to continue.
        /// </summary>
        private int remaining;
        /// <summary>
        /// Counts down one relic-crush burst every 5 ticks after entering Saiyan.
        /// </summary>
        private int crushRelicDelay;
        private bool m_showRelic;
        private State m_state;

        public MolstromInAdvent(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            heroCrawl = new HeroCrawling(level, level.hero);
            var spr = TextureSprite.CreateSprite(level, @"Characters\Molstrom\relic_22x29_strip12", 22, 29, self.Layer);
            spr.Visible = false;
            relicMove = new Relic(level, spr);
            relicMove.AddTo(spr);
            relicMove.Hide();
            wreath = Pool.Populate<Wreath>(level, 1, @"Characters\Molstrom\powerWreath_133x97", 133, 97);
            currentlyStruggling = new List<StrugglingGunner>();
            marchActions = new MarchActions();
            afterImages = new MolstromAfterImages(level, self);
            // Invisible helper sprite with a MolstromCamTarget animator tied to this sprite. It
            // keeps updating offscreen.
            var target = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, self.Pos, self.Layer);
            target.UpdateOffscreen = true;
            target.AddAnimator(new MolstromCamTarget(level, target, self));
            // .Value requires one of the listed layer names to be found in the level. Grabbing
            // later moves this sprite onto that layer.
            aboveLayer = Option.GetMaybe(level.layerDictionary, "aboveLayer", "above1", "frontLayer").Value;
            // Goes through the setter, so the idle animation starts and targetX starts empty.
            CurrentState = State.Idle;
            level.AddToInteractors(this);
        }

        /// <summary>
        /// The anchor is created here rather than in the constructor. InstaKillOtus reads anchor
        /// every update, so this must run before that state is entered.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var spr = TextureSprite.CreateSprite(level, @"Levels//DungeonPirate//spr_Anchor_94x94_strip8", 94, 94, 0, 0,
                self.Layer);
            anchor = new MolstromAdventAnchor(level, spr);
            self.AddAnimator(anchor);
        }

        /// <summary>
        /// Setting true shows the relic and spawns a new hidden sprite carrying a delayed hue-fade
        /// effect, once per true assignment. Setting false only hides the relic.
        /// </summary>
        public bool ShowRelic
        {
            get => m_showRelic;
            set
            {
                m_showRelic = value;
                if (m_showRelic)
                {
                    relicMove.Show();
                    var delay = 240;
                    var hueEffectSprite = TextureSprite.CreateSprite(level, "white", 32, 32, self.Pos, self.Layer);
                    hueEffectSprite.Visible = false;
                    var hueFade = new HueFadeEffect(level, hueEffectSprite, 30, 30, 0, 10, -20);
                    hueFade.SetFadeDelay(delay);
                    hueFade.SetFadePerStep(0.05f);
                    hueFade.AddTo(hueEffectSprite);
                }
                else
                {
                    relicMove.Hide();
                }
            }
        }

        public void SetStepDelayMax(int i)
        {
            stepDelayMax = i;
        }

        public void SetFallSpeed(float fallSpeed, float maxPull)
        {
            gravity.MaxFallSpeed = fallSpeed;
            // Both PullDelay and MaxPull receive the same maxPull value.
            gravity.PullDelay = gravity.MaxPull = maxPull;
        }

        public TextureSprite GrabTarget { get; set; }

        /// <summary>
        /// Assigning runs the entry actions for the new state every time, even when the state is
        /// unchanged, so repeated assignments replay animations and effects.
        /// </summary>
        private State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Idle:
                        self.Animator.PlayAnimation(@"idle");
                        targetX = Option<int>.None;
                        break;
                    case State.Walking:
                    case State.WalkingSlowly:
                    case State.WalkWithSpeed:
                        // If a walk cycle is already playing, walk restarts at frame 1 rather than
                        // 0 so the stride continues. A fresh walk starts at frame 0.
                        var currentAnim = anims.AnimationPlaying;
                        var wasWalking = currentAnim == "walk" || currentAnim == "walk2";
                        anims.PlayAnimation("walk");
                        if (wasWalking)
                            anims.CurrentFrame = 1;
                        break;
                    // Kicks up dust at the feet in the facing direction, starts the after-image
                    // trail, and freezes the animator so the pose holds during the zip.
                    case State.ZipToTargetAndGrab:
                        level.cam.SetWildShake(5, 0.2f, 3);
                        var dirt = TextureSprite.CreateSprite(level, @"Effects\spreadDust_58x52_strip17", 58, 52,
                            self.collisionRect.Center.X, self.collisionRect.Bottom + 8, self.Layer);
                        dirt.Alpha = 0.75f;
                        dirt.AddAnimator(new LightweightAnimator(level, dirt, 17, 0.06f));
                        dirt.AddAnimator(new FadeOutAndDestroy(level, dirt, 0.025f, 25));
                        dirt.setOriginBottom();
                        dirt.IsFlipped = self.IsFlipped;
                        afterImages.Show();
                        self.Animator.active = false;
                        break;
                    case State.Marching:
                        // Sets a 90-tick wait before the first step and adds the crawling animator
                        // to the hero.
                        AudioManager.IgnoreScreenInterruptsBy(typeof(HurtScreen));
                        timer = 90;
                        BeginCrawl();
                        break;
                    case State.EndMarch:
                        var ending = level.Interactors.Is<EndingCutsceneManager>();
                        var twiggy = level.storedSprites["Spiderguy"].MustGetAnimator<TwigHoldingMolstrom>();
                        twiggy.BreakWebs();
                        // Without locked characters, nothing needs throwing, so the state falls
                        // straight through to Idle by assigning the setter again.
                        if (ending.HasLockedCharacters())
                        {
                            self.Animator.PlayAnimation(@"throwOtus");
                        }
                        else
                        {
                            CurrentState = State.Idle;
                        }

                        break;
                    case State.InstaKillOtus:
                        // timer is not set here, so the anchor throw in Update starts once
                        // whatever is left on the shared timer runs out.
                        ratio = 0;
                        break;
                    case State.GrabOtus:
                        self.Animator.PlayAnimation(@"grabOtus");
                        break;
                    case State.ThrowOtus:
                        timer = 60;
                        level.hero.RemoveAnimator<WildShakeMovement>();
                        self.Animator.PlayAnimation("throwOtus");
                        break;
                    case State.JumpToTarget:
                        xPos = self.X;
                        self.Animator.PlayAnimation("chargeJump");
                        gravity.force = 0;
                        break;
                    case State.HoldingUpRelic:
                        self.Animator.PlayAnimation("takeOutRelic");
                        break;
                    case State.Saiyan:
                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.02f);
                        self.Animator.PlayAnimation("saiyan");
                        // Existing wreath particles are queued for destruction before a new one is
                        // placed above the sprite. crushRelicDelay = 35 then gives 35 bursts, one
                        // every 5 ticks.
                        DestroyWreath();
                        wreath.PlaceParticle(self.X - 6, self.Y - 106, level.spriteLayer);
                        crushRelicDelay = 35;
                        DestroyRelic();
                        break;
                    case State.Fall:
                        self.Animator.PlayAnimation("fall");
                        // Starts the fall at full speed instead of accelerating from rest.
                        gravity.force = gravity.MaxFallSpeed;
                        gravity.active = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Registers a gunner and starts a 25-pixel leftward tween from the current X. For example,
        /// X = 400 eases toward 375 as Update steps ratio by 0.04, which takes 25 ticks. The screen
        /// flash only happens while the sprite is in view.
        /// </summary>
        public void KnockbackMolstrom(StrugglingGunner knockbacker)
        {
            if (self.IsInsideView(level))
            {
                level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.05f);
            }

            currentlyStruggling.Add(knockbacker);
            tweenTarget = new Vector2(self.X - knockbackDistance, 0);
            tweenStart = new Vector2(self.X, 0);
            self.Animator.PlayAnimation("heldBack");
            ratio = 0;
        }

        public void RemoveStruggler(StrugglingGunner gunner)
        {
            currentlyStruggling.Remove(gunner);
        }

        /// <summary>
        /// Reuses the sprite's existing Knockbacked animator when one is present, so repeated hits
        /// do not stack animators. angle is taken in degrees and converted to radians.
        /// </summary>
        public void KnockbackSprite(string spriteName, float force, float angle)
        {
            AudioManager.PlaySound("MolstromInAdventKnockbackSprite", "crush");
            TextureSprite spr = (TextureSprite) level.npcList[spriteName];
            if (!spr.HasAnimator<Knockbacked>())
            {
                var animation = new Knockbacked(level, spr);
                animation.Knockback(force, angle.AsDeg().Rad);
                spr.AddAnimator(animation);
            }
            else
            {
                var animation = spr.MustGetAnimator<Knockbacked>();
                animation.Knockback(force, angle.AsDeg().Rad);
            }
        }

        public void SetWalkAnimDelay(float spd)
        {
            var walkAnim = anims.GetAnimNum("walk");
            var walk2Anim = anims.GetAnimNum("walk2");
            anims.setAnimationSpeed(walkAnim, spd);
            anims.setAnimationSpeed(walk2Anim, spd);
        }

        public void AddMarchAction(int x, string action)
        {
            marchActions.AddPosition(x, action);
        }

        /// <summary>
        /// Only sets the target and state; the fast flag is not read.
        /// </summary>
        public void WalkTo(int target, bool fast)
        {
            targetX = target;
            CurrentState = State.Walking;
        }

        /// <summary>
        /// Movement direction is fixed now from the target's side. If target equals the current X,
        /// speed is negative, so Update moves one step left, finds X ≤ target and stops.
        /// </summary>
        public void WalkWithSpeed(int target, float speed, float animDelay)
        {
            targetX = target;
            xPos = self.X;
            CurrentState = State.WalkWithSpeed;
            anims.setAnimationSpeed(@"walk", animDelay);
            anims.setAnimationSpeed(@"walk2", animDelay);
            if (target > xPos)
            {
                hSpeed = speed;
            }
            else
            {
                hSpeed = -speed;
            }
        }

        public void SmackAlphonse(float speed, float angleAsDeg)
        {
            var alphonse = (TextureSprite) level.storedSprites["Alphonse"];
            var animator = new AlphonseSuperKnockback(level, alphonse);
            animator.Knockback(speed, Rad.FromDeg(angleAsDeg));
            alphonse.AddAnimator(animator);
        }

        /// <summary>
        /// A target of 0 keeps any existing targetX. Once the strides are used up, the sprite walks
        /// on to targetX if one is set, otherwise it goes idle.
        /// </summary>
        public void TakeSlowSteps(int steps, int target = 0)
        {
            remaining = steps;
            if (target != 0)
                targetX = target;
            CurrentState = State.WalkingSlowly;
        }

        public void JumpTo(float jumpForce, float hSpeed = 3.2f)
        {
            this.jumpForce = jumpForce;
            this.hSpeed = hSpeed;
            // Lets the jump rise past ceilings.
            gravity.IgnoreTop = true;
            CurrentState = State.JumpToTarget;
        }

        public void GrabAtXPosition(int x)
        {
            targetX = x;
            CurrentState = State.ZipToTargetAndGrab;
        }

        public void FadeWreath()
        {
            foreach (var particle in wreath.ActiveParticles)
            {
                var wreathMovement = particle.MustGetAnimator<Wreath>();
                wreathMovement.Fade();
            }
        }

        /// <summary>
        /// True only after the Saiyan wreath has faded away and left no active particles.
        /// </summary>
        public bool IsWreathFaded() => CurrentState == State.Saiyan && wreath.ActiveParticles.Count == 0;

        public void SetState(string state)
        {
            // Enum.Parse is case-sensitive and throws on a name that is not a State member.
            CurrentState = (State) Enum.Parse(typeof(State), state);
        }

        public bool IsState(string state)
        {
            return GetState() == state;
        }

        public string GetState() => CurrentState.ToString();

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            // Spawns an expanding gradient burst every 5 ticks while the counter runs. The last
            // burst, when the counter hits 0, fades more slowly.
            if (crushRelicDelay > 0 && level.ticks % 5 == 0)
            {
                crushRelicDelay--;
                var crushRelicEffect = TextureSprite.CreateSprite(level, "explosionGradient", 256, 256,
                    self.CenterX, self.CenterY + 60, self.Layer);
                crushRelicEffect.zOrder = int.MinValue;
                var relicDestroyer = new CircleSpreadEffect(level, crushRelicEffect);
                relicDestroyer.AddTo(crushRelicEffect);

                if (crushRelicDelay <= 0)
                {
                    relicDestroyer.SetAlphaPerStep(0.01f);
                }
            }

            switch (CurrentState)
            {
                // walk and walk2 alternate, and walk resumes at frame 1. Footfall shakes fire on
                // entering frames 1 and 7.
                case State.Walking:
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == @"walk")
                        {
                            anims.PlayAnimation(@"walk2");
                        }
                        else if (anims.AnimationPlaying == @"walk2")
                        {
                            anims.PlayAnimation(@"walk");
                            anims.CurrentFrame = 1;
                        }
                    }

                    ShakeAtFrame(1);
                    ShakeAtFrame(7);
                    // Requires targetX to hold a value. GetStep clips the step so X lands exactly
                    // on the target, which lets the equality test below end the walk.
                    var amountToMove = GetStep(targetX.Value);
                    MoveHelper.HorizontalMovement(level, amountToMove, self, null);
                    if (self.X == targetX.Value)
                    {
                        CurrentState = State.Idle;
                    }

                    break;
                // Moves at a fixed speed through xPos instead of the frame table, and stops as
                // soon as X reaches or passes the target on the side it is heading toward.
                case State.WalkWithSpeed:
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == @"walk")
                        {
                            anims.PlayAnimation(@"walk2");
                        }
                        else if (anims.AnimationPlaying == @"walk2")
                        {
                            anims.PlayAnimation(@"walk");
                            anims.CurrentFrame = 1;
                        }
                    }

                    ShakeAtFrame(1);
                    ShakeAtFrame(7);
                    xPos += hSpeed;
                    self.X = (int) xPos;
                    if (hSpeed > 0)
                    {
                        if (self.X >= targetX.Value)
                            CurrentState = State.Idle;
                    }
                    else
                    {
                        if (self.X <= targetX.Value)
                            CurrentState = State.Idle;
                    }

                    break;
                // Each time walk2 completes and walk restarts, one stride is used up.
                case State.WalkingSlowly:
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == @"walk")
                        {
                            anims.PlayAnimation(@"walk2");
                        }
                        else if (anims.AnimationPlaying == @"walk2")
                        {
                            anims.PlayAnimation(@"walk");
                            anims.CurrentFrame = 1;
                            remaining--;
                            if (remaining <= 0)
                            {
                                CurrentState = targetX.HasValue ? State.Walking : State.Idle;
                            }
                        }
                    }

                    // Passing int.MaxValue as the target means GetStep never clips, so slow steps
                    // always advance toward larger X. No movement happens while the animator is
                    // frozen at a pause frame.
                    if (!anims.AnimationFinished)
                    {
                        var target = int.MaxValue;
                        var amount = anims.active ? GetStep(target) : 0;
                        MoveHelper.HorizontalMovement(level, amount, self, null);
                        // Holds the animation for stepDelayMax ticks on frames 2 and 8 of
                        // whichever walk animation is playing, which gives the heavy-step rhythm.
                        StopAtFrame(2);
                        StopAtFrame(8);
                        ShakeAtFrame(1);
                        ShakeAtFrame(7);
                    }

                    break;
                case State.ZipToTargetAndGrab:
                    // Moves 8 pixels per tick toward targetX without overshooting. The trail
                    // starts fading once within 20 pixels.
                    if (self.X != targetX)
                    {
                        self.X = Utility.StepTowards(self.X, 8, targetX.Value);
                        var distance = (targetX.Value - self.X).Abs();
                        if (distance < 20)
                        {
                            afterImages.Hide();
                        }
                    }
                    else
                    {
                        // Idle must be set first, because its entry action plays the idle
                        // animation and clears targetX; throwOtus then overrides it at a slowed
                        // custom speed.
                        CurrentState = State.Idle;
                        self.Animator.PlayAnimation("throwOtus");
                        self.Animator.setCustomSpeed(0.05f);
                    }

                    break;
                // Marching footfalls come on entering walk frame 7 (only while remaining is
                // non-zero) and when walk2 ends. Each footfall freezes the animator and sets
                // timer, and the timer branch below decides whether to step again or perform the
                // next march action.
                case State.Marching:
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == @"walk")
                        {
                            anims.PlayAnimation(@"walk2");
                        }
                        else if (anims.AnimationPlaying == @"walk2")
                        {
                            anims.PlayAnimation(@"walk");
                            anims.CurrentFrame = 1;
                            StopFootAndWait();
                        }
                    }

                    if (anims.AnimationPlaying == @"walk" && anims.CurrentFrame == 7 && anims.LastFrame != 7 &&
                        remaining != 0)
                    {
                        StopFootAndWait();
                    }

                    {
                        // Moves only while the animator runs, and GetMovePerFrame yields distance
                        // only on frame changes, so the sprite stands still during each pause.
                        var target = int.MaxValue;
                        var amount = anims.active ? GetStep(target) : 0;
                        MoveHelper.HorizontalMovement(level, amount, self, null);
                    }
                    if (anims.AnimationPlaying == @"walk" || anims.AnimationPlaying == "walk2")
                    {
                        timer--;
                        if (timer <= 0)
                        {
                            // remaining > 0 means a step is under way, so the animator is just
                            // restarted. At 0, a footfall has just happened and the march action
                            // list is consulted.
                            if (remaining > 0)
                            {
                                if (!anims.active || anims.AnimationFinished)
                                {
                                    anims.active = true;
                                }
                            }
                            else
                            {
                                var action = marchActions.HasActionAt(self.X);
                                if (action.HasValue)
                                {
                                    if (action.Value != @"KillOtus")
                                    {
                                        anims.PlayAnimation(@"throwOtus");
                                    }
                                    else
                                    {
                                        CurrentState = State.InstaKillOtus;
                                    }
                                }
                                else
                                {
                                    // No action at this X: resume walking and allow exactly one
                                    // more frame-7 footfall.
                                    anims.active = true;
                                    remaining = 1;
                                }
                            }
                        }
                    }
                    else if (anims.AnimationPlaying == "throwOtus")
                    {
                        // On entering throwOtus frame 1, all held gunners are flung off at -45
                        // degrees (force 6 for a sprite whose spriteID is "Alphonse", 8
                        // otherwise), the list is cleared, and the march action is consumed so it
                        // does not fire again.
                        if (anims.CurrentFrame == 1 && anims.LastFrame != 1)
                        {
                            var performEffect = TextureSprite.CreateSprite(level, "explosionGradient", 256, 256,
                                self.CenterX, self.CenterY + 60, self.Layer);
                            performEffect.zOrder = int.MinValue;
                            var performExploder = new CircleSpreadEffect(level, performEffect);
                            performExploder.AddTo(performEffect);
                            foreach (var t in currentlyStruggling)
                            {
                                var force = t.self.spriteID == "Alphonse" ? 6 : 8;
                                t.Knockback(force, Rad.FromDeg(-45));
                            }

                            AudioManager.PlaySound("MolstromInAdventThrowOtus", "hitWall2");
                            currentlyStruggling.Clear();
                            marchActions.NextAction();
                        }

                        // The shared timer is already at or below zero when a throw starts, unless
                        // something resets it, so walking resumes as soon as no cutscene is
                        // playing.
                        if (anims.AnimationFinished)
                        {
                            timer--;
                            if (timer <= 0 && !level.CutsceneIsPlaying)
                            {
                                anims.PlayAnimation(@"walk");
                            }
                        }
                    }
                    else
                    {
                        timer--;
                        if (timer <= 0)
                        {
                            anims.PlayAnimation(@"walk");
                        }
                    }

                    // The hero coming within 100 pixels horizontally ends the march immediately.
                    var otusDistance = Geometry.Distance(self.X, level.hero.X);
                    if (otusDistance < 100)
                    {
                        CurrentState = State.InstaKillOtus;
                    }

                    break;
                case State.EndMarch:
                    // On entering frame 1 of the throw, each locked character is thrown to a fixed
                    // offset beside the stored sprite used in GetHardcodedThrowTarget.
                    if (self.Animator.CurrentFrame == 1 && self.Animator.LastFrame != 1)
                    {
                        var ending = level.Interactors.Is<EndingCutsceneManager>();
                        var mechTarget = GetHardcodedThrowTarget("Mechanic");
                        var alphTarget = GetHardcodedThrowTarget("Alphonse");
                        ending.ThrowToPositionIfLocked(@"Mechanic", mechTarget.X, mechTarget.Y);
                        ending.ThrowToPositionIfLocked(@"Alphonse", alphTarget.X, alphTarget.Y);
                    }

                    if (self.Animator.AnimationFinished)
                    {
                        CurrentState = State.Idle;
                    }
                    break;
                case State.InstaKillOtus:
                    // Once the timer runs out, the anchor-throw animation is requested on every
                    // tick. The anchor itself is released only on entering frame 6, aimed from 60
                    // pixels above the sprite at the hero's centre.
                    timer--;
                    if (timer <= 0)
                    {
                        self.Animator.PlayAnimation(@"throwAnchor");
                    }

                    if (self.Animator.AnimationPlaying == @"throwAnchor" && self.Animator.CurrentFrame == 6 &&
                        self.Animator.LastFrame != 6)
                    {
                        anchor.ThrowTo(self.Pos.WithOffset(0, -60), level.hero.CenterPos, 0.07f);
                    }

                    // The hero is hurt on each tick that AtMaxDist holds, starting when the anchor
                    // first reaches the hero's position.
                    if (anchor.AtMaxDist)
                    {
                        level.heroMove.HurtPlayer(10000, true, false, true, 30);
                    }

                    break;
                case State.GrabOtus:
                    // The impact effects run once on reaching frame 6: hero shake and flash (only
                    // when the hero is the target), hit lines, sound, a time-stop screen one tick
                    // later, and a strong camera shake.
                    if (anims.ChangedFrameTo(6))
                    {
                        var target = GrabTarget ?? level.hero;
                        if (target == level.hero)
                        {
                            level.heroMove.SetShake(3, 3);
                            level.heroMove.ShaderFlashDelay = 12;
                        }

                        level.effects.CreateHitLines(target.RealDestRect.Center.X, target.RealDestRect.Center.Y, 8);
                        AudioManager.PlaySound("MolstromInAdventGrabOtus", "hitWall2");
                        Delay(1, StopTime);
                        level.cam.SetWildShake(32, 0.3f, 3);
                    }

                    if (GrabTarget == null)
                    {
                        level.hero.angle = (float) Rad.Pi;
                    }

                    // The target is pinned to the hand only on frames that have a defined hold
                    // offset; see GetGrabbedOtusPosition.
                    var grabPos = GetGrabbedOtusPosition();
                    if (grabPos.HasValue)
                    {
                        GrabOtusAt(GrabTarget, grabPos.Value);
                    }

                    break;
                case State.ThrowOtus:
                    // Keeps the target in hand on frame 0 of the throw, then on entering frame 1
                    // launches it with a 12-pixel direction vector: 215 degrees when flipped, -35
                    // degrees otherwise. Targets without IMolstromGrabbable are not thrown.
                    var holdPos = GetGrabbedOtusPosition();
                    if (holdPos.HasValue)
                    {
                        GrabOtusAt(GrabTarget, holdPos.Value);
                    }
                    if (anims.CurrentFrame == 1 && anims.LastFrame != 1)
                    {
                        float direction = self.IsFlipped ? Geometry.Rad(215) : -Geometry.Rad(35);
                        var grabOffset = Geometry.ToVector(12, direction);
                        var target = GrabTarget.ToOption().OrElse(level.hero);
                        var mightBeGrabbable = target.TryGetAnimator<IMolstromGrabbable>();
                        if (mightBeGrabbable.HasValue)
                        {
                            level.cam.SetWildShake(16, 0.3f, 3);
                            level.effects.CreateHitLines(target.RealDestRect.Center.X, target.RealDestRect.Center.Y, 6);
                            AudioManager.PlaySound("MolstromInAdventThrowOtus", "click");
                            AudioManager.PlaySound("MolstromInAdventThrowOtus2", "sndDashAttack");
                            mightBeGrabbable.Value.Throw(grabOffset);
                        }
                    }

                    if (anims.AnimationFinished)
                    {
                        // After the throw animation ends, waits the 60 ticks set on entry. Idle is
                        // set before pickUpAnchor so the idle animation does not overwrite it.
                        timer--;
                        if (timer <= 0)
                        {
                            CurrentState = State.Idle;
                            anims.PlayAnimation("pickUpAnchor");
                        }
                    }

                    break;
                case State.JumpToTarget:
                    // Until the charge animation ends, this return leaves Update entirely, which
                    // also skips the knockback tween below.
                    if (anims.AnimationPlaying == "chargeJump")
                    {
                        if (!anims.AnimationFinished)
                        {
                            return;
                        }

                        anims.PlayAnimation("jump");
                        // gravity.force was zeroed on entry, so the upward force normally applies.
                        // The check skips it only if the sprite is already falling near top speed.
                        if (gravity.force < gravity.MaxFallSpeed - 1)
                        {
                            gravity.force = -jumpForce;
                            gravity.active = true;
                        }

                        level.cam.SetWildShake(24, 0.25f, 3);
                        AudioManager.PlaySound("MolstromInAdventJumpToTarget", "sndScrewInPlace");
                    }

                    // Horizontal drift runs every tick from the launch on, through xPos.
                    xPos += hSpeed;
                    self.X = (int) xPos;
                    if (gravity.force > 0)
                    {
                        anims.PlayAnimation("fall");
                    }

                    // Landing is only accepted once the fall animation is playing, so the ground
                    // check does not end the jump during the rising part.
                    if (anims.AnimationPlaying == "fall" && gravity.CheckBottom())
                    {
                        gravity.force = 0;
                        level.cam.SetWildShake(5, 0.2f, 3);
                        AudioManager.PlaySound("MolstromInAdventLand", "sndCannon");
                        CurrentState = State.Idle;
                    }

                    break;
                case State.Fall:
                    if (gravity.CheckBottom())
                        CurrentState = State.Idle;
                    break;
                case State.HoldingUpRelic:
                    if (ShowRelic)
                    {
                        relicMove.self.SetPosition(self.X - 45, self.Y - 70);
                    }

                    break;
            }

            // The knockback tween is skipped during InstaKillOtus because that state reuses ratio.
            // The shake repeats every 14 ticks for as long as any gunner holds on.
            if (CurrentState != State.InstaKillOtus && currentlyStruggling.Count > 0)
            {
                if (ratio < 1)
                {
                    ratio = Utility.StepTowards(ratio, 0.04f, 1);
                    self.X = (int) Tween.ByFunction(tweenStart.X, tweenTarget.X, ratio, Tween.EaseOutSine);
                }

                if (level.ticks % 14 == 0)
                {
                    SetShakeAmount(2, 0);
                }
            }
        }

        /// <summary>
        /// "Mechanic" lands 68 pixels right of the stored sprite and any other name lands 110
        /// pixels right, both at its Y.
        /// </summary>
        private Vector2 GetHardcodedThrowTarget(string sprname)
        {
            var owly = level.storedSprites["Owlboy"];
            var xOffset = sprname == "Mechanic" ? 68 : 110;
            var x = owly.X + xOffset;
            return new Vector2(x, owly.Y);
        }

        /// <summary>
        /// Marks a footfall: clears remaining so Marching consults its actions next, waits 80 ticks
        /// if gunners are holding on (otherwise no wait), and freezes the animator.
        /// </summary>
        private void StopFootAndWait()
        {
            remaining = 0;
            if (currentlyStruggling.Count > 0)
            {
                timer = 80;
            }
            else
            {
                timer = 0;
            }

            anims.active = false;
            level.cam.SetWildShake(4, 0.25f, 3);
            AudioManager.PlaySound("MolstromInAdventStep", "sndExplosionSmall2");
        }

        /// <summary>
        /// Runs on every Marching entry and adds the crawl animator to the hero each time.
        /// </summary>
        private void BeginCrawl()
        {
            heroCrawl.LoadAdditionalContent();
            level.hero.AddAnimator(heroCrawl);
        }

        private void StopTime()
        {
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 30), -1);
        }

        /// <summary>
        /// A null target means the hero. Grab is called on every tick the target is held, and this
        /// sprite moves to the above layer so it draws over what it holds.
        /// </summary>
        private void GrabOtusAt(TextureSprite target, Vector2 grabPos)
        {
            if (target == null)
            {
                target = level.hero;
            }

            var animator = target.TryGetAnimator<IMolstromGrabbable>();
            if (animator.HasValue)
            {
                animator.Value.Grab(self);
            }

            self.Layer = aboveLayer;
            target.SetPosition(grabPos);
        }

        /// <summary>
        /// On first reaching the frame while animating, this freezes the animator and loads the
        /// timer. Each later tick on that frame counts down until the animator restarts. With
        /// stepDelayMax = 20, the hold lasts 20 ticks, counting the first.
        /// </summary>
        private void StopAtFrame(int frame)
        {
            if (anims.CurrentFrame == frame)
            {
                if (anims.LastFrame != frame && anims.active)
                {
                    anims.active = false;
                    timer = stepDelayMax;
                }

                timer--;
                if (timer <= 0)
                {
                    anims.active = true;
                }
            }
        }

        /// <summary>
        /// Each new footfall moves the factor 0.1 closer to 1. After SetStepVolFactor(0), the first
        /// step gives a shake of 3 and a third sound argument of -28.8; by the tenth step these are
        /// 12 and 0.
        /// </summary>
        private void ShakeAtFrame(int frame)
        {
            if (anims.CurrentFrame == frame && anims.LastFrame != frame)
            {
                audioFootstepFactor = Utility.StepTowards(audioFootstepFactor, 0.1f, 1);
                level.cam.SetWildShake((int) (2 + 10 * audioFootstepFactor), 0.3f, 3);
                var audioPan = Tween.ByFunction(-32, 0, audioFootstepFactor, Tween.LinearTween);
                AudioManager.PlaySound("MolstromInAdventShakeAtFrame", "sndExplosionSmall2", audioPan);
            }
        }

        public void SetStepVolFactor(float f)
        {
            audioFootstepFactor = f;
        }

        /// <summary>
        /// Starts from the frame's move distance and lowers it one pixel at a time until it no
        /// longer passes the target. For example, X = 100, target 104 and a distance of 9 gives 4.
        /// Moving left, X = 100, target 97 and a distance of 5 gives -3. The final branch compares
        /// the field targetX, not the parameter.
        /// </summary>
        private int GetStep(int target)
        {
            var movement = GetMovePerFrame();
            if (target > self.X)
            {
                for (; movement + self.X > target; movement--)
                {
                }
            }
            else if (target < self.X)
            {
                for (; self.X - movement < target; movement--)
                {
                }

                movement = -movement;
            }
            else if (targetX == self.X)
            {
                movement = 0;
            }

            return movement;
        }

        /// <summary>
        /// Distance is returned only on the tick the frame changes, so movement comes in per-frame
        /// jumps. A full walk cycle over frames 1 to 10 covers 33 pixels, and walk2 adds 5 each on
        /// frames 0 and 1. Any other frame or animation gives 0.
        /// </summary>
        private int GetMovePerFrame()
        {
            if (anims.AnimationPlaying == "walk" && anims.CheckFrameChange())
            {
                {
                    var currentFrame = anims.CurrentFrame;
                    switch (currentFrame)
                    {
                        case 1:
                            return 2;
                        case 2:
                            return 2;
                        case 3:
                            return 3;
                        case 4:
                            return 2;
                        case 5:
                            return 5;
                        case 6:
                            return 9;
                        case 7:
                            return 1;
                        case 8:
                            return 3;
                        case 9:
                            return 1;
                        case 10:
                            return 5;
                    }
                }
            }

            if (anims.AnimationPlaying == "walk2" && anims.CheckFrameChange())
            {
                switch (anims.CurrentFrame)
                {
                    case 0:
                        return 5;
                    case 1:
                        return 5;
                    default:
                        return 0;
                }
            }

            return 0;
        }

        public void Crunch()
        {
            level.heroMove.SetShake(3, 3);
            level.heroMove.ShaderFlashDelay = 7;
            level.cam.SetWildShake(16, 0.3f, 3);
            AudioManager.PlaySound("MolstromInAdventCrunch", "sndRockSmash2", 6);
        }

        private void DestroyRelic()
        {
            relicMove.Hide();
            level.cam.SetWildShake(16, 0.25f, 3);
        }

        /// <summary>
        /// Destruction is put off by one tick through Delay, not done while iterating the pool's
        /// active list.
        /// </summary>
        private void DestroyWreath()
        {
            foreach (var particle in wreath.ActiveParticles)
            {
                Delay(1, particle.self.destroy);
            }
        }

        /// <summary>
        /// Hand offsets per animation frame, mirrored when the sprite is flipped, then shifted by
        /// (+2, -68). For example, unflipped at Pos (500, 300) on grabOtus frame 6 gives (543,
        /// 284), then (545, 216). Vector2.Zero stands for "no hold frame" and yields None.
        /// </summary>
        private Option<Vector2> GetGrabbedOtusPosition()
        {
            var xDir = self.IsFlipped;
            var frame = self.Animator.CurrentFrame;
            var currentAnim = self.Animator.AnimationPlaying;
            Vector2 grabPos = Vector2.Zero;
            if (currentAnim == "grabOtus")
            {
                switch (frame)
                {
                    case 5:
                        grabPos = self.Pos + new Vector2(xDir ? -38 : 38, 1);
                        break;
                    case 6:
                    case 7:
                        grabPos = self.Pos + new Vector2(xDir ? -43 : 43, -16);
                        break;
                    case 8:
                    case 9:
                        grabPos = self.Pos + new Vector2(xDir ? -42 : 42, -15);
                        break;
                }
            }

            if (currentAnim == "throwOtus" && frame == 0)
            {
                grabPos = self.Pos + new Vector2(xDir ? -42 : 42, -15);
            }

            if (grabPos != Vector2.Zero)
            {
                grabPos.X += 2;
                grabPos.Y += -68;
                return grabPos;
            }

            return Option<Vector2>.None;
        }
    }
}
