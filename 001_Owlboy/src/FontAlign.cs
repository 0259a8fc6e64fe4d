/*
 * Horizontal text alignment choices, left, center and right, numbered 0 to 2.
 */
namespace Owlboy
{
  public enum FontAlign
  {
    fa_left,
    fa_center,
    fa_right,
  }
}
