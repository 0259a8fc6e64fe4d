/*
 * Defines a spatial query for sprites. An implementation provides GetCloseSprites, which returns
 * candidates near a sprite or a rectangle, and the FindCollidingSprite overloads then test each
 * candidate exactly and return the first that collides. Overloads that take a sprite test with
 * CollidesWith, and those that take a rectangle test the candidate's collisionRect for
 * intersection. An optional match function narrows the result further. AddSprite and RemoveSprite
 * do nothing here, for implementations that track no membership.
 */
using System;
using System.Collections.Generic;

using GamedevUtility;

using Microsoft.Xna.Framework;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ParticleMovements
{
    public abstract class SpriteSearcher : SpriteAnimator
    {
        public abstract FastClearList<Sprite> GetCloseSprites(Sprite sprite);

        public abstract FastClearList<Sprite> GetCloseSprites(Rectangle area);

        /// <summary>
        /// Returns a BucketSpriteSearcherImpl over the values of the given list. It passes 400 and
        /// 400 along with the current map width and height.
        /// </summary>
        public static SpriteSearcher CreateDefault(Level level, TextureSprite self, SortedList<string, Sprite> sourceList)
        {
            return new BucketSpriteSearcherImpl(level, self, sourceList.Values, 400, 400, (int) GameInfo.mapSize.X, (int) GameInfo.mapSize.Y);
        }

        protected SpriteSearcher(Level level, TextureSprite self) : base(level, self)
        {
        }

        /// <summary>
        /// The first candidate, in the order GetCloseSprites gives, that overlaps the sprite. The
        /// sprite itself is skipped. Returns an empty Option when there is no match.
        /// </summary>
        public Option<Sprite> FindCollidingSprite(Sprite sprite)
        {
            var closeSprites = GetCloseSprites(sprite);
            foreach (var other in closeSprites)
            {
                if (other.CollidesWith(sprite) && sprite != other)
                {
                    return other;
                }
            }
            return null;
        }

        public Option<Sprite> FindCollidingSprite(Rectangle collisionRect)
        {
            var closeSprites = GetCloseSprites(collisionRect);
            foreach (var other in closeSprites)
            {
                if (other.collisionRect.Intersects(collisionRect))
                {
                    return other;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the plain sprite overload, this one does not skip the sprite itself, so match
        /// must reject it if needed.
        /// </summary>
        public Option<Sprite> FindCollidingSprite(Sprite sprite, Func<Sprite, bool> match)
        {
            var closeSprites = GetCloseSprites(sprite);
            foreach (var other in closeSprites)
            {
                if (other.CollidesWith(sprite) && match(other))
                {
                    return other;
                }
            }
            return null;
        }

        /// <summary>
        /// Intersection is tested before match, so match only sees candidates that overlap the
        /// rectangle.
        /// </summary>
        public Option<Sprite> FindCollidingSprite(Rectangle rectangle, Func<Sprite, bool> match)
        {
            var closeSprites = GetCloseSprites(rectangle);
            foreach (var other in closeSprites)
            {
                if (other.collisionRect.Intersects(rectangle) && match(other))
                {
                    return other;
                }
            }
            return null;
        }

        /// <summary>
        /// No-op by default. Implementations that keep their own index override these methods to
        /// stay in sync with the sprites.
        /// </summary>
        public virtual void AddSprite(Sprite sprite) { }

        public virtual void RemoveSprite(Sprite sprite) { }
    }
}
