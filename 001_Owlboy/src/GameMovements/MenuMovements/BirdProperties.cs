/*
 * Mutable struct of a texture name and seven short tuning numbers, each limited to -32768 to
 * 32767.
 */
namespace Owlboy.GameMovements.MenuMovements
{
  public struct BirdProperties
  {
    public string texture;
    public short flightPropensity;
    public short shyness;
    public short awareness;
    public short groundEnergy;
    public short speed;
    public short weight;
    public short skipLength;
  }
}
