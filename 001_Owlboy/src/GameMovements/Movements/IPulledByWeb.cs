using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Something a web anchor can pull: the anchor hands itself over when the pull starts and is
    /// kept as the thing's current anchor.
    /// </summary>
    public interface IPulledByWeb
    {
        TwigWebAnchor WebAnchor { get; set; }
        void WebPull(TwigWebAnchor web);
    }
}
