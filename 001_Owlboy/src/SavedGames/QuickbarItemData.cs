/*
 * Plain data holder: name, info text, sheet source rectangle and item index.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.SavedGames
{
	public class QuickbarItemData
	{
		public string name;

		public string info;

		public Rectangle sourceRect;

		public int itemIndex;
	}
}
