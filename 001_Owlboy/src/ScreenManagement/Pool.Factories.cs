/*
 * Builds object pools of sprites paired with animators, either as shared pools registered by name
 * on a level or as standalone pools. There are two item shapes. One is a ReuseSprite that holds
 * the pool and owns an animator built from a two-argument (level, sprite) constructor. The other
 * is an IRecycler animator built from a three-argument (level, sprite, pool) constructor, which is
 * itself the pool item. Shared pools get a factory that makes one item per call, while standalone
 * pools get a lazy sequence of capacity items.
 */
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// All overloads funnel into the private builders below, and a single SpriteCreateInfo is
    /// flattened into its texture array, width and height. In every builder the sprite is made
    /// first, passed to the animator's constructor, and then given that animator through
    /// AddAnimator.
    /// </summary>
    public static class Pool
    {
        /// <summary>
        /// The lambda builds one ReuseSprite per call and is passed to level.sharedPools together
        /// with name and capacity. With an array of infos, each call picks its own entry through
        /// GetRandomItem.
        /// </summary>
        public static Pool<ReuseSprite> SharedSprites<TAnimator>(string name, Level level, int capacity, SpriteCreateInfo[] info) where TAnimator : SpriteAnimator
            => level.sharedPools.GetOrCreateNamedPool(name, capacity, pool => SpriteCreateFunction<TAnimator>(pool, level, info));

        public static Pool<ReuseSprite> SharedSprites<TAnimator>(string name, Level level, int capacity, string textureName, int width, int height) where TAnimator : SpriteAnimator
            => level.sharedPools.GetOrCreateNamedPool(name, capacity, pool => SpriteCreateFunction<TAnimator>(pool, level, new[] { textureName }, width, height));

        public static Pool<ReuseSprite> SharedSprites<TAnimator>(string name, Level level, int capacity, string[] textureName, int width, int height) where TAnimator : SpriteAnimator
            => level.sharedPools.GetOrCreateNamedPool(name, capacity, pool => SpriteCreateFunction<TAnimator>(pool, level, textureName, width, height));

        public static Pool<ReuseSprite> SharedSprites<TAnimator>(string name, Level level, int capacity, SpriteCreateInfo info) where TAnimator : SpriteAnimator
            => level.sharedPools.GetOrCreateNamedPool(name, capacity, pool => SpriteCreateFunction<TAnimator>(pool, level, info.texture.ToArray(), info.width, info.height));

        /// <summary>
        /// Same shape as SharedSprites, but the pool item is the TItem animator itself, so TItem
        /// needs a public constructor taking (level, sprite, pool) in that order.
        /// </summary>
        public static Pool<TItem> SharedAnims<TItem>(string name, Level level, int capacity, SpriteCreateInfo[] info) where TItem : SpriteAnimator, IRecycler
            => level.sharedPools.GetOrCreateNamedAnimPool<TItem>(name, capacity, pool => AnimCreateFunction(pool, level, info));

        public static Pool<TItem> SharedAnims<TItem>(string name, Level level, int capacity, string textureName, int width, int height) where TItem : SpriteAnimator, IRecycler
            => level.sharedPools.GetOrCreateNamedAnimPool<TItem>(name, capacity, pool => AnimCreateFunction(pool, level, new[] { textureName }, width, height));

        public static Pool<TItem> SharedAnims<TItem>(string name, Level level, int capacity, string[] textureName, int width, int height) where TItem : SpriteAnimator, IRecycler
            => level.sharedPools.GetOrCreateNamedAnimPool<TItem>(name, capacity, pool => AnimCreateFunction(pool, level, textureName, width, height));

        public static Pool<TItem> SharedAnims<TItem>(string name, Level level, int capacity, SpriteCreateInfo info) where TItem : SpriteAnimator, IRecycler
            => level.sharedPools.GetOrCreateNamedAnimPool<TItem>(name, capacity, pool => AnimCreateFunction(pool, level, info.texture.ToArray(), info.width, info.height));


        /// <summary>
        /// The pool passes itself into the lambda, and every yielded animator receives that same
        /// pool as its third constructor argument. The TItem overload of CreateSprites binds here
        /// because the pool is a Pool&lt;TItem&gt;.
        /// </summary>
        public static Pool<TItem> CreateAnims<TItem>(Level level, int capacity, SpriteCreateInfo info) where TItem : SpriteAnimator, IRecycler
        => new Pool<TItem>(pool => CreateSprites<TItem>(pool, level, capacity, info.texture.ToArray(), info.width, info.height));

        public static Pool<TItem> CreateAnims<TItem>(Level level, int capacity, SpriteCreateInfo[] info) where TItem : SpriteAnimator, IRecycler
            => new Pool<TItem>(pool => CreateSprites<TItem>(pool, level, capacity, info));

        public static Pool<TItem> CreateAnims<TItem>(Level level, int capacity, string textureName, int width, int height) where TItem : SpriteAnimator, IRecycler
            => new Pool<TItem>(pool => CreateSprites<TItem>(pool, level, capacity, new[] { textureName }, width, height));

        public static Pool<TItem> CreateAnims<TItem>(Level level, int capacity, string[] textureName, int width, int height) where TItem : SpriteAnimator, IRecycler
            => new Pool<TItem>(pool => CreateSprites<TItem>(pool, level, capacity, textureName, width, height));

        /// <summary>
        /// Because the pool is a Pool&lt;ReuseSprite&gt;, the ReuseSprite overloads of
        /// CreateSprites bind here. TAnimator only has to derive from SpriteAnimator and expose a
        /// two-parameter constructor.
        /// </summary>
        public static Pool<ReuseSprite> Populate<TAnimator>(Level level, int capacity, SpriteCreateInfo[] spriteInfos) where TAnimator : SpriteAnimator
            => new Pool<ReuseSprite>(pool => CreateSprites<TAnimator>(pool, level, capacity, spriteInfos));

        /// <summary>
        /// Forwards to the string[] overload, so only the info's textures, width and height reach
        /// ReuseSprite, not the info object itself.
        /// </summary>
        public static Pool<ReuseSprite> Populate<TAnimator>(Level level, int capacity, SpriteCreateInfo spriteinfo) where TAnimator : SpriteAnimator
            => Populate<TAnimator>(level, capacity, spriteinfo.texture.ToArray(), spriteinfo.width, spriteinfo.height);

        public static Pool<ReuseSprite> Populate<TAnimator>(Level level, int capacity, string textureName, int width, int height) where TAnimator : SpriteAnimator
            => new Pool<ReuseSprite>(pool => CreateSprites<TAnimator>(pool, level, capacity, textureName, width, height));

        public static Pool<ReuseSprite> Populate<TAnimator>(Level level, int capacity, string[] textureName, int width, int height) where TAnimator : SpriteAnimator
            => new Pool<ReuseSprite>(pool => CreateSprites<TAnimator>(pool, level, capacity, textureName, width, height));

        /// <summary>
        /// Wraps the single texture name in a one-element array and defers to the string[] builder.
        /// </summary>
        static IEnumerable<ReuseSprite> CreateSprites<TAnimator>(Pool<ReuseSprite> pool, Level level, int capacity, string textureName, int width, int height) where TAnimator : SpriteAnimator
        {
            return CreateSprites<TAnimator>(pool, level, capacity, new[] { textureName }, width, height);
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the pool enumerates it, including the
        /// constructor lookup. A capacity of zero or less yields no items.
        /// </summary>
        static IEnumerable<TItem> CreateSprites<TItem>(Pool<TItem> pool, Level level, int capacity, SpriteCreateInfo[] spriteInfos)
                where TItem : SpriteAnimator, IRecycler
        {
            var type = typeof(TItem);
            // GetConstructors returns only public constructors, and First throws
            // InvalidOperationException when none has three parameters. If several have three,
            // reflection does not fix which one comes first.
            var constructor = type.GetConstructors().First(cons => cons.GetParameters().Length == 3);
            for (int j = 0; j < capacity; ++j)
            {
                // The info is drawn per item rather than per pool, so a capacity of 4 makes four
                // separate GetRandomItem calls.
                var spriteInfo = spriteInfos.GetRandomItem();
                var sprite = TextureSprite.CreateSprite(spriteInfo, level, 0, 0);
                // Arguments are matched only by position. If the chosen constructor does not
                // accept (Level, sprite, pool) in that order, Invoke throws at run time rather
                // than the compiler rejecting it.
                var animator = (TItem)constructor.Invoke(new object[] { level, sprite, pool });
                // The animator already refers to the sprite through its constructor, and this call
                // links them the other way. The sprite must therefore exist before the animator,
                // and this attach must follow construction.
                sprite.AddAnimator(animator);
                yield return animator;
            }
        }

        /// <summary>
        /// Unlike the builder above, it gives every item the same texture list, width and height
        /// instead of a per-item info.
        /// </summary>
        static IEnumerable<TItem> CreateSprites<TItem>(Pool<TItem> pool, Level level, int capacity, string[] textureName, int width, int height)
                where TItem : SpriteAnimator, IRecycler
        {
            var type = typeof(TItem);
            var constructors = type.GetConstructors();
            var constructor = constructors.First(cons => cons.GetParameters().Length == 3);
            for (int j = 0; j < capacity; ++j)
            {
                var sprite = TextureSprite.CreateSprite(level, textureName, width, height, 0, 0);
                var animator = (TItem)constructor.Invoke(new object[] { level, sprite, pool });
                sprite.AddAnimator(animator);
                yield return animator;
            }
        }

        /// <summary>
        /// Yields the ReuseSprite rather than the animator. The sprite takes the pool, and the
        /// animator is constructed without it.
        /// </summary>
        static IEnumerable<ReuseSprite> CreateSprites<TAnimator>(Pool<ReuseSprite> pool, Level level, int capacity, SpriteCreateInfo[] spriteInfos)
                where TAnimator : SpriteAnimator
        {
            var type = typeof(TAnimator);
            var constructor = type.GetConstructors().First(cons => cons.GetParameters().Length == 2);
            for (int j = 0; j < capacity; ++j)
            {
                var spriteInfo = spriteInfos.GetRandomItem();
                // Here the pool goes to the sprite, whereas in the animator builders it goes to
                // the animator's constructor.
                var sprite = new ReuseSprite(level, pool, spriteInfo);
                var animator = (TAnimator)constructor.Invoke(new object[] { level, sprite });
                sprite.AddAnimator(animator);
                yield return sprite;
            }
        }

        static IEnumerable<ReuseSprite> CreateSprites<TAnimator>(Pool<ReuseSprite> pool, Level level, int capacity, string[] textureName, int width, int height)
                where TAnimator : SpriteAnimator
        {
            var type = typeof(TAnimator);
            var constructor = type.GetConstructors().First(cons => cons.GetParameters().Length == 2);
            for (int j = 0; j < capacity; ++j)
            {
                var sprite = new ReuseSprite(level, pool, textureName, width, height);
                var animator = (TAnimator)constructor.Invoke(new object[] { level, sprite });
                sprite.AddAnimator(animator);
                yield return sprite;
            }
        }

        /// <summary>
        /// Builds a single item per call for shared pools, and the reflection lookup repeats on
        /// every call rather than once per pool.
        /// </summary>
        static ReuseSprite SpriteCreateFunction<TAnimator>(Pool<ReuseSprite> pool, Level level, string[] textureName, int width, int height)
                where TAnimator : SpriteAnimator
        {
            var type = typeof(TAnimator);
            var constructor = type.GetConstructors().First(cons => cons.GetParameters().Length == 2);
            var sprite = new ReuseSprite(level, pool, textureName, width, height);
            var animator = (TAnimator)constructor.Invoke(new object[] { level, sprite });
            sprite.AddAnimator(animator);

            return sprite;
        }

        /// <summary>
        /// Like the string[] factory, but it picks one SpriteCreateInfo per call through
        /// GetRandomItem and passes that info straight to ReuseSprite.
        /// </summary>
        static ReuseSprite SpriteCreateFunction<TAnimator>(Pool<ReuseSprite> pool, Level level, SpriteCreateInfo[] infos)
                where TAnimator : SpriteAnimator
        {
            var type = typeof(TAnimator);
            var constructor = type.GetConstructors().First(cons => cons.GetParameters().Length == 2);
            var info = infos.GetRandomItem();
            var sprite = new ReuseSprite(level, pool, info);
            var animator = (TAnimator)constructor.Invoke(new object[] { level, sprite });
            sprite.AddAnimator(animator);

            return sprite;
        }

        /// <summary>
        /// Per-call factory for shared animator pools that returns the animator, which holds the
        /// pool through its three-argument constructor. The sprite comes from
        /// TextureSprite.CreateSprite and is never given the pool.
        /// </summary>
        static TItem AnimCreateFunction<TItem>(Pool<TItem> pool, Level level, SpriteCreateInfo[] infos)
                where TItem : SpriteAnimator, IRecycler
        {
            var type = typeof(TItem);
            var constructor = type.GetConstructors().First(cons => cons.GetParameters().Length == 3);
            var info = infos.GetRandomItem();
            var sprite = TextureSprite.CreateSprite(info, level, 0, 0);
            var animator = (TItem)constructor.Invoke(new object[] { level, sprite, pool });
            sprite.AddAnimator(animator);

            return animator;
        }

        /// <summary>
        /// Fixed-texture version of the factory above, so every call makes a sprite from the same
        /// texture list and size.
        /// </summary>
        static TItem AnimCreateFunction<TItem>(Pool<TItem> pool, Level level, string[] texture, int width, int height)
                where TItem : SpriteAnimator, IRecycler
        {
            var type = typeof(TItem);
            var constructors = type.GetConstructors();
            var constructor = constructors.First(cons => cons.GetParameters().Length == 3);
            var sprite = TextureSprite.CreateSprite(level, texture, width, height, 0, 0);
            var animator = (TItem)constructor.Invoke(new object[] { level, sprite, pool });
            sprite.AddAnimator(animator);

            return animator;
        }
    }
}
