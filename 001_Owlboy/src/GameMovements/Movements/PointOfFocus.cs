/*
 * Plain mutable record of focus settings with public fields; zoom starts at -1 and the other
 * fields at their type defaults.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class PointOfFocus
    {
        public TextureSprite sprite;
        public int insideRadius;
        public int priority;
        public float factor;
        public bool isActive;      
        public Rectangle insideRect;
        public float zoom = -1f;
    }


}
