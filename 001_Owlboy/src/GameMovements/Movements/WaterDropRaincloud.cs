/*
 * Runs a fading raindrop particle with a random animation frame and angle that falls under a
 * steady downward pull, slows its sideways drift, and destroys its sprite when it reaches an
 * obstacle tile or fades out. Reset re-randomizes the start state so one instance can be used
 * again, and SetVelocity and SetAlphaPerStep can override the launch speed and fade rate.
 */
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WaterDropRaincloud : BaseParticle
    {
        readonly LightweightAnimator anim;
        private float alphaPerStep = 0.02f;

        public WaterDropRaincloud(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0.8f;
            self.UpdateOffscreen = true;
            anim = new LightweightAnimator(level, self, 9, 0.065f);
            self.AddAnimator(anim);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Inactive particles skip movement, fading and the tile check, after base.Update has
            // run.
            if (!active)
                return;


            velocity.X = Utility.StepTowards(velocity.X, 0.05f);
            velocity.Y += 0.1f;
            velocity.Y = Utility.Max(velocity.Y, 12);
            self.Alpha -= alphaPerStep;
            // The position is updated before the tile test, so the check uses the tile the drop
            // has just moved into.
            UpdatePos();
            // The tile is looked up at ob's coordinates truncated to integers, so any fraction is
            // dropped.
            if (level.col.IsObstacleTile((int)ob.X, (int)ob.Y) || self.Alpha <= 0) //Destroy when hits walls or solids
                self.destroy();
        }

        public void SetVelocity(Microsoft.Xna.Framework.Vector2 vel)
        {
            velocity = vel;
        }

        public void SetAlphaPerStep(float a)
        {
            // Alpha restarts at 1, so with a = 0.05 the drop lasts at most about 20 updates.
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
