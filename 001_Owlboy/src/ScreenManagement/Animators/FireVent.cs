/*
 * Fires flame bursts along the sprite's angle while the hero stands inside the sprite's first
 * defined rectangle. The constructor reads the angle in degrees, then optional values for the
 * initial countdown, the pause between bursts and the particle count. Update puffs warning dust
 * near the end of the countdown, then emits particles to the level's shared
 * FlameParticleController 3 ticks apart. ManualFireVent reuses the protected timers and particle
 * methods.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.ScreenManagement.Animators {
    public class FireVent : SpriteAnimator {
        #region Other
        protected int fireTimer;
        protected int frequencyTimer;
        protected int fireParticles;
        #endregion

        private readonly FlameParticleController flameParticles;

        public FireVent(Level level, TextureSprite self, Arguments args) 
            : base(level, self) {
            string[] unnamed = args.UnnamedArgs;
            
            self.angle = Geometry.Rad(args[0].AsInt());
            fireTimer = 75;
            if (unnamed.Length > 1) {
                fireTimer = args[1].AsInt();
            }
            
            frequencyTimer = 75;
            if (unnamed.Length > 2) {
                frequencyTimer = args[2].AsInt();
            }

            fireParticles = 20;
            if (unnamed.Length > 3) {
                fireParticles = args[3].AsInt();
            }
            flameParticles = level.GetFlameParticles();
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) return;
            // Outside that rectangle the countdown pauses.
            if (!level.hero.collisionRect.Intersects(self.definedRectangles[0])) return;
            fireTimer--;
            // Warning dust falls from countdown 60 down to 4, on every tenth level tick.
            if (fireTimer <= 60 
                    && fireTimer > 3 
                    && level.ticks % 10 == 0) {
                CreateDustParticle();
            }
            
            if (fireTimer <= 0) {
                // Sound plays only on the particle fired while the count is 20, and only with the
                // vent in view.
                if (fireParticles == 20 
                        && self.IsInsideView(level)) {
                    AudioManager.PlaySoundPitched("fireventz", "flameSpark", 0.5f, 0, true);
                    AudioManager.PlaySoundPitched("fireventz1", "Flame", 0.75f, 0, true);
                }
                fireParticles--;
                CreateFireParticle(parent);
                // With the defaults the first particle comes 75 ticks into the zone, 20 particles
                // take 57 more ticks, then the vent pauses for 75; the count always resets to 20.
                if (fireParticles <= 0) {
                    fireTimer = frequencyTimer;
                    fireParticles = 20;
                } else {
                    fireTimer = 3;
                }
            }            
        }

        protected void CreateDustParticle() {
            float speed = 1 + Utility.Randomize(1.0f);
            float gravity = -(0.01f + Utility.Randomize(0.005f));
            level.effects.CreateDustEffectInDirection(self.X, self.Y, self.angle, 0, speed, self.Layer, gravity, 0.75f, 1.0f, 0.05f);
        }

        /// <summary>
        /// The parameter hides the field; Update passes its parent. Off-screen particles are
        /// skipped.
        /// </summary>
        public void CreateFireParticle(Sprite self) {
            if (self.IsInsideView(level)) {
                float angle = self.angle;
                float speed = 4 + Utility.Randomize(0.5f);
                flameParticles.CreateNewParticle(
                    self.X + (2 - Utility.Randomize(4)), 
                    self.Y + (2 - Utility.Randomize(4)), 
                    angle, speed, -500, self.Layer);
            }
        }
    }
}
