/*
 * Keeps a column of rising air in which the hero can fly. Each tick the vent may switch its
 * blowing on and off on a repeating cycle. While it blows and the hero's collision box overlaps
 * the column, it puts the hero into flying mode. It also emits particles that drift upward and
 * fade; they come from a queue of twenty built up front and return to it through Requeue when
 * their sprite is destroyed. LoadAdditionalContent must run before Update: it reads the optional
 * activation flag and collects the escaping air holes whose closing deactivates the vent and fades
 * its wind sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FlyVent : SpriteAnimator, IDenseAirArea
    {
        private Queue<IRecycler> particles;
        private Rectangle insideRect;
        private int particleDelay;

        private int origY;
        private int origHeight;
        private float sinStep;
        private float heightVariance;

        private bool blowing;

        private int intervalLength;
        private int activeAfter;

        private TextureSprite windSprite;

        private Option<string> activateFlag;
        
        /// <summary>
        /// Filled only in LoadAdditionalContent and null before then, so Update relies on that call
        /// having run.
        /// </summary>
        private List<EscapingAirHole> areaHoles;

        public FlyVent(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // Both values default to 0, and a 0 in either one turns interval blowing off (see
            // BlowsAtIntervals), so the vent then blows constantly.
            intervalLength = args.GetMaybe<int>("intervalLength").OrElse(0);
            activeAfter = args.GetMaybe<int>("activeAfter").OrElse(0);
            activateFlag = args.GetMaybe<string>("activateFlag");

            // The area keeps the top and height of the sprite's first defined rectangle, but its
            // horizontal span is replaced by a fixed 120 pixels centred on the sprite's X; for
            // example, X 500 gives 440 to 560.
            insideRect = self.definedRectangles[0];
            insideRect.X = self.X - 60;
            insideRect.Width = 120;

            // Baseline for the rectangle that Update rebuilds every tick.
            origY = insideRect.Y;
            origHeight = insideRect.Height;

            level.interactiveObjectList.Add(this);
            // The Queue constructor enumerates CreateParticles right away, so all 20 particles
            // exist before the first tick, and no more than 20 can be out at once.
            particles = new Queue<IRecycler>(CreateParticles(20));

            particleDelay = ParticleDelay;

            windSprite = CreateWindSprite();
            blowing = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            if (activateFlag.HasValue)
            {
                // Only a flag value of exactly 1 activates the vent; any other value leaves Update
                // returning early.
                if (level.Flags[activateFlag.Value] == 1)
                {
                    active = true;
                }
                else
                {
                    active = false;
                }
            }

            // Keeps only holes already in the interactive object list whose rectangles contain
            // this sprite; holes added later are not seen.
            areaHoles = level.interactiveObjectList.OfType<EscapingAirHole>().Where(hole => hole.IsInsideRects(self)).ToList();
        }

        private class VentParticle : SpriteAnimator, IRecycler
        {
            private FlyVent creator;
            private float speed;
            private float y;
            private float origX;

            private float sinStep;

            public VentParticle(Level level, TextureSprite self, FlyVent creator)
                : base(level, self)
            {
                this.creator = creator;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // The sine drives a small vertical wobble and the cosine a wide sideways sway, so
                // the particle traces an oval around its rising centre line: ±4 pixels vertically
                // and ±40 pixels horizontally around origX.
                Geometry.FastSinCosWrapped(sinStep, out float sinY, out float horizontal);

                float height = sinY * 4;
                float wideness = horizontal * 40;

                y -= speed;

                self.X = (int)(origX + wideness);
                self.Y = (int)(y + height);
                self.angle = sinStep;

                // At 0.2 radians per tick, one sway cycle takes about 31 ticks; the wrap below
                // keeps the step inside the −π to π range.
                sinStep += 0.2f;

                if (sinStep > MathHelper.Pi)
                {
                    sinStep -= MathHelper.TwoPi;
                }

                // TopPoint is read from the creator's current area, so the fade starts 20 pixels
                // below the column's top. From the 0.6 set in Place, fading at 0.02 per tick takes
                // about 30 ticks.
                if (y < creator.TopPoint)
                {
                    self.Alpha -= 0.02f;

                    if (self.Alpha.IsCloseTo(0))
                    {
                        self.destroy();
                    }
                }
            }

            public void Requeue()
            {
                creator.Requeue(this);
            }

            public void Place()
            {
                // Each placement gets a new rise speed and scale, but sinStep carries over from
                // the particle's last flight.
                speed = 1 + Utility.Randomize(1);

                self.Recover();

                // Relies on the caller having moved the sprite to the emission point before
                // calling Place; Update does this at the centre of the area's bottom edge.
                origX = self.X; 
                y = self.Y;

                self.Alpha = 0.6f;

                creator.self.Layer.Add(self);

                self.SetScale(1 + Utility.Randomize(0.5f));
                // Doubling the height after scaling stretches each particle vertically.
                self.SetDestinationRectHeight(self.DestinationRect.Height * 2);
            }

            public override void OnDestroy(Sprite parent)
            {
                base.OnDestroy(parent);

                // Destruction sends the particle back to the vent's queue, so a faded particle
                // becomes available again.
                Requeue();
            }
        }

        private IEnumerable<IRecycler> CreateParticles(int count)
        {
            for (int i = 0; i < count; i++)
            {
                SpriteHandler spriteH = _spriteHandler;

                TextureSprite self = new TextureSprite(spriteH, "white", 2, 2);
                self.LoadTexture();

                self.setOriginMiddle();

                VentParticle particle = new VentParticle(level, self, this);
                self.AddAnimator(particle);

                yield return particle;
            }
        }

        private TextureSprite CreateWindSprite()
        {
            TextureSprite self = TextureSprite.CreateSprite(level, "levels\\level2\\wind", 50, 92, this.self.X, this.self.Y, this.self.Layer);
            self.setOriginBottom();

            self.Alpha = 0.6f;

            LightweightAnimator windAnimator = new LightweightAnimator(level, self, 6, 0.06f, false, true);
            self.AddAnimator(windAnimator);

            return self;
        }

        private int ParticleDelay => 10 + Utility.Randomize(10);

        /// <summary>
        /// Both values must be non-zero; otherwise Update never changes blowing from its initial
        /// true.
        /// </summary>
        private bool BlowsAtIntervals => intervalLength != 0 && activeAfter != 0;

        public bool CanFlyWithin(Sprite spr)
        {
            return !Deactivated && blowing && spr.collisionRect.Intersects(insideRect);
        }

        public bool Updraft(Sprite spr)
        {
            // The updraft zone is the area minus its top 30 pixels. Unlike CanFlyWithin, this
            // check does not look at Deactivated.
            Rectangle bottom = insideRect;
            bottom.Y += 30;
            bottom.Height -= 30;

            return blowing && spr.collisionRect.Intersects(bottom);
        }

        public bool Deactivated { get; set; }
        public bool Blowing => blowing;

        public bool IsLargeArea => false;

        public int TopPoint => insideRect.Y + 20;

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            if (BlowsAtIntervals)
            {
                // For example, with intervalLength 120 and activeAfter 60, the vent blows at
                // remainders 61 to 119, which is 59 of every 120 ticks.
                long remainder = level.ticks % intervalLength;

                blowing = (remainder > activeAfter);
            }

            Rectangle origRect = insideRect;
            int extrapolatedY = (int)(Math.Sin(sinStep) * heightVariance);

            // The top moves up by extrapolatedY and the height grows by the same amount, so the
            // bottom edge stays at origY + origHeight.
            insideRect = new Rectangle(origRect.X, origY - extrapolatedY, origRect.Width, origHeight + extrapolatedY);

            TextureSprite hero = level.hero;

            PlatformMovement heroMove = level.heroMove;
            Gravity gravity = heroMove.PlayerGravity;

            if (CanFlyWithin(hero))
            {
                heroMove.IsFlying = true;

                // Runs only while the hero overlaps a live, blowing column, after IsFlying has
                // been set.
                gravity.CheckBottom(null);
            }

            // The countdown pauses while the vent is deactivated. When it reaches zero, a new
            // random delay is drawn first, and a particle is placed only if the queue has one; an
            // empty queue skips that emission.
            if (particleDelay > 0 && !Deactivated)
            {
                particleDelay--;

                if (particleDelay == 0)
                {
                    particleDelay = ParticleDelay;

                    particles.GetMaybe().Try(particle => {
                        int x = insideRect.Center.X;
                        int y = insideRect.Bottom;

                        particle.self.SetPosition(x, y);
                        particle.Place();
                    });
                }
            }

            // Any closed hole sets Deactivated; this class never clears it again.
            foreach (var hole in areaHoles)
            {
                if (hole.Closed)
                {
                    Deactivated = true;
                    insideRect.Y = int.MaxValue;
                }
            }

            // Fade out the wind if the vent is deactivated
            if (Deactivated)
            {
                // From the wind sprite's starting 0.6, stepping 0.02 per tick reaches zero in
                // about 30 ticks.
                windSprite.Alpha = Utility.StepTowards(windSprite.Alpha, 0.02f, 0f);
            }
        }
        
        public void Requeue(IRecycler recycler)
        {
            particles.Enqueue(recycler);
        }
    }
}
