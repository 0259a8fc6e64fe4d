/*
 * String keys for input actions, each optionally tagged with MouseAndKeyboard and Controller
 * attributes, which can only be read back through reflection on these fields. Ten actions carry
 * both tags, five only Controller, and the last two neither, so a new action needs its tags chosen
 * too.
 */
namespace Owlboy.GameMovements
{
  public static class Inputs
  {
    /// <summary>
    /// Name and value differ here: MainAttack's string is "Shoot".
    /// </summary>
    [MouseAndKeyboard]
    [Controller]
    public const string MainAttack = "Shoot";
    [MouseAndKeyboard]
    [Controller]
    public const string SecondAttack = "SecondAttack";
    [MouseAndKeyboard]
    [Controller]
    public const string Teleport = "Teleport";
    [MouseAndKeyboard]
    [Controller]
    public const string NextGunner = "NextGunner";
    [MouseAndKeyboard]
    [Controller]
    public const string PreviousGunner = "PreviousGunner";
    [MouseAndKeyboard]
    [Controller]
    public const string Right = "Right";
    [MouseAndKeyboard]
    [Controller]
    public const string Up = "Up";
    [MouseAndKeyboard]
    [Controller]
    public const string Left = "Left";
    [MouseAndKeyboard]
    [Controller]
    public const string Down = "Down";
    [MouseAndKeyboard]
    [Controller]
    public const string Dodge = "Dodge";
    [Controller]
    public const string Spin = "Spin";
    [Controller]
    public const string Jump = "Jump";
    /// <summary>
    /// Value "Pickup" uses a lowercase u, unlike the PickUp name.
    /// </summary>
    [Controller]
    public const string PickUp = "Pickup";
    [Controller]
    public const string Throw = "Throw";
    [Controller]
    public const string Talk = "Talk";
    public const string SkipDialogue = "SkipDialogue";
    public const string ScanEnemies = "ScanEnemies";
  }
}
