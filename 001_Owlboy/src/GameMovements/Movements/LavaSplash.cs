/*
 * Runs a fading particle with a randomly chosen animation frame and angle that falls under a
 * steady downward pull, slows its sideways drift, and destroys its sprite once its alpha runs out.
 * Reset re-randomizes the start state so the same instance can be used again, and SetVelocity and
 * SetAlphaPerStep can override the launch speed and fade rate afterwards.
 */
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LavaSplash : BaseParticle
    {
        readonly LightweightAnimator anim;
        private float alphaPerStep = 0.02f;

        public LavaSplash(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0.8f;
            self.UpdateOffscreen = true;
            anim = new LightweightAnimator(level, self, 9, 0.065f);
            self.AddAnimator(anim);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Nothing moves or fades while inactive, and the check follows base.Update so the base
            // class decides activity first.
            if (!active)
                return;

            
            velocity.X = Utility.StepTowards(velocity.X, 0.05f);
            velocity.Y += 0.1f;
            velocity.Y = Utility.Max(velocity.Y, 12);
            self.Alpha -= alphaPerStep;
            UpdatePos();
            // At the default 0.02 per update, a particle starting at alpha 0.8 lasts about 40
            // updates.
            if (self.Alpha <= 0)
                self.destroy();
        }

        public void SetVelocity(Microsoft.Xna.Framework.Vector2 vel)
        {
            velocity = vel;
        }

        /// <summary>
        /// Alpha restarts at 1, so with a = 0.05 the particle lasts about 20 updates.
        /// </summary>
        public void SetAlphaPerStep(float a)
        {
            self.Alpha = 1;
            alphaPerStep = a;
        }

        public override void Reset()
        {
            base.Reset();
            alphaPerStep = 0.02f;
            velocity.X = 0;
            velocity.Y = 1 + Utility.Randomize(2);
            self.angle = Geometry.Rad(Utility.Randomize(360));
            self.Alpha = 0.8f - Utility.Randomize(0.2f); 
            anim.SetRandomFrame();
        }
    }
}
