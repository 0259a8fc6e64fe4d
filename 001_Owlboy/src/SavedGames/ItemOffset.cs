/*
 * Pairs an integer x and y offset, and the debugger display shows both values.
 */
using System.Diagnostics;

namespace Owlboy.SavedGames
{
	[DebuggerDisplay("ItemOffset: {xOffset}, {yOffset}")]
	public class ItemOffset
	{
		public int xOffset;

		public int yOffset;

		public ItemOffset(int xOffset, int yOffset)
		{
			this.xOffset = xOffset;
			this.yOffset = yOffset;
		}
	}
}
