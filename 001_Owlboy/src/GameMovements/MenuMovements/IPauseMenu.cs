namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// The pause menu that owns a PauseSubMenu.
	/// </summary>
	public interface IPauseMenu
	{
	}
}
