namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// A pane of the option screen whose contents are shown inside another container
	/// (OptionScreenController.RegisterContainer).
	/// </summary>
	public interface IMenuContainer
	{
		TextureSprite self { get; }

		void ShowMenu(IMenuContainer toPlaceIn);

		void HideMenu();
	}
}
