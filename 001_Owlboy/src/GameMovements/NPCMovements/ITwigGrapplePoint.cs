using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// An interactor that Twig's web can grapple to.
    /// </summary>
    public interface ITwigGrapplePoint
    {
        TextureSprite self { get; }

        Option<Vector2> GetGrapplePoint();

        /// <summary>
        /// Whether the gunner is sent away when the hero reaches the point.
        /// </summary>
        bool DropGunnerOnIntersect { get; }

        void IntersectAction();
    }
}
