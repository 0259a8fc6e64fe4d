/*
 * Draws a light beam with drifting dust motes, using a fixed pool of 20 Dust objects. Every 10
 * frames plus a random amount, Update takes a mote from the pool and places it at a random point
 * in the sprite's destination rectangle, with a small random velocity and spin. Motes return to
 * the pool when they die. The sprite's renderer is swapped for a TrashLightRenderer, which reads
 * ActiveDust to draw the motes.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class TrashLightBeam : SpriteAnimator
    {
        /// <summary>
        /// Idle motes. Spawning does nothing when the queue is empty, so no more than 20 motes are
        /// ever alive.
        /// </summary>
        readonly Queue<Dust> availableDust;
        /// <summary>
        /// Public so the renderer can draw the live motes.
        /// </summary>
        public readonly List<Dust> ActiveDust;
        int timer;
        public TrashLightBeam(Level level, TextureSprite self)
            : base(level, self)
        {
            availableDust = new Queue<Dust>(CreateDust(20));
            ActiveDust = new List<Dust>();
            timer = RandomSpawnTime;
            // The renderer receives this animator so it can reach ActiveDust and the beam's
            // position.
            self.SpriteRenderer = new TrashLightRenderer(this._spriteHandler, this, self.Texture);
            self.Alpha = 0.7f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            for (int i = 0; i < ActiveDust.Count; i++)
            {
                var dust = ActiveDust[i];
                dust.Update();
                if (dust.Dead)
                {
                    ActiveDust.Remove(dust);
                    availableDust.Enqueue(dust);
                    // Stepping back keeps the index on the element that moved into the removed
                    // slot, so no mote is skipped.
                    i--;
                }
            }
            // The timer is always reset to at least 10, so spawning continues for as long as the
            // beam updates.
            if (timer > 0)
            {
                timer--;
                if (timer == 0)
                {
                    timer = RandomSpawnTime;
                    SpawnDust();
                }
            }
        }
        private void SpawnDust()
        {
            Option<Dust> opt = Option.GetMaybe(availableDust);
            if (opt.HasValue)
            {
                var dust = opt.Value;
                Vector2 pos = Utility.RandomPosition(self.DestinationRect).AsVector2();
                // Speed is random up to 0.5 in a random direction, and the spin is a small random
                // fraction of a random angle.
                dust.Place(pos, Geometry.ToVector(Utility.Randomize(0.5f), Rad.Random), Rad.Random * 0.02f);
                ActiveDust.Add(dust);
            }
        }
        private IEnumerable<Dust> CreateDust(int count)
        {
            for (int i = 0; i < count; i++)
            {
                yield return new Dust();
            }
        }

        private int RandomSpawnTime
        {
            get
            {
                return 10 + Utility.Randomize(10);
            }
        }

        public class Dust
        {
            public Rectangle destRect;
            public Vector2 origin;
            public Vector2 pos;
            public float angle;
            public float alpha;
            float rotate;
            /// <summary>
            /// Advances 0.01 per update, so it passes 1 after about 100 frames. Dead also requires
            /// alpha to have come back down to 0 or below.
            /// </summary>
            float lifetime;
            public bool hasShadow;

            Vector2 velocity;
            public void Update()
            {
                pos += velocity;
                // Alpha is recomputed from lifetime every frame rather than stored between frames.
                alpha = Geometry.Sin(lifetime) * 2;
                angle += rotate;
                destRect.X = (int)pos.X;
                destRect.Y = (int)pos.Y;
                lifetime += 0.01f;
            }

            public bool Dead
            {
                get
                {
                    return (lifetime > 1 && alpha <= 0);
                }
            }

            public void Place(Vector2 pos, Vector2 velocity, float rotate)
            {
                this.pos = pos;
                this.rotate = rotate;
                this.velocity = velocity;
                alpha = 0;
                lifetime = 0;
                // Most motes get a shadow trail. The rest are drawn without one.
                hasShadow = Utility.Randomize(1f) > 0.2f;
                // Width 1 plus a random amount up to 4, height 1 plus a random amount up to 1.
                // Width also sets the length of the shadow drawn by the renderer.
                destRect = new Rectangle((int)pos.X, (int)pos.Y, 1 + Utility.Randomize(4), 1 + Utility.Randomize(1));
                // A centered origin makes each mote spin around its middle.
                origin = new Vector2(destRect.Width / 2f, destRect.Height / 2f);
            }
        }
    }
}
