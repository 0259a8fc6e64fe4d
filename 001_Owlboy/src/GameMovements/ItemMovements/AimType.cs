/*
 * Two aim modes, with Normal as the zero default and Straight second.
 */
namespace Owlboy.GameMovements.ItemMovements
{
  public enum AimType
  {
    Normal,
    Straight,
  }
}
