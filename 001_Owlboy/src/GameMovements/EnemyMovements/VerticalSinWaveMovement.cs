using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using System;


namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// A class to handle a sine-waving Y-axis movement for a given sprite.
    /// </summary>
    public class VerticalSinWaveMovement : SpriteAnimator
    {
        float timer;
        readonly float increment;
        readonly int amplitude;

        /// <summary>Specifies the current offset from the original y position.</summary>
        public double Offset
        {
            get;
            set;
        }

        public int OriginalY
        {
            get;
            set;
        }

        /// <summary>
        /// Construct this vertical sine wave movement object with predefined values
        /// for increment and amplitude.
        /// </summary>
        /// <param name="spriteHandler">The sprite handler passed in to our base class.</param>
        /// <param name="s">The sprite on which to perform the movement.</param>
        public VerticalSinWaveMovement(SpriteHandler spriteHandler, Sprite s) : base(spriteHandler)
        {
            if (s is TextureSprite)
                self = s as TextureSprite;
            movementType = "VerticalSinWaveMovement";
            timer = 0;
            OriginalY = s.Y;
            active = true;
            // Default: full cycle about 314 frames, moving 20 pixels above and below the start.
            increment = 0.02f;
            amplitude = 20;
        }

        /// <summary>
        /// Construct this vertical sine wave movement object with the given float
        /// containing the value that should be added to the ever increasing timer
        /// used to yield the offset on each frame; along with the maximum amplitude 
        /// (doubled and centered at the original y value).
        /// </summary>
        /// <param name="spriteHandler">The sprite handler passed in to our base class.</param>
        /// <param name="s">The sprite on which to perform the movement.</param>
        /// <param name="increment">The amount of time by which to increase our timer.</param>
        /// <param name="amplitude">The maximum amplitude of the sine wave 
        ///     (which will be doubled and centered at the original y position).</param>
        public VerticalSinWaveMovement(SpriteHandler spriteHandler, Sprite s,
                                                            float increment, int amplitude,
                                                            bool setRandom = false) : base(spriteHandler)
        {
            if (s is TextureSprite)
                self = s as TextureSprite;
            // A random start of 0 or PI makes half the sprites move opposite to the others.
            if (setRandom)
            {
                var coin = Utility.Randomize(2);

                if (coin == 0)
                    timer = (float)Math.PI;
                else
                    timer = 0;
            }
            else
            timer = 0;
            movementType = "VerticalSinWaveMovement";
            OriginalY = s.Y;
            active = true;
            this.increment = increment;
            this.amplitude = amplitude;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.active)
            {
                //Offset vertical by sine of the timer
                Offset = Math.Sin(timer) * amplitude;
                // The offset is applied to the Y stored at construction, so the sprite's own Y
                // changes elsewhere are overwritten.
                parent.Y = (int)(OriginalY + Offset);

                //Increase timer by the preset increment
                timer += increment;
            }
        }

        /// <summary>
        /// Runs one step even while the movement is inactive and leaves it inactive, for callers
        /// that drive it by hand.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }

        public void SetTimer(float seed)
        {
            timer = seed;
        }
    }
}
