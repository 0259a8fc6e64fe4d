/*
 * Makes a sprite a grapple point with a fixed 13×76 collision box that starts 22 pixels right of
 * its origin.
 */
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TwigGrappleRailing : TwigGrapplePoint
    {

        public TwigGrappleRailing(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(22, 0, 13, 76);
        }
    }
}
