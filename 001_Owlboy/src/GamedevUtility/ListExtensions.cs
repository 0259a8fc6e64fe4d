using System.Collections.Generic;

namespace GamedevUtility
{
	public static class ListExtensions
	{
		/// <summary>
		/// Picks an item uniformly; an empty list throws.
		/// </summary>
		public static T GetRandomItem<T>(this IList<T> list)
		{
			return list[list.Count.Randomize()];
		}

		public static T GetRandomItem<T>(this IList<T> list, out int index)
		{
			index = list.Count.Randomize();
			return list[index];
		}
	}
}
