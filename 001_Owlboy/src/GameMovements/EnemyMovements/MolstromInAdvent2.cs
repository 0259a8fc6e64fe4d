/*
 * Drives a large scripted enemy through a state machine whose states are named in the State enum.
 * Public methods such as WalkTo, JumpTo, GrabAtXPosition and SetState store targets or speeds and
 * then assign CurrentState. The setter starts that state's animation and its one-time effects, and
 * Update runs the per-frame work for the current state, usually ending by setting it back to Idle.
 * Nested helpers handle the rest: a thrown anchor that beats CityDefender interactors, a chain of
 * after-image clones, a fading wreath particle and an ordered list of march actions.
 * LoadAdditionalContent must run before the Attack state is used, because it creates the anchor;
 * on the "advent" level it also finds the tower used by GrabBuilding and ThrowBuilding.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Owlboy.Shaders;
using GamedevUtility;
using static GamedevUtility.Option;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Members such as anims, gravity, Delay and _spriteHandler are not declared here, so they come
    /// from its base types.
    /// </summary>
    public class MolstromInAdvent2 : MolstromBase
    {
        /// <summary>
        /// Public so that the nested anchor can shake the body when the anchor comes back past it;
        /// the constructor attaches it to self.
        /// </summary>
        public ShakerMovement shakeMove;
        /// <summary>
        /// Pairs each x threshold with an action name, and they are read strictly in the order
        /// added. HasActionAt reports only the entry at currentIndex, and keeps reporting it until
        /// NextAction advances. For example, after AddPosition(300, "roar"), HasActionAt(301) gives
        /// "roar" while HasActionAt(300) gives nothing, because the test is strict.
        /// </summary>
        private class MarchActions
        {
            /// <summary>
            /// AddPosition is the only writer of the two lists, so they always have the same length
            /// and share indexes.
            /// </summary>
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
            public Option<string> HasActionAt(int x)
            {
                // When no position exists at currentIndex, for example once every entry has been
                // passed, HasValue is false and no action is reported.
                var position = Option.GetMaybe(positions, currentIndex);
                if (position.HasValue && x > position.Value)
                {
                    // lastAction keeps the most recently reported action name, even after
                    // NextAction moves on.
                    lastAction = actions[currentIndex];
                    
                    return actions[currentIndex];
                }
                return (string)null;
            }
            public void NextAction() => currentIndex++;
        }
        /// <summary>
        /// Wreath particle: it plays "start" and then "loop", and it only fades once Fade has given
        /// it a nonzero speed. When its alpha reaches zero it destroys itself. Starting from an
        /// alpha of 1 at 0.02 per update, that takes 50 updates.
        /// </summary>
        private class Wreath : BaseParticle
        {
            /// <summary>
            /// Defaults to 0, so the alpha does not change until Fade is called.
            /// </summary>
            float fadeOutSpeed;
            public Wreath(Level level, TextureSprite self) : base(level, self)
            {
                self.CreateAnimations(level, 2);
                self.DefineAnimation(6, 0, 0, 0.06f, 1, "start");
                self.DefineAnimation(7, -1, 0, 0.06f, -1, "loop");
                self.spriteID = "Wreath";
            }
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                self.Alpha -= fadeOutSpeed;
                if (self.Alpha <= 0f) { self.destroy(); }
            }
            /// <summary>
            /// Replays the "start" animation whenever the particle is reset, so a reused wreath
            /// begins with its intro again.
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
        /// The relic prop is created hidden in the constructor and is then shown or hidden through
        /// ShowRelic and DestroyRelic.
        /// </summary>
        private readonly Relic relicMove;

        /// <summary>
        /// Assigned only in LoadAdditionalContent, so it is null until then; entering the Attack
        /// state dereferences it.
        /// </summary>
        private MolstromAdventAnchor2 anchor;

        /// <summary>
        /// Assigned only when the level's fileName is "advent". Both GrabBuilding and ThrowBuilding
        /// call into it, so those states rely on that level.
        /// </summary>
        private BrokenTowerCenter tower;
        /// <summary>
        /// Start of the DestroyCity jump tween. The position is interpolated from tweenStart to
        /// tweenTarget as ratio grows toward 1.
        /// </summary>
        private Vector2 tweenStart;
        private Vector2 tweenTarget;
        /// <summary>
        /// Destination X shared by Walking, WalkWithSpeed, WalkingSlowly and ZipToTargetAndGrab.
        /// The Idle entry clears it, and Walking and WalkWithSpeed read .Value, so it must be set
        /// before either of those is entered.
        /// </summary>
        private Option<int> targetX;
        /// <summary>
        /// Fractional X accumulator: sub-pixel speeds add up here and self.X takes the truncated
        /// value. With hSpeed 0.5 from 100, the steps go 100.5 (X stays 100) and then 101 (X
        /// becomes 101).
        /// </summary>
        private float xPos;
        private float hSpeed;
        private float jumpForce;
        private float ratio;
        /// <summary>
        /// Shared countdown, used by ThrowOtus for its wait after the animation and by StopAtFrame
        /// for the step pause.
        /// </summary>
        private int timer;
        /// <summary>
        /// Number of updates a slow step pauses on frames 2 and 8. The default is 20, and
        /// SetStepDelayMax changes it.
        /// </summary>
        private int stepDelayMax = 20;
        /// <summary>
        /// Slow steps left in WalkingSlowly. One is used up each time walk2 finishes and walk
        /// restarts.
        /// </summary>
        private int remaining;
        /// <summary>
        /// Remaining crush bursts. While it is positive, Update spends one every 5 ticks, so the
        /// Saiyan value of 35 lasts about 175 ticks.
        /// </summary>
        private int crushRelicDelay;
        private SpriteList crushEffectLayer;
        /// <summary>
        /// Pitch of the rumble loop during GrabBuilding. It starts from the field default and is
        /// never reset, so a later grab keeps the pitch already reached.
        /// </summary>
        private float rumblePitchFactor;
        private GameCue rumbleCue;
        /// <summary>
        /// Updates to wait in GrabBuilding before the rumble loop starts playing.
        /// </summary>
        private int rumbleSoundDelay;
        /// <summary>
        /// Number of updates the Stomp state keeps spawning rising explosions; its entry sets 70.
        /// </summary>
        private int stompEffectDelay;
        private int stompYOffset;
        private bool isDestroyShakeStarted;
        private float destroyShakeFactor;
        /// <summary>
        /// Pool created with a single wreath particle, placed when Saiyan is entered.
        /// </summary>
        private readonly Pool<ReuseSprite> wreath;
        private bool m_showRelic;
        /// <summary>
        /// Trail of clones shown while zipping toward a grab target and faded out near the target.
        /// </summary>
        private readonly MolstromAfterImages afterImages;
        private readonly MarchActions marchActions;
        private readonly WildShakeMovement wildShake;
        /// <summary>
        /// Layer that the body moves to while holding a grabbed sprite, taken from the level's
        /// layer lookup in the constructor.
        /// </summary>
        private readonly SpriteList aboveLayer;

        /// <summary>
        /// The member names double as strings for SetState, IsState and GetState, so renaming a
        /// member changes what those accept and return.
        /// </summary>
        private enum State
        {
            Idle, Walking, WalkingSlowly, WalkWithSpeed, GrabOtus, ThrowOtus,
            JumpToTarget, HoldingUpRelic, Saiyan, Attack, Fall,
            GrabBuilding, ThrowBuilding, DestroyCity, ZipToTargetAndGrab,
            Stomp
        };
        private State m_state;
        /// <summary>
        /// Builds the hidden relic prop, the wreath pool, the after-images and a camera target. It
        /// then enters Idle through the property so that the idle animation plays and targetX is
        /// cleared.
        /// </summary>
        public MolstromInAdvent2(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            // The relic prop is created invisible, and relicMove.Hide keeps it that way until
            // ShowRelic is set.
            TextureSprite prop = TextureSprite
                .CreateSprite(level, "Characters\\Molstrom\\relic_22x29_strip12", 22, 29, self.Layer, true);
            prop.Visible = false;
            relicMove = new Relic(level, prop);
            relicMove.AddTo(prop);
            relicMove.Hide();
            wreath = Pool.Populate<Wreath>(level, 1, "Characters\\Molstrom\\powerWreath_133x97", 133, 97);

            marchActions = new MarchActions();
            wildShake = new WildShakeMovement(level, level.hero, 0, 1f, 0, true);
            afterImages = new MolstromAfterImages(level, self);

            // The camera target sprite carries a MolstromCamTarget animator given self.
            // UpdateOffscreen keeps it updating when it is off screen.
            TextureSprite zoomTarget = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, self.Pos, self.Layer);
            zoomTarget.UpdateOffscreen = true;
            zoomTarget.AddAnimator(new MolstromCamTarget(level, zoomTarget, self));

            // The lookup is given three layer names, and its Value is taken without checking, so a
            // layer must exist under one of them.
            var aboveLayer = level.layerDictionary
                .GetMaybe("aboveLayer", "above1", "frontLayer");

            this.aboveLayer = aboveLayer.Value;

            CurrentState = State.Idle;
            // Adds it to the level's interactor list, the same list searched for BrokenTowerCenter
            // and CityDefender in this file.
            level.AddToInteractors(this);
            rumbleCue = new GameCue("rumbleLoop");
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // Stomp explosions start at this Y and rise 2 pixels per update. The value is not
            // reset on entering Stomp.
            stompYOffset = 874; // Advent Cliff

            // ThrowBuilding asks for 50 small explosions in a single update, and Stomp asks for
            // one per update.
            level.effects.PrepareSmallExplosions(100);
            // Fixed to the starting layer. GrabOtusAt later moves self.Layer to aboveLayer, but
            // crush bursts stay on this layer.
            crushEffectLayer = self.Layer;
        }
        /// <summary>
        /// Creates the anchor sprite 60 pixels above the body. The anchor animator is added to
        /// Molstrom's own sprite rather than to the anchor sprite, so it updates along with the
        /// body.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var anchorSpr = TextureSprite.CreateSprite(level, "Levels//DungeonPirate//spr_Anchor_94x94_strip8", 94, 94, self.X, self.Y - 60, self.Layer, true);
            anchor = new MolstromAdventAnchor2(level, anchorSpr, this);
            self.AddAnimator(anchor);

            if (level.fileName == "advent")
            {
                tower = level.Interactors.Is<BrokenTowerCenter>();
            }
        }
        /// <summary>
        /// Setting true shows the relic and spawns an invisible helper sprite that runs a
        /// HueFadeEffect. Its fade starts after the 240 delay and moves 0.05 per step. Setting
        /// false only hides the relic. Each true assignment spawns another helper.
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
                    TextureSprite hueComp = TextureSprite.CreateSprite(level, "white", 32, 32, self.Pos, self.Layer);
                    hueComp.Visible = false;
                    var hueEffect = new HueFadeEffect(level, hueComp, 30f, 30f, 0f, 10f, -20f);
                    hueEffect.SetFadeDelay(delay);
                    hueEffect.SetFadePerStep(0.05f);
                    hueEffect.AddTo(hueComp);
                }
                else
                {
                    relicMove.Hide();
                }
            }
        }
        /// <summary>
        /// Takes effect the next time StopAtFrame begins a pause.
        /// </summary>
        public void SetStepDelayMax(int i)
        {
            stepDelayMax = i;
        }
        /// <summary>
        /// Starts a series of crush bursts; Update spawns one every 5 ticks until the count runs
        /// out.
        /// </summary>
        public void SetCrushRelicDelay(int d)
        {
            crushRelicDelay = d;
        }
        /// <summary>
        /// PullDelay and MaxPull are both set to maxPull.
        /// </summary>
        public void SetFallSpeed(float fallSpeed, float maxPull)
        {
            gravity.MaxFallSpeed = fallSpeed;
            gravity.PullDelay = gravity.MaxPull = maxPull;
        }

        /// <summary>
        /// When null, the hero is the sprite that gets grabbed and thrown.
        /// </summary>
        public TextureSprite GrabTarget { get; set; }
        /// <summary>
        /// Every assignment runs the entry work of the new state, including assigning the current
        /// state again. Leaving Saiyan destroys the wreath first.
        /// </summary>
        private State CurrentState
        {
            get => m_state;
            set
            {
                if (m_state == State.Saiyan && value != m_state)
                {
                    DestroyWreath();
                }
                m_state = value;
                switch (m_state)
                {
                    case State.Idle:
                        self.Animator.PlayAnimation("idle");
                        targetX = Option<int>.None;
                        break;
                    case State.Walking:
                    case State.WalkingSlowly:
                    case State.WalkWithSpeed:
                        
                        // If a walk half is already playing, walk restarts at frame 1, the same
                        // frame Update uses when going from walk2 back to walk. This keeps the
                        // stride continuous when WalkingSlowly switches to Walking.
                        string playing = anims.AnimationPlaying;
                        bool sameAnimation = playing == "walk" || playing == "walk2";
                        anims.PlayAnimation("walk");
                        if (sameAnimation)
                        {
                            anims.CurrentFrame = 1;
                        }
                        break;
                    // Shakes the camera, puts a spread-dust burst at the feet facing the same way
                    // as the body, and shows the after-images. It then stops the body's animator
                    // so that the current pose is held during the zip.
                    case State.ZipToTargetAndGrab:
                        level.cam.SetWildShake(5, 0.2f, 3);

                        TextureSprite spreadEffect = TextureSprite.CreateSprite(level, 
                            "Effects\\spreadDust_58x52_strip17", 
                            58, 52, 
                            self.collisionRect.Center.X, 
                            self.collisionRect.Bottom + 8,
                            self.Layer, 
                            true);
                        
                        spreadEffect.Alpha = 0.75f;
                        spreadEffect.AddAnimator(new LightweightAnimator(level, spreadEffect, 17, 0.06f, false, false));
                        spreadEffect.AddAnimator(new FadeOutAndDestroy(level, spreadEffect, 0.025f, 25, false));
                        spreadEffect.setOriginBottom();
                        spreadEffect.IsFlipped = self.IsFlipped;
                        afterImages.Show();
                        self.Animator.active = false;
                        break;
                    case State.GrabOtus:
                        self.Animator.PlayAnimation("grabOtus");
                        break;
                    case State.ThrowOtus:
                        // After throwOtus finishes, Update waits these 60 updates before going
                        // back to Idle.
                        timer = 60;
                        level.hero.RemoveAnimator<WildShakeMovement>();
                        self.Animator.PlayAnimation("throwOtus");
                        break;
                    case State.JumpToTarget:
                        // Seeds xPos from X. Zeroing the force lets the force check in Update
                        // pass, so the jump impulse is applied once chargeJump ends.
                        xPos = self.X;
                        self.Animator.PlayAnimation("chargeJump");
                        gravity.force = 0f;
                        break;
                    case State.HoldingUpRelic:
                        self.Animator.PlayAnimation("takeOutRelic");
                        break;
                    // Flashes the screen and places the wreath at (X - 1, Y - 104) on the sprite
                    // layer. It queues 35 crush bursts and hides the relic through DestroyRelic.
                    case State.Saiyan:
                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.02f);
                        self.Animator.PlayAnimation("saiyan");
                        wreath.PlaceParticle(self.X - 1, self.Y - 104, level.spriteLayer);
                        crushRelicDelay = 35;
                        DestroyRelic();
                        break;
                    case State.Fall:
                        self.Animator.PlayAnimation("fall");
                        // The fall starts at the maximum fall speed instead of accelerating from
                        // zero.
                        gravity.force = gravity.MaxFallSpeed;
                        gravity.active = true;
                        break;
                    case State.GrabBuilding:
                        anims.PlayAnimation("grabFloor");
                        // The rumble loop starts 30 updates after the grab begins.
                        rumbleSoundDelay = 30;
                        break;
                    case State.ThrowBuilding:
                        // Clears the offsets copied from the tower during GrabBuilding, then sets
                        // a pull of 0.08 for the thrown hop.
                        self.offsetX = 0;
                        self.offsetY = 0;
                        gravity.PullDelay = gravity.MaxPull = 0.08f;
                        anims.PlayAnimation("grabFloorPull");
                        rumbleCue.Stop();
                        break;
                    case State.Attack:
                        self.Animator.PlayAnimation("throwAnchor", true, 5);
                        // Moves the anchor back to 60 pixels above the body, where
                        // LoadAdditionalContent created it, before launching it.
                        anchor.self.SetPosition(self.X, self.Y - 60);
                        anchor.Throw();
                        AudioManager.PlaySound("MolstromInAdvent2ThrowAnchor", "sndDashAttack");
                        break;
                    case State.DestroyCity:
                        self.Animator.PlayAnimation("chargeJump");
                        tweenStart = self.Pos;
                        break;
                    // Shakes the camera and places a large spreading gradient behind the body. It
                    // then scatters explosion clouds from x = 140 toward the body, one per 48
                    // pixels of distance. With X = 380 the loop runs for i = 140, 188, 236, 284
                    // and 332, which makes 5 clouds. With X at or below 140 there are none.
                    case State.Stomp:
                        self.Animator.PlayAnimation("chargeStomp2", true);
                        AudioManager.PlaySound("MolstromInAdvent2ChargeStomp", "incomingExplode");
                        level.cam.SetWildShake(32, 0.25f, 3);
                        stompEffectDelay = 70;
                        TextureSprite bigExplosive = TextureSprite.CreateSprite(level,
                            "explosionGradient",
                            256, 256,
                            self.CenterX, self.CenterY + 60,
                            self.Layer, true);
                        // The lowest possible zOrder on the layer.
                        bigExplosive.zOrder = int.MinValue;
                        var circleSpread = new CircleSpreadEffect(level, bigExplosive);
                        circleSpread.AddTo(bigExplosive);

                        for (int i = 140; i < self.X; i += 48)
                        {
                            var rnd = 140 + Utility.Randomize(self.X - 140);
                            Vector2 explosionPos = new Vector2(rnd, stompYOffset - Utility.Randomize(64));
                            level.effects.CreateExplosionCloud(explosionPos, self.Layer);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Finds the named NPC, adds a Knockbacked animator the first time, and reuses it after
        /// that. The angle is given in degrees and converted to radians before the knockback.
        /// </summary>
        public void KnockbackSprite(string spriteName, float force, float angle)
        {
            AudioManager.PlaySound("MolstromInAdvent2KnockbackSprite", "crush");
            TextureSprite other = (TextureSprite)level.npcList[spriteName];
            if (!other.HasAnimator<Knockbacked>())
            {
                var knokd = new Knockbacked(level, other);
                knokd.Knockback(force, angle.AsDeg().Rad);
                other.AddAnimator(knokd);
            }
            else
            {
                var knokd = other.MustGetAnimator<Knockbacked>();
                knokd.Knockback(force, angle.AsDeg().Rad);
            }
        }
        /// <summary>
        /// Sets both walk halves to the same speed so the stride keeps one tempo.
        /// </summary>
        public void SetWalkAnimDelay(float spd)
        {
            int walk1Index = anims.GetAnimNum("walk");
            int walk2Index = anims.GetAnimNum("walk2");

            anims.setAnimationSpeed(walk1Index, spd);
            anims.setAnimationSpeed(walk2Index, spd);
        }
        public void AddMarchAction(int x, string action)
        {
            marchActions.AddPosition(x, action);
        }
        /// <summary>
        /// Update moves by the walk frame table without overshooting, and goes to Idle once X
        /// equals the target exactly.
        /// </summary>
        public void WalkTo(int target, bool fast)
        {
            targetX = target;
            CurrentState = State.Walking;
        }
        /// <summary>
        /// Moves at a constant speed that does not depend on the animation frames. A target equal
        /// to the current X gives a negative speed, and the X &lt;= target check then returns to
        /// Idle on the next update.
        /// </summary>
        public void WalkWithSpeed(int target, float speed, float animDelay)
        {
            targetX = target;
            xPos = self.X;
            CurrentState = State.WalkWithSpeed;
            anims.setAnimationSpeed("walk", animDelay);
            anims.setAnimationSpeed("walk2", animDelay);
            if (target > xPos) {
                hSpeed = speed;
            }
            else {
                hSpeed = -speed;
            }
        }
        /// <summary>
        /// A target of 0 leaves targetX as it is, so x = 0 cannot be given as a destination. When
        /// the steps run out the state becomes Walking if targetX has a value, and Idle otherwise.
        /// </summary>
        public void TakeSlowSteps(int steps, int target = 0)
        {
            remaining = steps;
            if (target != 0) { targetX = target; }
            CurrentState = State.WalkingSlowly;
        }
        /// <summary>
        /// The jump impulse is applied only once chargeJump finishes. The horizontal speed is added
        /// every update until landing.
        /// </summary>
        public void JumpTo(float jumpForce, float hSpeed = 3.2f)
        {
            this.jumpForce = jumpForce;
            this.hSpeed = hSpeed;
            gravity.IgnoreTop = true;
            CurrentState = State.JumpToTarget;
        }
        /// <summary>
        /// Update moves X toward the target with Utility.StepTowards at 8 per update.
        /// </summary>
        public void GrabAtXPosition(int x)
        {
            targetX = x;
            CurrentState = State.ZipToTargetAndGrab;
        }

        /// <summary>
        /// Only starts the fade. IsWreathFaded becomes true once no wreath particles are active
        /// while the state is still Saiyan.
        /// </summary>
        public void FadeWreath()
        {
            foreach (var particle in wreath.ActiveParticles)
            {
                particle.MustGetAnimator<Wreath>().Fade();
            }
        }
        public bool IsWreathFaded()
        {
            return CurrentState == State.Saiyan && wreath.ActiveParticles.Count == 0;
        }
        /// <summary>
        /// Replaces the body with a split-city sprite, points the camera at it 92 pixels higher,
        /// and then destroys the body. Destroying it also removes the after-image clones that
        /// follow it.
        /// </summary>
        public void DestroyCity()
        {
            String graph = "Characters\\Molstrom\\SplitAdvent\\splitAdvent_185x190";
            TextureSprite sp = TextureSprite.CreateSprite(level, graph, 185, 190, self.X, self.Y, self.Layer, true);
            sp.AddAnimator(new MolstromSplitAdvent(level, sp));

            AudioManager.PlaySound("MolstromInAdvent2DestroyCity", "guardianPullAway");
            level.cam.SetShakeAmount(16f, 1f);
            level.cam.setTarget(sp);
            level.cam.SetCamTargetOffset(0, -92);
            self.Visible = false;
            self.destroy();
        }
        /// <summary>
        /// Enum.Parse is case-sensitive and throws on a name that is not a State member. A parsed
        /// state runs the same entry work as a direct assignment.
        /// </summary>
        public void SetState(string state)
        {
            CurrentState = (State)Enum.Parse(typeof(State), state);
        }
        public bool IsState(string state)
        {
            return GetState() == state;
        }
        public string GetState()
        {
            return Enum.GetName(typeof(State), CurrentState);
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // When the animator is inactive nothing below runs, including the crush bursts.
            if (!active) { return; }

            // A burst is spawned on every fifth tick. The last burst of a series fades at 0.01 per
            // step.
            if (crushRelicDelay > 0 && level.ticks % 5 == 0)
            {
                crushRelicDelay--;
                TextureSprite bigExplosive = TextureSprite.CreateSprite(level,
                    "explosionGradient",
                    256, 256,
                    self.CenterX, self.CenterY + 60,
                    crushEffectLayer, true);
                bigExplosive.zOrder = int.MinValue;
                var spreadEffect = new CircleSpreadEffect(level, bigExplosive);
                spreadEffect.AddTo(bigExplosive);

                if (crushRelicDelay <= 0)
                {
                    spreadEffect.SetAlphaPerStep(0.01f);
                }
            }

            switch (CurrentState)
            {
                // walk and walk2 alternate each time one finishes. Footfalls on frames 1 and 7
                // shake the camera. GetStep limits each move so X lands on targetX exactly, which
                // the equality check needs.
                case State.Walking:
                {
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == "walk")
                        {
                            anims.PlayAnimation("walk2");
                        }
                        else if (anims.AnimationPlaying == "walk2")
                        {
                            anims.PlayAnimation("walk");
                            anims.CurrentFrame = 1;
                        }
                    }
                    ShakeAtFrame(1);
                    ShakeAtFrame(7);
                    int animStep = GetStep(targetX.Value);
                    MoveHelper.HorizontalMovement(level, animStep, self);
                    if (self.X == targetX.Value)
                    {
                        CurrentState = State.Idle;
                    }
                }
                break;
                case State.WalkWithSpeed:
                {
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == "walk")
                        {
                            anims.PlayAnimation("walk2");
                        }
                        else if (anims.AnimationPlaying == "walk2")
                        {
                            anims.PlayAnimation("walk");
                            anims.CurrentFrame = 1;
                        }
                    }
                    ShakeAtFrame(1);
                    ShakeAtFrame(7);

                    // Moving right ends once X reaches or passes the target; moving left ends once
                    // X is at or below it.
                    xPos += hSpeed;
                    self.X = (int)xPos;
                    if (hSpeed > 0f)
                    {
                        if (self.X >= targetX.Value) {
                            CurrentState = State.Idle;
                        }
                    }
                    else if (self.X <= targetX.Value) 
                    {
                        CurrentState = State.Idle;
                    }
                }
                break;
                // Each finished walk2 counts one step. Movement uses GetStep with int.MaxValue, so
                // slow steps always move toward larger X and ignore targetX. While StopAtFrame has
                // paused the animator the step is 0, so the body stands still.
                case State.WalkingSlowly:
                {
                    if (anims.AnimationFinished)
                    {
                        if (anims.AnimationPlaying == "walk")
                        {
                            anims.PlayAnimation("walk2");
                        }
                        else if (anims.AnimationPlaying == "walk2")
                        {
                            anims.PlayAnimation("walk");
                            anims.CurrentFrame = 1;
                            remaining--;
                            if (remaining <= 0)
                            {
                                CurrentState = targetX.HasValue ? State.Walking : State.Idle;
                            }
                        }
                    }

                    if (!anims.AnimationFinished)
                    {
                        int tx = int.MaxValue;
                        int animStep = anims.active ? GetStep(tx) : 0;
                        MoveHelper.HorizontalMovement(level, animStep, self);
                        StopAtFrame(2);
                        StopAtFrame(8);

                        ShakeAtFrame(1);
                        ShakeAtFrame(7);
                    }
                }
                break;
                case State.ZipToTargetAndGrab:
                    {
                        // After-images start fading once the body is within 20 pixels of the
                        // target.
                        if (self.X != targetX)
                        {
                            self.X = Utility.StepTowards(self.X, 8, targetX.Value);
                            var dist = Utility.Abs(self.X - targetX.Value);
                            if (dist < 20)
                            {
                                afterImages.Hide();
                            }
                        }
                        else
                        {
                            // Entering Idle plays idle and clears targetX. throwOtus is then
                            // played over it at a custom speed, so the state is Idle while the
                            // throw pose shows.
                            CurrentState = State.Idle;
                            self.Animator.PlayAnimation("throwOtus");
                            self.Animator.setCustomSpeed(0.05f);
                        }
                        break;
                    }
                case State.GrabOtus:
                {
                    if (anims.ChangedFrameTo(6))
                    {
                        level.heroMove.SetShake(3f, 3f);
                        level.heroMove.ShaderFlashDelay = 12;
                        level.effects.CreateHitLines(level.hero.RealDestRect.Center.X + 70, level.hero.RealDestRect.Center.Y, 8);

                        AudioManager.PlaySound("MolstromInAdvent2GrabOtus", "hitWall2");

                        Delay(1, StopTime);
                        level.cam.SetWildShake(32, 0.3f, 3);
                    }

                    if (GrabTarget == null)
                    {
                        level.hero.angle = (float)Rad.Pi;
                    }
                    var otusPos = GetGrabbedOtusPosition();
                    if (otusPos.HasValue)
                    {
                        GrabOtusAt(GrabTarget, otusPos.Value);
                    }
                }
                break;
                // The grabbed sprite is still positioned on frame 0 of throwOtus. From frame 1 on
                // it is released and thrown with force 12, at -35 degrees or its mirror, 215
                // degrees, when the body is flipped.
                case State.ThrowOtus:
                {
                    var otusPos = GetGrabbedOtusPosition();
                    if (otusPos.HasValue)
                    {
                            GrabOtusAt(GrabTarget, otusPos.Value);
                    }

                    if (anims.CurrentFrame == 1 && anims.LastFrame != 1)
                    {
                        float zAngle = self.IsFlipped ? Geometry.Rad(215) : -Geometry.Rad(35);
                        Vector2 throwForce = Geometry.ToVector(12f, zAngle);
                        var target = Option.ToOption(GrabTarget).OrElse(level.hero);
                        var grabable = target.TryGetAnimator<IMolstromGrabbable>();
                        if (grabable.HasValue)
                        {
                            level.cam.SetWildShake(16, 0.3f, 3);
                            int x = level.hero.RealDestRect.Center.X;
                            int y = level.hero.RealDestRect.Center.Y;
                            level.effects.CreateHitLines(x, y, 6);
                            AudioManager.PlaySound("MolstromInAdvent2ThrowOtus", "click");
                            AudioManager.PlaySound("MolstromInAdvent2ThrowOtus2", "sndDashAttack");
                            grabable.Value.Throw(throwForce);
                        }
                    }
                    if (anims.AnimationFinished)
                    {
                        // Counts down the 60 updates set on entry after the animation has
                        // finished, then goes to Idle with pickUpAnchor playing.
                        if (--timer <= 0)
                        {
                            CurrentState = State.Idle;
                            anims.PlayAnimation("pickUpAnchor");
                        }
                    }
                }
                break;
                case State.JumpToTarget:
                    if (anims.AnimationPlaying == "chargeJump")
                    {
                        // Returns from Update entirely until chargeJump ends.
                        if (!anims.AnimationFinished) { return; }

                        anims.PlayAnimation("jump");
                        // Entry zeroed the force, so this check passes and the jump gets the
                        // negative impulse -jumpForce.
                        if (gravity.force < gravity.MaxFallSpeed - 1f)
                        {
                            gravity.force = -jumpForce;
                            gravity.active = true;
                        }
                        level.cam.SetWildShake(24, 0.25f, 3);

                        AudioManager.PlaySound("MolstromInAdvent2JumpToTarget", "sndExplosionSmall");
                    }
                    
                    xPos += hSpeed;
                    self.X = (int)xPos;
                    if (gravity.force > 0f) { anims.PlayAnimation("fall"); }
                    // Once the body drops below the camera's bottom edge, the camera is pinned at
                    // its current position.
                    if (self.Y > level.cam.Bottom()) {
                        level.cam.setTarget(level.cam.x, level.cam.y);
                    }
                    // A landing counts only during the fall animation, which starts once the force
                    // turns downward.
                    if (anims.AnimationPlaying == "fall" && gravity.CheckBottom())
                    {
                        gravity.force = 0f;
                        CurrentState = State.Idle;
                    }
                    break;
                case State.Fall:
                    if (gravity.CheckBottom())
                    {
                        CurrentState = State.Idle;
                    }
                    break;
                case State.HoldingUpRelic:
                    // While shown, the relic is held at (X - 45, Y - 70) every update.
                    if (ShowRelic)
                    {
                        relicMove.self.SetPosition(self.X - 45, self.Y - 70);
                    }
                    break;
                case State.GrabBuilding:
                {
                    // The rumble starts after its delay, and its pitch then rises 0.05 per update
                    // until it reaches 1. From 0 that takes 20 updates.
                    if (rumbleSoundDelay > 0)
                    {
                        rumbleSoundDelay--;
                        if (rumbleSoundDelay <= 0)
                        {
                            rumbleCue.Play();
                        }
                    }
                    else if (rumblePitchFactor < 1f)
                    {
                        rumblePitchFactor += 0.05f;
                        rumbleCue.SetPitch(rumblePitchFactor);
                    }
                    
                    // The tower starts breaking on the update frame 3 is entered. The body then
                    // copies the tower's offsets so both shake together.
                    if (anims.CurrentFrame == 3 && anims.LastFrame != 3)
                    {
                        tower.StartBreaking();
                    }

                    self.offsetX = tower.self.offsetX;
                    self.offsetY = tower.self.offsetY;
                }
                break;
                case State.ThrowBuilding:
                {
                    TextureSpriteAnimator anim = anims;
                    bool isPull = anim.AnimationPlaying == "grabFloorPull";
                    // On entering frame 1 of grabFloorPull, it hops up with force -2, throws the
                    // tower and removes collisions in the inflated area around the body. It then
                    // fires 50 small explosions at fixed positions offset randomly from (355,
                    // 361).
                    if (isPull && anim.CurrentFrame == 1 && anim.LastFrame != 1)
                    {
                        gravity.force = -2f;
                        tower.Throw();
                        level.RemoveCollisions(self.Pos.WithInflate(150f, 80f));
                        for (int i = 0; i < 50; i++)
                        {
                            var x = 355 + Utility.Randomize(212);
                            var y = 361 + Utility.Randomize(177);

                            Vector2 explosionPos = new Vector2(x, y);
                            level.effects.CreateSmallExplosion(explosionPos, self.Layer);
                        }
                    }
                    // After the pull it plays idle if grounded and fall otherwise.
                    if (isPull && anim.AnimationFinished)
                    {
                        anim.PlayAnimation(gravity.CheckBottom() ? "idle" : "fall");
                    }
                    if (!isPull && !gravity.CheckBottom())
                    {
                        anim.PlayAnimation("fall");
                    }
                    // On landing it returns to Idle, then defines and holds a "land" animation
                    // with the animator stopped, and shakes the camera.
                    if (!isPull && gravity.CheckBottom() && anim.AnimationPlaying != "land")
                    {
                        CurrentState = State.Idle;
                        anim.setAnimationDetails(8, 4, 0, 0, 0.12f, 0, "land");
                        anim.setAnimation("land", false);
                        anim.active = false;
                        level.cam.shakeAmount = 16f;
                        level.cam.shakeFadeAmount = 1f;
                    }
                }
                break;
                case State.Attack:
                {
                    TextureSpriteAnimator anim = anims;
                    // The attack ends when catchAnchor enters frame 2: the anchor sprite is
                    // destroyed and the state returns to Idle.
                    if (anim.AnimationPlaying == "catchAnchor" && anim.CurrentFrame == 2 && anim.LastFrame != 2)
                    {
                        anchor.self.destroy();
                        CurrentState = State.Idle;
                    }
                }
                break;
                case State.DestroyCity:
                {
                    if (anims.AnimationPlaying == "chargeJump")
                    {
                        if (!anims.AnimationFinished) { return; }
                        anims.PlayAnimation("jump");
                    }
                    else if (anims.AnimationPlaying == "jump")
                    {
                        // The step is interpolated from 0.04 toward 0.001 by the current ratio, so
                        // the tween slows as it approaches the target. The ratio is not reset on
                        // entry.
                        var amount = Tween.ByFunction(0.04f, 0.001f, ratio, Tween.LinearTween);
                        ratio += amount;
                        self.SetPosition(Tween.ByFunction(tweenStart, tweenTarget, ratio, Tween.EaseOutSine));
                        // At the end the ratio stays at 1 and the screen fades 2 per update toward
                        // 255 over a white back buffer.
                        if (ratio >= 1f) 
                        { 
                            ratio = 1f;
                            level.MainGameFrame.BackBufferColor = Color.White;
                            level.MainGameFrame.ScreenFade = Utility.StepTowards(level.MainGameFrame.ScreenFade, 2, 255);
                        }
                    }
                }
                break;
                case State.Stomp:
                {
                    // Runs for 70 updates after entry. Each update raises the explosion line by 2
                    // pixels and fires one explosion at a random x from 140 toward the body.
                    if (stompEffectDelay > 0)
                    {
                        stompEffectDelay--;
                        stompYOffset -= 2;
                        var rnd = 140 + Utility.Randomize(self.X - 140);
                        Vector2 explosionPos = new Vector2(rnd, stompYOffset);
                        level.effects.CreateSmallExplosion(explosionPos, self.Layer);
                    }
                }
                break;
                default:
                    break;
            }
        }
        /// <summary>
        /// The point is 68 pixels right of the stored "Owlboy" sprite for "Mechanic" and 110 pixels
        /// right for any other name, at the same Y.
        /// </summary>
        private Vector2 GetHardcodedThrowTarget(string sprname)
        {
            var hero = level.storedSprites["Owlboy"];
            var value = sprname == "Mechanic" ? 68 : 110;

            var endPosX = hero.X + value;
            return new Vector2(endPosX, hero.Y);
        }
        /// <summary>
        /// Pushes a StopTimeScreen with a value of 30; GrabOtus calls it one Delay tick after the
        /// impact.
        /// </summary>
        private void StopTime()
        {
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 30), -1);
        }

        /// <summary>
        /// Called on every update that yields a grab position, so Grab runs repeatedly rather than
        /// once. A null target means the hero, and the body moves to the above layer while holding
        /// it.
        /// </summary>
        private void GrabOtusAt(TextureSprite target, Vector2 grabPos)
        {
            if (target == null)
            {
                target = level.hero;
            }
            var grabbable = target.TryGetAnimator<IMolstromGrabbable>();
            if (grabbable.HasValue)
            {
                grabbable.Value.Grab(self);
            }
            self.Layer = aboveLayer;
            target.SetPosition(grabPos);

        }
        /// <summary>
        /// Pauses the animator when the current frame is reached while it is still active, and
        /// loads timer with stepDelayMax. Each later call on that frame counts down, and the
        /// animator resumes at zero.
        /// </summary>
        private void StopAtFrame(int frame)
        {
            if (anims.CurrentFrame == frame)
            {
                if (anims.LastFrame == frame && anims.active)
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
        /// Fires only on the update the frame is entered, which gives one camera shake and one
        /// sound per footfall.
        /// </summary>
        private void ShakeAtFrame(int frame)
        {
            if (anims.CurrentFrame == frame)
            {
                if (anims.LastFrame != frame)
                {
                    level.cam.SetWildShake(12, 0.3f, 3);

                    AudioManager.PlaySound("MolstromInAdvent2ShakeAtFrame", "sndExplosionSmall2");
                }
            }
        }
        /// <summary>
        /// Sets the two destroy-shake fields, flashes the screen white, plays a sound, shakes the
        /// camera hard and spawns a spreading gradient under the body.
        /// </summary>
        public void StartDestroyShake()
        {
            isDestroyShakeStarted = true;
            destroyShakeFactor = 0f;
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.05f);
            AudioManager.PlaySound("MolstromInAdvent2StartDestroyShake", "sndDashAttack");
            level.cam.SetWildShake(24, 1f, 3);
            TextureSprite bigExplosive = TextureSprite.CreateSprite(level,
                    "explosionGradient",
                    256, 256,
                    self.CenterX, self.CenterY + 60,
                    self.Layer, true);
            bigExplosive.zOrder = int.MinValue;
            var spreadEffect = new CircleSpreadEffect(level, bigExplosive);
            spreadEffect.AddTo(bigExplosive);
        }
        /// <summary>
        /// Takes the frame-table distance and shrinks it until it would not pass the target, then
        /// makes it negative for leftward moves. X 100 to target 104 on frame 6 turns 9 into 4. X
        /// 100 to target 97 with 5 gives -3.
        /// </summary>
        private int GetStep(int target)
        {
            int move = GetMovePerFrame();
            if (target > self.X)
            {
                while (move + self.X > target)
                {
                    move--;
                }
            }
            else if (target < self.X)
            {
                while (self.X - move < target)
                {
                    move--;
                }
                move = -move;
            }
            else if (targetX == self.X)
            {
                move = 0;
            }
            return move;
        }
        /// <summary>
        /// Returns pixels only on the update the frame changes, and 0 otherwise, so the body moves
        /// in steps. If each listed frame is reached once, walk frames 1 to 10 cover 33 pixels and
        /// walk2 frames 0 and 1 another 10.
        /// </summary>
        private int GetMovePerFrame()
        {
            if (anims.AnimationPlaying == "walk" && anims.CheckFrameChange())
            {
                switch (anims.CurrentFrame)
                {
                    case 1: return 2;
                    case 2: return 2;
                    case 3: return 3;
                    case 4: return 2;
                    case 5: return 5;
                    case 6: return 9;
                    case 7: return 1;
                    case 8: return 3;
                    case 9: return 1;
                    case 10: return 5;
                }
            }
            if (anims.AnimationPlaying == "walk2" && anims.CheckFrameChange())
            {
                switch (anims.CurrentFrame)
                {
                    case 0: return 5;
                    case 1: return 5;
                }
            }
            return 0;
        }
        /// <summary>
        /// Shakes and flashes the hero, shakes the camera and plays the rock-smash sound.
        /// </summary>
        public void Crunch()
        {
            level.heroMove.SetShake(3f, 3f);
            level.heroMove.ShaderFlashDelay = 7;
            level.cam.SetWildShake(16, 0.3f, 3);
            AudioManager.PlaySound("MolstromInAdvent2Crunch", "sndRockSmash2", 6f);
        }
        /// <summary>
        /// Hides the relic and shakes the camera; the Saiyan entry calls it.
        /// </summary>
        public void DestroyRelic()
        {
            relicMove.Hide();
            level.cam.SetWildShake(16, 0.25f, 3);
        }
        /// <summary>
        /// Each destroy is deferred by Delay(1, ...), so the particles are removed after the loop
        /// rather than inside it.
        /// </summary>
        private void DestroyWreath()
        {
            foreach (var particle in wreath.ActiveParticles)
            {
                Delay(1, particle.self.destroy);
            }
        }
        /// <summary>
        /// Gives the grabbed sprite's position for grabOtus frames 5 to 9 and throwOtus frame 0,
        /// mirrored when the body is flipped, then adds (2, -68). Unflipped at Pos (500, 400) on
        /// frame 6 it returns (545, 316). Vector2.Zero is used to mean no position, so a result of
        /// exactly zero before the offset also counts as none.
        /// </summary>
        private Option<Vector2> GetGrabbedOtusPosition()
        {
            bool flip = self.IsFlipped;
            int frame = self.Animator.CurrentFrame;
            string anim = self.Animator.AnimationPlaying;
            Vector2 otusPos = Vector2.Zero;
            if (anim == "grabOtus")
            {
                switch (frame)
                {
                    case 5:
                        otusPos = self.Pos + new Vector2(flip ? -38 : 38, 1);
                        break;
                    case 6:
                    case 7:
                        otusPos = self.Pos + new Vector2(flip ? -43 : 43, -16);
                        break;
                    case 8:
                    case 9:
                        otusPos = self.Pos + new Vector2(flip ? -42 : 42, -15);
                        break;
                }
            }
            else if (anim == "throwOtus" && frame == 0)
            {
                otusPos = self.Pos + new Vector2(flip ? -42 : 42, -15);
            }

            if (otusPos != Vector2.Zero)
            {
                otusPos.X += 2;
                otusPos.Y += -68;
                return otusPos;
            }
            return Option<Vector2>.None;
        }

        /// <summary>
        /// Anchor thrown during Attack. It starts 24 pixels out at speed 24, and the speed drops by
        /// 1 per update. It peaks about 300 pixels ahead of where it started, then turns grey and
        /// smaller and comes back at up to 24 per update. Once it passes the body's X it is
        /// destroyed and the body starts chargeStomp flipped.
        /// </summary>
        private class MolstromAdventAnchor2 : BaseParticle
        {
            List<CityDefender> defenders;
            bool isLaunching;
            bool isReturning;
            float hSpeed;
            float rotateSpeed;
            Vector2 pos;
            MolstromInAdvent2 molstromMove;
            public MolstromAdventAnchor2(Level level, TextureSprite self, MolstromInAdvent2 molstromMove) : base(level, self)
            {
                this.molstromMove = molstromMove;
                self.UpdateOffscreen = true;
                self.Visible = false;
                self.spriteID = "Anchor";
                self.SetCollisionDefinition(-40, -40, 80, 80);

            }
            public void Throw()
            {
                hSpeed = 24f;
                rotateSpeed = Geometry.Rad(10f);
                self.Visible = true;
                pos = self.Pos;
                pos.X += hSpeed;
                isLaunching = true;
                // The CityDefender list is captured at the throw, so defenders added later are not
                // hit.
                defenders = level.Interactors.Are<CityDefender>();
            }
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // An invisible anchor does nothing. This keeps defenders from being read before
                // Throw has filled it.
                if (!active || !self.Visible) { return; }

                var startSpeed = hSpeed;
                if (isLaunching)
                {
                    hSpeed--;
                    if (startSpeed > 0f && hSpeed <= 0f)
                    {
                        self.SetScale(0.85f);
                        self.Tint = Color.LightGray;
                    }
                    if (self.X < molstromMove.self.X)
                    {
                        molstromMove.anims.setAnimationDetails(23, 5, 0, -1, 0.12f, "chargeStomp");
                        molstromMove.anims.PlayAnimation("chargeStomp", true, 1);
                        molstromMove.self.IsFlipped = true;

                        AudioManager.PlaySound("MolstromAdventAnchor2Destroy", "sndEnemyDeath");
                        molstromMove.shakeMove.SetShake(6f, 0f);
                        self.destroy();
                        active = false;
                    }
                }
                hSpeed = Utility.Clamp(hSpeed, -24f, 24f);
                pos.X += hSpeed;
                self.angle += rotateSpeed;
                self.SetPosition(pos);
                // Beat runs on every update that the anchor overlaps a defender. Its argument is
                // true while the anchor is moving right.
                foreach(var def in defenders)
                {
                    if (self.CollidesWith(def.self))
                    {
                        def.Beat(hSpeed > 0f);
                    }
                }
                self.SetPosition(pos);
            }
        }

        /// <summary>
        /// Builds a chain of 15 clones, each following the one made before it, with the first
        /// following the body. Even-indexed clones start with alpha 0. Odd ones get 0.7 times a
        /// falloff: i = 1 gives about 0.65 and i = 13 about 0.09. zOrder runs from -1000 down to
        /// -2400, and all clones share one light-blue shader.
        /// </summary>
        private class MolstromAfterImages : SpriteAnimator
        {
            private readonly List<TextureSprite> afterImages;
            public MolstromAfterImages(Level level, TextureSprite self) : base(level, self)
            {
                afterImages = new List<TextureSprite>();
                var afterImageSource = self;
                var colorShader = new BlendColorShader(_spriteHandler, Color.LightBlue, 0.2f);
                const int afterImageCount = 15;
                for (int i = 0; i < afterImageCount; i++)
                {
                    float localEffect = (afterImageCount - i) / (float)afterImageCount;
                    var clone = TextureSprite.FromSameTexturedSprite(level, afterImageSource, false);
                    var cloneAnimator = new MolstromAfterImage(level, clone, afterImageSource);
                    clone.UpdateOffscreen = true;
                    clone.Alpha = (i % 2 == 0) ? 0f : 0.7f * localEffect;
                    clone.Shader = colorShader;
                    clone.UseEffect = true;
                    clone.zOrder = -1000 + (i * -100);
                    // The fade-and-destroy animator starts inactive; Hide switches it on.
                    var fade = new FadeOutAndDestroy(level, clone, 0.02f, 0, true);
                    fade.active = false;
                    clone.AddAnimators(cloneAnimator, fade);
                    afterImageSource = clone;
                    afterImages.Add(clone);
                }
            }

            /// <summary>
            /// Turns on sorting for the body's layer so the clones' zOrders apply, and moves each
            /// recovered clone onto that layer.
            /// </summary>
            public void Show()
            {
                self.Layer.sortList = true;
                foreach(var img in afterImages)
                {
                    img.Recover();
                    img.Layer = self.Layer;
                }
            }
            /// <summary>
            /// Fades each clone at 0.02 per step until its FadeOutAndDestroy removes it.
            /// </summary>
            public void Hide()
            {
                foreach (var img in afterImages)
                {
                    var destroyer = img.MustGetAnimator<FadeOutAndDestroy>();
                    destroyer.active = true;
                }
            }

        }
        /// <summary>
        /// Each update copies the source's flip and earliest position. The clone destroys itself
        /// when its source is marked for deletion.
        /// </summary>
        private class MolstromAfterImage : SpriteAnimator
        {
            private readonly TextureSprite source;

            public MolstromAfterImage(Level level, TextureSprite self, TextureSprite molstrom) : base(level, self)
            {
                source = molstrom;
                // The source rectangle is sized to the source sprite's width and height.
                self.SetSourceRect(0, 0, source.Width, source.Height);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                self.IsFlipped = source.IsFlipped;
                self.SetPosition(source.EarliestX, source.EarliestY);
                if (source.ShouldDelete())
                {
                    self.destroy();
                }
            }
        }
    }
}
