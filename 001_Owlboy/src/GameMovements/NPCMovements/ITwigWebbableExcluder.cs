using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// An interactor whose areas Twig's web can't stick to.
    /// </summary>
    public interface ITwigWebbableExcluder
    {
        IEnumerable<Area> GetExcludedRects();
    }
}
