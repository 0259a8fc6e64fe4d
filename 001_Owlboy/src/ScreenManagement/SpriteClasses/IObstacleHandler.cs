using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    /// <summary>
    /// Finds the obstacle sprites near a sprite or an area, for the level's collisions.
    /// </summary>
    public interface IObstacleHandler
    {
        FastClearList<Sprite> GetCollidableSprites(Sprite sprite, FastClearList<Sprite> reuse = null);

        FastClearList<Sprite> GetCollidableSprites(Rectangle rectangle, FastClearList<Sprite> reuse = null);

        void AddSprite(Sprite sprite);

        void RemoveSprite(Sprite sprite);

        void Update();
    }
}
