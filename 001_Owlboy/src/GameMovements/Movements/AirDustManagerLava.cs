/*
 * Spawns pooled dust particles at random points inside the camera view, tinted in one of four warm
 * colors and driven by FloatingDustParticle. Update emits one particle every maxCooldown frames.
 * StartLavaFlow shortens that interval, bursts 50 particles at once and sets lavaFlowing, which
 * gives particles premade afterwards a much faster drift, full alpha and a larger scale.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AirDustManagerLava : SpriteAnimator
    {
        private readonly Pool<ReuseSprite> particles;

        /// <summary>
        /// Frames left before the next spawn; starting at 0 makes the first Update emit at once.
        /// </summary>
        private int particleCooldown;
        private int maxCooldown = 10;
        private CameraMovement cam;

        private bool lavaFlowing;

        public AirDustManagerLava(Level level, TextureSprite self) : base(level, self) {

            self.UpdateOffscreen = true;
            particleCooldown = 0;

            cam = level.cam;
            this.particles = new Pool<ReuseSprite>(PremakeParticle);
        }

        public override void Update(Sprite parent) {

            // With maxCooldown 10, one particle appears every 10 updates; after StartLavaFlow sets
            // it to 2, one appears every 2.
            particleCooldown--;
            if (particleCooldown <= 0) {
                CreateParticles(1);
                particleCooldown = maxCooldown;
            }
        }

        public void CreateParticles(int amount) {
            var view = cam.GetViewRect();

            for (int i = 0; i < amount; i++) {

                // Each coordinate is the view's edge plus a random amount up to the view's width
                // or height.
                var pX = view.X + view.Width.Randomize();
                var pY = view.Y + view.Height.Randomize();

                particles.PlaceParticle(pX, pY, self.Layer);
            }

        }
        public void OnRoomShift() {
            
        }

        public void StartLavaFlow() {
            lavaFlowing = true;
            maxCooldown = 2;
            CreateParticles(50);
        }

        private IEnumerable<ReuseSprite> PremakeParticle(Pool<ReuseSprite> pool) {

            // Each call yields 100 particles, and velocity is fixed here, so the lavaFlowing
            // branch only affects particles premade after StartLavaFlow.
            for (int i = 0; i < 100; i++) {

                var sprite = new ReuseSprite(level, pool, "Effects\\sprParticle1_2x2_strip13", 2, 2);
                int type;
                type = 4.Randomize();

                switch (type) {
                    case 0:
                        sprite.Tint = new Microsoft.Xna.Framework.Color(255, 186, 38);
                        break;
                    case 1:
                        sprite.Tint = new Microsoft.Xna.Framework.Color(251, 111, 18);
                        break;
                    case 2:
                        sprite.Tint = new Microsoft.Xna.Framework.Color(214, 48, 28);
                        break;
                    case 3:
                        sprite.Tint = new Microsoft.Xna.Framework.Color(131, 40, 33);
                        break;

                }

                var particle = new FloatingDustParticle(level, sprite);

                if (lavaFlowing) {
                    // Both branches aim at 280 degrees minus up to 20, converted with Rad; lava
                    // particles move at 3 plus up to 5 instead of 0.1 plus up to 0.25.
                    particle.SetVelocity(3f + 5f.Randomize(), (280 - 20.Randomize()).Rad());
                    particle.self.Alpha = 1f;
                    particle.self.SetScale(1f + 1f.Randomize());
                }
                else {
                    particle.SetVelocity(.1f + .25f.Randomize(), (280 - 20.Randomize()).Rad());
                }
                
                sprite.AddAnimator(particle);

                yield return sprite;
            }
        }
    }
}
