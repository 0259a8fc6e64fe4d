/*
 * Lowers its sprite's alpha by Step each update until it reaches zero. It then clamps alpha to
 * zero and removes itself from the sprite's animators.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FadeOutMovement : SpriteAnimator
    {
        public FadeOutMovement(Level level, TextureSprite self) : base(level, self)
        {
            Step = 0.01f;
        }

        public float Step { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Abs makes a negative Step fade out too; the default 0.01 takes about 100 updates
                // from full alpha.
                self.Alpha -= GamedevUtility.Utility.Abs(Step);
                if (self.Alpha <= 0.0f)
                {
                    self.Alpha = 0.0f;
                    active = false;
                    self.SpriteAnimators.Remove(this);
                }
            }
        }
    }
}
