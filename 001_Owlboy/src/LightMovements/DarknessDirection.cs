namespace Owlboy.LightMovements
{
	/// <summary>
	/// The side of a darkness area toward which it darkens; None darkens it evenly.
	/// </summary>
	public enum DarknessDirection
	{
		None,
		Left,
		Right,
		Up,
		Down,
	}
}
