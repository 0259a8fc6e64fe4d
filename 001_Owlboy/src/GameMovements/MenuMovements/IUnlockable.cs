namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// A pause screen icon that PauseScreenController unlocks by id.
	/// </summary>
	public interface IUnlockable
	{
		void Unlock();
	}
}
