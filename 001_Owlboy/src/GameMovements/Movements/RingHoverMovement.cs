/*
 * Bobs a sprite up and down on a sine wave around the Y it had at construction. The wave stops
 * advancing once the linked RingMovement reports Finished as non-zero. A shared static Random
 * gives each instance its own starting phase, so rings don't bob in unison.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RingHoverMovement : SpriteAnimator
    {
        private int howMuch;
        private float originalY;
        private float y;
        private float timer;
        private float speed;
        private RingMovement ringMovement;
        static System.Random random;

        public RingHoverMovement(SpriteHandler sprites, int howmuch, float speed, RingMovement ringMovement, Sprite s) : base(sprites)
        {
            if (random == null)
                random = new System.Random();
            
            this.howMuch = howmuch;
            this.speed = speed;
            this.ringMovement = ringMovement;
            timer = (float)random.NextDouble() * MathHelper.TwoPi;
            originalY = s.Y;
            y = originalY;
            active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if(GraphicsInfo.HoverEffects)
                {
                    if (ringMovement.Finished == 0)
                    {
                        // The timer wraps at two pi. With a speed of 0.05, one full bob takes
                        // about 126 updates and swings howMuch pixels either side of the start.
                        timer = (timer + speed) % MathHelper.TwoPi;
                        y = originalY + (float)System.Math.Sin(timer) * howMuch;
                    }
                    // This is written whenever hover effects are on, so a stopped ring keeps its
                    // last offset rather than going back to originalY. The cast cuts the height to
                    // whole pixels.
                    parent.Y = (int)y;
                }
            }
        }
    }
}
