/*
 * Reports asset preloading status using GameInfo's shared static flags. PreloadAssets only raises
 * the started flag when it is not already set, and the completion flag is read straight from
 * GameInfo.
 */
using System.Threading;

using GamedevUtility;

using Owlboy.SavedGames;

namespace Owlboy.GameMovements.MenuMovements
{
	public class Preloader
	{
		private Option<LevelData> preloadedLevel;

		private Thread assetPreloadThread;
		private Thread levelPreloadThread;

		public Option<LevelData> PreloadedLevelData { get { return preloadedLevel; } }
		public bool AssetPreloadStarted { get { return GameInfo.PreloadingStarted; } }
		public bool AssetPreloadComplete { get { return GameInfo.PreloadingDone; } }

		public void PreloadAssets()
		{
			if (!GameInfo.PreloadingStarted)
			{
				GameInfo.PreloadingStarted = true;
			}
		}

		public void PreloadLevelData(string mapToLoad)
		{
		}

		public void PreloadLevelData(SaveGameStructure mapToLoad)
		{
		}
	}
}
