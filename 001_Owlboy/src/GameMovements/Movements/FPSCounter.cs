/*
 * Shows a once-per-second count on a bitmap font sprite: whatever has built up in the public ticks
 * field becomes the parent's text and is reset, and the timer sprite's visibility is fixed from
 * GameInfo.FpsCounterOn when the counter is built.
 */
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FPSCounter : SpriteAnimator
    {
        public int ticks;
        private KeyboardState lastState;

        public FPSCounter(SpriteHandler sprites, Sprite timer) : base(sprites)
        {
            ticks = 0;
            lastState = Keyboard.GetState();

            if (GameInfo.FpsCounterOn)
                timer.Visible = true;
            else
                timer.Visible = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var seconds = _spriteHandler.CurrentElapsedTime - StartSeconds;
            // Measured from StartSeconds; the parent must be a BitmapFontSprite, because the
            // as-cast gives null for anything else.
            if (seconds >= 1)
            {
                BitmapFontSprite self = parent as BitmapFontSprite;
                self.displayText = ticks.ToString();
                ticks = 0;
                StartSeconds = _spriteHandler.CurrentElapsedTime;
            }
            lastState = Keyboard.GetState();
        }
    }
}
