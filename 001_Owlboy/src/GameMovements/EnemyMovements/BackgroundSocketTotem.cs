/*
 * Drives a background totem that stays put until Rise is called, then bursts debris from below
 * itself, sets a shake amount, and climbs with growing speed until it has risen more than 600
 * units and destroys itself. The CurrentState setter does the one-time burst work when Rising is
 * entered. Update advances the climb each frame and writes the float position back to the sprite.
 * Debris comes from a 50-slot pool made in the constructor, and each piece goes back to that pool
 * through Requeue.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BackgroundSocketTotem : BaseEnemyMovement
    {
        /// <summary>
        /// Idle does nothing per frame. Stir counts riseDelay down and then switches to Rising.
        /// Rising moves the totem up every frame.
        /// </summary>
        enum State
        {
            Idle,
            Stir,
            Rising,
        }

        readonly Pool<Debris> debris;
        /// <summary>
        /// Sub-pixel vertical position. self.Y only takes integers, so the climb accumulates here
        /// and is truncated into self.Y at the end of each Update.
        /// </summary>
        float y;
        float velY = 0;
        /// <summary>
        /// Total distance climbed while Rising; once it passes 600 the totem is destroyed.
        /// </summary>
        float movedY = 0;
        int riseDelay = 0;

        State m_state;

        /// <summary>
        /// Assigning this runs the entry work for the new state, so assigning Rising a second time
        /// spawns another burst and plays the sound again.
        /// </summary>
        State CurrentState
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
                    case State.Stir:
                        break;

                    case State.Rising:
                        {
                            // Resyncs the float position with the sprite so the climb starts from
                            // where the sprite is now.
                            y = self.Y;

                            y = self.Y;
                            SetShakeAmount(2, 0, true);
                            riseDelay = 20;

                            var debrisLayerBack = level.layerDictionary["totemBack"];
                            var debrisLayerFront = level.layerDictionary["machine06"];

                            // Distance from the totem's position to the burst point: the sprite
                            // height minus 230, scaled by the layer's vertical scroll coefficient,
                            // applied along the 90-degree direction.
                            float underHeight = (self.Height - 230) * self.Layer.scrollingCoeff.Y;
                            var spawnLocation = self.Pos + Geometry.ToVector(underHeight, Geometry.Rad(90));

                            // Scatters 30 debris pieces on an ellipse around the burst point, 20
                            // units across and 10 vertically after the halving below.
                            for (int i = 0; i < 30; i++)
                            {
                                var randomRad = Rad.Random;
                                var randomPos = Geometry.ToVector(20, randomRad);

                                randomPos.Y *= 0.5f;

                                var spawnPos = spawnLocation + randomPos;

                                // Pieces with a negative Y offset go to the totemBack layer and
                                // the rest to machine06, so the burst is split between a layer
                                // behind and one in front.
                                var layer = randomPos.Y < 0 ? debrisLayerBack : debrisLayerFront;

                                var particle = debris.PlaceParticle(spawnPos, layer);

                                // The pool may hand back no particle, in which case that piece is
                                // simply skipped.
                                if (particle.HasValue)
                                {
                                    var debr = particle.Value;

                                    // Horizontal speed follows the offset: a piece 20 units right
                                    // of centre starts with x speed 2, one 20 units left with -2.
                                    float x = randomPos.X * 0.1f;
                                    float up = 1f.Randomize();

                                    var velocity = new Vector2(x, up);
                                    debr.SetVelocity(velocity);
                                }
                            }

                            // Only the sound and the camera shake depend on visibility; the debris
                            // burst happens either way.
                            if (self.IsInsideView(level.cam))
                            {
                                AudioManager.PlaySound("BackgroundSocketTotemRise", "Owlstatue_click to release");
                                level.cam.SetWildShake(4, 0.2f, 3);
                            }
                            
                        }
                        break;

                    case State.Idle:
                        break;
                }

            }
        }

        public BackgroundSocketTotem(Level level, TextureSprite self) : base(level, self)
        {
            debris = Pool.CreateAnims<Debris>(level, 50, "white", 32, 32);
            y = self.Y;
            CurrentState = State.Idle;
        }

        public void Rise()
        {
            CurrentState = State.Rising;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch (CurrentState)
            {
                case State.Stir:
                    riseDelay--;
                    if(riseDelay <= 0)
                    {
                        CurrentState = State.Rising;
                    }
                    break;

                case State.Rising:
                    // Speed gains 0.08 and is then damped by 0.95, so it settles near 1.52 per
                    // frame (v = (v + 0.08) * 0.95 gives v = 0.076 / 0.05). The first frame moves
                    // only 0.076. Decreasing y moves the sprite up.
                    velY += 0.08f;
                    velY *= 0.95f;
                    y -= velY;

                    movedY += velY;

                    if(movedY > 600)
                    {
                        self.destroy();
                    }
                    break;
            }

            self.Y = (int)y;
        }

        /// <summary>
        /// Short-lived speck for the rise burst. Each instance keeps the pool it came from so
        /// Requeue can hand it back.
        /// </summary>
        class Debris : Particle
        {
            readonly Pool<Debris> pool;

            public Debris(Level level, TextureSprite self, Pool<Debris> pool)
                : base(level, self)
            {
                this.pool = pool;

                // Each piece gets a random square size of 1 plus 2.Randomize().
                int size = 1 + 2.Randomize();
                self.SetDestinationRectBounds(size, size);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Each frame adds random jitter, a steady upward push of 0.08 and then 3% drag, so
                // pieces wander while drifting up.
                velocity += Geometry.ToVector(0.5f.Randomize(), Rad.Random);
                velocity.Y -= 0.08f;
                velocity *= 0.97f;

                UpdatePos();

                // Alpha drops 0.02 per frame, so a fully opaque piece is destroyed after 50
                // frames.
                self.Alpha -= 0.02f;

                if(self.Alpha <= 0)
                {
                    self.destroy();
                }
            }

            public override void Requeue()
            {
                pool.Requeue(this);
            }
        }

    }
}
