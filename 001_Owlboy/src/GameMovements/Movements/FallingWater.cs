/*
 * Moves one falling-water particle. Reset restores alpha from SpawnAlpha, rolls this particle's
 * speed limit and clears its vertical speed. Each Update then adds FallAccel, compares the speed
 * with that limit, moves the particle and fades it by FadeOutSpeed until alpha reaches zero and
 * the sprite is destroyed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FallingWater : BaseParticle
    {
        private float maxSpeed;

        public FallingWater(Level level, TextureSprite self) : base(level, self)
        {
            // Keeps the particle updating while it is off screen.
            self.UpdateOffscreen = true;
        }

        public float BaseMaxSpeed { get; set; }

        public float MaxSpeedVariance { get; set; }

        public float FallAccel { get; set; }

        public float SpawnAlpha { get; set; }

        public float FadeOutSpeed { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            velocity.Y += FallAccel;
            velocity.Y = Utility.Max(velocity.Y, maxSpeed);
            UpdatePos();
            self.Alpha -= FadeOutSpeed;
            if (self.Alpha <= 0f)
            {
                self.destroy();
            }
        }

        public override void Reset()
        {
            base.Reset();
            self.Alpha = SpawnAlpha;
            // Each reset rolls a new limit from BaseMaxSpeed plus a random share of
            // MaxSpeedVariance, so particles reused together still differ.
            maxSpeed = BaseMaxSpeed + Utility.Randomize(MaxSpeedVariance);
            velocity.Y = 0f;
        }
    }
}
