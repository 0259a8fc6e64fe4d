// Stand-in for the TimSort extension methods the game sorts with (System.Linq.TimSortExtender, an
// outside library that no registry here serves): a stable sort in place, equal items keeping
// their order, done as a bottom-up merge sort.
using System.Collections.Generic;

namespace System.Linq
{
    public static class TimSortExtender
    {
        public static void TimSort<T>(this T[] array, Comparison<T> comparison)
        {
            Sort(array, comparison);
        }

        public static void TimSort<T>(this List<T> list)
        {
            Sort(list, Comparer<T>.Default.Compare);
        }

        public static void TimSort<T>(this List<T> list, Comparison<T> comparison)
        {
            Sort(list, comparison);
        }

        public static void TimSort<T>(this List<T> list, IComparer<T> comparer)
        {
            Sort(list, comparer.Compare);
        }

        // The flag asks for the buffered variant; both variants give the same, stable, order.
        public static void TimSort<T>(this IList<T> list, IComparer<T> comparer, bool buffered)
        {
            Sort(list, comparer.Compare);
        }

        public static void TimSort<T>(this IList<T> list, Comparison<T> comparison, bool buffered)
        {
            Sort(list, comparison);
        }

        private static void Sort<T>(IList<T> list, Comparison<T> comparison)
        {
            int count = list.Count;
            T[] items = list.ToArray();
            T[] buffer = new T[count];
            for (int width = 1; width < count; width *= 2)
            {
                for (int left = 0; left < count; left += 2 * width)
                {
                    int middle = Math.Min(left + width, count);
                    int right = Math.Min(left + 2 * width, count);
                    int i = left, j = middle, k = left;
                    while (i < middle && j < right)
                        buffer[k++] = comparison(items[j], items[i]) < 0 ? items[j++] : items[i++];
                    while (i < middle)
                        buffer[k++] = items[i++];
                    while (j < right)
                        buffer[k++] = items[j++];
                }
                T[] swap = items;
                items = buffer;
                buffer = swap;
            }
            for (int i = 0; i < count; i++)
                list[i] = items[i];
        }
    }
}
