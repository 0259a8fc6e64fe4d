/*
 * Controller families plus Unknown, which is last, so the zero default is Xbox.
 */
namespace Owlboy
{
  public enum SupportedController
  {
    Xbox,
    PS4,
    Steam,
    Switch,
    Unknown,
  }
}
