namespace Owlboy.SavedGames
{
	/// <summary>
	/// Side quest progress kept with the save; the save file holds no section for it yet.
	/// </summary>
	public struct SideQuestProgress
	{
	}
}
