/*
 * Orders sprites by zOrder, except that a SendToFront sprite sorts after any sprite that lacks the
 * flag.
 */
using System;
using System.Collections.Generic;

namespace Owlboy
{
    public class SortByZ : System.Collections.Generic.Comparer<Sprite>
    {
        public override int Compare(Sprite s1, Sprite s2)
        {
            if (s1.SendToFront && !s2.SendToFront)
            {
                return 1;
            }

            if (s2.SendToFront && !s1.SendToFront)
            {
                return -1;
            }

            return s1.zOrder.CompareTo(s2.zOrder);
        }
    }
}
