/*
 * Fades the whole game frame to the given color over a number of updates, then destroys its own
 * sprite.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FadeOutScreenMovement : SpriteAnimator
    {
        private int time;
        private int origTime;

        public FadeOutScreenMovement(Level level, TextureSprite self, Color color, int time) : base(level, self)
        {
            this.time = time;
            origTime = time;
            self.UpdateOffscreen = true;
            level.MainGameFrame.BackBufferColor = color;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            time--;

            if (time <= 0)
            {
                level.MainGameFrame.ScreenFade = 255;
                self.destroy();
            }
            else
            {
                // ScreenFade rises linearly to 255. With time 60, the first update gives 255 -
                // 255*59/60 = 4.25, stored as 4. A starting time of 0 or less goes straight to 255
                // without dividing.
                float screenFade = 255f - 255f * (time / (float) origTime);
                level.MainGameFrame.ScreenFade = (int)screenFade;
            }
        }
    }
}
