/*
 * Menu alignment choices; Auto sits between Center and Right, so Right is 3.
 */
namespace Owlboy.GameMovements.MenuMovements
{
  public enum Align
  {
    Left,
    Center,
    Auto,
    Right,
  }
}
