/*
 * Times cannon runs, keeps the best time, and holds three five-row leaderboards (global, the
 * player's own range and friends) for the highscore signs to read. StartTimer and Finish bracket a
 * run counted in updates. Finish uploads the time in milliseconds and, on a new best, stores it in
 * a level flag. Downloads are chained: FindTopScores starts the global request, and each
 * OnDownload call stores its list, advances downloadState and schedules the next request. DrawTime
 * draws the running timer and the best time on the GUI layer.
 */
using System;
using GamedevUtility;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
	public class CannonScoresManager : SpriteAnimator
	{
		public CannonScoresManager(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			recordString = "99.99.99";
			recordTime = int.MaxValue;
			// The best run is kept in the "timeOfDay" flag, with 0 or below meaning none yet;
			// int.MaxValue makes any first finish a record.
			if (level.Flags["timeOfDay"] > 0)
			{
				int savedRecord = level.Flags["timeOfDay"];
				recordTime = savedRecord;
				recordString = FormatRecord(savedRecord);
				hasRecord = true;
			}
			// Each list starts as five "none" rows with score 0, so the signs show "---" until
			// real entries with a positive score arrive.
			globalEntries = new LeaderboardEntry[5];
			globalEntries[0] = new LeaderboardEntry { rank = 1, name = "none", score = 0 };
			globalEntries[1] = new LeaderboardEntry { rank = 2, name = "none", score = 0 };
			globalEntries[2] = new LeaderboardEntry { rank = 3, name = "none", score = 0 };
			globalEntries[3] = new LeaderboardEntry { rank = 4, name = "none", score = 0 };
			globalEntries[4] = new LeaderboardEntry { rank = 5, name = "none", score = 0 };
			ConvertGlobalTimeStrings();
			localEntries = new LeaderboardEntry[5];
			localEntries[0] = new LeaderboardEntry { rank = 1, name = "none", score = 0 };
			localEntries[1] = new LeaderboardEntry { rank = 2, name = "none", score = 0 };
			localEntries[2] = new LeaderboardEntry { rank = 3, name = "none", score = 0 };
			localEntries[3] = new LeaderboardEntry { rank = 4, name = "none", score = 0 };
			localEntries[4] = new LeaderboardEntry { rank = 5, name = "none", score = 0 };
			ConvertLocalTimeStrings();
			friendEntries = new LeaderboardEntry[5];
			friendEntries[0] = new LeaderboardEntry { rank = 1, name = "none", score = 0 };
			friendEntries[1] = new LeaderboardEntry { rank = 2, name = "none", score = 0 };
			friendEntries[2] = new LeaderboardEntry { rank = 3, name = "none", score = 0 };
			friendEntries[3] = new LeaderboardEntry { rank = 4, name = "none", score = 0 };
			friendEntries[4] = new LeaderboardEntry { rank = 5, name = "none", score = 0 };
			ConvertFriendTimeStrings();
			// Starts the leaderboard lookup; Update polls for it and fetches the scores once it is
			// found.
			if (GameInfo.CloudService != null)
			{
				GameInfo.CloudService.FindLeaderboard();
			}
			sprTimeText = TextureSprite.CreateSprite(level, "white", self.X, self.Y, 32, 32, level.guiLayer);
			// The timer text has no image and is drawn through DrawTime; UpdateOffscreen keeps it
			// running while the manager is off screen.
			sprTimeText.SpriteRenderer = new GenericRenderer(self, new Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer>(DrawTime));
			sprTimeText.UpdateOffscreen = true;
			sprStar = TextureSprite.CreateSprite(level, "Menus\\_Pause\\recordStar_15x14", 15, 14, 300, 10, level.guiLayer);
			if (!hasRecord)
			{
				sprStar.Visible = false;
			}
		}

		public void StartTimer()
		{
			ticks = 0;
			isTimerActive = true;
			// An alpha above 1 keeps the timer fully opaque for a while after a run ends. From 3
			// at 0.01 per update, it takes 200 updates to reach 1 and 100 more to reach 0, because
			// color alpha is clamped to 1.
			timerAlpha = 3f;
			if (hasRecord)
			{
				sprStar.Visible = true;
			}
		}

		public void Finish()
		{
			isTimerActive = false;
			// Ticks are updates at 60 per second: 3725 ticks is 62.083 s, which is sent as 62083
			// ms.
			double seconds = ticks / 60.0;
			double milliseconds = seconds * 1000.0;
			SetScore((int)milliseconds);
			// The record comparison uses ticks, the same unit the flag and recordTime hold.
			if (ticks < recordTime)
			{
				recordTime = ticks;
				recordString = FormatRecord(recordTime);
				level.Flags["timeOfDay"] = ticks;
				hasRecord = true;
				sprStar.Visible = true;
			}
		}

		public void StopTimer()
		{
			isTimerActive = false;
		}

		private static TimeSpan ToTimeSpan(int milliseconds)
		{
			return TimeSpan.FromMilliseconds(milliseconds);
		}

		private static string FormatRecord(int ticks)
		{
			// Turns update ticks into a time: 3725 ticks becomes 62.083 s, shown as "01.02.083"
			// (minutes, seconds, milliseconds).
			TimeSpan timeSpan = TimeSpan.FromSeconds(ticks / 60.0);
			return string.Format("{0:D2}.{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
		}

		public override void Update(Sprite parent)
		{
			if (isTimerActive)
			{
				ticks++;
				timeString = FormatRecord(ticks);
			}
			else
			{
				timerAlpha = Utility.StepTowards(timerAlpha, 0.01f, 0f);
			}
			// Runs only once: after the first successful lookup the flag blocks further automatic
			// fetches, and later refreshes come from UpdateScoreBoards.
			if (!leaderboardFound && GameInfo.CloudService != null && GameInfo.CloudService.IsLeaderboardFound())
			{
				leaderboardFound = true;
				FindTopScores();
			}
			base.Update(parent);
		}

		public void UpdateScoreBoards()
		{
			// Does nothing before the leaderboard has been found.
			if (leaderboardFound)
			{
				FindTopScores();
			}
		}

		/// <summary>
		/// Leaderboard scores are in milliseconds, so this goes through ToTimeSpan rather than
		/// FormatRecord, which takes ticks; 62083 gives "01.02.083".
		/// </summary>
		private void ConvertGlobalTimeStrings()
		{
			entryGlobalTimeStrings = new string[globalEntries.Length];
			for (int i = 0; i < globalEntries.Length; i++)
			{
				TimeSpan timeSpan = ToTimeSpan(globalEntries[i].score);
				entryGlobalTimeStrings[i] = string.Format("{0:D2}.{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
			}
		}

		private void ConvertLocalTimeStrings()
		{
			entryLocalTimeStrings = new string[localEntries.Length];
			for (int i = 0; i < localEntries.Length; i++)
			{
				TimeSpan timeSpan = ToTimeSpan(localEntries[i].score);
				entryLocalTimeStrings[i] = string.Format("{0:D2}.{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
			}
		}

		private void ConvertFriendTimeStrings()
		{
			entryFriendTimeStrings = new string[friendEntries.Length];
			for (int i = 0; i < friendEntries.Length; i++)
			{
				TimeSpan timeSpan = ToTimeSpan(friendEntries[i].score);
				entryFriendTimeStrings[i] = string.Format("{0:D2}.{1:D2}.{2:D3}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
			}
		}

		public void SetScore(int milliseconds)
		{
			// No upload happens without a cloud service or while it is in debug mode.
			if (GameInfo.CloudService != null && !GameInfo.CloudService.DebugMode())
			{
				GameInfo.CloudService.UploadScore(milliseconds, new Action(OnUpload));
			}
		}

		public void FindTopScores()
		{
			// Puts the chain back at its start. The local and friend requests don't set the state
			// themselves and rely on OnDownload having advanced it.
			downloadState = DownloadState.global;
			if (GameInfo.CloudService != null)
			{
				GameInfo.CloudService.DownloadScores(LeaderboardType.TopList, 1, 5, new Action(OnDownload));
			}
		}

		public void FindLocalScores()
		{
			if (GameInfo.CloudService != null)
			{
				// Requests range -2 to 2 of the user list.
				GameInfo.CloudService.DownloadScores(LeaderboardType.UserList, -2, 2, new Action(OnDownload));
			}
		}

		public void FindFriendScores()
		{
			if (GameInfo.CloudService != null)
			{
				GameInfo.CloudService.DownloadScores(LeaderboardType.FriendList, 1, 5, new Action(OnDownload));
			}
		}

		/// <summary>
		/// The index must be 0 to 4, the size of each list.
		/// </summary>
		public LeaderboardEntry GetTopScore(int index)
		{
			return globalEntries[index];
		}

		public LeaderboardEntry GetLocalScore(int index)
		{
			return localEntries[index];
		}

		public LeaderboardEntry GetFriendScore(int index)
		{
			return friendEntries[index];
		}

		public string GetTopScoreString(int index)
		{
			return entryGlobalTimeStrings[index];
		}

		public string GetLocalScoreString(int index)
		{
			return entryLocalTimeStrings[index];
		}

		public string GetFriendScoreString(int index)
		{
			return entryFriendTimeStrings[index];
		}

		public void OnUpload()
		{
			// After an upload, the whole download chain runs again after a delay of 180.
			Delay(180, new Action(UpdateScoreBoards));
		}

		public void OnDownload()
		{
			if (GameInfo.CloudService == null)
			{
				return;
			}
			// Each result goes to the list named by downloadState. The state then advances global,
			// local, friends, none, and the next request is scheduled 30 later; a result that
			// arrives in state none is ignored.
			switch (downloadState)
			{
			case DownloadState.global:
			{
				downloadState = DownloadState.local;
				LeaderboardEntry[] entries = GameInfo.CloudService.GetEntries();
				for (int i = 0; i < entries.Length; i++)
				{
					// Only entries with a positive score replace a row, and entry i always goes to
					// row i, so empty results keep the earlier rows.
					if (entries[i].score > 0)
					{
						globalEntries[i] = entries[i];
					}
				}
				ConvertGlobalTimeStrings();
				Delay(30, new Action(FindLocalScores));
				return;
			}
			case DownloadState.local:
			{
				downloadState = DownloadState.friends;
				LeaderboardEntry[] entries = GameInfo.CloudService.GetEntries();
				for (int j = 0; j < entries.Length; j++)
				{
					if (entries[j].score > 0)
					{
						localEntries[j] = entries[j];
					}
				}
				ConvertLocalTimeStrings();
				Delay(30, new Action(FindFriendScores));
				return;
			}
			case DownloadState.friends:
			{
				downloadState = DownloadState.none;
				LeaderboardEntry[] entries = GameInfo.CloudService.GetEntries();
				for (int k = 0; k < entries.Length; k++)
				{
					if (entries[k].score > 0)
					{
						friendEntries[k] = entries[k];
					}
				}
				ConvertFriendTimeStrings();
				return;
			}
			default:
				return;
			}
		}

		private void DrawTime(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
		{
			IFont paddedFloatFont = BitmapFonts.PaddedFloatFont;
			// timeString stays null until the timer first runs, so nothing is drawn before then.
			if (Utility.IsNotNull(timeString))
			{
				paddedFloatFont.DrawOnMap(spriteBatch, timeString, new Microsoft.Xna.Framework.Vector2(580f, 10f), new Microsoft.Xna.Framework.Color(1f, 1f, 1f, timerAlpha), 1f, int.MaxValue, -1, true, true);
			}
			// The best time is drawn just under the running timer, with the star to its left.
			if (hasRecord)
			{
				sprStar.Visible = true;
				sprStar.SetPosition(562, 26);
				paddedFloatFont.DrawOnMap(spriteBatch, recordString, new Microsoft.Xna.Framework.Vector2(580f, 24f), Microsoft.Xna.Framework.Color.White, 1f, int.MaxValue, -1, true, true);
			}
		}

		private bool leaderboardFound;

		private LeaderboardEntry[] globalEntries;

		private LeaderboardEntry[] localEntries;

		private LeaderboardEntry[] friendEntries;

		private string[] entryGlobalTimeStrings;

		private string[] entryLocalTimeStrings;

		private string[] entryFriendTimeStrings;

		/// <summary>
		/// Updates counted since StartTimer; 60 make one second.
		/// </summary>
		private int ticks;

		private int currentTime;

		/// <summary>
		/// Best run in ticks; int.MaxValue while there is none.
		/// </summary>
		private int recordTime;

		private TextureSprite sprTimeText;

		private string timeString;

		private bool isTimerActive;

		private TextureSprite sprStar;

		private string recordString;

		private bool hasRecord;

		private float timerAlpha;

		private CannonScoresManager.DownloadState downloadState;

		/// <summary>
		/// The declaration order is not the chain's order; OnDownload only compares names.
		/// </summary>
		private enum DownloadState
		{
			none,
			local,
			global,
			friends
		}
	}
}
