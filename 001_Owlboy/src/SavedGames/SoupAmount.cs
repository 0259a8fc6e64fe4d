namespace Owlboy.SavedGames
{
	/// <summary>
	/// How much of each soup the player holds, saved in the items section.
	/// </summary>
	public struct SoupAmount
	{
		public int redSoup;

		public int greenSoup;

		public int blueSoup;
	}
}
