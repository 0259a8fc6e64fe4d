/*
 * Defines the platform service contract for achievements, stats, cloud saves and leaderboards.
 * Initialize builds the Steam implementation and runs its Init, then returns null when the result
 * is Failed, so callers must check for null before using it.
 */
using System;
using Steamworks;

namespace Owlboy.ScreenManagement
{
	public abstract class CloudService
	{
		public abstract CloudServiceInitResult Init();

		public abstract bool DebugMode();

		public abstract void ClearAchievements();

		public abstract void SetStat(Achievements ach, Stat stat, int value, bool report = true);

		public abstract void UnlockAchievement(Achievements achievement);

		public abstract void DoCloudSave(string fileName, string saveData);

		public abstract void Update();

		public abstract string GetCloudSave(string fileName, string saveData);

		public abstract void Shutdown();


		//Leaderboard
		public abstract void FindLeaderboard();
		public abstract void UploadScore(int score, Action onSuccess = null);
		public abstract void DownloadScores(LeaderboardType leaderboardType, int min, int max, Action onSuccess = null);

		//Ranking
		public abstract LeaderboardEntry[] GetEntries();

		public abstract bool IsScoresDownloaded();

		public abstract bool IsLeaderboardFound();

		

		/// <summary>
		/// Success, StoreEnvironment and any other result all return the service; only Failed is
		/// logged and mapped to null.
		/// </summary>
		public static CloudService Initialize()
		{
			CloudService service;
			var result = CloudService.Create(out service);
			switch (result)
			{
				case CloudServiceInitResult.Failed:
					GameInfo.AddLog("Couldn't connect to cloud service.");
					service = null;
					break;
				case CloudServiceInitResult.Success:
					break;
				case CloudServiceInitResult.StoreEnvironment:
					break;
				default:
					break;
			}
			return service;
		}

		public static bool IsBuildingForSteam()
		{
			// Always reports a Steam build.
			return true;
		}

		private static CloudServiceInitResult Create(out CloudService service)
		{
			service = null;
			service = new SteamCloud();
			if (service == null) return CloudServiceInitResult.Failed;
			// An exception thrown by Init is logged with its details and turned into Failed rather
			// than passed to the caller.
			try
			{
				return service.Init();
			}
			catch (Exception error)
			{
				GameInfo.AddLog("Initializing cloud service failed: \n" + error);
				return CloudServiceInitResult.Failed;
			}
		}
	}
}
