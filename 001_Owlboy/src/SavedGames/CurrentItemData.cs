namespace Owlboy.SavedGames
{
	/// <summary>
	/// One held item stack in the save: the upper-case item name, how many are held and whether it
	/// can be used now. A value type: callers change a copy and write it back into the list.
	/// </summary>
	public struct CurrentItemData
	{
		public string itemName;

		public int quantity;

		public bool canUse;
	}
}
