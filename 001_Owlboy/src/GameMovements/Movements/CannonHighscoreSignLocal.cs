/*
 * Sign for the player's own part of the leaderboard, titled with the localized "Your Rank". Its
 * rows come from the manager's local entries, which are requested as range -2 to 2 of the user
 * list.
 */
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
	public class CannonHighscoreSignLocal : CannonHighscoreSignBase
	{
		public CannonHighscoreSignLocal(Level level, TextureSprite self) : base(level, self)
		{
			signTitle = new FreeTypeFont(CurrentLoadHandle, Localizer.Lang.GetString("Your Rank"), 14f);
		}

		/// <summary>
		/// Same row format as the base class; only the source list differs.
		/// </summary>
		protected override void GetScoreStrings()
		{
			FreeScoreStrings();
			scores = new FreeTypeFont[5];
			scoreValues = new int[5];
			for (int i = 0; i < 5; i++)
			{
				LeaderboardEntry localScore = manager.GetLocalScore(i);
				string localScoreString = manager.GetLocalScoreString(i);
				string text = localScore.rank.ToString() + ". " + Truncate(localScore.name) + " - " + localScoreString;
				scores[i] = new FreeTypeFont(CurrentLoadHandle, text, 14f);
				scoreValues[i] = localScore.score;
			}
		}
	}
}
