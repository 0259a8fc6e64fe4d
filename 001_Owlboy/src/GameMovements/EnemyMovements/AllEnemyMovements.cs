/*
 * Per-tick sprite behaviours for enemies and scripted scenes: a glowing power that rises above the
 * hero and drifts to a fixed spot, a sprite blasted left into a wall, a global slow-motion factor
 * for a falling sequence, a heavy walker that steps by animation frame, a collapse that throws
 * dust, explosion clouds and pooled debris, and web strands that shoot out, hold and snap. Each
 * class is attached to a sprite, and its Update runs once per tick after the base update. Each is
 * driven by outside calls such as Show, MoveToCenter, BlastTo, Walk, Explode, WebMolstrom or
 * BreakWebs. Positions are kept in float fields and copied to the sprite every tick, so movement
 * smaller than a pixel adds up instead of being lost to integer rounding.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Power that fades in above the hero, bobs while rising, then glides to where its sprite was
    /// first placed. Show must run before Update so that start and target are set.
    /// </summary>
    class PowerFromOtus : PowerOverwhelming
    {
        enum State
        {
            Appear,
            MoveToTarget,
            Arrived
        }

        /// <summary>
        /// Colour-blend shader lent to the hero during a pulse. It is built with alpha 0, and only
        /// its Alpha changes afterwards.
        /// </summary>
        private readonly Owlboy.Shaders.BlendColorShader shader;
        /// <summary>
        /// Position of the sprite when this object was built; MoveToCenter uses it as the final
        /// resting point.
        /// </summary>
        private readonly Vector2 origPos;
        private Vector2 start, target, pos;
        private State state;
        /// <summary>
        /// ratio is the shared tween progress for the current state and is reset by Show and
        /// MoveToCenter; sinstep drives the bob; bobAmount fades the bob in while the power
        /// appears; heroFlashRatio is above 0 only after PulseHero.
        /// </summary>
        private float ratio, sinstep, heroFlashRatio, bobAmount;

        public PowerFromOtus(Level level, TextureSprite self) : base(level, self)
        {
            // Kept updating off screen so the tween and bob keep running when the camera is
            // elsewhere.
            self.UpdateOffscreen = true;
            origPos = self.Pos;
            shader = new Shaders.BlendColorShader(_spriteHandler, Color.White, 0);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var r = level.Interactors.Is<GlassyFloor>();
            // Adds this sprite to the glass floor's reflections so the power appears mirrored in
            // it.
            r.AddReflectionSprite(self, 0);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch (state)
            {
                case State.Appear:
                    {
                        // Re-assigned every tick of Appear, so any other code that changes the
                        // layer is overridden until the state changes.
                        self.Layer = level.layerDictionary["particleLayer2"];
                        // ratio is 0 only on the first Appear tick after Show, so the burst sprite
                        // is created once per Show.
                        if (ratio == 0)
                        {
                            var tempSprite = TextureSprite.CreateSprite(level, "explosionGradient", 256, 256, self.CenterX, self.CenterY + 60, self.Layer, true);
                            // Lowest possible int zOrder, which places the gradient behind
                            // everything else on the particle layer.
                            tempSprite.zOrder = -2147483648;
                            var effect = new CircleSpreadEffect(level, tempSprite);
                            effect.AddTo(tempSprite);
                        }
                        // Advances 0.01 per tick, so the rise toward target is about 100 ticks
                        // long; nothing here leaves Appear, so only MoveToCenter ends it.
                        ratio += 0.01f;
                        ratio = Utility.Max(ratio, 1);
                        pos = Tween.ByFunction(start, target, ratio, Tween.EaseOutSine);
                        // bobAmount grows toward 1 by 0.002 per tick, so the bob fades in over
                        // about 500 ticks instead of starting at full swing.
                        bobAmount = Utility.StepTowards(bobAmount, 0.002f, 1);
                        sinstep += 0.02f;
                        // Sine and double-frequency sine on the two axes give a figure-eight sway
                        // of up to 15 px across and 7 px down, scaled by bobAmount.
                        self.offsetX = (int)(Geometry.Sin(sinstep) * 15 * bobAmount);
                        self.offsetY = (int)(Geometry.Sin(sinstep * 2) * 7 * bobAmount);
                    }
                    break;
                case State.MoveToTarget:
                    {
                        // Half the Appear rate, so the trip takes 200 ticks.
                        ratio += 0.005f;
                        sinstep += 0.02f;
                        // The axes are offset in time: Y finishes at ratio 0.5, while X starts
                        // only after ratio 0.1. At ratio 0.5, for example, X is 0.4 of the way and
                        // Y is already there, so the path curves.
                        var posRatioX = Utility.Clamp(ratio - 0.1f, 0, 1);
                        var posRatioY = Utility.Clamp(ratio * 2, 0, 1);
                        pos.X = Tween.ByFunction(start.X, target.X, posRatioX, Tween.EaseInOutSine);
                        pos.Y = Tween.ByFunction(start.Y, target.Y, posRatioY, Tween.EaseInOutSine);
                        self.offsetX = (int)(Geometry.Sin(sinstep) * 15);
                        self.offsetY = (int)(Geometry.Sin(sinstep * 2) * 7);
                        // X reaches only 0.9 of its tween at ratio 1, so pos is snapped to target
                        // here before the state changes.
                        if (ratio >= 1)
                        {
                            ratio = 1;
                            pos = target;
                            state = State.Arrived;
                        }
                    }
                    break;
                case State.Arrived:
                    // The bob offset settles by 1 px per tick horizontally, while the vertical
                    // offset is zeroed at once.
                    self.offsetX = Utility.StepTowards(self.offsetX, 1, 0);
                    self.offsetY = Utility.StepTowards(self.offsetY, 1, 0);
                    // Hands over from part1 to part2 on the first Arrived tick in which part1 is
                    // still playing.
                    if (part1.IsPlaying())
                    {
                        part1.Stop();
                        part2.Play();
                    }
                    self.offsetY = 0;
                    break;
            }
            // Flash pulse: alpha follows sin(heroFlashRatio) as it climbs 0.02 per tick, peaking
            // near pi/2 (about 78 ticks) and returning to 0 near pi (about 157 ticks).
            if (heroFlashRatio > 0)
            {
                heroFlashRatio += 0.02f;
                heroFlashRatio = Utility.Max(heroFlashRatio, (float)Rad.Pi);
                level.hero.Shader = shader;
                level.hero.UseEffect = true;
                shader.Alpha = Geometry.Sin(heroFlashRatio);
            }

            // pos carries the tweened location; the bob lives in offsetX and offsetY, so it never
            // builds up in pos.
            self.SetPosition(pos);
        }

        public void PulseHero()
        {
            // Any value above 0 arms the pulse in Update. A tiny value starts the sine curve at
            // almost zero alpha.
            heroFlashRatio = 0.0001f;
        }

        public override void Show()
        {
            base.Show();
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.2f);
            ratio = 0;
            const int heightOffset = 220;
            const int widthOffset = 80;
            // Start point is 80 px left of and 220 px above the hero. With the hero at (1000,
            // 500), for example, start is (920, 280) and target is offset by (0, -20) from it.
            start = level.hero.Pos - new Vector2(widthOffset, heightOffset);
            target = start.WithOffset(0, -20);

            state = State.Appear;
        }

        /// <summary>
        /// Begins the glide from wherever the power is now, bob offsets excluded, back to origPos.
        /// </summary>
        public void MoveToCenter()
        {
            ratio = 0;
            start = self.Pos;
            target = origPos;
            state = State.MoveToTarget;
        }
    }

    /// <summary>
    /// Sprite that shakes in place until BlastTo sends it flying left with growing speed. It snaps
    /// to targetX when it passes it, then shakes and flashes white for a few ticks.
    /// </summary>
    class BlastToWall : BaseEnemyMovement
    {
        enum State
        {
            Blast,
            LostGrip,
            ClashedWithWall,
            NoBlast
        }

        private readonly Owlboy.Shaders.FullColorShader shader;

        // Params
        private float accel;
        /// <summary>
        /// When true, reaching the wall stops the sprite, plays the impact sound and steam, and
        /// arms the white flash.
        /// </summary>
        private bool smackIntoWall;

        // State
        private float velX, x, targetX;
        /// <summary>
        /// Ticks of white flash left after impact; it is set to 7 on a smack, which gives 6
        /// flashing ticks because Update decrements before testing.
        /// </summary>
        private int flashDelay;
        private State m_state;

        public BlastToWall(Level level, TextureSprite self) : base(level, self)
        {
            shader = new Shaders.FullColorShader(_spriteHandler, Color.White);
            level.AddToInteractors(this);
            CurrentState = State.Blast;
        }

        /// <summary>
        /// Assigning a state runs its entry actions at once. The order of assignments in BlastTo
        /// and Update therefore matters.
        /// </summary>
        private State CurrentState
        {
            get 
            { 
                return m_state; 
            }

            set
            {
                m_state = value;

                switch (m_state)
                {
                    default:
                        break;
                    case State.LostGrip:
                        AudioManager.PlayRandomSound("turn1", "turn2");
                        self.Layer = level.spriteLayer;
                        // Moves the sprite onto the main sprite layer and far behind other sprites
                        // there for the flight.
                        self.zOrder = -1000000;
                        // Seeds the float position from the current integer X so the flight starts
                        // without a jump.
                        x = self.X;
                        break;
                    case State.ClashedWithWall:
                        {
                            SetShakeAmount(3f, 0f);
                            // Snaps to the wall coordinate; Update writes x to self.X right after
                            // this assignment, so the sprite ends exactly at targetX.
                            x = targetX;
                            if (smackIntoWall)
                            {
                                velX = 0f;
                                AudioManager.PlayRandomSound("hitWall1", "hitWall2");
                                level.effects.CreateHitSteamEffect(self.X, self.Y, 0f, 90f, 4, 0, self.Layer, 99999, -1);
                                flashDelay = 7;
                            }
                        }

                        break;
                    case State.Blast:
                    case State.NoBlast:
                        break;
                }
            }
        }

        /// <summary>
        /// accel is the extra leftward speed added each tick. With the default 0.16, velocity runs
        /// -1.16, -1.32, -1.48 and so on, so the sprite covers about 40 px in the first 20 ticks
        /// after BlastTo.
        /// </summary>
        public void BlastTo(int targetX, float accel = 0.16f, bool smackIntoWall = true)
        {
            this.smackIntoWall = smackIntoWall;
            this.accel = accel;
            this.targetX = targetX;

            // Starts with 1 px per tick leftward before any acceleration.
            velX = -1f;
            CurrentState = State.LostGrip;
        }

        public void EndBlast()
        {
            CurrentState = State.NoBlast;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Skips all state handling while the base class has this movement switched off.
            if (!active) return;

            switch (CurrentState)
            {
                case State.Blast:
                    // A fresh small shake every 10 ticks keeps the sprite trembling while it waits
                    // to be blasted.
                    if (level.ticks % 10 == 0)
                    {
                        SetShakeAmount(2, 0);
                    }
                    break;
                case State.LostGrip:
                    velX -= accel;
                    x += velX;

                    // Leftward travel only: the wall counts as reached once x drops below targetX.
                    if (x < targetX)
                    {
                        CurrentState = State.ClashedWithWall;
                    }
                    self.X = (int)x;
                    break;
                case State.ClashedWithWall:
                    flashDelay--;
                    self.Shader = shader;
                    // White full-colour flash only while flashDelay is still positive.
                    self.UseEffect = flashDelay > 0;

                    if (level.ticks % 10 == 0)
                    {
                        SetShakeAmount(2, 0);
                    }
                    if (smackIntoWall)
                    {
                        velX = Utility.EaseTowards(velX, 0.1f, 0f);
                        x += velX;
                        self.X = (int)x;
                    }
                    break;
                case State.NoBlast:
                    break;
            }
        }
    }

    /// <summary>
    /// Manages the effect on all animations when falling in the level "Fall"
    /// </summary>
    public class FallSlowdownManager : SpriteAnimator
    {
        /// <summary>
        /// speedFactor divides animation speeds, so 1 is normal and 2 is half speed. It eases
        /// toward targetSpeedFactor at tweenSpeed per tick and must never reach 0.
        /// </summary>
        public float speedFactor, targetSpeedFactor, tweenSpeed;

        private LightweightAnimator totemEyes;
        private OwlboyFight owlboy;
        /// <summary>
        /// Totem eye speed as loaded. Each tick divides this stored value, not the live one, so
        /// slowdowns don't compound.
        /// </summary>
        private float origTotemSpeed;

        public FallSlowdownManager(Level level, TextureSprite self) : base(level, self)
        {
            this.targetSpeedFactor = this.speedFactor = 1;
            this.tweenSpeed = 0.05f;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Both lookups are needed by Update, so this must run before the first Update.
            this.totemEyes = level.storedSprites["totemEyes"].MustGetAnimator<LightweightAnimator>();
            this.owlboy = level.GetAnimator<OwlboyFight>("Owlboy");

            this.origTotemSpeed = totemEyes.Speed;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Smooths changes made by outside code to targetSpeedFactor instead of jumping to
            // them.
            this.speedFactor = Utility.EaseTowards(this.speedFactor, this.tweenSpeed, this.targetSpeedFactor);
            this.AdjustAnimator(level.heroMove.Animator);
            this.AdjustAnimator(totemEyes);
            this.owlboy.fallSpeedFactor = this.speedFactor;
        }

        private void AdjustAnimator(TextureSpriteAnimator anim)
        {
            // Reads the base speed of whatever animation is playing now, so a change of hero
            // animation is picked up on the next tick. Because the base speed is read each time,
            // the custom speed doesn't compound either.
            int anim_ = anim.CurrentAnimation;
            var speed = anim.GetAnimationSpeed(anim_);
            anim.setCustomSpeed(speed / speedFactor);
        }

        private void AdjustAnimator(LightweightAnimator anim)
        {
            // With an original speed of 0.2 and speedFactor 2, for example, the eyes run at 0.1.
            anim.Speed = this.origTotemSpeed / this.speedFactor;
        }
    }

    /// <summary>
    /// Provides core functionalities for movements of classes that inherit from
    /// Molstrom
    /// </summary>
    public class MolstromBase : BaseEnemyMovement, IAnimationController
    {

        /// <summary>
        /// Animation set shared by subclasses; UpdateWalk reads its frames to decide step sizes.
        /// </summary>
        protected TextureSpriteAnimator anims;
        protected Gravity gravity;

        /// <summary>
        /// True between Walk and either arrival or RestoreAnimation; only then does Update move the
        /// sprite.
        /// </summary>
        private bool walking;
        /// <summary>
        /// Float copy of X that steps are added to; it is re-synced from the sprite by Walk and in
        /// the constructor.
        /// </summary>
        private float posX;
        private float targetX;
        private float stepVol;

        public MolstromBase(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            {
                // Gravity manager
                var o = args.GetMaybe<int>("gravHeightOffset");
                // Height offset for the gravity detectors; it defaults to 0 when the argument is
                // absent.
                var offset = o.OrElse(0);
                this.gravity = MovementCreator.CreateGravityMovement(level, self, offset);
                this.gravity.RecalculateDetectors(self, offset);
                // Gravity pull and its delay are both 0.3, and falling speed is capped at 13 px
                // per tick.
                this.gravity.PullDelay = this.gravity.MaxPull = 0.3f;
                this.gravity.MaxFallSpeed = 13.0f;
                self.AddAnimator(this.gravity);
            }

            {
                self.SetOriginY(155);  // Necessary to avoid some issues with heights
                // Collision box is an eighth of the sprite width, centred, from the top of the
                // sprite to 16 px above its bottom.
                self.SetCollisionDefinition(-self.Width / 16, -self.Height, self.Width / 8, self.Height - 16);
                anims = AnimationCreator.CreateNewMolstromAnims(level, self);

                {
                    // Second sprite drawn with the body through the combined renderer, using its
                    // own two sheets. Its origin (87, 156) sits close to the body's origin Y of
                    // 155 so that both line up.
                    var maskSprite = new TextureSprite(_spriteHandler, new[] { "Characters\\Molstrom\\molstromSheet2_185x174", "Characters\\Molstrom\\molstromDeath_185x174" }, 185, 174);
                    maskSprite.LoadTexture();
                    maskSprite.origin = new Vector2(87, 156);

                    self.LoadTexture();
                    self.UpdateOffscreen = true;
                    self.SpriteRenderer = new MultipleDimensionSpriteRenderer(_spriteHandler, new TextureSprite[] { self, maskSprite });
                    self.SpriteRenderer.loadTexture();
                    self.UpdateOffscreen = true;
                    this.posX = self.X;
                }
            }
        }

        /// <summary>
        /// Reset walking movement giving what in our case is idle animation
        /// </summary>
        public void RestoreAnimation()
        {
            // Stops the frame-driven walk so that Update no longer moves the sprite.
            walking = false;
            this.anims.PlayAnimation("idle");
        }

        public void PlayWalkingAnimation()
        {
            this.anims.PlayAnimation("idle");
        }

        /// <summary>
        /// Updates the anims according to animation state and calls the movement
        /// update if needed
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Walking is applied before the base update, so gravity and other base logic see the
            // new X in the same tick.
            if (walking) this.UpdateWalk();
            base.Update(parent);
        }

        public void SetStepVol(float vol)
        {
            this.stepVol = vol;
        }

        /// <summary>
        /// Moves the sprite only when an animation frame changes, by a distance tied to that frame.
        /// Feet therefore move with the drawing, not at a steady speed.
        /// </summary>
        public void UpdateWalk()
        {
            var step = 0;
            bool cameraShaking = false;

            // Update next step according to current frame
            if (this.anims.AnimationPlaying == "walk" && this.anims.CheckFrameChange())
            {
                // Step sizes per frame of "walk"; frame 6 is the heavy footfall, with a 9 px step
                // and a camera shake. Frame 0 has no entry and gives no step.
                switch (this.anims.CurrentFrame)
                {
                    case 1: { step = 2; break; }
                    case 2: { step = 2; break; }
                    case 3: { step = 3; break; }
                    case 4: { step = 2; break; }
                    case 5: { step = 5; break; }
                    case 6: 
                        {
                            step = 9;
                            cameraShaking = true;
                            break;
                        }
                    case 7: { step = 1; break; }
                    case 8: { step = 3; break; }
                    case 9: { step = 1; break; }
                    case 10: { step = 5; break; }
                }
            }

            if (this.anims.AnimationPlaying == "walk2" && this.anims.CheckFrameChange())
            {
                switch (this.anims.CurrentFrame)
                {
                    // In "walk2" both frames step 5 px, and frame 1 also shakes the camera.
                    case 0: { step = 5; break; }
                    case 1: { step = 5; cameraShaking = true; break; }
                }
            }

            // Update it according with the walk animation
            var animStep = this.UpdateWalkAnimation();
            // A step from switching between the two walk animations replaces the frame step for
            // that tick.
            if (animStep != 0) step = animStep;

            // Apply the actual step
            if (this.self.IsFlipped)
            {
                // Flipped means walking left, as set by Walk.
                this.posX -= step;
            } else
            {
                this.posX += step;
            }
            this.self.X = (int)this.posX;

            if (cameraShaking)
            {
                // The shake sound plays at the volume set by SetStepVol.
                this.level.cam.SetWildShake(6, 0.25f, 3);
                AudioManager.PlaySound("MolstromShake", "sndRockSmash4", this.stepVol);
            }

            // Check if the movement is completed
            if (this.self.IsFlipped)
            {
                // Arrival needs X to pass the target strictly. If X is 500, the target is 510 and
                // steps are 9 then 1, X reaches 510 without stopping; the next 3 px step to 513
                // triggers the snap back to 510.
                if (this.self.X < this.targetX)
                {
                    this.posX = targetX;
                    this.self.X = (int)posX;
                    this.walking = false;
                    this.anims.setAnimation("idle");
                }
            } else if (this.self.X > this.targetX)
            {
                this.posX = targetX;
                this.self.X = (int)posX;
                this.walking = false;
                this.anims.setAnimation("idle");
            }
            
        }

        /// <summary>
        /// Chains the two walk animations: "walk" finishing starts "walk2" with a 5 px step.
        /// "walk2" finishing restarts "walk" at frame 1 with a 4 px step. Otherwise it returns 0.
        /// </summary>
        private int UpdateWalkAnimation()
        {
            int res = 0;
            if (anims.AnimationFinished)
            {
                if (anims.AnimationPlaying == "walk")
                {
                    this.anims.PlayAnimation("walk2");
                    res = 5;
                } else if (anims.AnimationPlaying == "walk2")
                {
                    this.anims.PlayAnimation("walk");
                    // Starts again at frame 1, skipping frame 0, which gives no step in
                    // UpdateWalk.
                    this.anims.CurrentFrame = 1;
                    res = 4;
                }
            }

            return res;
        }

        /// <summary>
        /// Performs the walking animation for a molstrom instance in coherence
        /// with its anims style, that requires transition between animations
        /// in different frames.
        /// </summary>
        public void Walk(int x)
        {
            // The walk speed is reset to 0.12 on every Walk call.
            this.anims.setAnimation("walk");
            this.anims.setAnimationSpeed("walk", 0.12f);
            this.walking = true;
            this.targetX = x;
            // A target equal to the current X counts as walking left.
            if (this.targetX > this.self.X)
            {
                this.self.IsFlipped = false;
            } else
            {
                this.self.IsFlipped = true;
            }
            // Re-syncs the float position in case gravity or other code moved the sprite since the
            // last walk.
            this.posX = this.self.X;
        }
    }

    /// <summary>
    /// Collapse burst at a rectangle defined on the sprite: dust, explosion clouds and, the first
    /// time only, a spray of pooled debris. DestroyParticles clears the debris.
    /// </summary>
    class OBLibCollapseRight : SpriteAnimator
    {
        private bool exploded;

        /// <summary>
        /// Taken from the sprite's first two defined rectangles, so the sprite must define at least
        /// two.
        /// </summary>
        private readonly Rectangle foreSpawnRect, backSpawnRect;
        private readonly Pool<CrackedDebris> debris;

        public OBLibCollapseRight(Level level, TextureSprite self) : base(level, self)
        {
            this.foreSpawnRect = self.definedRectangles[0];
            this.backSpawnRect = self.definedRectangles[1];

            var spriteCreateInfo = new SpriteCreateInfo("Enemies\\Molt\\debris_19x19_strip2", 19, 19);
            var cannon = new SpriteCreateInfo("barb-debris", 12, 13);
            var createInfos = new[] {spriteCreateInfo, cannon};
            // Pool of up to 500 debris particles built from the two sprite sheets listed.
            this.debris = Pool.CreateAnims<CrackedDebris>(this.level, 500, createInfos);
        }

        public void Explode()
        {
            AudioManager.PlaySound("ObLibCollapseRightExplosion", "sndExplosionSmall");
            for (int i = 0; i < 20; i++)
            {
                // Dust is spread over the front rectangle shifted 100 px left.
                var spawnPos = Utility.RandomPos(foreSpawnRect.WithOffset(-100, 0));
                var smokeSprite = TextureSprite.CreateSprite(this.level, "Effects\\spreadDust_58x52_strip17", 58, 52, (int)spawnPos.X,
                    (int)spawnPos.Y, this.self.Layer, true);
                smokeSprite.Alpha = 0.75f;
                smokeSprite.AddAnimator(new LightweightAnimator(this.level, smokeSprite, 17, 0.06f));
                smokeSprite.AddAnimator(new FadeOutAndDestroy(this.level, smokeSprite));
                smokeSprite.setOriginBottom();
                smokeSprite.IsFlipped = this.self.IsFlipped;
            }

            for (int i = 0; i < 10; i++)
            {
                // Clouds appear only in the lower half of the front rectangle, shifted 50 px left.
                var spawnFrameLoc = Utility.RandomPos(foreSpawnRect.WithOffset(-50, foreSpawnRect.Height / 2)
                    .WithHeight(foreSpawnRect.Height / 2));
                var explosionSprite = this.level.effects.CreateExplosionCloud(spawnFrameLoc, this.self.Layer);
                {
                    if (explosionSprite.HasValue)
                    {
                        var anim = explosionSprite.Value.MustGetAnimator<LightweightAnimator>();
                        // Clouds start partway through their animation, from frame 6 plus a random
                        // amount, so they look already spreading.
                        anim.CurrentFrame = 6 + Utility.Randomize(3);
                    }
                }
            }

            // Dust and clouds repeat on every call, but the 150 debris pieces are placed only on
            // the first call.
            if (!exploded)
            {
                var backgroundDrawLayer = level.layerDictionary["parallaxBackground"];
                this.debris.PlaceSeveral(foreSpawnRect.WithOffset(0, 0), 150, this.self.Layer,
                    InitCrackedDebris);
                this.exploded = true;
            }
        }

        private void InitCrackedDebris(CrackedDebris debris)
        {
            // Launch speed is 3 minus a random amount up to 2, at a random angle between -170 and
            // -100 degrees.
            debris.Velocity = Geometry.ToVector(3f - Utility.Randomize(2f),
                            Rad.Between(Rad.FromDeg(-170f), Rad.FromDeg(-100f)));
        }

        public void DestroyParticles()
        {
            // Stops only once each destroy takes the particle out of ActiveParticles.
            while (this.debris.ActiveParticles.Count > 0)
            {
                this.debris.ActiveParticles.First().self.destroy();
            }
        }

        /// <summary>
        /// Falling debris chip with gravity, a bounce off solid tiles, spin until its first
        /// landing, and a fade after 120 ticks.
        /// </summary>
        private class CrackedDebris : Particle
        {
            private readonly Pool<CrackedDebris> pool;
            private int fadeDelay;

            public CrackedDebris(Level level, TextureSprite self, Pool<CrackedDebris> pool) : base(level, self)
            {
                this.pool = pool;
                // Picks a random frame of the strip by dividing texture width by frame width; a 38
                // px wide sheet of 19 px frames, for example, gives a choice of 2 frames.
                var frameWidth = self.TexRenderer._texture[0].Width;
                var frames = frameWidth / self.Width;
                self.SetSourceRect(self.Width * Utility.Randomize(frames), 0, self.Width, self.Height);
                self.Tint = Color.FromNonPremultiplied(250, 130, 128, 255);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Gravity of 0.08 px per tick squared, applied before the move.
                velocity.Y += 0.08f;
                UpdatePos();

                // Ground collision
                while (this.level.col.IsObstacleTile(pos))
                {
                    // Pushed up half a pixel at a time until out of the solid tile. Only a
                    // downward-moving chip bounces, so later passes of the loop just lift it.
                    pos.Y -= 0.5f;
                    if (velocity.Y > 0)
                    {
                        // Spinning stops for good at the first landing.
                        self.AlterableValues.Remove("spinSpeed");
                        // A hit keeps 20% of horizontal speed and bounces back at 20% of vertical
                        // speed, so (2, 3) becomes (0.4, -0.6).
                        velocity.X *= 0.2f;
                        velocity.Y *= -0.2f;
                    }
                }

                if (self.AlterableValues.ContainsKey("spinSpeed"))
                    self.angle += self.AlterableValues["spinSpeed"] / 100f * 0.02f;

                fadeDelay--;
                if (fadeDelay <= 0)
                {
                    // After the delay, alpha drops 0.02 per tick, so the chip disappears about 50
                    // ticks later.
                    self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, 0f);
                    if (self.Alpha <= 0) self.destroy();
                }

                self.SetPosition(pos);
            }

            public override void Reset()
            {
                base.Reset();

                // Each reuse from the pool rolls a new spin speed and restarts the 120-tick fade
                // delay.
                self.AlterableValues["spinSpeed"] = Utility.Randomize(100);
                this.fadeDelay = 120;
                self.Layer.sortList = true;
                // Random depth from -100 upward. offsetY follows it, so deeper chips sit higher:
                // zOrder 50 gives -5 and zOrder -100 gives -20.
                self.zOrder = -100 + Utility.Randomize(200);
                self.offsetY = (int)(self.zOrder * 0.1f) - 10;
            }

            public override void Requeue()
            {
                // Returns this chip to the pool that created it.
                pool.Requeue(this);
            }
        }

        /// <summary>
        /// Pooled particle that falls with drag toward a per-particle floor height and fades out,
        /// returning to its pool when destroyed.
        /// </summary>
        private class ForegroundParticle : BaseParticle, IRecycler
        {
            private readonly Pool<ForegroundParticle> pool;
            private int fadeDelay;
            private int mFloorY;
            private bool landed;

            public ForegroundParticle(Level level, TextureSprite self, Pool<ForegroundParticle> pool) : base(level, self)
            {
                this.pool = pool;
                self.UpdateOffscreen = true;
                self.Tint = Color.White;
            }

            public int FloorY
            {
                get { return mFloorY; }
                set
                {
                    // Each particle gets a small random floor offset, and depth follows it at 20
                    // per pixel so lower-landing particles sort in front.
                    var offset = Utility.Randomize(12) - 2;
                    mFloorY = value + offset;
                    self.zOrder = offset * 20;
                }
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                self.destroy();

                if (!landed)
                {
                    // Gravity of 0.08 plus 1% drag per tick while airborne.
                    velocity.Y += 0.08f;
                    velocity *= 0.99f;
                }
                UpdatePos();

                if (ob.Y > FloorY)
                {
                    self.destroy();
                }

                fadeDelay--;
                if (fadeDelay <= 0)
                {
                    // Fades over 50 ticks once fadeDelay runs out.
                    self.Alpha -= 1 / 50f;
                    if (self.Alpha <= 0) self.destroy();
                }
            }

            public void Requeue()
            {
                pool.Requeue(this);
            }

            public void Place()
            {
                // Reset comes first so the values below aren't overwritten by it.
                Reset();
                fadeDelay = 240;
                // Speed up to 5 at an angle between 190 and 240 degrees.
                velocity = Geometry.ToVector(Utility.Randomize(5f),
                    Rad.Between(Geometry.Rad(190), Geometry.Rad(240)));
                self.Alpha = 1;
            }

            public override void OnDestroy(Sprite parent)
            {
                base.OnDestroy(parent);
                // Destruction is what returns the particle to its pool.
                Requeue();
            }
        }
    }

    /// <summary>
    /// Scripted scene that shoots three web strands at the stored "Molstrom" sprite and later snaps
    /// them. Strands and breaks are timed off a shared countdown.
    /// </summary>
    internal class TwigHoldingMolstrom : SpriteAnimator
    {
        private readonly WebStrand strand1, strand2, strand3;
        private bool breaking;
        private int delay;

        public TwigHoldingMolstrom(Level level, TextureSprite self) : base(level, self)
        {
            var webSprite1 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, 0, 0, self.Layer, false);
            var webSprite2 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, 0, 0, self.Layer, false);
            var webSprite3 = TextureSprite.CreateSprite(level, "Characters\\Twig\\web_128x8", 128, 8, 0, 0, self.Layer, false);
            webSprite1.spriteID = "Strand1";
            webSprite2.spriteID = "Strand2";
            webSprite3.spriteID = "Strand3";
            // Each strand aims at a different height on the target: 60, 20 or 40 px above its
            // position.
            strand1 = new WebStrand(level, webSprite1, new Vector2(0, -60));
            strand2 = new WebStrand(level, webSprite2, new Vector2(0, -20));
            strand3 = new WebStrand(level, webSprite3, new Vector2(0, -40));
            webSprite1.AddAnimator(strand1);
            webSprite2.AddAnimator(strand2);
            webSprite3.AddAnimator(strand3);
            // Stays idle until WebMolstrom or BreakWebs switches it on.
            active = false;
        }

        public void WebMolstrom()
        {
            // Counting down from 80 fires strand1 at 60, strand2 at 40 and strand3 at 20, because
            // Update decrements before checking.
            this.delay = 80;
            active = true;
        }

        public void BreakWebs()
        {
            // Guard so that a second call can't restart the break sequence.
            if (breaking) return;
            // Starting at 61 makes the first decrement land on 60, which breaks strand1 on the
            // very next tick; strand2 follows at 30 and strand3 at 0.
            this.delay = 61;
            active = true;
            breaking = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // Each time the sprite's animation changes to frame 1, a horizontal shake is added,
            // reusing any existing shaker.
            if (self.Animator.ChangedFrameTo(1))
            {
                var shake = self.GetAnimator<ShakerMovement>();
                if (shake == null)
                {
                    shake = new ShakerMovement(level, self);
                    shake.ReverseHorizontal = true;
                    self.AddAnimator(shake);
                }
                else
                {
                    shake.ReverseHorizontal = true;
                }
                shake.SetShakeAmount(2, 0);
            }

            if (self.Animator.AnimationPlaying == "struggle" && self.Animator.AnimationFinished)
            {
                // Keeps "struggle" looping by restarting it each time it finishes.
                self.Animator.PlayAnimation("struggle", true);
            }

            if (!breaking)
            {
                this.delay--;

                switch (this.delay)
                {
                    case 40:
                        {
                            AudioManager.PlaySound("TwigHoldingMolstromWebShot", "sndWebshotFast");
                            // Strands are anchored just above the sprite at slightly different
                            // heights: 50, 58 and 56 px up.
                            strand2.Place(self.Pos.WithOffset(0, -58), self.Layer);
                        }

                        break;
                    case 20:
                        {
                            AudioManager.PlaySound("TwigHoldingMolstromWebShot", "sndWebshotFast");
                            strand3.Place(self.Pos.WithOffset(0, -56), self.Layer);
                        }

                        break;

                    case 60:
                        {
                            self.Animator.PlayAnimation("struggle");
                            AudioManager.PlaySound("TwigHoldingMolstromWebShot", "sndWebshotFast");
                            strand1.Place(self.Pos.WithOffset(0, -50), self.Layer);
                        }

                        break;
                }
            }
            else
            {
                this.delay--;
                switch (this.delay)
                {
                    case 30:

                        strand2.Break();
                        break;

                    case 0:

                        strand3.Break();
                        // The last break leaves the sprite startled and held on frame 2.
                        self.Animator.PlayAnimation("startled");
                        self.Animator.FreezeFrame = 2;
                        break;

                    case 60:

                        strand1.Break();
                        break;
                }
            }
        }

        /// <summary>
        /// One web line drawn from its anchor to a growing tip: it travels at 8 px per tick to its
        /// target point, then follows that point until broken.
        /// </summary>
        private class WebStrand : SpriteAnimator
        {
            private readonly Vector2 targetOffset;
            private TextureSprite target;
            private Vector2 tip;

            private Vector2 move;
            private State state;

            public WebStrand(Level level, TextureSprite self, Vector2 targetOffset) : base(level, self)
            {
                this.targetOffset = targetOffset;
                // Repeating texture lets the strand tile along any length instead of stretching.
                self.TexRenderer.Repeat = true;
            }

            public void Place(Vector2 pos, SpriteList layer)
            {
                self.SetPosition(pos);
                // Always aims at the stored "Molstrom" sprite, whatever layer argument is passed
                // in.
                this.target = (TextureSprite)level.storedSprites["Molstrom"];
                self.Layer = level.layerDictionary["walls"];
                this.tip = self.Pos;

                // Calculate move
                var targetPos = target.Pos + this.targetOffset;
                // Direction is fixed at placement, so a target that moves during the flight is
                // caught by the snap on arrival.
                var direction = Rad.Direction(this.tip, targetPos);
                this.move = Geometry.ToVector(8f, direction);

                this.state = State.Moving;
            }

            public void Break()
            {
                this.self.destroy();

                {
                    // Scatters white pixels every 16 px along the strand. A 100 px strand, for
                    // example, gets five, at 16 through 80 px, each jittered by up to 8 px.
                    var yarnPos = self.Pos;
                    int yarnWidth = 0;
                    var maxYarnWidth = self.DestinationRect.Width;
                    var direction = self.angle;
                    const int yarnResolution = 16;
                    for (; yarnWidth + yarnResolution < maxYarnWidth; yarnWidth += yarnResolution)
                    {
                        yarnPos += Geometry.ToVector(yarnResolution, direction);
                        level.effects.CreatePixelParticle(yarnPos.X + 8 - Utility.Randomize(yarnResolution), yarnPos.Y + 8 - Utility.Randomize(yarnResolution), 0, Color.White, 1 / 40f, 0);
                    }
                }
                this.state = State.NotYetPlaced;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active) return;

                switch (this.state)
                {
                    default:
                        break;
                    case State.NotYetPlaced:
                        break;

                    case State.Moving:
                        {
                            tip += move;
                            var closeX = false;
                            var closeY = false;
                            var targetPos = (target.Pos + targetOffset).AsPoint();
                            // Tests, axis by axis, whether the tip has gone past the target point
                            // as seen from the anchor. The tip counts as arrived only once it has
                            // passed on both axes.
                            if (self.X < targetPos.X)
                            {
                                if (targetPos.X < tip.X) closeX = true;
                            } else
                            {
                                if (tip.X < targetPos.X) closeX = true;
                            }
                            if (self.Y < targetPos.Y)
                            {
                                if (targetPos.Y < tip.Y) closeY = true;
                            } else
                            {
                                if (tip.Y < targetPos.Y) closeY = true;
                            }

                            if (closeX && closeY)
                            {
                                // Snaps the tip onto the target point to remove the overshoot.
                                tip = target.Pos + targetOffset;
                                state = State.Attached;
                            }

                            var dis = Geometry.PointDistance(this.self.Pos, tip);
                            var direction = Geometry.PointDirection(this.self.Pos, tip);
                            this.self.angle = direction;
                            // Destination and source widths are both set to the length, so the
                            // repeating texture tiles instead of scaling.
                            this.self.SetDestinationRectWidth((int)dis);
                            this.self.SetSourceRectWidth((int)dis);
                        }
                        break;

                    case State.Attached:
                        {
                            // Adds the target's draw offsets so the strand follows shakes and bobs
                            // as well as real movement.
                            tip = target.Pos + targetOffset + new Vector2(target.offsetX, target.offsetY);
                            var dis = Geometry.PointDistance(this.self.Pos, tip);
                            var direction = Geometry.PointDirection(this.self.Pos, tip);
                            this.self.angle = direction;
                            this.self.SetDestinationRectWidth((int)dis);
                            this.self.SetSourceRectWidth((int)dis);
                        }
                        break;
                }
            }

            private enum State { NotYetPlaced, Moving, Attached }
        }
    }
}
