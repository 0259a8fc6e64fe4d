/*
 * Holds one edge position of a sprite for the sweep-and-prune lists, plus a comparer that sorts
 * such edges by ascending position.
 */
using System.Collections.Generic;

namespace Owlboy.GameMovements.ParticleMovements {
    public  class Extent {
        public Sprite Source;
        public int Position;

        public Extent() {}

        public Extent(Sprite source) {
            Source = source;
        }
    }

    public class SortableExtentComparer : Comparer<Extent> {
        public override int Compare(Extent x, Extent y) {
            return x.Position.CompareTo(y.Position);
        }
    }
}
