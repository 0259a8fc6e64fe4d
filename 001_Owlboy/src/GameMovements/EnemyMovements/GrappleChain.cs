/*
 * Makes a chain that acts as a grapple target. It sets up a single animation, adds a default
 * collision box when level data gave none, and fixes the grapple point 24 pixels above the
 * sprite's position at construction.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.NPCMovements;

    public class GrappleChain : TwigGrapplePoint
    {
        private Vector2 grapplePoint;

        public GrappleChain(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 1, false);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);

            // Only an empty box is replaced, so a collision definition that came with the sprite
            // is kept.
            if (self.collisionDefinition == Rectangle.Empty)
            {
                self.SetCollisionDefinition(-16, -38, 32, 32);
            }

            // Computed once here, so moving the sprite later does not move the point
            // GetGrapplePoint returns.
            this.grapplePoint = self.Pos + new Vector2(0, -24);
        }

        public override Option<Vector2> GetGrapplePoint()
        {
            return this.grapplePoint;
        }
    }
}
