/*
 * Registers the sprite with the level's interactors and gives it a disabled obstacle that matches
 * its collision box. By default it offers no grapple point, no drop and no intersect action, and
 * all three members are virtual.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using GamedevUtility;
  using GameEvents;
  using Microsoft.Xna.Framework;
  using Movements;
  using Owlboy.ScreenManagement.Animators;

  public class TwigGrapplePoint : SpriteAnimator, ITwigGrapplePoint
  {
    public TwigGrapplePoint(Level level, TextureSprite self) : base(level, self)
    {
      self.SetObstacleRect(self.collisionDefinition);
      self.ObstacleEnabled = false;
      level.AddToInteractors(this);
    }

    public virtual Option<Vector2> GetGrapplePoint()
    {
      return Option<Vector2>.None;
    }

    public virtual bool DropGunnerOnIntersect => false;

    public virtual void IntersectAction()
    {
    }
  }
}
