/*
 * Connects the game's cloud service interface to Steam through Steamworks.NET. Init starts the
 * Steam API, installs a warning hook, registers result handlers and requests the user's stats.
 * Leaderboard work is asynchronous: FindLeaderboard, UploadScore and DownloadScores only start
 * Steam calls, and their handlers run later inside Update via SteamAPI.RunCallbacks, setting flags
 * that the caller polls. Achievement state lives in Achievement.achievements; changes set
 * storeStats, and Update pushes progress stats until StoreStats succeeds. The methods that start
 * Steam calls or change achievements return early until Init has succeeded.
 */
using System;
using System.Text;
using Steamworks;

namespace Owlboy.ScreenManagement
{
    public class SteamCloud : CloudService
    {
        private const int SteamAppID = 115800;
        private const string CannonGameLeaderboardId = "CannonGame1";

        private readonly CGameID gameID;
        private readonly AppId_t appId;

        /// <summary>
        /// disabled becomes true in Update once debugging is enabled, and DebugMode reports it.
        /// Nothing here resets it.
        /// </summary>
        private bool initialized = false, requestedCallbacks = false;
        private bool disabled = false;
        private int callbacksQueued = 0;
        private Callback<UserStatsReceived_t> receivedStats;
        private CallResult<LeaderboardFindResult_t> leaderboardFindResult;
        private CallResult<LeaderboardScoreUploaded_t> uploadScoreResult;
        private CallResult<LeaderboardScoresDownloaded_t> downloadScoreResult;

        private SteamLeaderboard_t leaderboard;
        private Action OnUploadSuccess;
        private Action OnDownloadSuccess;
        /// <summary>
        /// Holds at most the first 10 downloaded entries; unfilled slots stay default.
        /// </summary>
        private LeaderboardEntry_t[] leaderboardEntries = new LeaderboardEntry_t[10];

        private bool isScoresDownloaded;
        private bool isLeaderboardFound;
        private bool storeStats;
        private int numLeaderboardEntries;
        /// <summary>
        /// Kept in a static field so the delegate handed to native Steam code stays reachable and
        /// is not garbage-collected while Steam can still call it.
        /// </summary>
        private static SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

        public SteamCloud()
        {
            gameID = new CGameID(SteamAppID);
            appId = new AppId_t(SteamAppID);
        }

        public override CloudServiceInitResult Init()
        {
            if (!SteamAPI.Init())
            {
                return CloudServiceInitResult.Failed;
            }

            initialized = true;

            //Set the hook to listen for stream specific warnings.
            m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);

            //Set up callbacks
            receivedStats = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnFindLeaderboard);
            uploadScoreResult = CallResult<LeaderboardScoreUploaded_t>.Create(OnUploadScore);
            downloadScoreResult = CallResult<LeaderboardScoresDownloaded_t>.Create(OnScoresDownloaded);

            // The result arrives later through OnUserStatsReceived, once Update runs the
            // callbacks.
            SteamUserStats.RequestCurrentStats();
            return CloudServiceInitResult.Success;
        }

        public override bool DebugMode()
        {
            return disabled;
        }

        public override bool IsScoresDownloaded()
        {
            return isScoresDownloaded;
        }

        public override bool IsLeaderboardFound()
        {
            return isLeaderboardFound;
        }

        /// <summary>
        /// The result comes back in OnFindLeaderboard. UploadScore and DownloadScores use the
        /// handle stored there, so they should wait until IsLeaderboardFound returns true.
        /// </summary>
        public override void FindLeaderboard()
        {
            if (!initialized) return;

            ELeaderboardSortMethod sortMethod = ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending;
            ELeaderboardDisplayType displayType = ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric;
            var steamCall 
                = SteamUserStats.FindOrCreateLeaderboard(CannonGameLeaderboardId, sortMethod, displayType);
            leaderboardFindResult.Set(steamCall, OnFindLeaderboard);
        }

        /// <summary>
        /// A failed or missing lookup leaves isLeaderboardFound false and the handle unchanged, and
        /// nothing here retries it.
        /// </summary>
        private void OnFindLeaderboard(LeaderboardFindResult_t result, bool ioFailure)
        {
            //see if we encountered an error during the call
            if (result.m_bLeaderboardFound == 0 || ioFailure)
            {
                return;
            };

            isLeaderboardFound = true;
            leaderboard = result.m_hSteamLeaderboard;
        }
        
        public override void UploadScore(int score, Action onSuccess = null)
        {
            if (!initialized)
            {
                return;
            }

            // KeepBest, together with the descending sort used when the board was created, means
            // Steam replaces the stored score only with a higher one.
            ELeaderboardUploadScoreMethod method = ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest;
            // A single field holds the callback. Starting a second upload before the first
            // finishes replaces it, and the latest callback then runs for either result.
            OnUploadSuccess = onSuccess;
            SteamAPICall_t steamCall = SteamUserStats.UploadLeaderboardScore(leaderboard, method, score, null, 0);
            uploadScoreResult.Set(steamCall, OnUploadScore);
        }

        private void OnUploadScore(LeaderboardScoreUploaded_t upload, bool ioFailure)
        {
            // see if we encountered an error during the call
            if (upload.m_bSuccess == 0 || ioFailure)
            {
                return;
            }
            if (OnUploadSuccess != null)
            {
                OnUploadSuccess();
            }
        }


        /// <summary>
        /// min and max are passed as the entry range. FriendList maps to the friends request,
        /// TopList to the global request, and any other type to the range around the user.
        /// </summary>
        public override void DownloadScores(LeaderboardType leaderboardType, int min, int max, Action onSuccess = null)
        {
            if (!initialized)
            {
                return;
            }

            ELeaderboardDataRequest request;
            switch (leaderboardType)
            {
                case LeaderboardType.FriendList:
                    request = ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends;
                    break;
                case LeaderboardType.TopList:
                    request = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal;
                    break;
                default:
                    request = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser;
                    break;
            }

            OnDownloadSuccess = onSuccess;           
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboard, request, min, max);
            downloadScoreResult.Set(handle, OnScoresDownloaded);
        }

        /// <summary>
        /// Only ioFailure is checked. The array is reallocated so that slots past the new count are
        /// empty rather than left over from an earlier download, and at most 10 entries are copied
        /// even when Steam returns more.
        /// </summary>
        private void OnScoresDownloaded(LeaderboardScoresDownloaded_t result, bool ioFailure)
        {
            // see if we encountered an error during the call
            if (!ioFailure)
            {
                isScoresDownloaded = true;
                numLeaderboardEntries = Math.Min(result.m_cEntryCount, 10);
                leaderboardEntries = new LeaderboardEntry_t[10];
                for(int i = 0; i < numLeaderboardEntries; i++)
                {
                    SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries
                        , i
                        , out leaderboardEntries[i]
                        , null
                        , 0);
                }
                if (OnDownloadSuccess != null)
                {
                    OnDownloadSuccess();
                }
            }
        }

        /// <summary>
        /// Always returns 10 entries. Slots without a valid Steam user, such as those past the
        /// downloaded count, get an empty name and the default score and rank. Valid users are
        /// named with their Steam persona name.
        /// </summary>
        public override LeaderboardEntry[] GetEntries()
        {
            LeaderboardEntry[] entries = new LeaderboardEntry[10];
            for (int i = 0; i < leaderboardEntries.Length; i++)
            {
                var entry = leaderboardEntries[i];
                LeaderboardEntry copiedEntry = new LeaderboardEntry();
                if (entry.m_steamIDUser.IsValid())
                {
                    copiedEntry.name = SteamFriends.GetFriendPersonaName(entry.m_steamIDUser);
                }
                else
                {
                    copiedEntry.name = "";
                }
                copiedEntry.score = entry.m_nScore;
                copiedEntry.rank = entry.m_nGlobalRank;
                entries[i] = copiedEntry;
            }
            return entries;
        }

        /// <summary>
        /// Ignores stats for other game IDs. For each achievement Steam knows, it copies the
        /// unlocked flag, display name and description, and, for achievements with progress, the
        /// current value of the linked stat.
        /// </summary>
        void OnUserStatsReceived(UserStatsReceived_t statsReceived)
        {
            if (statsReceived.m_nGameID == (ulong)gameID)
            {
                foreach (var entry in Achievement.achievements)
                {
                    bool result = SteamUserStats.GetAchievement(entry.achievement.ToString(), out entry.unlocked);
                    if (result)
                    {
                        string sName = entry.achievement.ToString();
                        entry.name = SteamUserStats.GetAchievementDisplayAttribute(sName, "name");
                        entry.description = SteamUserStats.GetAchievementDisplayAttribute(sName, "desc");

                        int progress;
                        if (entry.hasProgress 
                            && SteamUserStats.GetStat(entry.stat.ToString(), out progress))
                        {
                            entry.currentValue = progress;
                        }
                    }
                }
                callbacksQueued--;
            }
        }

        /// <summary>
        /// Has to be called regularly, because it is where every Steam result handler in this class
        /// runs.
        /// </summary>
        public override void Update()
        {
            if (!initialized) { return; }

            //disable if debuggin enbled
            if (GameInfo.Options.EnableDebugging)
            {
                disabled = true;
            }

            //Runs any queued callbacks that Steam has.
            SteamAPI.RunCallbacks();

            if (storeStats)
            {
                foreach (var entry in Achievement.achievements)
                {
                    string sName = entry.stat.ToString();
                    int value = entry.currentValue;

                    if (entry.hasProgress)
                    {
                        SteamUserStats.SetStat(sName, value);
                    }
                }

                // If StoreStats returns false, storeStats stays set, so the next Update pushes the
                // stats and tries again.
                storeStats = !SteamUserStats.StoreStats();
            }
        }
        
        /// <summary>
        /// Only raises progress: a value at or below the current one is ignored. The entry is found
        /// by the achievement's enum value, so Achievement.achievements must be ordered to match
        /// that enum. The new value reaches Steam on the next Update, under the entry's own stat
        /// name.
        /// </summary>
        public override void SetStat(Achievements achievementID, Stat stat, int value, bool report = true)
        {
            if (!initialized)
            {
                return;
            }

            string sName = achievementID.ToString();
            var select = Achievement.achievements[(int)achievementID];

            if (value > select.currentValue)
            {
                select.currentValue = value;
                storeStats = true;
                if (report)
                {
                    SteamUserStats.IndicateAchievementProgress(sName, (uint)value, (uint)select.maxValue);
                }
            }
        }
        /// <summary>
        /// ResetAllStats(true) also clears achievements on Steam. The local list is reset to
        /// minimum values only when Steam accepts the reset, and the next Update stores the result.
        /// </summary>
        public override void ClearAchievements()
        {
            if (!initialized)
            {
                return;
            }

            bool success = SteamUserStats.ResetAllStats(true);
            if(success)
            {
                foreach (var entry in Achievement.achievements)
                {
                    entry.currentValue = entry.minValue;
                    entry.unlocked = false;
                }
                storeStats = true;
            }
        }
        
        /// <summary>
        /// Marks the achievement both locally and on Steam at once; StoreStats commits the change
        /// in the next Update.
        /// </summary>
        public override void UnlockAchievement(Achievements achievementId)
        {
            if (!initialized)
            {
                return;
            }

            var select = Achievement.achievements[(int)achievementId];
            string sName = select.achievement.ToString();
            SteamUserStats.SetAchievement(sName);
            select.unlocked = true;
            storeStats = true;
        }

        public override void DoCloudSave(string fileName, string saveData)
        {
        }

        public override string GetCloudSave(string fileName, string saveData)
        {
            return null;
        }
        
        public override void Shutdown()
        {
            if (!initialized)
            {
                return;
            }

            SteamAPI.Shutdown();
        }

        /// <summary>
        /// Forwards Steam's warning text to the game log; the severity value is not used.
        /// </summary>
        private static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
        {
            GameInfo.AddLog(pchDebugText.ToString());
        }
    }
}
