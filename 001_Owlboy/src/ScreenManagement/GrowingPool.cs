/*
 * Keeps reusable particle objects that are handed out on demand and returned for reuse, calling
 * the factory whenever the idle queue yields nothing, so the number of objects grows to match peak
 * demand. PlaceParticle uses a queued object or a new one, resets its position, state and layer,
 * and records it as active, while Requeue moves it back from the active set to the queue.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.ScreenManagement
{
    public class GrowingPool<T> where T : class, IRecycler
    {
        private readonly Func<GrowingPool<T>, T> spriteCreate;

        private readonly HashSet<T> activeObjects;
        private readonly Queue<T> queue;

        public GrowingPool(Func<GrowingPool<T>, T> spriteCreate)
        {
            this.spriteCreate = spriteCreate;
            activeObjects = new HashSet<T>();
            queue = new Queue<T>();
        }

        public T PlaceParticle(int x, int y, NonNull<SpriteList> layer)
        {
            var maybePart = Option.GetMaybe(queue);
            // The factory receives this pool; a new object is made only when the queue offers
            // none.
            var part = maybePart.HasValue ? maybePart.Value : spriteCreate(this);
            var sprite = part.self;
            sprite.SetPosition(x, y);
            sprite.Recover();
            // Detaching from the old layer first keeps a reused sprite from being listed in two
            // layers.
            if (sprite.Layer != null) sprite.Layer.RemoveSprite(sprite);
            sprite.Layer = layer;
            part.Place();
            activeObjects.Add(part);
            return part;
        }

        public T PlaceParticle(float x, float y, NonNull<SpriteList> layer)
        {
            // The casts truncate toward zero, so 3.7 becomes 3 and -3.7 becomes -3.
            return PlaceParticle((int) x, (int) y, layer);
        }

        public T PlaceParticle(Vector2 pos, NonNull<SpriteList> layer)
        {
            return PlaceParticle((int) pos.X, (int) pos.Y, layer);
        }

        public T PlaceParticle(Point pos, NonNull<SpriteList> layer)
        {
            return PlaceParticle(pos.X, pos.Y, layer);
        }

        public T PlaceParticle(Rectangle insideRect, NonNull<SpriteList> layer)
        {
            var pos = Utility.RandomPosition(insideRect);
            return PlaceParticle(pos, layer);
        }

        public HashSet<T> ActiveParticles => activeObjects;

        public void Requeue(T part)
        {
            queue.Enqueue(part);
            activeObjects.Remove(part);
        }

        /// <summary>
        /// Counts idle objects only, not the active ones.
        /// </summary>
        public int Count => queue.Count;
    }
}
