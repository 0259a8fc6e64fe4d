/*
 * Contract exposing a read-write AdjustAngleOnGrab flag, which ICarryItem builds on.
 */
namespace Owlboy.GameMovements.ItemMovements
{
  public interface ICanGrab
  {
    bool AdjustAngleOnGrab { get; set; }
  }
}
