/*
 * Copies the sprite's defined rectangles once at construction, then pushes them into or pulls them
 * out of the level's collision set on demand.
 */
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    internal class CollisionTileAdder : SpriteAnimator
    {
        private readonly Rectangle[] collisionRects;

        public CollisionTileAdder(Level level, TextureSprite self) : base(level, self)
        {
            // This is a snapshot, so rectangles defined on the sprite later are never added or
            // removed by this object.
            collisionRects = self.definedRectangles.ToArray();
        }

        public void AddCollisions()
        {
            foreach (var rect in collisionRects)
                level.AddCollisions(rect);
        }

        public void RemoveCollisions()
        {
            foreach (var rect in collisionRects)
                level.RemoveCollisions(rect);
        }
    }
}
