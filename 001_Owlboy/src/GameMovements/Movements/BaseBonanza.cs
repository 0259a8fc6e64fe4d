/*
 * Sets up a character sprite with eighteen named animations, a shaker and a flash shader, then
 * extends it as FirstPrisoner. FirstPrisoner has a small CurrentState machine that moves the
 * sprite along Bezier jumps and throws dynamite during the pelt loop. Public cue methods such as
 * Stretch, Holler, GetDynamite and ExplodeHangar trigger one-shot effects. Thrown DynamiteStick
 * animators are kept in dynamiteList, so Holler can change how often they flash and ExplodeHangar
 * can destroy them, together with the bushes that HangarBush sprites register on load.
 * SporePlantBase is a separate shootable plant that flashes, shakes and calls an overridable spore
 * hook when hit.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// CreateAnimations is given 18, which matches the eighteen DefineAnimation calls below;
    /// FirstPrisoner looks one of them up by its position in this list.
    /// </summary>
    public class BaseBonanza : SpriteAnimator
    {
        /// <summary>
        /// Shaker attached to the sprite in the constructor; subclasses call SetShake on it for
        /// hit, rise and roar jolts.
        /// </summary>
        protected ShakerMovement shakeMove;
        /// <summary>
        /// Countdown in updates for the full-color flash; FirstPrisoner lowers it each Update and
        /// keeps self.UseEffect on while it is above zero.
        /// </summary>
        protected int flashDelay;
        public BaseBonanza(Level level, TextureSprite self) : base(level, self)
        {   
            self.CreateAnimations(level, 18, true);
            self.DefineAnimation(1, "idle", -1, 0, 0.12f);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "openEyes");
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "glint");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "stand");   // Freeze: 6
            self.DefineAnimation(4, "jump", -1, 0, 0.06f);
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "land");
            self.DefineAnimation(13, "talk", -1, 0, 0.12f);
            self.DefineAnimation(1, "raiseArm", -1, 0, 0.12f);
            self.DefineAnimation(2, 0, 0, 0.12f, -1, "receiveDynamite");
            self.DefineAnimation(8, 0, 0, 0.12f, -1, "tuckDynamite");
            self.DefineAnimation(2, "roar", -1, 0, 0.12f);
            self.DefineAnimation(4, "dynamiteJump", -1, 0, 0.06f);
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "landCharred");
            self.DefineAnimation(1, "idleCharred", -1, 0, 0.12f);
            self.DefineAnimation(2, 2, 0, 0.06f, -1, "shake");
            self.DefineAnimation(10, -1, 4, 0.12f, -1, "peltLoop");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "peltEnd");
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "rage");
            self.Animator.AddNamedFreezeFrame("standing", 6, 0);
            // HangarBush finds FirstPrisoner through level.npcList, so the sprite has to be
            // registered there before the bushes load their content.
            level.AddToNpcList(self);
            self.setOriginBottom();
            // Read as x, y, width and height with the origin at the bottom, the box spans 10 px
            // either side of the origin and stops 5 px above the feet (-50 + 45 = -5).
            self.SetCollisionDefinition(-10, -50, 20, 45);
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            // The flash turns this FullColorShader on and off through UseEffect while flashDelay
            // counts down.
            self.Shader = new Shaders.FullColorShader(_spriteHandler);
            self.Shader.LoadEffect();
        }
    }

    /// <summary>
    /// Update moves the sprite along the current jump path, throws a stick on set frames of the
    /// pelt loop, and keeps spawning explosions once ExplodeHangar has run.
    /// </summary>
    public class FirstPrisoner : BaseBonanza
    {
        /// <summary>
        /// When true, the constructor swaps in a renderer that also draws DrawDebug's jump preview
        /// toward the mouse.
        /// </summary>
        private static bool DrawJumpArc = false;
        // LAYERS:
        private readonly SpriteList aboveLayer;
        /// <summary>
        /// Explosion layer, used for both the one-off burst in ExplodeHangar and the continuing
        /// explosions in Update.
        /// </summary>
        private readonly SpriteList aboveAboveLayer;
        /// <summary>
        /// Layer the sprite had at construction; JumpToOnSpriteLayer and the return to Idle restore
        /// it, while JumpTo and JumpToWithDynamite fly on aboveLayer.
        /// </summary>
        private readonly SpriteList origLayer;

        /// <summary>
        /// Pool of ten SootParticle sprites, 32 by 32, filled in the constructor.
        /// </summary>
        private readonly Pool<ReuseSprite> soot;

        // Jumping State
        private Option<BezierPath> path;
        /// <summary>
        /// Progress along path from 0 to 1; Update adds speed to it each update, and entering
        /// either jump state resets it.
        /// </summary>
        private float ratio;
        /// <summary>
        /// Fraction of the path covered per update. At 0.02 the jump lands after 50 updates; with
        /// zero or less the ratio never reaches 1, so the jump and CompletedJump never finish.
        /// </summary>
        private float speed;

        // GOT DYNAMITE STATE
        private List<DynamiteStick> dynamiteList;
        /// <summary>
        /// Sprites registered through AddBush and destroyed by ExplodeHangar.
        /// </summary>
        private List<TextureSprite> bushList;

        // ROAR
        private int roarStage;

        // HANGAR EXPLOSION
        private float explosionFactor;
        /// <summary>
        /// Set by ExplodeHangar and never cleared; while explosionFactor is below 1 it keeps Update
        /// spawning explosions.
        /// </summary>
        private bool isExploding;

        /// <summary>
        /// Which pose Stretch shows next. Cases 0 to 5 each set a pose; later calls only shake,
        /// flash and play the sounds.
        /// </summary>
        private int stretchIndex;

        public FirstPrisoner(Level level, TextureSprite self) : base(level, self)
        {
            if (DrawJumpArc)
            {
                self.SpriteRenderer = new GenericRenderer(self, DrawDebug);
            }
            soot = Pool.Populate<SootParticle>(level, 10, "white", 32, 32);

            origLayer = self.Layer;
            // Both layer names must exist in the level's layerDictionary when this character is
            // created.
            aboveLayer = level.layerDictionary["aboveLayer"];
            aboveAboveLayer = level.layerDictionary["aboveAboveLayer"];

            dynamiteList = new List<DynamiteStick>();
            bushList = new List<TextureSprite>();
        }

        /// <summary>
        /// Dark grey particle that loses 2% of its horizontal speed per update. It fades out once
        /// that speed is below 1 and then destroys itself.
        /// </summary>
        private class SootParticle : BaseParticle
        {
            public SootParticle(Level level, TextureSprite self) : base(level, self)
            {
                var completion = Utility.Randomize(1.0f);
                const int MAX = 55;
                int secondary = (int) (MAX * completion);
                // A completion of 0.4 gives secondary 22 and modifyAmount 33, so the tint is
                // RGB(33, 33, 33); completions from 0 to 1 keep the grey between 0 and 55.
                int modifyAmount = MAX - secondary;

                self.Tint = Color.FromNonPremultiplied(modifyAmount, modifyAmount, modifyAmount, 255);
                self.SetDestinationRectBounds(3, 3);

                // Keeps updating off screen, so the fade and destroy still run after the particle
                // leaves the view.
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                velocity.X *= 0.98f;
                UpdatePos();

                // This test is already true for zero or negative horizontal velocity, so such
                // particles start fading at once.
                if (velocity.X < 1)
                {
                    // From full alpha, steps of 0.02 reach 0 after about 50 updates of fading.
                    self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, 0);
                    if (self.Alpha <= 0)
                    {
                        self.destroy();
                    }
                }
            }

            public override void Reset()
            {
                base.Reset();
                // Restores full alpha for reuse, because the fade left the particle at 0.
                self.Alpha = 1;
            }
        }

        /// <summary>
        /// Thrown dynamite prop. Throw starts a flight that lasts stopDelay updates; then the stick
        /// stops where it is with a sound, shake and flash, and later blinks at the interval set
        /// through SetFlashInterval.
        /// </summary>
        private class DynamiteStick : SpriteAnimator
        {
            private readonly ShakerMovement shakeMove;
            /// <summary>
            /// Float position, seeded from the sprite position at creation and integrated each
            /// flight update before being copied to the sprite.
            /// </summary>
            private Vector2 pos;
            private Vector2 velocity;
            /// <summary>
            /// Updates of flight left; the landing effects fire on the update that brings it to 0.
            /// </summary>
            private int stopDelay;
            private int flashDelay;
            private float rotateSpeed;
            /// <summary>
            /// Ticks between periodic flashes; 0 means no periodic flash.
            /// </summary>
            private int flashInterval;
            
            public DynamiteStick(Level level, TextureSprite self) : base(level, self)
            {
                // Picks a source column at a multiple of 20 px, the frame width the sticks are
                // created with in FirstPrisoner.
                self.SetSourceRectX(20 * Utility.Randomize(2));
                self.setOriginMiddle();
                self.angle = Utility.Randomize(360);
                pos = self.Pos;

                shakeMove = new ShakerMovement(level, self);
                shakeMove.AddTo(self);

                self.Shader = new Shaders.FullColorShader(_spriteHandler);
                self.Shader.LoadEffect();
            }

            public override void Update(Sprite parent)
            {
                if (stopDelay > 0)
                {
                    stopDelay--;
                    // Gravity of 0.3 per update is added only while the fall speed is under 12, so
                    // it tops out just above 12 (11.9 becomes 12.2).
                    if (velocity.Y < 12)
                    {
                        velocity.Y += 0.3f;
                    }
                    pos += velocity;
                    self.SetPosition(pos);
                    self.angle += rotateSpeed;
                    if (stopDelay <= 0)
                    {
                        AudioManager.PlaySound("DynamiteHit", "sndHit");
                        shakeMove.SetShake(3f, 3);
                        flashDelay = 7;
                        // Snaps the resting angle to a multiple of 90 degrees.
                        self.angle = Geometry.Rad(90 * Utility.Randomize(4));
                    }
                }
                // The interval > 0 test runs first, which also keeps the modulo from dividing by
                // zero before an interval is set. With an interval of 12, a flash starts on every
                // tick count divisible by 12.
                if (flashInterval > 0 && level.ticks % flashInterval == 0)
                {
                    flashDelay = 3;
                }
                flashDelay = Utility.StepTowards(flashDelay, 1);
                // The shader flash is on while flashDelay is positive; this covers both the
                // landing flash (7) and the periodic flashes (3).
                self.UseEffect = flashDelay > 0;

            }

            /// <summary>
            /// Starts flight with the given velocity for delayBeforeStop updates, spinning 10
            /// degrees plus a random part per update, in radians.
            /// </summary>
            public void Throw(Vector2 vel, int delayBeforeStop)
            {
                velocity = vel;
                stopDelay = delayBeforeStop;
                rotateSpeed = Geometry.Rad(10 + Utility.Randomize(5f));
            }

            public void SetFlashInterval(int interval)
            {
                flashInterval = interval;
            }
            
        }

        private enum State
        {
            Idle,
            Jumping,
            JumpingWithDynamite,
            GotDynamite,
            PeltDynamite
        }

        private State m_state;
        /// <summary>
        /// Setting the state runs entry actions. Idle puts the sprite back on its original layer
        /// and plays land or landCharred, depending on which jump just ended. The two jump states
        /// start their animation and reset ratio to 0. GotDynamite and PeltDynamite have no entry
        /// action. The actions run on every assignment, even when the value does not change.
        /// </summary>
        private State CurrentState
        {
            get { return m_state;  }
            set
            {
                State prev = m_state;
                m_state = value;

                switch(m_state)
                {
                    case State.Idle:
                        self.Layer = origLayer;

                        if(prev == State.Jumping)
                        {
                            self.Animator.PlayAnimation("land");
                        }
                        else if(prev == State.JumpingWithDynamite)
                        {
                            self.Animator.PlayAnimation("landCharred");
                        }
                        break;
                    case State.Jumping:
                        self.Animator.PlayAnimation("jump");
                        ratio = 0;
                        break;
                    case State.JumpingWithDynamite:
                        self.Animator.PlayAnimation("dynamiteJump");
                        ratio = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs the base update first. Only while active does it then run the flash countdown, the
        /// per-state work and the explosion sequence.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            if(flashDelay > 0)
            {
                // Trace: Stretch sets flashDelay to 3. The next two updates lower it to 2 and 1
                // with the effect on, and the third lowers it to 0 and turns it off.
                flashDelay--;
                self.UseEffect = flashDelay > 0;
            }

            var state = CurrentState;
            switch (state)
            {
                case State.Jumping:
                case State.JumpingWithDynamite:
                    if (path.HasValue)
                    {
                        // Overshoot is clamped: with speed 0.3 the ratio runs 0.3, 0.6, 0.9, 1.2,
                        // and the last step snaps the sprite to exactly the end point.
                        ratio += speed;
                        self.SetPosition(path.Value.PositionAt(ratio));
                        if(ratio >= 1)
                        {
                            ratio = 1;
                            self.SetPosition(path.Value.PositionAt(1));
                            // Clearing path before switching to Idle makes CompletedJump true on
                            // the same update that the landing animation starts.
                            path = Option<BezierPath>.None;

                            CurrentState = State.Idle;
                        }
                    }
                    break;
                case State.PeltDynamite:
                    if(self.Animator.AnimationPlaying == "peltLoop")
                    {
                        // Counting BaseBonanza's DefineAnimation calls from zero, index 15 is
                        // peltLoop. Its speed value drops by 0.0005 per update until it is no
                        // longer above 0.040, about 160 updates from the 0.12 it was defined with.
                        // This local speed hides the jump speed field.
                        float speed = self.Animator.GetAnimationSpeed(15);
                        if(speed > 0.040f)
                            self.Animator.setAnimationSpeed(15, speed - 0.0005f);

                        if (self.Animator.ChangedFrameTo(5, 8))
                        {
                            string sprite = "Characters\\Bonanza\\dynamiteSticks_20x7_strip2";
                            // Each stick starts 16 px right of and 32 px above the sprite origin,
                            // on aboveLayer.
                            var dynamite = TextureSprite.CreateSprite(level, sprite, 20, 7, self.X + 16, self.Y - 32, aboveLayer);
                            var anim = new DynamiteStick(level, dynamite);
                            anim.AddTo(dynamite);

                            // Thrust is 6 plus a random part scaled by 5; the direction is 305
                            // degrees plus a random part scaled by 20. Throw with 30 lets the
                            // stick fly 30 updates before it stops.
                            float thrust = 6.0f + Utility.Randomize(5f);
                            float angle = Geometry.Rad(305 + Utility.Randomize(20f));
                            var vel = Geometry.ToVector(thrust, angle);
                            anim.Throw(vel, 30);

                            // Kept so that Holler can set every stick's flash interval and
                            // ExplodeHangar can destroy them.
                            dynamiteList.Add(anim);

                            level.effects.CreateLandingDust(self.X + 40 - Utility.Randomize(16), self.Y - 24 - Utility.Randomize(16), self.Layer);
                            level.cam.SetWildShake(6);
                            AudioManager.PlaySound("twigThrow", "click");
                        }
                    }
                    break;
            }

            // After ExplodeHangar, explosionFactor rises by 0.015 per update until it reaches 1,
            // about 67 updates.
            const float speedExplosion = 0.015f;
            if (isExploding && explosionFactor < 1)
            {
                explosionFactor = Utility.StepTowards(explosionFactor, speedExplosion, 1);
                float diff = Tween.ByFunction(0, -400, explosionFactor, Tween.EaseInSine);
                // diff eases from 0 to -400 with EaseInSine. The explosions start around x = 3654
                // minus a random part scaled by 128, and drift up to 400 px left as the factor
                // reaches 1.
                float x = diff + (3582 + 72 - Utility.Randomize(128));

                // y is 6998 minus a random part scaled by 256.
                int y = 6698 + 300 - Utility.Randomize(256);
                Vector2 explodePos = new Vector2(x, y);
                level.effects.CreateSmallExplosion(explodePos, aboveAboveLayer);

                // Every third tick adds one more explosion at a random point in the current camera
                // view.
                if(level.ticks % 3 == 0)
                {
                    Vector2 randomPos = Utility.RandomPos(level.cam.ViewRect);
                    level.effects.CreateSmallExplosion(randomPos, aboveAboveLayer);
                }
            }
        }

        /// <summary>
        /// Advances one step through a fixed sequence of poses, each with a shake, a flash and two
        /// sounds. The animator is switched off after each setAnimation, so the pose holds on the
        /// chosen frame.
        /// </summary>
        public void Stretch()
        {
            shakeMove.SetShake(3f, 0);
            flashDelay = 3;

            AudioManager.PlaySound("BonanzaStretch", "sndHit");
            AudioManager.PlaySound("BonanzaBones", "sndSand");
            switch(stretchIndex)
            {
                case 0:
                    self.Animator.setAnimation("land", true, 0);
                    self.Animator.active = false;
                    break;
                case 1:
                    self.Animator.setAnimation("raiseArm", true, 0);
                    self.Animator.active = false;
                    break;
                case 2:
                    self.Animator.setAnimation("raiseArm", true, 0);
                    self.Animator.active = false;
                    // Cases 2 and 3 also set the facing explicitly, unflipped and then flipped.
                    self.IsFlipped = false;
                    break;
                case 3:
                    self.Animator.setAnimation("shake", true, 0);
                    self.Animator.active = false;
                    self.IsFlipped = true;
                    break;
                case 4:
                    self.Animator.setAnimation("shake", true, 1);
                    self.Animator.active = false;
                    break;
                case 5:
                    // The last step adds a StretchTweenEffect and plays a third sound on top of
                    // the two played above.
                    var stretch = new StretchTweenEffect(level, self);
                    stretch.PerformStretch(0.05f);
                    stretch.AddTo(self);

                    self.Animator.setAnimation("rage", true, 0);
                    self.Animator.active = false;

                    AudioManager.PlaySound("BonanzaFinalStretch", "sndExplosionSmall2");
                    break;
            }
            stretchIndex++;
        }

        /// <summary>
        /// Landing feedback only: a camera shake of 16, a sound and dust at the sprite origin. It
        /// changes neither state nor position.
        /// </summary>
        public void LandEffect()
        {
            level.cam.SetWildShake(16);
            AudioManager.PlaySound("BonanzaLand", "crush2");
            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
        }

        public void AddBush(TextureSprite bush)
        {
            bushList.Add(bush);
        }

        /// <summary>
        /// Plays hit lines, a sound, shakes and the receiveDynamite animation; CurrentState is left
        /// unchanged.
        /// </summary>
        public void GetDynamite()
        {
            const int OFFSET_X = -32;
            const int OFFSET_Y = -48;
            const int HIT_COUNT = 5;
            const int SHAKE_DURATION = 24;
            // The hit lines appear 32 px left of and 48 px above the sprite origin.
            level.effects.CreateHitLines(self.X + OFFSET_X, self.Y + OFFSET_Y, HIT_COUNT);
            AudioManager.PlaySound("BonanzaGrabDynamite", "sndEnemyDeath");
            shakeMove.SetShake(6f, 0f);
            level.cam.SetWildShake(SHAKE_DURATION);
            
            self.Animator.PlayAnimation("receiveDynamite");
        }

        /// <summary>
        /// Each call raises roarStage. Call 1 uses a flash interval of 12 and a camera shake of 16,
        /// call 2 uses 9 and 24, and call 3 uses 6 and 32. Calls after the third fall back to 12
        /// and 16, because only stages 2 and 3 are matched.
        /// </summary>
        public void Holler(float hollerPitch)
        {
            roarStage++;

            int flashInterval = 12;
            int shakeDuration = 16;

            if(roarStage == 2)
            {
                flashInterval = 9;
                shakeDuration = 24;
            }
            if(roarStage == 3)
            {
                flashInterval = 6;
                shakeDuration = 32;
            }

            // Only sticks already thrown get the interval; sticks thrown later keep 0 until the
            // next Holler.
            foreach(var dynamite in dynamiteList)
            {
                dynamite.SetFlashInterval(flashInterval);
            }
            
            self.Animator.setAnimation("rage", false, 0);
            shakeMove.SetShake(0, 6f);


            AudioManager.PlaySound("BonanzaHollerExplosion", "sndExplosionSmall2");
            AudioManager.PlaySoundPitched("BonanzaHoller", "hitWall2", hollerPitch);
            level.cam.SetWildShake(shakeDuration);
        }

        /// <summary>
        /// The state setter has no entry action for PeltDynamite, so peltLoop has to be started
        /// here; Update's pelt branch runs only while that animation plays.
        /// </summary>
        public void StartPeltingDynamite()
        {
            self.Animator.setAnimation("peltLoop", false, 0);
            CurrentState = State.PeltDynamite;
        }

        public void StandUp()
        {
            AudioManager.PlaySound("BonanzaRise", "sndHit");
            shakeMove.SetShake(3f, 0f);
            self.Animator.setAnimation("stand", false, 0);
            // The dust is placed 8 px below the sprite origin.
            level.effects.CreateLandingDust(self.X, self.Y + 8, self.Layer);
        }

        /// <summary>
        /// Starts the explosion sequence that Update continues. It spawns 30 small explosions and 5
        /// clouds at once in an area starting at (3582, 6770), then destroys every thrown stick and
        /// every registered bush.
        /// </summary>
        public void ExplodeHangar()
        {
            isExploding = true;
            AudioManager.PlaySound("HangarExplode", "sndExplodeBig", 4.0f);
            for (int i =0; i < 30; i++)
            {
                int x = 3582 + Utility.Randomize(143);
                int y = 6698 + 72 + Utility.Randomize(178);
                Vector2 explodePos = new Vector2(x, y);
                level.effects.CreateSmallExplosion(explodePos, aboveAboveLayer);
            }
            for (int i = 0; i < 5; i++)
            {
                int x = 3582 + Utility.Randomize(143);
                int y = 6698 + 72 + Utility.Randomize(178);
                Vector2 explodePos = new Vector2(x, y);
                level.effects.CreateExplosionCloud(explodePos, aboveAboveLayer);
            }
            foreach(var dynamite in dynamiteList)
            {
                dynamite.self.destroy();
            }

            foreach(var bush in bushList)
            {
                bush.destroy();
            }
            level.cam.SetWildShake(32, 0.25f);
        }

        /// <summary>
        /// True whenever no path is pending: before the first jump, and from the update on which a
        /// jump lands.
        /// </summary>
        public bool CompletedJump
        {
            get { return path.HasValue == false; }
        }

        public void JumpToOnSpriteLayer(int x, int y, float speed)
        {
            InternalJump(x, y, speed, origLayer, State.Jumping);
        }

        public void JumpTo(int x, int y, float speed)
        {
            InternalJump(x, y, speed, aboveLayer, State.Jumping);
        }

        public void JumpToWithDynamite(int x, int y, float speed)
        {
            InternalJump(x, y, speed, aboveLayer, State.JumpingWithDynamite);
        }

        /// <summary>
        /// Layer and facing are set before the state change, which plays the jump animation and
        /// resets ratio. The path is built from the current position, so a jump started mid-flight
        /// begins where the sprite is.
        /// </summary>
        private void InternalJump(int x, int y, float speed, SpriteList layer, State targetJumpState)
        {
            this.speed = speed;
            self.Layer = layer;
            // Flips the sprite when the target x is smaller than the current x.
            self.IsFlipped = x < self.X;
            CurrentState = targetJumpState;
            path = FromTargetPoint(x, y);
        }

        public void RestoreAnimation()
        {
            self.Animator.PlayAnimation("idle");
        }

        public void PlayWalkingAnimation()
        {
            self.Animator.PlayAnimation("run");
        }

        /// <summary>
        /// Builds a cubic Bezier from the current position to (x, y). Its control points sit at a
        /// quarter and three quarters of the horizontal distance, jumpHeight above the larger y.
        /// From (100, 200) to (300, 100): jumpHeight is min(50, 25) = 25, and the controls are
        /// (150, 175) and (250, 175). Equal heights give jumpHeight 0, and a height difference of
        /// 200 or more caps it at 50.
        /// </summary>
        private BezierPath FromTargetPoint(float x, float y)
        {
            Vector2 start = self.Pos;
            Vector2 end = new Vector2(x, y);

            float differenceX = end.X - start.X;
            float differenceY = end.Y - start.Y;

            float max = Utility.Max(start.Y, end.Y);
            float jumpHeight = Utility.Min(50f, Utility.Abs(differenceY) * 0.250f);
            Vector2 control1 = new Vector2(start.X + differenceX * 0.25f, max - jumpHeight);
            Vector2 control2 = new Vector2(start.X + differenceX * 0.75f, max - jumpHeight);
            return new BezierPath(start, control1, control2, end);
        }

        private BezierPath FromTargetPoint(Vector2 v)
        {
            return FromTargetPoint(v.X, v.Y);
        }

        /// <summary>
        /// Draws the sprite, a 60% alpha ghost at the mouse position, and filled squares every 0.02
        /// of the ratio along the jump path to the mouse, about 50 in all. Alpha is put back to 1
        /// afterwards.
        /// </summary>
        private void DrawDebug(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer renderer)
        {
            var mousePos = Input.adjustedMousePos;
            var point = (mousePos - self.Pos).AsPoint();

            renderer.DrawSprite(sb, parent, 0, 0);
            parent.Alpha = 0.6f;
            renderer.DrawSprite(sb, parent, point.X, point.Y);
            parent.Alpha = 1f;

            BezierPath path = FromTargetPoint(mousePos);
            for(float v = 0; v < 1; v += 0.02f)
            {
                var x = path.PositionAt(v);
                var diameterRect = x.WithInflate(2, 2);
                renderer.DrawRectangleFilled(sb, diameterRect, Color.White);
            }
        }
    }

    /// <summary>
    /// When its content loads, registers its sprite with the FirstPrisoner animator so that
    /// ExplodeHangar destroys it. level.npcList must hold an entry under "FirstPrisoner" by then.
    /// </summary>
    public class HangarBush : SpriteAnimator
    {
        public HangarBush(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            var first = level.npcList["FirstPrisoner"].MustGetAnimator<FirstPrisoner>();
            first.AddBush(self);
            base.LoadAdditionalContent();
        }
    }
    
    /// <summary>
    /// Shootable plant with 5 hit points that flashes and shakes on every bullet hit and leaves
    /// spawning to SpawnSpore overrides.
    /// </summary>
    public class SporePlantBase : SpriteAnimator, IShootable
    {
        protected int hp;
        protected int flashDelay;
        protected TextureSpriteAnimator anims;
        protected ShakerMovement shakeMove;
        public bool IgnoreAim => false;

        public SporePlantBase(Level level, TextureSprite self) : base(level, self)
        {
            // Three animations, referenced only by index; bulletDamage sets one of them by index
            // when the plant dies.
            self.CreateAnimations(level, 3, true);
            self.DefineAnimation(6, -1, 0, 0.15f);
            self.DefineAnimation(1, -1, 0, 0.30f);
            self.DefineAnimation(6, 0, 0, 0.15f);
            anims = self.Animator;
            hp = 5;
            // A collision box already set on the sprite is kept; the default applies only when
            // none is defined.
            if (self.collisionDefinition == Rectangle.Empty)
            {
                self.SetCollisionDefinition(-16, -48, 32, 48);
            }
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);
            self.Shader = new Shaders.FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();
        }

        /// <summary>
        /// A hit sets flashDelay to 7, which keeps the effect on for 6 updates.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (flashDelay > 0)
            {
                flashDelay--;
                self.UseEffect = flashDelay > 0;
            }
            base.Update(parent);
        }


        /// <summary>
        /// Hook for subclasses; the base plant spawns nothing. bulletDamage calls it once per
        /// surviving hit and five times on the killing hit.
        /// </summary>
        protected virtual void SpawnSpore()
        {

        }


        public BulletCollisionType bulletCollision
        {
            get; private set;
        }

        /// <summary>
        /// Reacts only to a non-null bullet. Every such hit flashes and shakes, even at 0 hp. Hits
        /// 1 to 4 spawn one spore each and hit 5 spawns five, nine over the plant's life.
        /// </summary>
        public virtual void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            if (bullet != null)
            {
                flashDelay = 7;
                shakeMove.SetShake(3f, 0);
                AudioManager.PlaySound("SporePlantBaseHit", "sndHit");
                if (hp > 0)
                {
                    hp--;
                    if (hp <= 0)
                    {
                        AudioManager.PlaySound("SporePlantBaseDeath", "impact");
                        shakeMove.SetShake(6f, 0);
                        if(self.angle == 0)
                        {
                            // Only an unrotated plant gets the shorter box. Both boxes end at y =
                            // 0 (-48 + 48 and -20 + 20), so the bottom stays put while the height
                            // drops from 48 to 20.
                            self.SetCollisionDefinition(-16, -20, 32, 20);
                        }
                        for (int i = 0; i < 5; i++)
                        {
                            SpawnSpore();
                            self.Animator.setAnimation(0 + 1 + 0);
                        }
                        return;
                    }
                    SpawnSpore();
                }
            }
        }

        /// <summary>
        /// Returns false for every call; damage to the plant here comes only through bulletDamage.
        /// </summary>
        public virtual bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
    }
}
