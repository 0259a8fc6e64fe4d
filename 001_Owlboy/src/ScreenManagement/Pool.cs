/*
 * Object pools for particles and sprites with a fixed number of objects. Pool<T> fills a queue of
 * idle objects up front through a factory, or from a function that yields them all. Each
 * PlaceParticle call hands out one object, or an empty result when the queue has none, and records
 * it in activeObjects until Requeue returns it. AcceleratedPool, for fire particles, also keeps
 * objects in placement order and reuses the oldest placed particle when the queue gives nothing.
 * LazyPool creates its queue only when Prepare is called, and until then IncreaseCapacity just
 * records the new size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.ScreenManagement
{
    public class AcceleratedPool : Pool<FireParticle>
    {
        /// <summary>
        /// Placed particles, oldest first; index 0 is the one RecycleParticle reuses next.
        /// </summary>
        private readonly List<FireParticle> activeParticles;

        public AcceleratedPool(int capacity, Func<Pool<FireParticle>, FireParticle> spriteCreate) : base(capacity,
            spriteCreate)
        {
            activeParticles = new List<FireParticle>();
        }

        /// <summary>
        /// With active [A, B, C] and an empty queue, A is moved to the end, giving [B, C, A], and
        /// is reset at (x, y). Its layer list is left as it was, and activeObjects already holds
        /// it.
        /// </summary>
        public FireParticle RecycleParticle(int x, int y, List<SpriteBase> layer)
        {
            var placeParticle = PlaceParticle(x, y, layer);
            if (!placeParticle.HasValue)
            {
                var firstActiveParticle = activeParticles[0];
                activeParticles.RemoveAt(0);
                activeParticles.Add(firstActiveParticle);
                firstActiveParticle.ps.Pos = new Vector2(x, y);
                firstActiveParticle.ps.Recover();
                firstActiveParticle.Place();
                return firstActiveParticle;
            }

            return placeParticle.Value;
        }

        /// <summary>
        /// Overrides the base Requeue, so a call through a Pool&lt;FireParticle&gt; reference also
        /// takes the particle out of activeParticles, and it is never recycled while sitting in the
        /// queue.
        /// </summary>
        public override void Requeue(FireParticle particle)
        {
            // The particle also leaves activeObjects.
            activeParticles.Remove(particle);
            base.Requeue(particle);
        }

        /// <summary>
        /// Adds the particle's ps to a plain list rather than setting a Layer, and records the
        /// particle in both activeObjects and activeParticles so RecycleParticle can find it.
        /// </summary>
        public Option<FireParticle> PlaceParticle(int x, int y, List<SpriteBase> layer)
        {
            var maybePart = Option.GetMaybe(queue);
            if (maybePart.HasValue)
            {
                var part = maybePart.Value;
                var ps = part.ps;
                ps.Pos = new Vector2(x, y);
                ps.Recover();
                layer.Add(ps);
                part.Place();
                activeObjects.Add(part);
                activeParticles.Add(part);
                return part;
            }

            return default(FireParticle);
        }
    }

    public class Pool<T> : IEnumerable<T> where T : class, IRecycler
    {
        /// <summary>
        /// Idle objects waiting to be placed.
        /// </summary>
        protected Queue<T> queue;
        /// <summary>
        /// Objects placed and not yet requeued.
        /// </summary>
        protected HashSet<T> activeObjects;
        protected Func<Pool<T>, T> spriteCreate;
        /// <summary>
        /// Total objects created for this pool, placed or idle.
        /// </summary>
        protected int capacity;
        /// <summary>
        /// Makes InitializeSpritesWith run only once.
        /// </summary>
        protected bool initialized;

        /// <summary>
        /// Leaves every field unset, so a subclass must assign them itself, as LazyPool does.
        /// </summary>
        protected Pool()
        {
            
        }
        
        public Pool(int capacity, Func<Pool<T>, T> spriteCreate)
        {
            this.spriteCreate = spriteCreate;
            this.capacity = capacity;
            // spriteCreate is assigned first because CreateParticles calls it for every one of the
            // capacity objects.
            queue = new Queue<T>(CreateParticles(capacity));
            activeObjects = new HashSet<T>();
        }

        public Pool(Func<Pool<T>, IEnumerable<T>> createElementFunction)
        {
            queue = new Queue<T>(createElementFunction(this));
            // The capacity is the number of elements the function yielded.
            capacity = queue.Count;
            activeObjects = new HashSet<T>();
        }

        public void LoadAdditionalContent()
        {
            // Only idle objects are visited; placed ones are skipped.
            foreach (var item in queue)
                if (item is SpriteAnimator animator)
                    animator.LoadAdditionalContent();
        }

        public void InitializeSpritesWith(Action<T> initializeFunction)
        {
            // After the first call, objects added later by IncreaseCapacity are never passed to
            // initializeFunction.
            if (!initialized)
            {
                foreach (var item in queue)
                    initializeFunction(item);
                initialized = true;
            }
        }

        public virtual void IncreaseCapacity(int newCapacity)
        {
            // Going from capacity 10 to 15 creates and enqueues 5 objects. A smaller or equal
            // value creates none but still overwrites capacity.
            var additionalCapacity = newCapacity - capacity;
            var extraChunk = CreateParticles(additionalCapacity);
            foreach (var newParticle in extraChunk)
                queue.Enqueue(newParticle);
            capacity = newCapacity;
        }

        public int Capacity => capacity;

        /// <summary>
        /// The iterator is lazy, so each object is created only as the caller enumerates it.
        /// </summary>
        protected IEnumerable<T> CreateParticles(int count)
        {
            for (var i = 0; i < count; i++)
                yield return spriteCreate(this);
        }

        public Option<T> PlaceParticle(int x, int y, NonNull<SpriteManager> manager)
        {
            var maybePart = Option.GetMaybe(queue);
            if (maybePart.HasValue)
            {
                var part = maybePart.Value;
                var sprite = part.self;
                sprite.SetPosition(x, y);
                sprite.Recover();
                // The sprite leaves its previous layer before the manager adds it again.
                if (sprite.Layer != null) sprite.Layer.RemoveSprite(sprite);
                manager.Value.AddSprite(sprite);
                part.Place();
                activeObjects.Add(part);
                return part;
            }

            return default(T);
        }

        public Option<T> PlaceParticle(Vector2 pos, NonNull<SpriteManager> manager)
        {
            return PlaceParticle((int) pos.X, (int) pos.Y, manager);
        }

        public Option<T> PlaceParticle(int x, int y, NonNull<SpriteList> layer)
        {
            var maybePart = Option.GetMaybe(queue);
            if (maybePart.HasValue)
            {
                var part = maybePart.Value;
                var sprite = part.self;
                sprite.SetPosition(x, y);
                sprite.Recover();
                if (sprite.Layer != null) sprite.Layer.RemoveSprite(sprite);
                sprite.Layer = layer;
                part.Place();
                activeObjects.Add(part);
                return part;
            }

            return default(T);
        }

        /// <summary>
        /// Moves the front idle object to the back, so the next placement uses a different one. An
        /// empty queue is left unchanged.
        /// </summary>
        public void SkipParticle()
        {
            if (queue.Count > 0)
            {
                var particle = queue.Dequeue();
                queue.Enqueue(particle);
            }
        }

        public Option<T> PlaceParticle(float x, float y, NonNull<SpriteList> layer)
        {
            return PlaceParticle((int) x, (int) y, layer);
        }

        public Option<T> PlaceParticle(Vector2 pos, NonNull<SpriteList> layer)
        {
            return PlaceParticle((int) pos.X, (int) pos.Y, layer);
        }

        public Option<T> PlaceParticle(Point pos, NonNull<SpriteList> layer)
        {
            return PlaceParticle(pos.X, pos.Y, layer);
        }

        public Option<T> PlaceParticle(Rectangle insideRect, NonNull<SpriteList> layer)
        {
            var pos = Utility.RandomPosition(insideRect);
            return PlaceParticle(pos, layer);
        }

        public void PlaceSeveral(int x, int y, int amount, NonNull<SpriteList> layer)
        {
            // Once the queue runs dry the remaining calls place nothing: with 3 idle objects and
            // amount 5, only 3 are placed.
            for (var i = 0; i < amount; i++) PlaceParticle(x, y, layer);
        }

        public void PlaceSeveral(float x, float y, int amount, NonNull<SpriteList> layer)
        {
            PlaceSeveral((int) x, (int) y, amount, layer);
        }

        public void PlaceSeveral(Vector2 pos, int amount, NonNull<SpriteList> layer)
        {
            PlaceSeveral((int) pos.X, (int) pos.Y, amount, layer);
        }

        public void PlaceSeveral(Point pos, int amount, NonNull<SpriteList> layer)
        {
            PlaceSeveral(pos.X, pos.Y, amount, layer);
        }

        public void PlaceSeveral(Rectangle rect, int amount, NonNull<SpriteList> layer)
        {
            for (var i = 0; i < amount; i++)
            {
                // Each particle gets its own random position inside rect.
                var pos = Utility.RandomPosition(rect);
                PlaceParticle(pos, layer);
            }
        }

        public void PlaceSeveral(int x, int y, int amount, NonNull<SpriteList> layer, Action<T> func)
        {
            // func is applied through Try to each placement's result.
            for (var i = 0; i < amount; i++) PlaceParticle(x, y, layer).Try(func);
        }

        public void PlaceSeveral(float x, float y, int amount, NonNull<SpriteList> layer, Action<T> func)
        {
            PlaceSeveral((int) x, (int) y, amount, layer, func);
        }

        public void PlaceSeveral(Vector2 pos, int amount, NonNull<SpriteList> layer, Action<T> func)
        {
            PlaceSeveral((int) pos.X, (int) pos.Y, amount, layer, func);
        }

        public void PlaceSeveral(Point pos, int amount, NonNull<SpriteList> layer, Action<T> func)
        {
            PlaceSeveral(pos.X, pos.Y, amount, layer, func);
        }

        public void PlaceSeveral(Rectangle rect, int amount, NonNull<SpriteList> layer, Action<T> func)
        {
            for (var i = 0; i < amount; i++)
            {
                var pos = Utility.RandomPosition(rect);
                PlaceParticle(pos, layer).Try(func);
            }
        }

        /// <summary>
        /// Returns the live set, not a copy.
        /// </summary>
        public HashSet<T> ActiveParticles => activeObjects;

        /// <summary>
        /// The sprite is not taken out of its layer here. The next PlaceParticle that hands it out
        /// removes it from that layer.
        /// </summary>
        public virtual void Requeue(T part)
        {
            queue.Enqueue(part);
            activeObjects.Remove(part);
        }

        /// <summary>
        /// Idle objects only; Capacity gives the total.
        /// </summary>
        public int Count => queue.Count;

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the idle queue, not the active objects.
            return queue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }


    public class LazyPool<T> : Pool<T> where T : class, IRecycler
    {
        /// <summary>
        /// The queue stays null until Prepare is called, so Prepare must run before objects are
        /// placed or enumerated.
        /// </summary>
        public LazyPool(int capacity, Func<Pool<T>, T> spriteCreate)
        {
            this.capacity = capacity;
            this.spriteCreate = spriteCreate;
            activeObjects = new HashSet<T>();
        }

        public override void IncreaseCapacity(int newCapacity)
        {
            // Before Prepare there is no queue to extend, so only the size Prepare will create is
            // recorded.
            if (queue == null)
            {
                capacity = newCapacity;
                return;
            }

            base.IncreaseCapacity(newCapacity);
        }

        public void Prepare()
        {
            // Creates capacity objects the first time only; later calls find the queue set and do
            // nothing.
            if (queue == null)
                queue = new Queue<T>(CreateParticles(capacity));
        }
    }
}
