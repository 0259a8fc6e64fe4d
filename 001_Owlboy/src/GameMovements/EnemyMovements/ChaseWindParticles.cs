/*
 * Keeps seven small white streaks inside the camera view that stretch and turn with the chase
 * guardian's velocity. Each active frame the manager caches the camera bounds, the angle of the
 * guardian's velocity and a width of half its speed. It then ticks every particle, which reads
 * those values. Particles never move on their own; they stay put in the level and are wrapped to
 * the opposite edge whenever the camera leaves them behind.
 */
using System.Collections.Generic;

using GamedevUtility;

using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseWindParticles : SpriteAnimator
    {
        readonly List<ChaseWindParticle> particles;

        readonly GuardianInChaseScene guardian;

        public ChaseWindParticles(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self)
        {
            this.guardian = guardian;

            particles = new List<ChaseWindParticle>();

            // Starting positions are random points in the camera view at construction time.
            for (int i = 0; i < 7; i++)
            {
                var pt = Utility.RandomPosition(level.cam.ViewRect);
                var sprite = TextureSprite.CreateSprite(level, "white", 2, 2, pt.X, pt.Y, self.Layer, true);
                particles.Add(new ChaseWindParticle(level, sprite, this));
            }
        }

        /// <summary>
        /// After this Update returns early, so nothing touches the cleared list again.
        /// </summary>
        public void Destroy()
        {
            foreach (var particle in particles)
            {
                particle.self.destroy();
            }

            particles.Clear();

            active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            // Scatters every particle again once, at level tick 2, over the camera view at that
            // moment.
            if (level.ticks == 2)
            {
                foreach (var psp in particles)
                {
                    var item = Utility.RandomPosition(level.cam.ViewRect);
                    psp.self.X = item.X;
                    psp.self.Y = item.Y;
                }
            }

            CamLeft = level.cam.Left();
            CamRight = level.cam.Right();
            CamTop = level.cam.Top();
            CamBottom = level.cam.Bottom();
            Angle = Parse.AsRad(Geometry.GetAngle(guardian.Velocity));
            // Streak length follows the guardian's speed: a speed of 20 gives width 10, and a
            // speed under 2 gives 0.
            Width = (int)(guardian.Velocity.Length() / 2);

            foreach (var tick in particles)
            {
                tick.Tick();
            }
        }

        public int CamLeft
        {
            get;
            private set;
        }

        public int CamRight
        {
            get;
            private set;
        }

        public int CamTop
        {
            get;
            private set;
        }

        public int CamBottom
        {
            get;
            private set;
        }

        public Rad Angle
        {
            get;
            private set;
        }

        public int Width
        {
            get;
            private set;
        }

        class ChaseWindParticle : SpriteAnimator, ITickable
        {
            ChaseWindParticles manager;

            public ChaseWindParticle(Level level, TextureSprite self, ChaseWindParticles manager) : base(level, self)
            {
                this.manager = manager;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                self.angle = (float)manager.Angle;
                self.SetDestinationRectWidth(manager.Width);

                // A particle that crosses an edge by more than the margin goes to the opposite
                // edge with a fresh alpha of 0.2 plus Randomize(0.6). The top margin is 200 and
                // the others are 2, so particles can sit well above the view before wrapping.
                if (self.X < manager.CamLeft - 2)
                {
                    self.X = manager.CamRight;
                    self.Alpha = 0.2f + Utility.Randomize(0.6f);
                }
                if (self.X > manager.CamRight + 2)
                {
                    self.X = manager.CamLeft;
                    self.Alpha = 0.2f + Utility.Randomize(0.6f);
                }
                if (self.Y < manager.CamTop - 200)
                {
                    self.Y = manager.CamBottom;
                    self.Alpha = 0.2f + Utility.Randomize(0.6f);
                }
                if (self.Y > manager.CamBottom + 2)
                {
                    self.Y = manager.CamTop;
                    self.Alpha = 0.2f + Utility.Randomize(0.6f);
                }
            }

            /// <summary>
            /// The manager calls this right after updating the shared values, so the particle sees
            /// this frame's camera and guardian data.
            /// </summary>
            public void Tick() => Update(self);
        }
    }
}
