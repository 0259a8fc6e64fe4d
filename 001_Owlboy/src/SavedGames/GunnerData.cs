/*
 * Records a named gunner's map and integer position; the constructor starts it at (-1000, -1000)
 * with an empty map name.
 */
namespace Owlboy.SavedGames
{
	public struct GunnerData
	{
		public int x;

		public int y;

		public string gunnerName;

		public string mapName;

		public GunnerData(string gunnerName)
		{
			this.gunnerName = gunnerName;
			x = -1000;
			y = -1000;
			mapName = "";
		}
	}
}
