/*
 * None is explicitly -1, so default(Gunner) is Mechanic, value 0.
 */
namespace Owlboy.GameMovements
{
  public enum Gunner
  {
    None = -1,
    Mechanic = 0,
    Alphonse = 1,
    Twig = 2,
  }
}
