/*
 * Scrolls a sprite upward by a speed taken from argument 0 on each update, and wraps it back to
 * the camera's bottom once it has fully left above the camera's top, with both bounds taken for
 * the layer's vertical scroll coefficient.
 */
using GamedevUtility;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Owlboy.ScreenManagement.Animators;
        public class EarthDebris : SpriteAnimator
        {
            readonly float velY;
            public EarthDebris(Level level, TextureSprite self, Arguments args) : base(level, self)
            {
                velY = Parse.AsFloat(args[0]);

            }

            float y;
            public override void Update(Sprite parent)
            {
                // A float accumulator keeps the fractional movement that the integer Y would lose.
                y -= velY;
                self.Y = (int) y;

                float scroll = self.Layer.scrollingCoeff.Y;
                var dest = self.DestinationRect;

                int bottomDest = dest.Bottom;
                int viewTopBound = level.cam.Top(scroll);
                if (bottomDest < viewTopBound)
                {
                    int bottom = level.cam.Bottom(scroll);

                    // The stored position resets to the bottom, and only the drawn Y gets the
                    // random extra offset.
                    y = bottom;
                    self.Y = (int) y + 100.Randomize();
                }
            }
        }
    }
}
