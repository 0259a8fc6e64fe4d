/*
 * Emits fire sparks from a point and animates each one as a rising, wind-blown, wobbling spark
 * that fades from yellow toward dark and shrinks before it is recycled. FireParticleSource owns a
 * pool of 400 particle animators. On each update it runs, it nudges its emission angle and
 * recycles one particle at a random point within Radius. FireParticle moves the recycled sprite:
 * Place resets its state, SetVelocity uses the mass Place chose, and destroying the sprite returns
 * the animator to its pool.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class FireParticleSource : SpriteAnimator, ITickable
    {
        readonly AcceleratedPool[] creators;

        public WindManager WindManager { get; set; }
        public float Radius { get; set; }
        public float Force { get; set; }
        public float Angle { get; set; }
        private bool AdjustedThisStep { get; set; }
        /// <summary>
        /// Current emission angle; it wanders randomly each update but stays within 10 degrees
        /// below and 20 degrees above Angle.
        /// </summary>
        private float angle;
        /// <summary>
        /// Countdown to the next spawn; it is reset to 1 right after spawning, so one particle
        /// comes out per update.
        /// </summary>
        private int delay;

        public FireParticleSource(Level level, TextureSprite self) : base(level, self)
        {
            creators = new AcceleratedPool[1];

            // Each pool entry is built by CreateParticle from a 13-frame strip of 2x2 particle
            // images.
            creators[0] = new AcceleratedPool(400, (pool) => this.CreateParticle(pool, 13, @"Effects\sprParticle1_2x2_strip13"));

            delay = 1;
            self.UpdateOffscreen = true;
            self.setOriginMiddle();
            self.Alpha = 0f;
        }

        FireParticle CreateParticle(Pool<FireParticle> pool, int frames, string textureName)
        {
            var t = new ParticleSprite(level.sprites, textureName, 2, 2);

            // Shifts the source rectangle by a whole number of sprite widths to show one strip
            // frame chosen by Utility.Randomize.
            t.SourceRect = new Rectangle(t.Width * Utility.Randomize(frames), 0, 2, 2);

            FireParticle mover = new FireParticle(level, t, pool);

            // Links sprite and animator both ways: the sprite runs this mover, and the mover keeps
            // the sprite in ps.
            t.Animator = mover;

            return mover;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            // A random walk of roughly ±0.25 per update, applied before clamping.
            angle += Utility.Randomize(0.5f) - 0.25f;
            angle = Utility.Clamp(angle, Angle - Geometry.Rad(10), Angle + Geometry.Rad(20));

            if (delay > 0)
            {
                delay--;

                if (delay == 0)
                {
                    SpawnFireParticle();
                    delay = 1;
                }
            }
        }

        void SpawnFireParticle()
        {
            // A random distance up to Radius and a random direction place the spark within a
            // circle around the source.
            float randomRadius = Utility.Randomize(Radius);
            Vector2 xyOffset = Geometry.ToVector(randomRadius, Utility.Randomize(Geometry.Rad(360)));
            Point spriteOffset = (self.Pos + xyOffset).AsPoint();

            // creators holds one pool, so the random choice always lands on it.
            var creator = creators.GetRandomItem();
            FireParticle particle = creator.RecycleParticle(spriteOffset.X, spriteOffset.Y, _spriteHandler.AcceleratedList);
            // Every spark reads WindManager.WindVector in its Update, so this property must be set
            // before particles run.
            particle.WindManager = WindManager;
            particle.SetVelocity(Force, angle.AsRad());
        }

        /// <summary>
        /// Conditional("DEBUG") drops calls to this method from builds without DEBUG; the arrow
        /// keys nudge Angle and Force by 0.01 per call.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        void AdjustAngleAndSuch()
        {
            Input input = Input.State;
            if (input.Right) { Angle += 0.01f; }
            if (input.Left) { Angle -= 0.01f; }
            if (input.Up) { Force += 0.01f; }
            if (input.Down) { Force -= 0.01f; }

            if (!AdjustedThisStep)
            {
                AdjustedThisStep = true;
            }
        }

        /// <summary>
        /// Runs one active update from outside even when the animator is otherwise inactive, then
        /// switches it back off.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
    }

    public class FireParticle : SpriteAnimator, IRecycler
    {
        readonly Pool<FireParticle> parent;
        public ParticleSprite ps;
        /// <summary>
        /// Per-update vertical acceleration set by Place; it is negative, so sparks speed upward.
        /// </summary>
        float grav;
        Vector2 pos;
        Vector2 move;
        float sinstep;
        float xOffset;
        int lifeSpan;
        float mass;
        float amplitude;

        public WindManager WindManager { get; set; }

        public FireParticle(Level level, ParticleSprite self, Pool<FireParticle> parent) : base(level)
        {
            this.parent = parent;
            ps = self;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            lifeSpan++;

            // Upward acceleration stops once vertical speed reaches -1.5, which caps how fast a
            // spark climbs.
            if (move.Y > -1.5f)
            {
                move.Y += grav;
            }

            var windVector = WindManager.WindVector;
            var blend = windVector;

            // Wind is added to velocity rather than position, so its effect builds up over the
            // spark's life.
            move += blend;

            pos += move;

            // Horizontal speed loses 0.01 per update toward zero and is clamped so it never
            // changes sign.
            if (move.X > 0)
            {
                move.X -= 0.01f;
                if (move.X < 0) { move.X = 0; }
            }
            else if (move.X < 0)
            {
                move.X += 0.01f;
                if (move.X > 0) { move.X = 0; }
            }

            // The phase advances 0.2 per update and is pulled back by 6.28 once past 3.14, keeping
            // it near -π..π.
            sinstep += 0.2f;
            if (sinstep > 3.14f)
            {
                sinstep -= 6.28f;
            }

            float sin;
            Geometry.FastSinWrapped(sinstep, out sin);

            // The sine wobble, with amplitude 5/mass, goes only into the drawn position, not into
            // pos, so it never accumulates.
            xOffset = sin * amplitude;

            Vector2 offset = new Vector2(xOffset, 0);

            // Green drains by 3 per update first, then red: from the starting (255, 255, 30),
            // green reaches 0 after 85 updates and red after another 85, leaving the blue of 30.
            if (ps.Tint.G > 0)
            {
                ps.Tint.G -= 3;
            }
            else if (ps.Tint.R > 0)
            {
                ps.Tint.R -= 3;
            }

            var visPos = pos + offset;
            ps.Pos = visPos;

            // Size drops by one pixel at updates 180 and 195, and the sprite is destroyed at 205,
            // so a 3-pixel spark ends at 1 pixel.
            if (lifeSpan > 150)
            {
                if (lifeSpan == 180 || lifeSpan == 195)
                {
                    ps.Width--;
                    ps.Height--;
                }
                if (lifeSpan == 205)
                {
                    ps.destroy();
                }
            }

            Rectangle particleBounds = new Rectangle((int)ps.Pos.X, (int)ps.Pos.Y, ps.Width, ps.Height);
            // Leaving the camera view also destroys the spark early.
            if (!level.cam.ViewRect.Intersects(particleBounds))
            {
                ps.destroy();
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            // Destroying the sprite hands this animator back to its pool for reuse.
            Requeue();
        }

        public void Requeue()
        {
            parent.Requeue(this);
        }

        public void SetVelocity(float force, Rad angle)
        {
            // Direction is jittered from 10 degrees below to 10 degrees above the given angle;
            // speed is force divided by mass, so force 2 with mass 1.5 gives about 1.33.
            Vector2 v = Geometry.ToVector(force, angle - Geometry.Rad(10) + Utility.Randomize(Geometry.Rad(20)));

            float length = v.Length();

            float divMass = length / mass;
            move = Geometry.ToVector(divMass, Geometry.ToAngle(v));
        }
        public void Place()
        {
            grav = -0.04f;
            lifeSpan = 0;
            pos = ps.Pos;
            ps.Tint = new Color(255, 255, 30);

            // Mass between 1 and 2 sets the size (2 or 3 pixels), the wobble amplitude of 5/mass,
            // and gravity, which becomes -0.08/mass: -0.08 at mass 1 and -0.04 at mass 2. Heavier
            // sparks therefore rise and wobble less.
            mass = 1 + Utility.Randomize(1f);
            ps.Scale = mass;
            ps.Width = (int)(2 * mass);
            ps.Height = (int)(2 * mass);

            sinstep = (float)Rad.Between(-3.14f, 3.14f);

            amplitude = 5 / mass;
            grav /= mass / 2;
        }
    }
}
