/*
 * A pickup behaviour for shootable objects: the hero can grab it with grip gloves, carry it and
 * throw it. Any collision effect destroys the linked ShootableObject through its Destroy method.
 * When adjustment is switched on, picking it up moves the sprite's origin to its horizontal centre
 * and rebuilds the collision and obstacle boxes around that origin. While it is carried, Update
 * shows a throw tooltip that matches mouse or gamepad control.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements
{
    public class ShootablePickup : PickUpItem
    {
        ShootableObject shootableMove;
        bool adjustCollisionOnPickup;
        public ShootablePickup(Level level, TextureSprite self, Gravity grav, ShootableObject shootableMove,
            int offsetX, int offsetY, int pickupOffsetY) :
            base(level, self, grav, offsetX, offsetY, pickupOffsetY)
        {
            // Registers the sprite so the level offers it for pickup.
            level.AddToPickupList(self);
             this.AdjustAngleOnGrab = true;
             this.SpeedMax = 6f;
             this.Gravity.MaxFallSpeed = 12f;
             // This is a chained assignment, so MaxPull and PullDelay both become 0.30.
             this.Gravity.MaxPull = this.Gravity.PullDelay = 0.30f;
             this.IsThrowable = true;
             this.IsGripGlovesRequired = true;
             this.EnemyDamage = 10;
            this.shootableMove = shootableMove;
        }

        public void SetAdjustOnPickup(bool adjust)
        {
            // Only PickUpByHero reads this, so it has to be set before a pickup.
            this.adjustCollisionOnPickup = adjust;
        }
        #region Public Methods

        public override bool PickUpByHero(Microsoft.Xna.Framework.Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {
            var success = base.PickUpByHero(origCollisions, origIsCarrying);
            if (!success)
                return false;

            // Example with width 36: halfWidth is 18 and the origin becomes (18,0). The collision
            // box then starts at x -10 and is 20 wide. The obstacle rectangle (-18,4,36,h) shrinks
            // to (-14,4,28,h).
            if (this.adjustCollisionOnPickup)
            {
                var width = this.self.DestinationRect.Width;
                var height = this.self.DestinationRect.Height;

                int halfWidth = width / 2;
                this.self.SetOrigin(halfWidth, 0);
                this.self.SetCollisionDefinition(8 - halfWidth, -8, width - 16, height + 6);

                // Gravity detectors depend on the collision definition that was just changed.
                this.grav.RecalculateDetectors(this.self);

                Microsoft.Xna.Framework.Rectangle collisionRect = new Microsoft.Xna.Framework.Rectangle(-halfWidth, 4, width, height);
                collisionRect.Inflate(-4, 0);
                // Writes into slot 0, so ObstacleCollisionList must already hold one element.
                self.ObstacleCollisionList[0] = collisionRect;
            }

            // The object is not an obstacle while carried, and it is drawn on the hero's layer one
            // step in front of him.
            this.self.ObstacleEnabled = false;
            this.self.Layer = this.hero.Layer;
             this.self.zOrder = this.hero.zOrder + 1;
             this.heroPickedUp = true;

            return true;
        }

        #endregion

        #region Protected Methods

             protected override void CollisionEffect(int direction)
        {
            // Passes null as the bullet sprite, so Destroy runs without any hitting bullet.
            this.shootableMove.Destroy(null);
            base.CollisionEffect(direction);
        }

        #endregion

        public override void Update(Sprite parent)
        {
             if (this.IsHeroPickedUp)
             {
                 if (Input.mouseControl)
                    this.level.guiUpdater.SetTooltipLeft("throw", "mouseLeft");
                 else
                     this.level.guiUpdater.SetTooltipRight("throw", "RT");
             }
            base.Update(parent);
        }

     
    }
}
