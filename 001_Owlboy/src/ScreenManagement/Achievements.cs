namespace Owlboy.ScreenManagement
{
	/// <summary>
	/// The game's achievements. A value is the index of its entry in Achievement.achievements, and
	/// its name is the achievement's API name on the platform.
	/// </summary>
	public enum Achievements
	{
		AchievedHotSpringMastery,
		TriedToReportToAsio,
		ListenedToShell,
		PlayedBombomanTheme,
		Sadist,
		ThrewGeddyIntoClouds,
		CompletedCannonChallenge,
		TrinketMaster,
		TrinketGrandMaster,
		TreasureSeeker,
		TreasureSeekerGrandMaster,
		AncientMemories,
	}

	/// <summary>
	/// The stats that track progress achievements; the name is the stat's API name.
	/// </summary>
	public enum Stat
	{
		TrinketMasterStat,
		TreasureSeekerStat,
		AncientMemoriesStat,
	}
}
