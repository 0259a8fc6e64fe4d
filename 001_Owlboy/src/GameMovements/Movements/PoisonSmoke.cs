/*
 * Pooled light-green smoke particle. Each active frame it multiplies its velocity and alpha by a
 * fade factor, moves, and destroys itself once it is outside the view. Reset prepares it for reuse
 * with full alpha, the 0.975 default factor and a random rotation.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class PoisonSmoke : BaseParticle {
        float factorPerStep;

        public PoisonSmoke(Level level, TextureSprite self) : base(level, self) {
            factorPerStep = 0.975f;
            self.Tint = Color.LightGreen;
            LightweightAnimator smoke = new LightweightAnimator(level, self, 10, 0.06f);
            self.AddAnimator(smoke);
        }

        public void SetFadeFactorPerStep(float fPerStep = 0.975f){
            factorPerStep = fPerStep;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if(active == false){
                return;
            }

            // Example: at 0.975, alpha is about 0.47 after 30 frames; at 0.8 it falls below 0.01
            // after 21 frames.
            velocity *= factorPerStep;
            self.Alpha *= factorPerStep;

            UpdatePos();

            if (self.IsInsideView(level) == false) {
                self.destroy();
            }
        }

        public override void Reset() {
            base.Reset();
            factorPerStep = 0.975f;
            self.Alpha = 1f;
            self.angle = (float)Rad.Random;
        }
    }
}
