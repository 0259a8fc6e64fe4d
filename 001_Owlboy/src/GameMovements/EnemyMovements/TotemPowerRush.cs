/*
 * Runs a full-screen wind storm: a pool of 100 small white squares is spread over four parallax
 * layers, and a looping wind sound plays with them. Outside code picks the phase by name through
 * SetState or Hide. Show turns the layers on and places each particle at a random spot inside the
 * camera view of a randomly chosen layer. Update shakes the camera during the rush phases and
 * moves the sound's volume toward a target for the current phase. Each RushParticle reads its
 * manager's CurrentState every frame to choose how it moves.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements {
    public class TotemPowerRush : SpriteAnimator {
        private readonly Pool<RushParticle> particles;
        private readonly GameCue rushSound;
        /// <summary>
        /// Current sound volume, moved toward its target in Update; it starts at -96, the same
        /// value Update uses as its muted target.
        /// </summary>
        private float volume;

        private enum State {
            Still,
            RushUp,
            Quiet,
            RushLeft,
            Hide
        }

        /// <summary>
        /// Keys into level.layerDictionary: Show activates all four, and each particle is bound to
        /// one of them.
        /// </summary>
        private readonly string[] layers = { "06", "08", "walls", "16" };
        private State m_state;

        public TotemPowerRush(Level level, TextureSprite self) : base(level, self) {
            particles = Pool.CreateAnims<RushParticle>(level, 100, "white", 32, 32);
            foreach (var particle in particles) {
                particle.rushManager = this;
            }

            rushSound = new GameCue("windCave1");
            volume = -96;

            CurrentState = State.Still;
        }

        /// <summary>
        /// Only entering RushUp has a side effect: it restarts the cue and jumps the volume to -5.
        /// Other phases just store the value, so the sound keeps playing and Update fades it.
        /// </summary>
        private State CurrentState {
            get => m_state;
            set {
                m_state = value;
                if (m_state == State.RushUp) {
                    volume = -5;
                    rushSound.Play();
                    rushSound.SetVolume(volume);
                }
            }
        }

        /// <summary>
        /// The text must match a State member name exactly, for example "RushLeft", because
        /// Enum.Parse is case-sensitive here and throws on an unknown name.
        /// </summary>
        public void SetState(string state) {
            CurrentState = (State) Enum.Parse(typeof(State), state);
        }

        public void Show() {
            foreach (var layerName in layers) {
                var layer = level.layerDictionary[layerName];
                layer.Active = true;
            }

            // Makes one placement try per pool slot. When PlaceParticle returns no value, that try
            // is skipped.
            for (var i = 0; i < particles.Count; i++) {
                var layerName = layers.GetRandomItem();
                var layer = level.layerDictionary[layerName];

                // The view bounds are taken through the chosen layer's scrolling coefficients, so
                // the particle lands inside what is visible on that parallax layer.
                var layerCoefficient = layer.scrollingCoeff.X;
                var camLeft = level.cam.Left(layerCoefficient);
                var camTop = level.cam.Top(layer.scrollingCoeff.Y);
                var camRight = level.cam.Right(layerCoefficient);
                var camBottom = level.cam.Bottom(layer.scrollingCoeff.Y);

                var camW = camRight - camLeft;
                var camH = camBottom - camTop;

                var particleX = camLeft + Utility.Randomize(camW);
                var particleY = camTop + Utility.Randomize(camH);

                var maybeParticle = particles.PlaceParticle(particleX, particleY, layer);
                
                if (maybeParticle.HasValue) {
                    var particle = maybeParticle.Value;
                    particle.SetLayer(layer);
                    // Starts a slow upward drift of 1 per frame, which the Still phase damps away.
                    particle.SetVelocity(0, -1);
                }
            }
        }

        public void Hide() {
            CurrentState = State.Hide;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            const float muted = -96;

            // Despite its name, this is the volume target: -96 outside the rush phases and 7
            // during them.
            var particleVelocity = muted;
            if (CurrentState == State.RushUp) {
                // Shakes every fifth tick. RushLeft uses a stronger shake (5) than RushUp (3).
                if (level.ticks % 5 == 0) {
                    level.cam.SetWildShake(3, 0.2f);
                }

                particleVelocity = 7;
            } else if (CurrentState == State.RushLeft) {
                if (level.ticks % 5 == 0) {
                    level.cam.SetWildShake(5, 0.2f);
                }

                particleVelocity = 7;
            }

            // Volume rises by easing but falls in fixed steps of 0.25. For example, going from -5
            // down to -96 takes 91 / 0.25 = 364 frames.
            if (rushSound.IsPlaying()) {
                if (particleVelocity > volume) {
                    volume = volume.EaseTowards(0.1f, particleVelocity);
                } else {
                    volume = volume.StepTowards(0.25f, particleVelocity);
                }
                
                rushSound.SetVolume(volume);
            }
        }

        private class RushParticle : Particle {
            /// <summary>
            /// Set by the manager's constructor right after the pool is built. Update reads it
            /// every frame.
            /// </summary>
            public TotemPowerRush rushManager;

            private readonly Pool<RushParticle> pool;
            private SpriteList layer;
            private int pixelSize;

            public RushParticle(Level level, TextureSprite self, Pool<RushParticle> pool) : base(level, self) {
                this.pool = pool;
                self.Alpha = 0.6f;
                // Keeps updating off-screen so the wrap checks can bring the particle back into
                // view.
                self.UpdateOffscreen = true;
            }

            /// <summary>
            /// Must be called before the first Update, because Update and the wrap helpers read
            /// layer.scrollingCoeff.
            /// </summary>
            public void SetLayer(SpriteList layer) {
                this.layer = layer;
                pixelSize = GetPixelSize();
                self.SetDestinationRectBounds(pixelSize, pixelSize);
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                if (!active) {
                    return;
                }

                // Phase behaviour: Still adds extra damping; RushUp accelerates upward; Quiet
                // keeps drifting and wrapping; RushLeft pushes left with vertical jitter and
                // stretches the square into a streak; Hide fades alpha by 0.01 per frame, which
                // takes 60 frames from 0.6.
                var worldState = rushManager.CurrentState;
                switch (worldState) {
                    case State.Still:
                        velocity *= 0.98f;
                        break;
                    case State.RushUp:
                        velocity.Y -= 0.16f;
                        pos = WrapToBottom();
                        break;
                    case State.Quiet:
                        pos = WrapToBottom();
                        break;
                    case State.RushLeft:
                        velocity.X -= 0.5f;
                        velocity.Y += 0.2f - Utility.Randomize(0.4f);

                        pos = WrapToTop();
                        pos = WrapToBottom();
                        pos = WrapToRight();
                        self.Alpha = 0.4f;
                        // The streak's width comes from horizontal speed plus a random term, and
                        // it is angled along the velocity. The height stays at pixelSize.
                        var heightPixelSize = (int) ((velocity.X * 0.5f).Abs()).Min(2);
                        self.SetDestinationRectBounds(heightPixelSize - 7 + Utility.Randomize(14), pixelSize);
                        self.angle = velocity.GetAngle();
                        break;
                    case State.Hide:
                        self.Alpha -= 0.01f;
                        break;
                }

                // Damping applied in every phase. With it, RushUp settles where v = 0.98(v -
                // 0.16), so v = -7.84. RushLeft settles at vx = -24.5.
                velocity *= 0.98f;

                // Movement is scaled by the layer's scroll coefficients, so particles on slower
                // layers drift less on screen.
                var coefficient = layer.scrollingCoeff;
                pos += new Vector2(velocity.X * coefficient.X, velocity.Y * coefficient.Y);
                self.SetPosition(pos);
            }

            public override void Requeue() {
                pool.Requeue(this);
            }

            /// <summary>
            /// Maps a scroll speed of 0.6 to 1.6 linearly onto sizes 1 to 3. For example, 1.1 gives
            /// fraction 0.5 and a size of 2. The result is not clamped, so 2.1 gives 4.
            /// </summary>
            private int GetPixelSize() {
                const int minSize = 1;
                const int maxSize = 3;
                const float minScrollSpeed = 0.6f;
                const float maxScrollSpeed = 1.6f;
                var fraction = (layer.scrollingCoeff.X - minScrollSpeed) / (maxScrollSpeed - minScrollSpeed);
                var range = minSize + ((maxSize - minSize) * fraction);
                return Utility.Round(range);
            }

            /// <summary>
            /// When the particle's top has passed below the view bottom, it returns a spot on the
            /// top edge at a random x. Otherwise it returns the current pos. WrapToBottom and
            /// WrapToRight work the same way for the other edges.
            /// </summary>
            private Vector2 WrapToTop() {
                var screenBottom = level.cam.Bottom(layer.scrollingCoeff.Y);
                if (self.RealDestRect.Top > screenBottom) {
                    var screenLeft = level.cam.Left(layer.scrollingCoeff.X);
                    var screenRight = level.cam.Right(layer.scrollingCoeff.X);
                    var screenWidth = screenRight - screenLeft;
                    var particleX = screenLeft + Utility.Randomize(screenWidth);
                    var particleY = level.cam.Top(layer.scrollingCoeff.Y);
                    return new Vector2(particleX, particleY);
                }

                return pos;
            }

            private Vector2 WrapToBottom() {
                var screenTop = level.cam.Top(layer.scrollingCoeff.Y);
                if (self.RealDestRect.Bottom < screenTop) {
                    var screenLeft = level.cam.Left(layer.scrollingCoeff.X);
                    var screenRight = level.cam.Right(layer.scrollingCoeff.X);
                    var screenWidth = screenRight - screenLeft;
                    var particleX = screenLeft + Utility.Randomize(screenWidth);
                    var particleY = level.cam.Bottom(layer.scrollingCoeff.Y);
                    return new Vector2(particleX, particleY);
                }

                return pos;
            }

            private Vector2 WrapToRight() {
                var screenLeft = level.cam.Left(layer.scrollingCoeff.X);
                if (self.RealDestRect.Right < screenLeft) {
                    var screenTop = level.cam.Top(layer.scrollingCoeff.Y);
                    var screenBottom = level.cam.Bottom(layer.scrollingCoeff.Y);
                    var screenHeight = screenBottom - screenTop;
                    var particleX = level.cam.Right(layer.scrollingCoeff.X);
                    var particleY = screenTop + Utility.Randomize(screenHeight);
                    return new Vector2(particleX, particleY);
                }

                return pos;
            }
        }
    }
}
