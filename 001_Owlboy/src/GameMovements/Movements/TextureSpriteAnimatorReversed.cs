using System;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A texture animator whose clip speed is a rate instead of a delay: each update moves the
    /// clip by speed frames, so 0 stands still, larger values spin faster and a negative speed
    /// plays the clip backwards. The clip wraps around at both ends (gears, pulleys).
    /// </summary>
    public class TextureSpriteAnimatorReversed : TextureSpriteAnimator
    {
        private float position;

        public TextureSpriteAnimatorReversed(Level level, TextureSprite self, int maxAnims)
            : base(level, self, maxAnims)
        {
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }
            int frames = CurrentMaxFrame;
            if (frames <= 0)
            {
                return;
            }
            position += animDetails[currentAnim].speed;
            position -= (float)Math.Floor(position / frames) * frames;
            CurrentFrame = Math.Min((int)position, frames - 1);
        }
    }
}
