/*
 * Returns a fixed set of values in rotation and can reshuffle their order every so many draws.
 * GetNext moves the front value to the back and returns it. After RandomizeEvery(n), every nth
 * GetNext triggers a Fisher–Yates shuffle and restarts the countdown. ConsumeIfPresent removes a
 * value for good instead of rotating it.
 */
using GamedevUtility;

using System;
using System.Collections.Generic;
using System.Linq;
namespace Owlboy.GameMovements
{
	public class Pattern<T>
	{
		private Queue<T> queue;
		private int randomizeInterval;
		private int origRandomizeInterval;

		public Pattern(params T[] numbers)
		{
			queue = new Queue<T>(numbers.Length);
			
			foreach(var i in numbers)
			{
				queue.Enqueue(i);
			}
		}

		public void RandomizeEvery(int i)
		{
			randomizeInterval = i;
			origRandomizeInterval = i;
		}

		/// <summary>
		/// For example, Pattern(1, 2, 3) yields 1, 2, 3, 1, ... With RandomizeEvery(3), the order
		/// is shuffled right after the third value is returned. On an empty queue, Dequeue throws
		/// InvalidOperationException.
		/// </summary>
		public T GetNext()
		{
			var value = queue.Dequeue();
			queue.Enqueue(value);

			// An interval of 0, the default, turns reshuffling off.
			if(randomizeInterval > 0)
			{
				randomizeInterval--;

				if(randomizeInterval <= 0)
				{
					Randomize();
				}
			}

			return value;
		}

		/// <summary>
		/// The value is not put back and does not count toward the shuffle countdown; an empty
		/// queue gives None instead of throwing.
		/// </summary>
		public Option<T> ConsumeIfPresent() => queue.Count > 0 ? (Option<T>)queue.Dequeue() : Option<T>.None;

		/// <summary>
		/// Walks n down from the last index, swapping each slot with a random index in 0..n, which
		/// gives a uniform shuffle. Calling this directly also restarts the countdown.
		/// </summary>
		public void Randomize()
		{
			var shuffle = queue.ToList();
			var rnd = new Random();

			var n = shuffle.Count;
			
			while(n > 1)
			{
				n--;
				int k = rnd.Next(n + 1);
				T value = shuffle[k];
				shuffle[k] = shuffle[n];
				shuffle[n] = value;
			}

			queue = new Queue<T>();

			foreach(var val in shuffle)
			{
				queue.Enqueue(val);
			}
			randomizeInterval = origRandomizeInterval;
		}
	}
}
