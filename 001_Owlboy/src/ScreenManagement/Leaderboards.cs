namespace Owlboy.ScreenManagement
{
	public enum CloudServiceInitResult
	{
		Failed,
		Success,
		StoreEnvironment,
	}

	/// <summary>
	/// Which scores a download asks for: the best of all players, those around the user, or the
	/// user's friends.
	/// </summary>
	public enum LeaderboardType
	{
		TopList,
		UserList,
		FriendList,
	}

	/// <summary>
	/// One row of a leaderboard, copied out of the platform's entry.
	/// </summary>
	public struct LeaderboardEntry
	{
		public int rank;
		public string name;
		public int score;
	}
}
