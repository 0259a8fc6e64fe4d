/*
 * A dense-air area whose first defined rectangle marks where a sprite may fly. Updraft tests the
 * same rectangle with its top 20 pixels removed, and every FlyArea reports itself as large.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FlyArea : SpriteAnimator, IDenseAirArea
    {
        public FlyArea(Level level, TextureSprite self) : base(level, self)
        {
            level.interactiveObjectList.Add(this);
        }

        public bool CanFlyWithin(Sprite spr)
        {
            return spr.CollidesWith(self.definedRectangles[0]);
        }

        public bool Updraft(Sprite spr)
        {
            Rectangle rec = self.definedRectangles[0];
            // Shifts the top down by 20 while keeping the bottom fixed; for example, Y 100 with
            // height 80 becomes Y 120 with height 60, still ending at 180.
            rec.Y += 20; rec.Height -= 20;
            return spr.CollidesWith(rec);
        }

        public bool IsLargeArea => true;
    }
}
