using System.Collections;
using System.Collections.Generic;

namespace GamedevUtility
{
	/// <summary>
	/// A fixed number of slots, each holding a value or nothing. Enumerating it gives the values
	/// of the filled slots in order and skips the empty ones.
	/// </summary>
	public class OptArray<T> : IEnumerable<T>
	{
		private readonly Option<T>[] slots;

		public OptArray(int length)
		{
			slots = new Option<T>[length];
		}

		public int Length
		{
			get { return slots.Length; }
		}

		public Option<T> this[int index]
		{
			get { return slots[index]; }
			set { slots[index] = value; }
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (Option<T> slot in slots)
				if (slot.HasValue)
					yield return slot.Value;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
