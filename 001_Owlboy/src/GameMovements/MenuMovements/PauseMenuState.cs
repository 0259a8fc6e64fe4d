namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// Which page the pause screen opens on, and the pages and exit of PauseMenuController.
	/// </summary>
	public enum PauseMenuState
	{
		FullMenu,
		QuitMenu,
		ItemMenu,
		CoinMenu,
		SkipCutscene,
		SkipLevel,
		Items,
		Gunners,
		Exiting
	}
}
