/*
 * Axis selector with None as the zero default, then X and Y.
 */
namespace Owlboy.GameEvents
{
  public enum Dimension
  {
    None,
    X,
    Y,
  }
}
