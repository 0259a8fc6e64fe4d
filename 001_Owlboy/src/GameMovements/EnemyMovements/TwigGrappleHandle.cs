/*
 * Turns a sprite into a grapple point that is also added to the level's enemy list and takes part
 * in the IShootable contract. It reports BulletCollisionType.Nothing, ignores bullet damage and
 * refuses hurt requests. Grappling aims at the centre of its drawn rectangle.
 */
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class TwigGrappleHandle : TwigGrapplePoint, IShootable
    {
        public TwigGrappleHandle(Level level, TextureSprite self) : base(level, self)
        {
            // With no collision box defined, a 20×20 box centred on the origin is used. Otherwise
            // the existing size is recentred, so 30×24 becomes (-15,-12,30,24).
            if (self.collisionDefinition == Rectangle.Empty)
                self.SetCollisionDefinition(-10, -10, 20, 20);
            else
            {
                int width = self.collisionDefinition.Width;
                int height = self.collisionDefinition.Height;
                self.SetCollisionDefinition(-width / 2, -height / 2, width, height);
            }

            // An id is generated only when none is set, so ids given beforehand are kept.
            if (Utility.IsNull(self.spriteID))
                self.spriteID = "TwigGrapp" + GameInfo.UniqueSpriteId;
            level.AddToEnemyList(self);
        }

        public BulletCollisionType bulletCollision
        {
            get
            {
                return BulletCollisionType.Nothing;
            }
        }

        public bool IgnoreAim
        {
            get
            {
                return false;
            }
        }

        public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {

        }

        public override Option<Vector2> GetGrapplePoint()
        {
            return self.RealDestRect.Center.AsVector2();
        }

        public bool HurtEnemy(int damage, string action, Owlboy.ScreenManagement.Animators.SpriteAnimator otherMovement)
        {
            return false;
        }
    }
}
