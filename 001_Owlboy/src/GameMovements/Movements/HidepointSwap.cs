/*
 * Holds two lists of rectangles. Current returns the first list until Swap is called once. From
 * then on it returns the second list, or a shared empty list when the second was null.
 */
using System.Collections.Generic;
using Owlboy.GameMovements.EnemyMovements;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class HidepointSwap
    {
        public HidepointSwap(List<Rectangle> before, List<Rectangle> after)
        {
            empty = new List<Rectangle>(0);
            beforeRects = before;
            afterRects = after;
        }
        List<Rectangle> empty;
        List<Rectangle> beforeRects;
        List<Rectangle> afterRects;
        bool after = false;
        public List<Rectangle> Current => after ? (afterRects ?? empty) : beforeRects;
        public void Swap() => after = true;
    }
}
