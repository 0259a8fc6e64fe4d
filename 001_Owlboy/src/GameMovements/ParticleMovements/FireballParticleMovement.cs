/*
 * Animates a fading fire particle. Velocity eases toward rest horizontally and toward -0.5
 * vertically, and position integrates from a float copy. Alpha drops by 0.01 to 0.02 each frame
 * until the sprite is destroyed at zero. Reset sets the particle's starting state.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class FireballParticleMovement : SpriteAnimator, IResettable
    {
        private Vector2 pos;
        private Vector2 velocity;
        private LightweightAnimator anim;

        public FireballParticleMovement(Level level, TextureSprite self) : base(level, self)
        {
            anim = new LightweightAnimator(level, self, 6, (0.1f + Utility.Randomize(0.02f)), false, true);
            self.AddAnimator(anim);
        }

        public override void Update(Sprite parent)
        {
            this.velocity.X = Utility.StepTowards(velocity.X, 0.025f, 0f);
            this.velocity.Y = Utility.StepTowards(velocity.Y, 0.01f, -0.5f);

            pos += velocity;
            self.SetPosition(pos);
            if (self.Alpha > 0)
            {
                self.Alpha -= 0.01f + Utility.Randomize(0.01f);
                if (self.Alpha <= 0)
                {
                    self.destroy();
                }
            }
            base.Update(parent);
        }

        public void Reset()
        {
            self.Alpha = 1f;
            // Starts on a random frame so that neighbouring particles do not flicker in step.
            anim.CurrentFrame = Utility.Randomize(6);
            this.pos = self.Pos;
            // Horizontal speed is 0.5 minus Utility.Randomize(1f); vertical speed is the negative
            // of Utility.Randomize(0.5f).
            this.velocity = new Vector2(0.5f - Utility.Randomize(1f), -Utility.Randomize(0.5f));
        }
    }
}
