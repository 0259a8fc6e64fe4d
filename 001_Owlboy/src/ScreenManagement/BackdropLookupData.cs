/*
 * Identifies a backdrop texture, optionally with a colour swap. With a swap index of zero or more,
 * TextureName gets that index as a suffix, e.g. "sky" with 2 becomes "sky,2", while
 * OriginalTextureName keeps "sky".
 */
using System.Collections.Generic;

namespace Owlboy.ScreenManagement
{
    public struct BackdropLookupData
    {
        public readonly string TextureName;
        public string OriginalTextureName;
        public int swapIndex;

        public BackdropLookupData(List<ColorSwap> colorSwaps, string texture, int colorSwapIndex)
        {
            this.TextureName = texture;
            this.OriginalTextureName = texture;
            // A negative index means no swap, and swapIndex is stored as -1.
            if (colorSwapIndex >= 0)
            {
                var colorSwap = colorSwaps[colorSwapIndex];
                this.swapIndex = colorSwapIndex;
                this.TextureName = texture + "," + colorSwapIndex.ToString();
            }
            else
            {
                this.swapIndex = -1;
            }
            
        }
    }
}
