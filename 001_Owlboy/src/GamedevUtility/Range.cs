using System.Collections.Generic;

namespace GamedevUtility
{
    public struct Range
    {
        // --------------------------------------------------
        // Public members
        // --------------------------------------------------
        public int min;
        public int max;


        public Range(int min, int max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// Both bounds are excluded: Range(0, 3) contains only 1 and 2.
        /// </summary>
        public bool Contains(int num)
        {
            return (min < num && num < max);
        }
        /// <summary>
        /// The cast truncates toward zero, so 2.9 is tested as 2.
        /// </summary>
        public bool Contains(float num)
        {
            return Contains((int)num);
        }

        public Range WithOffset(int offset)
        {
            return new Range(min + offset, max + offset);
        }

        /// <summary>
        /// Unlike Contains, both bounds are yielded: Range(0, 3) gives 0 to 3, and nothing comes
        /// out if min exceeds max.
        /// </summary>
        public IEnumerable<int> GetInts()
        {
            for (int v = min; v <= max; v++) yield return v;
        }
    }
}
