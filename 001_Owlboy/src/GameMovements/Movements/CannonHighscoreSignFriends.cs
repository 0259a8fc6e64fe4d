/*
 * Friends-list variant of the highscore sign: it titles itself with the localized "Friends Best"
 * and fills its five rows from the manager's friend entries instead of the global list.
 */
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
	public class CannonHighscoreSignFriends : CannonHighscoreSignBase
	{
		public CannonHighscoreSignFriends(Level level, TextureSprite self) : base(level, self)
		{
			signTitle = new FreeTypeFont(CurrentLoadHandle, Localizer.Lang.GetString("Friends Best"), 14f);
			// The collision box starts at x 0 instead of the base class's -24, which shifts the
			// trigger area.
			self.SetCollisionDefinition(0, -20, 48, self.Height);
		}

		protected override void GetScoreStrings()
		{
			FreeScoreStrings();
			scores = new FreeTypeFont[5];
			scoreValues = new int[5];
			for (int i = 0; i < 5; i++)
			{
				LeaderboardEntry friendScore = manager.GetFriendScore(i);
				string friendScoreString = manager.GetFriendScoreString(i);
				string text = friendScore.rank.ToString() + ". " + Truncate(friendScore.name) + " - " + friendScoreString;
				scores[i] = new FreeTypeFont(CurrentLoadHandle, text, 14f);
				scoreValues[i] = friendScore.score;
			}
		}
	}
}
