/*
 * Declares a breakable-object manager and a bucket bounded by a rectangle, both for
 * IDreadnoughtBreakable objects. In this code the manager's query returns an empty list, and the
 * bucket answers point tests against its bounding rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class DreadnoughtBreakableObjectManager : SpriteAnimator
    {
        private List<BreakableObjectBucket> buckets;

        public DreadnoughtBreakableObjectManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public List<IDreadnoughtBreakable> GetNearbyBreakables(Sprite pirate, ref int last)
        {
            // Returns a new empty list on every call and leaves last unchanged.
            return new List<IDreadnoughtBreakable>(0);
        }
    }

    public class BreakableObjectBucket
    {
        private List<IDreadnoughtBreakable> objects;
        private Rectangle boundingRect;

        public BreakableObjectBucket(Rectangle rect)
        {
        }

        public void AddSprite(IDreadnoughtBreakable obj)
        {
        }

        public bool TryAdd(IDreadnoughtBreakable obj)
        {
            return false;
        }

        public void Remove(IDreadnoughtBreakable obj)
        {
        }

        public List<IDreadnoughtBreakable> GetSprites()
        {
            return objects;
        }

        public bool Contains(int x, int y)
        {
            // Delegates to Rectangle.Contains, whose right and bottom edges are exclusive.
            return boundingRect.Contains(x, y);
        }
    }
}
