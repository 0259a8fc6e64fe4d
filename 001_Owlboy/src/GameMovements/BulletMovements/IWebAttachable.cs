/*
 * Contract pairing a read-only Tangleable flag with TangleInWeb, which receives a TwigWebAnchor.
 */
namespace Owlboy.GameMovements.BulletMovements
{
  public interface IWebAttachable
  {
    void TangleInWeb(TwigWebAnchor _webAnchor);

    bool Tangleable { get; }
  }
}
