/*
 * Reports whether the hero currently collides with any of this sprite's defined rectangles.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class MapArea : SpriteAnimator
    {
        public MapArea(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// Returns on the first hit. A sprite with no defined rectangles gives false.
        /// </summary>
        public bool IsHeroInArea()
        {
            foreach(Microsoft.Xna.Framework.Rectangle rect in self.definedRectangles) 
            {
                if(level.hero.CollidesWith(rect)) 
                {
                    return true;
                }
            }
            return false;
        }
    }
}
