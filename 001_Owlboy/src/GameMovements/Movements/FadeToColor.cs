/*
 * Steps its sprite's tint toward black by fadeSpeed each update. It removes itself only once the
 * tint equals black exactly, and keeps running until then.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FadeToColor : SpriteAnimator
    {
        private int fadeSpeed;

        public FadeToColor(Level level, TextureSprite self, int fadeSpeed) : base(level, self)
        {
            this.fadeSpeed = fadeSpeed;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            self.Tint = Utility.StepTowards(self.Tint, fadeSpeed, Color.Black);

            if (self.Tint == Color.Black)
            {
                self.SpriteAnimators.Remove(this);
            }
        }
    }
}
