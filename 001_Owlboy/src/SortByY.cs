/*
 * Orders sprites for drawing by the bottom edge of their collision rectangle, so lower sprites
 * sort later. Entries that are not a Sprite sort first, SendToFront sprites sort after all others,
 * and zOrder breaks ties.
 */
using System;
using System.Collections.Generic;

namespace Owlboy
{
    public class SortByY : IComparer<SpriteBase>
    {
        Sprite s1a = null;
        Sprite s2a = null;
        public int Compare(SpriteBase s1, SpriteBase s2)
        {
            s1a = s1 as Sprite;
            s2a = s2 as Sprite;

            if (s1a == null)
            {
                return s2a == null ? 0 : -1;
            }

            if (s2a == null)
            {
                return 1;
            }

            if (s1a.SendToFront && !s2a.SendToFront)
            {
                return 1;
            }

            if (s2a.SendToFront && !s1a.SendToFront)
            {
                return -1;
            }

            // For example, Y 100 with Height 20 gives 120, which sorts after a sprite whose bottom
            // is 110.
            int y1 = s1a.collisionRect.Y + s1a.collisionRect.Height;
            int y2 = s2a.collisionRect.Y + s2a.collisionRect.Height;

            if (y1 == y2)
            {
                return s1a.zOrder.CompareTo(s2a.zOrder);
            }

            return y1.CompareTo(y2);
        }
    }
}
