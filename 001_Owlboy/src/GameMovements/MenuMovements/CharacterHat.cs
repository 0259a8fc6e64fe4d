namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// Values of the "CurrentHat" flag. HatMovement.SetHat writes 0 (no hat) to 6 for the hats;
	/// the outfit worn when the memory menu returns to the floating tower takes the next value,
	/// which no hat case knows, so no hat sprite is drawn over it.
	/// </summary>
	public enum CharacterHat
	{
		None = 0,
		FloatingTowerOutfit = 7
	}
}
