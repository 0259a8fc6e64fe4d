namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// A checkbox of the option screen; optionName names the bool in Options that it stands for.
	/// </summary>
	public interface IOptionCheckbox
	{
		bool isChecked { get; set; }

		string optionName { get; }
	}
}
