/*
 * Keeps shared object pools keyed by name: pools of ReuseSprite in one dictionary, and pools of
 * other IRecycler types, stored as object, in another. Asking for a name that is not yet stored
 * creates its pool with the given capacity and factory. Asking for an existing name returns the
 * same pool and only raises its capacity, never lowering it. The two dictionaries are separate, so
 * one name can refer to a different pool in each.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;

namespace Owlboy
{
	public class SharedPoolManager
	{
		public SharedPoolManager()
		{
			this.namedPools = new Dictionary<string, Pool<ReuseSprite>>();
			this.recyclerPools = new Dictionary<string, object>();
		}

		public Pool<ReuseSprite> GetNamedPool(string name)
		{
			// Throws KeyNotFoundException if no pool with this name was created.
			return this.namedPools[name];
		}

		/// <summary>
		/// For an existing pool, createFunction is ignored; a pool of capacity 10 grows when asked
		/// for 25 and stays at 10 when asked for 5.
		/// </summary>
		public Pool<ReuseSprite> GetOrCreateNamedPool(string name, int capacity, Func<Pool<ReuseSprite>, ReuseSprite> createFunction)
		{
			Option<Pool<ReuseSprite>> maybe = Option.GetMaybe<string, Pool<ReuseSprite>>(this.namedPools, name);
			if (!maybe.HasValue)
			{
				Pool<ReuseSprite> pool = new Pool<ReuseSprite>(capacity, createFunction);
				this.namedPools[name] = pool;
				return pool;
			}
			Pool<ReuseSprite> value = maybe.Value;
			this.GrowPoolTo<ReuseSprite>(value, capacity);
			return maybe.Value;
		}

		public Pool<T> GetOrCreateNamedAnimPool<T>(string name, int capacity, Func<Pool<T>, T> createFunction) where T : class, IRecycler
		{
			Option<object> maybe = Option.GetMaybe<string, object>(this.recyclerPools, name);
			if (!maybe.HasValue)
			{
				Pool<T> pool = new Pool<T>(capacity, createFunction);
				this.recyclerPools[name] = pool;
				return pool;
			}
			// The stored pool is cast back to Pool<T>, so reusing a name with a different T throws
			// InvalidCastException.
			Pool<T> existingPool = (Pool<T>)maybe.Value;
			this.GrowPoolTo<T>(existingPool, capacity);
			return existingPool;
		}

		/// <summary>
		/// Behaves the same as GetOrCreateNamedPool and shares its dictionary.
		/// </summary>
		public Pool<ReuseSprite> Get(string name, int capacity, Func<Pool<ReuseSprite>, ReuseSprite> createFunction)
		{
			Option<Pool<ReuseSprite>> maybe = Option.GetMaybe<string, Pool<ReuseSprite>>(this.namedPools, name);
			if (!maybe.HasValue)
			{
				Pool<ReuseSprite> pool = new Pool<ReuseSprite>(capacity, createFunction);
				this.namedPools[name] = pool;
				return pool;
			}
			Pool<ReuseSprite> existingPool = maybe.Value;
			this.GrowPoolTo<ReuseSprite>(existingPool, capacity);
			return maybe.Value;
		}

		/// <summary>
		/// Behaves the same as GetOrCreateNamedAnimPool and shares its dictionary.
		/// </summary>
		public Pool<T> Get<T>(string name, int capacity, Func<Pool<T>, T> createFunction) where T : class, IRecycler
		{
			Option<object> maybe = Option.GetMaybe<string, object>(this.recyclerPools, name);
			if (!maybe.HasValue)
			{
				Pool<T> pool = new Pool<T>(capacity, createFunction);
				this.recyclerPools[name] = pool;
				return pool;
			}
			Pool<T> existingPool = (Pool<T>)maybe.Value;
			this.GrowPoolTo<T>(existingPool, capacity);
			return existingPool;
		}

		private void GrowPoolTo<T>(Pool<T> pool, int capacity) where T : class, IRecycler
		{
			if (capacity > pool.Capacity)
			{
				pool.IncreaseCapacity(capacity);
			}
		}

		private readonly Dictionary<string, Pool<ReuseSprite>> namedPools;

		/// <summary>
		/// Values are Pool&lt;T&gt; for various T, so they are typed as object and cast on lookup.
		/// </summary>
		private readonly Dictionary<string, object> recyclerPools;
	}
}
