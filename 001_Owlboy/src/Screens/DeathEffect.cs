namespace Owlboy.Screens
{
	/// <summary>
	/// How the hero died, which picks the sequence the DeathScreen plays.
	/// </summary>
	public enum DeathEffect
	{
		Normal,
		EatenByGnome,
		Abyss,
	}
}
