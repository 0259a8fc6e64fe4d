/*
 * Takes a one-time copy of the owning sprite's defined rectangles when constructed. AddCollisions
 * registers every stored rectangle with the level, and RemoveCollisions unregisters the same set.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    class CollisionTileAdder : SpriteAnimator
    {
        private readonly Rectangle[] collisionRects;

        public CollisionTileAdder(Level level, TextureSprite self) : base(level, self)
        {
            collisionRects = self.definedRectangles.ToArray();
        }

        public void AddCollisions()
        {
            foreach (var rectangle in collisionRects)
                level.AddCollisions(rectangle);
        }

        public void RemoveCollisions()
        {
            foreach (var rectangle in collisionRects)
                level.RemoveCollisions(rectangle);
        }
    }
}
