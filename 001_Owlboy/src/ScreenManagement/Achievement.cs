/*
 * Defines each achievement's display data, its unlock state and, for some, a progress range tied
 * to a stat, along with a static table of every achievement. The progress constructor first runs
 * the basic one through this(...) and then sets the stat, the range and hasProgress, so only
 * entries built that way carry progress.
 */
using GamedevUtility;
using Steamworks;

namespace Owlboy.ScreenManagement
{
	public class Achievement
	{
		public Achievements achievement;
		public Stat stat;

		public string name;
		public string description;
		public bool hidden;
		public bool unlocked;

		/// <summary>
		/// The range and current value only mean something when hasProgress is true; entries built
		/// with the three-argument constructor leave all three at 0.
		/// </summary>
		public int minValue;
		public int maxValue;
		public int currentValue;
		public bool hasProgress;

		public Achievement(Achievements achievement, string name, string description)
		{
			this.achievement = achievement;
			this.name = name;
			this.description = description;
		}

		public Achievement(Achievements achievement, string name, string description, Stat stat, int minValue, int maxValue) : this(achievement, name, description)
		{
			this.stat = stat;
			this.minValue = minValue;
			this.maxValue = maxValue;
			this.hasProgress = true;
		}
		
		/// <summary>
		/// The Grand Master entries use the plain constructor, so they carry no stat and no
		/// progress range, unlike TrinketMaster (0 to 9), TreasureSeeker (0 to 8) and
		/// AncientMemories (0 to 3).
		/// </summary>
		public static Achievement[] achievements = 
		{
			new Achievement(Achievements.AchievedHotSpringMastery, "Hot Spring Mastery", "Learned how to cope with the heat in Toby's hot spring."),
			new Achievement(Achievements.TriedToReportToAsio, "Good boy", "Tried to report to Asio at the first sign of trouble."),
			new Achievement(Achievements.ListenedToShell, "Reminiscing", "Listened to the shell at the old ruins."),
			new Achievement(Achievements.PlayedBombomanTheme, "Music master", "Played Otus's song on Bomboman's drums."),
			new Achievement(Achievements.Sadist, "Oops...", "Beat Geddy over 1000 times!"),
			new Achievement(Achievements.ThrewGeddyIntoClouds, "Bad boy", "Threw Geddy into the clouds! How rude!"),
			new Achievement(Achievements.CompletedCannonChallenge, "Flight of the Boguin", "Cleared the Boguins' Cannon challenge."),
			new Achievement(Achievements.TrinketMaster, "Trinket Master", "Unlocking Buccanary trinkets.", Stat.TrinketMasterStat, 0, 9),
			new Achievement(Achievements.TrinketGrandMaster, "Trinket Grand Master", "Unlocking Buccanary trinkets."),
			new Achievement(Achievements.TreasureSeeker, "Treasure Seeker", "Collected Buccanary coins.", Stat.TreasureSeekerStat, 0, 8),
			new Achievement(Achievements.TreasureSeekerGrandMaster, "Treasure Seeker Grand Master", "Collected all Buccanary coins."),
			new Achievement(Achievements.AncientMemories, "Ancient Memories", "Collected the Golden Disks.", Stat.AncientMemoriesStat, 0, 3)
		};
	}
}
