/*
 * Holds the sprites of one grid cell. Adding a present sprite or removing an absent one changes
 * nothing, and GetSprites returns the live set.
 */
using System.Collections.Generic;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class ObstacleBucket
    {
        private readonly HashSet<Sprite> sprites;

        public ObstacleBucket()
        {
            sprites = new HashSet<Sprite>();
        }

        public void AddSprite(Sprite sprite)
        {
            sprites.Add(sprite);
        }

        public void RemoveSprite(Sprite sprite)
        {
            sprites.Remove(sprite);
        }

        public HashSet<Sprite> GetSprites()
        {
            return sprites;
        }
    }
}
