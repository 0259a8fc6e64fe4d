/*
 * Drives decorative objects and particle motion each frame: a bobbing relic with a glow and pulse
 * burst, wind chimes that sound while the hero overlaps them, a full-screen flicker, several
 * velocity-based particle movers, a shop proximity trigger, and afterimage trails. Each class is
 * an animator attached to a sprite, and its Update receives the parent sprite each frame. Particle
 * and EnemyParticle hand themselves back to a pool through Requeue when their sprite is destroyed,
 * and Place calls Reset so the stored float position matches the sprite again. ParticleMovement
 * keeps fractional movement in subPixelPos so integer-positioned sprites can move at fractional
 * speeds, and routes wall and ground checks through an optional gravity animator. Several classes
 * spawn short-lived sprites that carry their own scale or fade animators.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using GamedevUtility;
using Steamworks;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Makes the relic bob up and down, cycles an overlay glow with sparkles, and after
    /// ResetPulseTimer bursts confetti and emits expanding pulse sprites for a while.
    /// </summary>
    public class RelicOnPodium : SpriteAnimator
    {
        /// <summary>
        /// Float bob offset, so fractional steps add up; the sprite only receives its truncated
        /// integer value.
        /// </summary>
        float offsetY;
        /// <summary>
        /// Starts at -0.25 and is pulled 0.02 per frame back toward zero offset, which makes the
        /// offset swing back and forth.
        /// </summary>
        float offsetYVelocity;
        /// <summary>
        /// Separate sprite whose alpha Glow animates; it is not a child of self, so Destroy removes
        /// it explicitly.
        /// </summary>
        readonly TextureSprite sprOverlay;

        /// <summary>
        /// True while the overlay fades in; false while it fades out or waits at zero alpha.
        /// </summary>
        bool glowing;
        /// <summary>
        /// Frames to wait at zero alpha before the next fade-in: 60 for the first cycle, 120 after
        /// each fade-out.
        /// </summary>
        int glowCooldown;
        /// <summary>
        /// Frames until the next sparkle is spawned; refilled with 30 plus a random amount each
        /// time it reaches zero.
        /// </summary>
        int glowTimer;

        /// <summary>
        /// 0 means no pulse phase; ResetPulseTimer sets 5 and Update raises it by 0.05 per frame,
        /// so the phase runs about 200 frames until it reaches 15.
        /// </summary>
        float pulseFrequency;

        public RelicOnPodium
            (Level level, TextureSprite self)
            : base(level, self)
        {
            self.setOriginMiddle();
            sprOverlay = TextureSprite.CreateSprite(level, "Misc\\RelicPodium\\relicOnPodiumOverlay",
                33, 25, self.X, self.Y, self.Layer, true);
            sprOverlay.zOrder = self.zOrder + 1000;
            sprOverlay.origin = self.origin;
            sprOverlay.Alpha = 0;

            self.SetCollisionDefinition(-8, -8, 16, 16);
            glowCooldown = 60;
            offsetYVelocity = -0.25f;
            glowTimer = 30;

            pulseFrequency = 0;
        }

        public override void Update(Sprite parent)
        {
            // Spring toward zero offset with no damping: starting at velocity -0.25 the offset
            // goes negative, then gains 0.02 per frame until the velocity turns positive after
            // about 13 frames, overshoots, and repeats.
            if (offsetY > 0f)
            {
                offsetYVelocity -= 0.02f;
            }
            if (offsetY < 0f)
            {
                offsetYVelocity += 0.02f;
            }
            offsetY += offsetYVelocity;
            // The cast truncates toward zero, so any offset between -1 and 1 draws the relic at
            // its rest position.
            self.offsetY = (int)offsetY;
            // Copies the parent's offsets so the overlay bobs along with the relic.
            sprOverlay.offsetX = parent.offsetX;
            sprOverlay.offsetY = parent.offsetY;

            // While the pulse phase runs, Glow is skipped, so the overlay neither fades nor tracks
            // position and no sparkles appear.
            if (pulseFrequency > 0 && pulseFrequency < 15)
            {
                pulseFrequency += 0.05f;
                // The spawn interval is the floored frequency: every 5th tick at the start,
                // widening toward every 15th as the value grows, so pulses thin out over the
                // phase.
                if (level.ticks % Utility.Floor(pulseFrequency) == 0)
                {
                    var pulseNova = TextureSprite.CreateSprite(level, "Misc\\RelicPodium\\relicOnPodiumOverlay", 33, 25, self.X, self.Y, self.Layer, true);
                    pulseNova.zOrder = self.zOrder + 1000;
                    pulseNova.origin = self.origin;
                    // Each pulse sprite scales up and fades out through its own animators; nothing
                    // here keeps a reference to it.
                    pulseNova.AddAnimator(new ScaleMovement(level, pulseNova, 1f, 0.05f));
                    pulseNova.AddAnimator(new FadeOutAndDestroy(level, pulseNova, 0.05f));
                }
            } else
            {
                Glow(self);
            } 

            base.Update(parent);
        }

        /// <summary>
        /// Removes the overlay sprite as well, since it was created separately in the constructor.
        /// </summary>
        public void Destroy()
        {
            sprOverlay.destroy();
            self.destroy();
        }

        /// <summary>
        /// Starts the pulse phase, hides the overlay, puts the glow cycle into its 120-frame wait,
        /// and scatters 75 confetti particles.
        /// </summary>
        public void ResetPulseTimer()
        {
            pulseFrequency = 5;
            sprOverlay.Alpha = 0;
            glowCooldown = 120;
            glowing = false;

            for (int i = 0; i < 75; i++)
            {
                var confetti = TextureSprite.CreateSprite(level,
                    "Effects\\sprParticle1_2x2_strip13",
                    2,
                    2,
                    self.X + 12 - Utility.Randomize(24),
                    self.Y - Utility.Randomize(8),
                    self.Layer,
                    true);

                confetti.AddAnimator(new LightweightAnimator(level, confetti, 13, 0.18f, false, true));
                confetti.SetScale(1 + Utility.Randomize(1));
                var partMove = new ParticleMovement(level, confetti);
                partMove.vspeed = Utility.Randomize(1f);
                partMove.frictionX = 0.1f;
                partMove.hspeed = 2.0f + Utility.Randomize(3.0f); ;
                // Negative gravity makes the confetti drift upward while frictionX slows its
                // sideways speed.
                partMove.gravity = -0.025f;

                // Particles spawned left of the relic get their speed negated so the burst spreads
                // outward on both sides.
                if (partMove.self.X < self.X)
                {
                    partMove.hspeed *= -1;
                }
                confetti.AddAnimator(partMove);
                confetti.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.01f, confetti));
            }
        }

        /// <summary>
        /// Two-state fade cycle: fade out at 0.05 per frame (20 frames from full), wait
        /// glowCooldown frames at zero, fade in over 20 frames, then clamp at 1 and flip back to
        /// fading out.
        /// </summary>
        void Glow(Sprite parent)
        {
            if (!glowing)
            {
                if (sprOverlay.Alpha > 0f)
                {
                    sprOverlay.Alpha -= 0.05f;
                    // Clamps at zero and starts the 120-frame wait before the next fade-in.
                    if (sprOverlay.Alpha <= 0f)
                    {
                        sprOverlay.Alpha = 0f;
                        glowCooldown = 120;
                    }
                }
                else
                {
                    glowCooldown--;
                    if (glowCooldown <= 0)
                    {
                        glowing = true;
                    }
                }
            }
            else
            {
                if (sprOverlay.Alpha < 1f)
                {
                    sprOverlay.Alpha += 0.05f;
                    // Reaching full alpha ends the fade-in immediately, so the overlay does not
                    // hold at 1 before fading out.
                    if (sprOverlay.Alpha >= 1f)
                    {
                        sprOverlay.Alpha = 1f;
                        glowing = false;
                    }
                }
            }

            // Sparkles are spawned only while the relic is inside the view; the timer pauses while
            // it is off screen.
            if (glowTimer > 0 && parent.IsInsideView(level))
            {
                glowTimer--;
                if (glowTimer <= 0)
                {
                    glowTimer = 30 + Utility.Randomize(10);
                    // Random point within about 8 pixels of the relic's center, on either side.
                    var glowPosition = new Point(self.X - 8 + Utility.Randomize(16),
                        self.CenterY - 8 + Utility.Randomize(16));
                    TextureSprite glow = TextureSprite.CreateSprite(level,
                        "Effects\\sprPickupGlow_9x13_strip7",
                        9,
                        13,
                        glowPosition.X, glowPosition.Y,
                        level.spriteLayer,
                        true);
                    glow.setOriginMiddle();
                    glow.AddAnimator(new LightweightAnimator(level, glow, 7, 0.1f, true));
                    // A very high zOrder keeps the sparkle drawn above the relic and its overlay.
                    glow.zOrder = 1000000;
                }
            }

            // Keeps the overlay on the relic; this runs only when Glow runs, not during the pulse
            // phase.
            sprOverlay.SetPosition(self.Position);
        }
    }

    /// <summary>
    /// Plays a random chime sound at intervals while the hero overlaps the sprite's first defined
    /// rectangle.
    /// </summary>
    public class WindChimes : SpriteAnimator
    {
        /// <summary>
        /// Frames left before the next chime; counts down only while the hero overlaps.
        /// </summary>
        int chimeDelay;
        public WindChimes
            (Level level, TextureSprite self)
            : base (level, self)
        {
            chimeDelay = 300;
        }

        public override void Update(Sprite parent)
        {
            // When the hero leaves, the countdown pauses rather than resetting, so re-entering
            // resumes where it stopped.
            if (level.hero.Intersects(self.definedRectangles[0]))
            {
                chimeDelay--;
                if (chimeDelay <= 0)
                {
                    // The next delay is 300 frames plus a random amount, so chimes never repeat on
                    // a fixed beat.
                    chimeDelay = 300 + Utility.Randomize(180);
                    // The roll picks the numbered sound; a random value of 3 gives "windchimes4".
                    var chimeRolled = 1 + Utility.Randomize(7);
                    var soundName = "windchimes" + chimeRolled;
                    AudioManager.PlaySound("WindChime", soundName, -8f);
                }
            }

            base.Update(parent);
        }
    }

    /// <summary>
    /// A particle that automatically handles some simple movement stuff.
    /// </summary>
    public abstract class Particle : SpriteAnimator, IResettable, IRecycler, IVelocity
    {
        /// <summary>
        /// Per-frame displacement added to pos by UpdatePos.
        /// </summary>
        protected Vector2 velocity;
        /// <summary>
        /// Float position kept apart from the sprite so fractional movement accumulates across
        /// frames.
        /// </summary>
        protected Vector2 pos;

        /// <summary>
        /// Returns this particle to its pool; OnDestroy calls it after the base teardown.
        /// </summary>
        public abstract void Requeue();
        
        protected Particle
            (Level level, TextureSprite self)
            : base(level, self)
        {
            self.setOriginMiddle();
        }

        /// <summary>
        /// Subclasses call this once per frame after changing velocity; it overwrites the sprite's
        /// position with the stored one.
        /// </summary>
        protected void UpdatePos() {
            pos += velocity;
            self.SetPosition(pos);
        }

        /// <summary>
        /// Resyncs the stored position from the sprite, needed whenever the sprite is moved from
        /// outside; otherwise the next UpdatePos would snap it back.
        /// </summary>
        public virtual void Reset() { pos = self.Pos; }

        public Vector2 Velocity
        {
            get {
                return velocity;
            }
            set {
                velocity = value;
            }
        }

        public void SetVelocity(float x, float y) { velocity = new Vector2(x, y); }
        public void SetVelocity(Vector2 vel) { velocity = vel; }
        /// <summary>
        /// Converts a speed and an angle into a velocity vector through Geometry.ToVector.
        /// </summary>
        public void SetVelocity(float speed, Rad angle) { velocity = Geometry.ToVector(speed, angle); }

        /// <summary>
        /// Hook for reusing a pooled particle; the default only resyncs the position.
        /// </summary>
        public virtual void Place() {
            Reset();
        }

        /// <summary>
        /// Base teardown runs first, then the particle goes back into the pool for reuse.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }
    }

    /// <summary>
    /// A particle that takes an acceleration (for wind) and other similar effects. Stuff.
    /// </summary>
    public class AutoParticle : Particle
    {
        /// <summary>
        /// Pool this particle returns to when its sprite is destroyed.
        /// </summary>
        readonly Pool<AutoParticle> pool;
        /// <summary>
        /// Added to velocity each frame before friction is applied.
        /// </summary>
        public Vector2 accel;
        /// <summary>
        /// Multiplies velocity each frame; its default of 0 would zero the velocity every frame, so
        /// callers set it, for example to 0.95 for gentle drag.
        /// </summary>
        public float friction;
        /// <summary>
        /// Added to the sprite angle each frame after being damped by rotationFriction; a value of
        /// 0 skips rotation entirely.
        /// </summary>
        public float rotation;
        public float rotationFriction;

        public AutoParticle
            (Level level, TextureSprite self, Pool<AutoParticle> pool)
            : base(level, self)
        {
            this.pool = pool;
        }

        /// <summary>
        /// Order matters: with accel (0, 0.1) and friction 0.9, a resting particle moves 0.09 on
        /// its first frame. Rotation is damped before it is applied, so 0.1 with rotationFriction
        /// 0.9 first adds 0.09.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            velocity += accel;
            velocity *= friction;
            if (rotation != 0)
            {
                rotation *= rotationFriction;
                self.angle += rotation;
            }

            UpdatePos();
        }

        public override void Requeue() {
            pool.Requeue(this);
        }
    }

    /// <summary>
    /// Lays a white full-screen overlay on the lights layer and gives it a new small random alpha
    /// every frame, producing a faint flicker.
    /// </summary>
    public class FlashbackFlicker : SpriteAnimator
    {
        readonly TextureSprite overlay;
        public FlashbackFlicker
            (Level level, TextureSprite self)
            : base(level, self)
        {
            // Keeps the flicker running even when the host sprite is off screen.
            self.UpdateOffscreen = true;
            overlay = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, level.layerDictionary["lightsLayer"], true);
            // Adds 100 pixels to each screen dimension so the middle-origin overlay still covers
            // the edges.
            int overlayWidth = level.cam.getRealScreenWidth() + 100;
            int overlayHeight = level.cam.getRealScreenHeight() + 100;
            overlay.SetDestinationRectBounds(overlayWidth, overlayHeight);
            overlay.setOriginMiddle();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The overlay's middle is placed at the camera coordinates each frame, so it moves
            // with the view.
            overlay.X = (int)level.cam.x;
            overlay.Y = (int)level.cam.y;
            overlay.Alpha = Utility.Randomize(0.025f);
        }
    }

    /// <summary>
    /// A base class for any particles used in enemies.
    /// </summary>
    public abstract class EnemyParticle : BaseParticle, IRecycler
    {
        /// <summary>
        /// Returns this particle to its pool; OnDestroy calls it after the base teardown.
        /// </summary>
        public abstract void Requeue();

        protected EnemyParticle
            (Level level, TextureSprite self)
            : base(level, self) { }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }

        /// <summary>
        /// Hook for reusing a pooled particle; the default resyncs the stored position from the
        /// sprite.
        /// </summary>
        public virtual void Place()
        {
            Reset();
        }
    }

    /// <summary>
    /// Moves its sprite in a straight line at a constant velocity, keeping a float position so
    /// fractional speeds accumulate.
    /// </summary>
    public class SimpleParticle : SpriteAnimator
    {
        Vector2 velocity;
        Vector2 pos;

        public SimpleParticle
            (Level level, TextureSprite self)
            : base(level, self) {
            // Captured once here, so later outside moves of the sprite are overwritten by the next
            // Update.
            pos = self.Pos;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            pos += velocity;
            self.SetPosition(pos);
        }

        /// <summary>
        /// Float-angle overload passed straight to Geometry.ToVector; velocity is zero until this
        /// is called.
        /// </summary>
        public void SetVelocity(float speed, float angle) { velocity = Geometry.ToVector(speed, angle); }
    }

    /// <summary>
    /// Shared base for velocity-driven particles built on the enemy movement class; it stores a
    /// float position in ob and writes it to the sprite in UpdatePos.
    /// </summary>
    public abstract class BaseParticle
        : GameMovements.EnemyMovements.BaseEnemyMovement,
        GameMovements.EnemyMovements.IResettable
    {
        protected Vector2 velocity;
        /// <summary>
        /// Float position, captured from the sprite at construction and again in Reset.
        /// </summary>
        protected Vector2 ob;

        protected BaseParticle(Level level, TextureSprite self)
            : base(level, self)
        {
            self.setOriginMiddle();
            ob = self.Pos;
        }

        protected void UpdatePos() {
            ob += velocity;
            self.SetPosition(ob);
        }

        public virtual void Reset() { ob = self.Pos; }

        public Vector2 Velocity
        {
            get {
                return velocity;
            }
            set {
                velocity = value;
            }
        }

        /// <summary>
        /// Sets the stored position only; the sprite moves on the next UpdatePos.
        /// </summary>
        public void SetPos(Vector2 p) { ob = p; }
        public void SetVelocity(Vector2 vel) { velocity = vel; }
        public void SetVelocity(float speed, Rad angle) { velocity = Geometry.ToVector(speed, angle); }
        public void SetVelocity(float speed, float angle) { velocity = Geometry.ToVector(speed, angle); }
    }

    public class FallingParticle : BaseParticle
    {
        public FallingParticle(Level level, TextureSprite self)
            : base(level, self) { }

        /// <summary>
        /// Gravity of 0.16 is added before 1% drag on both axes, so falling speed levels off where
        /// v = (v + 0.16) * 0.99, about 15.84 per frame.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            velocity.Y += 0.16f;
            velocity *= 0.99f;

            UpdatePos();
        }
    }

    /// <summary>
    /// Particle with constant acceleration, velocity friction and damped spin.
    /// </summary>
    public class AutoBaseParticle : BaseParticle
    {
        public Vector2 accel;
        public float rotation;
        /// <summary>
        /// The initializers of 1 mean no damping, but the constructor always overwrites both with
        /// its arguments.
        /// </summary>
        public float friction = 1;
        public float rotationFriction = 1;

        public AutoBaseParticle
            (Level level, TextureSprite self, Vector2 accel, float friction,
            float rotation = 0, float rotationFriction = 1)
            : base(level, self)
        {
            this.accel = accel;
            this.friction = friction;
            this.rotation = rotation;
            this.rotationFriction = rotationFriction;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The active flag from the base movement gates all motion here.
            if (!active) { return; }
            velocity += accel;
            velocity *= friction;
            if (rotation != 0)
            {
                // Spin is applied before it is damped, so rotation 0.1 with rotationFriction 0.9
                // adds 0.1 and then 0.09.
                self.angle += rotation;
                rotation *= rotationFriction;
            }

            UpdatePos();
        }
    }

    public class LeapingParticle : FallingParticle
    {
        /// <summary>
        /// Launch speed used by Reset; defaults to 2.
        /// </summary>
        public float LeapSpeed { get; set; }
        float rotateSpeed;

        public LeapingParticle(Level level, TextureSprite self) : base(level, self)
        {
            LeapSpeed = 2;
        }

        public override void Update(Sprite parent)
        {
            // Gravity and drag run first in FallingParticle, then spin is applied on top.
            base.Update(parent);

            self.angle += rotateSpeed;
            // The particle is destroyed as soon as it leaves the view.
            if (!self.IsInsideView(level)) {
                self.destroy();
            }
        }

        /// <summary>
        /// Relaunches in a random direction at LeapSpeed with a fresh random spin, after resyncing
        /// the stored position.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            velocity = Geometry.ToVector(LeapSpeed, Rad.Random);
            rotateSpeed = Utility.Randomize(0.2f);
        }
    }

    /// <summary>
    /// Moves a sprite with horizontal and vertical speeds, friction, speed caps and spin, tracking
    /// sub-pixel remainders. With a gravity animator it uses that animator for wall, floor and
    /// ceiling checks and does not change vspeed or Y itself; without one it applies gravity and
    /// vertical friction here.
    /// </summary>
    public class ParticleMovement : SpriteAnimator, IResettable
    {
        /// <summary>
        /// Backing value for bounceFromGround.
        /// </summary>
        bool bounce;
        /// <summary>
        /// Set when a wall or the floor is touched this frame; cleared at the start of each active
        /// update.
        /// </summary>
        bool justHitWall;
        public float hspeed;
        public float vspeed;
        public float rotateSpeed;
        /// <summary>
        /// Amount Utility.StepTowards uses to bring hspeed toward zero each frame once
        /// frictionDelay has run out.
        /// </summary>
        public float frictionX;
        public float frictionY;
        /// <summary>
        /// Frames to wait before friction applies; decremented at the end of every active update.
        /// </summary>
        public int frictionDelay;
        public float hspeedMax = 12;
        public float vspeedMax = 12;
        /// <summary>
        /// Used only on the path without a gravity animator; the first constructor overwrites it
        /// with its own default of 0.12.
        /// </summary>
        public float gravity = .05f;
        /// <summary>
        /// Optional gravity animator; null unless created by the first constructor.
        /// </summary>
        public Gravity grav;
        public bool rotateOnBounce = true;
        public bool collisionDetection;
        public bool PlaySound;
        /// <summary>
        /// Multiplier applied to hspeed on wall and floor contact; left at 0 by the constructors
        /// that do not set it.
        /// </summary>
        public float hBounciness;
        public string soundOnCollision;

        /// <summary>
        /// Fractional leftover of movement not yet applied to the integer sprite position.
        /// </summary>
        Vector2 subPixelPos;

        /// <summary>
        /// The gravity animator is added to the same sprite but starts inactive; BouncerWithSpeed
        /// switches it on.
        /// </summary>
        public ParticleMovement(Level level, TextureSprite self, bool createGravityMovement, float hspeed = 0.0f, float vspeed = 0.0f, float rotateSpeed = 0.0f, float gravity = 0.12f) : base(level, self)
        {
            self.setOriginMiddle();
            active = true;
            if (createGravityMovement)
            {
                grav = MovementCreator.CreateGravityMovement(level, self, 0);
                grav.MaxPull = 0.6f;
                grav.PullDelay = 0.6f;
                grav.active = false;
                self.AddAnimator(grav);
            }

            hBounciness = 0.75f;
            this.hspeed = hspeed;
            this.vspeed = vspeed;
            this.rotateSpeed = rotateSpeed;
            this.gravity = gravity;

            PlaySound = true;
        }

        public ParticleMovement(SpriteHandler spriteHandler, TextureSprite self) : base(spriteHandler, self)
        {
            self.setOriginMiddle();
            active = true;
            PlaySound = true;
        }

        public ParticleMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            active = true;
            PlaySound = true;
        }

        /// <summary>
        /// Builds a mover with no gravity animator, so Update uses vspeed, gravity and frictionY
        /// directly.
        /// </summary>
        public static ParticleMovement WithoutCollisions(Level level, TextureSprite self, float hspeed, float vspeed, float frictionX, float frictionY, float gravity, float rotateSpeed = 0)
        {
            var p = new ParticleMovement(level, self, false, hspeed, vspeed, rotateSpeed, gravity);
            p.frictionX = frictionX;
            p.frictionY = frictionY;
            return p;
        }

        public static ParticleMovement BouncerWithSpeed(Level level, TextureSprite self, Vector2 move) {
            return BouncerWithSpeed(level, self, move.X, move.Y);
        }

        /// <summary>
        /// Passes rotateSpeed 0.05 and gravity 0, copies vspeed into the gravity animator's force
        /// and activates it, so vertical motion, bounce and obstacle checks come from that
        /// animator.
        /// </summary>
        public static ParticleMovement BouncerWithSpeed(Level level, TextureSprite self, float hspeed, float vspeed)
        {
            var p = new ParticleMovement(level, self, true, hspeed, vspeed, 0.05f, 0);
            p.grav.force = vspeed;
            p.grav.active = true;
            p.bounceFromGround = true;
            p.PlaySound = false;
            p.collisionDetection = true;
            p.rotateOnBounce = true;
            return p;
        }

        /// <summary>
        /// Combines the integer sprite position with the stored fractional remainder.
        /// </summary>
        public Vector2 pos {
            get {
                return self.Pos + subPixelPos;
            }
            set {
                float x = value.X;
                float y = value.Y;
                // Casting truncates toward zero: setting (10.75, -3.5) places the sprite at (10,
                // -3) and stores remainders (0.75, -0.5).
                self.SetPosition((int)x, (int)y);
                float subX = x - (int)x;
                float subY = y - (int)y;
                subPixelPos = new Vector2(subX, subY);
            }
        }

        /// <summary>
        /// Resyncs position to the sprite, clears the remainder and stops both speeds; friction and
        /// spin are left as they were.
        /// </summary>
        public virtual void Reset() {
            pos = self.Pos;
            subPixelPos = Vector2.Zero;
            hspeed = 0f;
            vspeed = 0f;
        }

        /// <summary>
        /// Reads and writes the gravity animator, so it needs one; setting false restores the
        /// level's obstacle list.
        /// </summary>
        public bool IgnoreObstacles
        {
            get
            {
                return grav.ObstacleList == null;
            }
            set
            {
                if (value)
                {
                    grav.ObstacleList = null;
                }
                else
                {
                    grav.ObstacleList = level.obstacleList;
                }
            }
        }

        /// <summary>
        /// Vertical bounciness lives on the gravity animator and is forwarded there.
        /// </summary>
        public float vBounciness
        {
            get
            {
                return grav.Bounciness;
            }
            set
            {
                grav.Bounciness = value;
            }
        }

        public bool bounceFromGround
        {
            get
            {
                return bounce;
            }
            set
            {
                bounce = value;
                // Mirrors the setting into the gravity animator when one exists.
                if(grav != null) { grav.Bounce = value; }
            }
        }

        /// <summary>
        /// Combines this frame's wall or floor contact with the gravity animator's own bounce flag,
        /// so it needs one.
        /// </summary>
        public bool JustBounced {
            get {
                return justHitWall || grav.JustBounced;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                justHitWall = false;
                // Friction applies only once the delay has reached exactly zero; once hspeed
                // reaches zero the spin stops too.
                if (frictionDelay == 0)
                {
                    if(Utility.Abs(hspeed) > 0) {
                        hspeed = Utility.StepTowards(hspeed, frictionX, 0);
                        if(Utility.Abs(hspeed) <= 0) {
                            rotateSpeed = 0f;
                        }
                    }
                }

                hspeed = Utility.Clamp(hspeed, -hspeedMax, hspeedMax);

                if (rotateSpeed != 0f)
                {
                    // rotateSpeed is in degrees per frame and is converted to radians for the
                    // sprite angle.
                    parent.angle += MathHelper.ToRadians(rotateSpeed);
                }

                // Sub-pixel step: with hspeed 0.3 the remainder reaches 1.2 after four frames, X
                // moves by 1 and 0.2 is kept; truncation toward zero handles negative speeds the
                // same way.
                subPixelPos.X += hspeed;
                parent.X += (int)subPixelPos.X;
                subPixelPos.X -= (int)subPixelPos.X;

                if (grav != null)
                {
                    if (grav.active)
                    {
                        if (Math.Abs(hspeed) > 0)
                        {
                            // Only checks the side the sprite is moving toward.
                            if (
                                (hspeed > 0 && grav.CheckRight())
                                || (hspeed < 0 && grav.CheckLeft())
                            )
                            {
                                // Pushes the sprite out of any overlap one pixel at a time,
                                // shifting the remainder by the same amount.
                                while (grav.CheckRight())
                                {
                                    self.X -= 1;
                                    subPixelPos.X -= 1;
                                }
                                while (grav.CheckLeft())
                                {
                                    self.X += 1;
                                    subPixelPos.X += 1;
                                }
                                // Reverses and damps the speed: hspeed 4 with bounciness 0.75
                                // becomes -3; a result of 0.5 or less in size stops horizontal
                                // motion and spin.
                                hspeed = -hspeed * hBounciness;
                                justHitWall = true;
                                if (Math.Abs(hspeed) <= 0.5) {
                                    hspeed = 0;
                                    rotateSpeed = 0;
                                }
                                if (PlaySound)
                                {
                                    AudioManager.PlaySound("ParticleSound", soundOnCollision);
                                }
                            }
                        }
                        if (grav.CheckBottom())
                        {
                            justHitWall = true;
                            if (bounceFromGround)
                            {
                                // Spin follows the horizontal speed at the moment of landing:
                                // hspeed 2 gives 10 degrees per frame.
                                if (rotateOnBounce)
                                {
                                    rotateSpeed = hspeed * 5;
                                }
                                hspeed = hspeed * hBounciness;
                                // The floor sound plays only when the gravity animator's force is
                                // below -2.0.
                                if (grav.force < -2.0)
                                {
                                    if (PlaySound)
                                    {
                                        AudioManager.PlaySound("ParticleSound", soundOnCollision);
                                    }
                                }
                            }
                        }

                        // A ceiling hit stops only positive spin.
                        if (rotateSpeed > 0 && grav.CheckTop())
                        {
                            if (PlaySound)
                            {
                                AudioManager.PlaySound("ParticleSound", soundOnCollision);
                            }
                            rotateSpeed = 0;
                        }
                    }
                }
                else
                {
                    // Here vertical friction starts when the delay is zero or below.
                    if (frictionDelay <= 0)
                    {
                        vspeed = Utility.StepTowards(vspeed, frictionY, 0f);
                    }
                    // Gravity is added only while below the cap, and the clamp then bounds the
                    // speed in both directions.
                    if (vspeed < vspeedMax)
                    {
                        vspeed += gravity;
                    }
                    vspeed = Utility.Clamp(vspeed, -vspeedMax, vspeedMax);

                    subPixelPos.Y += vspeed;
                    parent.Y += (int)subPixelPos.Y;
                    subPixelPos.Y -= (int)subPixelPos.Y;
                }

                if (frictionDelay > 0)
                {
                    frictionDelay--;
                }
            }
        }

        /// <summary>
        /// Runs exactly one update even while inactive and leaves the mover inactive afterward,
        /// whatever its state was before.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }

        /// <summary>
        /// Angle is in radians. Sets both speeds from it, copies vspeed into the gravity force,
        /// uses friction on both axes, and moves the sprite offset pixels along the direction;
        /// offset 8 at angle 0 moves it 8 pixels right.
        /// </summary>
        public void SetSpeed(float speed, float angle, float friction, float offset)
        {
            hspeed = speed * (float)Math.Cos(angle);
            vspeed = speed * (float)Math.Sin(angle);
            if (grav != null)
            {
                grav.force = vspeed;
            }
            frictionX = friction;
            frictionY = friction;
            self.X += (int)(offset * (float)Math.Cos(angle));
            self.Y += (int)(offset * (float)Math.Sin(angle));
        }

        /// <summary>
        /// Same speed split as above, without touching friction or position.
        /// </summary>
        public void SetSpeed(float speed, float angle)
        {
            hspeed = speed * (float)Math.Cos(angle);
            vspeed = speed * (float)Math.Sin(angle);

            if (grav != null)
            {
                grav.force = vspeed;
            }
        }
    }

    /// <summary>
    /// Moves a particle in two phases: it first steers toward targetPos until one speed component
    /// turns against its starting sign, then spirals inward around the target with a shrinking
    /// radius and is destroyed once the radius runs out.
    /// </summary>
    public class TeleportationParticleMovement : SpriteAnimator
    {
        float hspeed;

        /// <summary>
        /// Also records the starting value used to decide when the launch phase ends, so it should
        /// be set before the first Update.
        /// </summary>
        public float HSpeed
        {
            set {
                hspeed = value;
                origHSpeed = value;
            }
        }

        float vspeed;

        public float VSpeed
        {
            set {
                vspeed = value;
                origVSpeed = value;
            }
        }

        /// <summary>
        /// Starting speeds; a positive value ends the launch when the speed drops to 0 or below,
        /// anything else when it rises to 0 or above.
        /// </summary>
        float origHSpeed;
        float origVSpeed;
        /// <summary>
        /// Radius shrink per frame in the spiral; reset to 0.005 when the spiral starts and grown
        /// by speedIncrease each frame until it reaches about 5.
        /// </summary>
        public float speedPerStep = 0.15f;
        /// <summary>
        /// pos is the float position of the particle; targetPos is the center of the spiral.
        /// </summary>
        public Vector2 pos, targetPos;
        bool initialLaunch;

        float radiusToTarget;
        float angleToTarget;
        /// <summary>
        /// Starts at 0 and is only decremented, so the spiral begins right after the launch phase
        /// ends.
        /// </summary>
        int startRotateTimer;
        float speedIncrease;

        public TeleportationParticleMovement(Level level, TextureSprite self, Vector2 targetPos)
            : base(level, self)
        {
            self.setOriginMiddle();
            // Keeps the particle moving even when it is off screen.
            self.UpdateOffscreen = true;
            this.targetPos = targetPos;
            pos = new Vector2(self.X, self.Y);

            initialLaunch = true;
            // Random per particle, so spirals tighten at different rates.
            speedIncrease = 0.05f + Utility.Randomize(0.05f);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if (initialLaunch)
                {
                    if (pos.X < targetPos.X)
                    {
                        hspeed += 0.1f;
                    }
                    if (pos.X > targetPos.X)
                    {
                        hspeed -= 0.1f;
                    }
                    if (pos.Y < targetPos.Y)
                    {
                        vspeed += 0.1f;
                    }
                    if (pos.Y > targetPos.Y)
                    {
                        vspeed -= 0.1f;
                    }
                    // With origHSpeed 3 and the target to the left, hspeed falls 0.1 per frame and
                    // the launch ends after about 30 frames.
                    if (origHSpeed > 0)
                    {
                        if (hspeed <= 0)
                        {
                            initialLaunch = false;
                            SetVortexValues();
                        }
                    }
                    else if (hspeed >= 0)
                    {
                        initialLaunch = false;
                        SetVortexValues();
                    }
                    if (origVSpeed > 0)
                    {
                        if (vspeed <= 0)
                        {
                            initialLaunch = false;
                            SetVortexValues();
                        }
                    }
                    else if (vspeed >= 0)
                    {
                        initialLaunch = false;
                        SetVortexValues();
                    }
                    // Speeds are capped at 16 per frame while steering.
                    hspeed = Utility.Clamp(hspeed, -16, 16);
                    vspeed = Utility.Clamp(vspeed, -16, 16);
                    pos.X += hspeed;
                    pos.Y += vspeed;
                    parent.SetPosition(Utility.Floor(pos.X), Utility.Floor(pos.Y));
                }
                else
                {
                    if (startRotateTimer <= 0)
                    {
                        if (speedPerStep < 5f)
                        {
                            speedPerStep += speedIncrease;
                        }
                        // The particle is destroyed once the remaining radius is no larger than
                        // one step; the position is still updated for that frame.
                        if (radiusToTarget > speedPerStep)
                        {
                            radiusToTarget -= speedPerStep;
                        }
                        else
                        {
                            self.destroy();
                        }
                        // The angular step equals 150 degrees divided by the radius, so it speeds
                        // up as the particle closes in: 3 degrees at radius 50, 15 degrees at
                        // radius 10.
                        angleToTarget += (Utility.ToRadians(15) / (radiusToTarget * 0.1f));
                        pos.X = targetPos.X + (radiusToTarget * (float)Math.Cos(angleToTarget));
                        pos.Y = targetPos.Y + (radiusToTarget * (float)Math.Sin(angleToTarget));
                        self.SetPosition(pos);
                    }
                    else
                    {
                        startRotateTimer--;
                    }
                }
            }
        }

        private void SetVortexValues()
        {
            // Starts the spiral at the particle's current distance from the target; adding 180
            // degrees turns the particle-to-target direction into the target-to-particle angle, so
            // the circle begins where the particle is.
            radiusToTarget = Geometry.PointDistance(self.X, self.Y, targetPos.X, targetPos.Y);
            angleToTarget = Geometry.PointDirection(self.X, self.Y, targetPos.X, targetPos.Y) + Utility.ToRadians(180);
            speedPerStep = 0.005f;
        }
    }

    /// <summary>
    /// Watches a ParticleMovement and ends its sprite once its speed falls below minSpeed, either
    /// by attaching Destroyer or by destroying the sprite directly.
    /// </summary>
    public class DeleteInertParticle : SpriteAnimator
    {
        ParticleMovement particle;
        float minSpeed;

        /// <summary>
        /// Built without a sprite of its own; it acts on the watched particle's sprite.
        /// </summary>
        public DeleteInertParticle(Level level, ParticleMovement particle, float minSpeed)
            : base(level)
        {
            this.particle = particle;
            this.minSpeed = minSpeed;
        }

        public SpriteAnimator Destroyer { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) { return; }

            Vector2 speed = new Vector2(particle.hspeed, particle.vspeed);
            // Speed is the length of both components: hspeed 0.3 and vspeed 0.4 give 0.5, below a
            // minSpeed of 1.
            if (speed.Length() < minSpeed)
            {
                var sprite = particle.self;
                if (Destroyer != null)
                {
                    sprite.AddAnimator(Destroyer);
                }
                else
                {
                    sprite.destroy();
                }
            }
        }
    }

    /// <summary>
    /// Queues an arrive event when the hero is within 32 pixels horizontally and 64 vertically of
    /// the shop, and a leave event after a visit once the hero steps out; it can also walk the hero
    /// toward TargetX and refill used items.
    /// </summary>
    public class PenguinShopMovement : SpriteAnimator
    {
        readonly TextureSpriteAnimator anims;
        readonly Sprite hero;

        /// <summary>
        /// Event names used by CheckRefills to pick the follow-up event.
        /// </summary>
        const string RefillEvent = "PenguinShop\\refilledPenguinShop";
        const string GotoBuccanaryEvent = "PenguinShop\\gotoBuccanary";
        const string GotoBuccanaryRefilledEvent = "PenguinShop\\gotoBuccanaryRefilled";

        readonly string arriveEvent;
        readonly string leaveEvent;

        bool moveToShop;
        int moveToShopSpeed;
        public int TargetX { get; set; }

        bool visitedShop;

        public PenguinShopMovement(Level level, TextureSprite self, TextureSpriteAnimator anims, string[] args)
            : base(level)
        {
            // Update does nothing until something sets active to true.
            active = false;
            this.anims = anims;
            hero = level.hero;
            this.anims.setAnimation(0, false);
            anims.active = false;
            // Defaults the walk target to the shop sprite's X.
            TargetX = self.X;
            // args needs two entries: the arrive event, then the leave event.
            arriveEvent = args[0];
            leaveEvent = args[1];
            AddEvent(arriveEvent);
            // Registers both events with this animator.
            AddEvent(leaveEvent);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                bool heroInView = false;
                if (hero.X > parent.X - 32 && hero.X < parent.X + 32 && hero.Y > parent.Y - 64 && hero.Y < parent.Y + 64)
                {
                    heroInView = true;
                }
                //Enter
                if (heroInView)
                {
                    // The empty-queue check keeps the arrive event from being queued again every
                    // frame the hero stays nearby.
                    if (arriveEvent != null && level.gameEvents.isEmpty())
                    {
                        level.availableEvents[arriveEvent].AddNextEvent(null, null);
                        visitedShop = true;
                    }
                }
                else //leave
                {
                    // The leave event only fires after the hero has actually arrived.
                    if (visitedShop && leaveEvent != null && level.gameEvents.isEmpty())
                    {
                        level.availableEvents[leaveEvent].AddNextEvent(null, null);
                    }
                }
                //Move to shop
                if (moveToShop)
                {
                    // Moves the hero by moveToShopSpeed until within 5 pixels of TargetX: starting
                    // 20 pixels right at speed 4, it steps to 16, 12, 8 and 4, then stops.
                    if (hero.X > TargetX + 5)
                    {
                        hero.X -= moveToShopSpeed;
                    }
                    else if (hero.X < TargetX - 5)
                    {
                        hero.X += moveToShopSpeed;
                    }
                    else
                    {
                        moveToShop = false;
                    }
                }
            }
        }

        public void MoveHeroToShop(int speed)
        {
            moveToShop = true;
            moveToShopSpeed = speed;
        }

        /// <summary>
        /// Marks every used-up item as usable again, then queues the refilled variant of the
        /// Buccanary event if any item changed, or the plain one otherwise.
        /// </summary>
        public void CheckRefills()
        {
            bool wasRefilled = false;
            var items = level.CurrentPlayerInfo.CurrentItems;
            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i].canUse)
                {
                    var data = items[i];
                    data.canUse = true;
                    // The item is read into a local, changed and stored back, which is what makes
                    // the change persist if the element type is a struct.
                    items[i] = data;
                    wasRefilled = true;
                }
            }
            if (wasRefilled)
            {
                level.availableEvents[GotoBuccanaryRefilledEvent].AddNextEvent(null, null);
            }
            else
            {
                level.availableEvents[GotoBuccanaryEvent].AddNextEvent(null, null);
            }
        }
    }

    /// <summary>
    /// Leaves a fading copy of the target sprite behind each time the target's animation frame or
    /// animation index changes, and removes itself when the target is deleted.
    /// </summary>
    public class Afterimage : SpriteAnimator
    {
        TextureSprite other;
        Rectangle sourceRect;
        TextureSpriteAnimator anim;
        /// <summary>
        /// Animation index and frame last seen, used to detect a change.
        /// </summary>
        int animation;
        int lastFrame;
        /// <summary>
        /// Source rectangle seen at the previous change; the copy shows this frame rather than the
        /// new one.
        /// </summary>
        Rectangle lastSourceRect;

        public Afterimage(Level level, TextureSprite sprTarget)
            : base(level)
        {
            other = sprTarget;

            // This constructor creates its own host sprite sized to the target.
            self = TextureSprite.CreateSprite(level, "white", sprTarget.Width, sprTarget.Height, 0, 0, level.spriteLayer, true);
            self.UpdateOffscreen = true;
        }

        public Afterimage(Level level, TextureSprite self, TextureSprite other)
            : base(level, self)
        {
            this.other = other;
        }

        /// <summary>
        /// Shares the target's texture and origin and finds its frame animator; Update reads anim,
        /// so this has to run first.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            self.TexRenderer._texture = other.TexRenderer._texture;
            self.origin = other.origin;
            anim = other.GetAnimator<TextureSpriteAnimator>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) { return; }

            if (anim.CurrentFrame != lastFrame || Utility.Abs(anim.CurrentAnimation - animation) > 0)
            {
                // On the very first change there is no previous rectangle yet, so the target's
                // current one is used.
                if (lastSourceRect != Rectangle.Empty)
                {
                    sourceRect = lastSourceRect;
                }
                else
                {
                    sourceRect = other.TexRenderer.SourceRect;
                }
                animation = anim.CurrentAnimation;
                lastFrame = anim.CurrentFrame;
                lastSourceRect = other.TexRenderer.SourceRect;

                Rectangle rect = other.DestinationRect;
                var afterImage = new TextureSprite(level.sprites, other.TexRenderer.textureName, other.Width, other.Height);
                afterImage.TexRenderer._texture = other.TexRenderer._texture;
                afterImage.X = other.X;
                afterImage.Y = other.Y;
                afterImage.Layer = other.Layer;
                // Drawn 1000 zOrder units behind the target, starting at 0.4 alpha and fading out
                // through its own animator.
                afterImage.zOrder = other.zOrder - 1000;
                afterImage.origin = other.origin;
                afterImage.DestinationRect = other.DestinationRect;
                afterImage.IsFlipped = other.IsFlipped;
                afterImage.SetSourceRect(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height);
                afterImage.Alpha = 0.4f;
                afterImage.AddAnimator(new FadeOutAndDestroy(level, afterImage, 0.04f));
            }
            self.Tint = new Color(255, 255, 255);

            // The afterimage host ends together with its target.
            if (other.ShouldDelete())
            {
                self.destroy();
            }
        }
    }

    /// <summary>
    /// Draws one copy of the target at its earlier position at 0.75 alpha, matching its flip,
    /// destination rectangle and source frame every frame, so a single ghost trails one step
    /// behind.
    /// </summary>
    public class AfterimageLightWeight : SpriteAnimator
    {
        TextureSprite other;

        public AfterimageLightWeight(Level level, TextureSprite self, TextureSprite other)
            : base(level, self)
        {
            this.other = other;
            self.Alpha = 0.75f;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            // Shares the target's texture and origin; Update assumes this has already run.
            self.TexRenderer._texture = other.TexRenderer._texture;
            self.origin = other.origin;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            self.IsFlipped = other.IsFlipped;
            self.DestinationRect = other.DestinationRect;
            var rect = other.TexRenderer.SourceRect;
            // Only the source rectangle's X and Y are copied; its size stays as it was.
            self.SetSourceRectX(rect.X);
            self.SetSourceRectY(rect.Y);
            self.SetPosition(other.EarlierX, other.EarlierY);

            // The trailing copy is removed together with its target.
            if (other.ShouldDelete())
            {
                self.destroy();
            }
        }
    }

}
