/*
 * Makes a dungeon brick a throwable pickup that needs grip gloves, and breaks the linked
 * DungeonBrickMovement when the thrown brick collides.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DungeonBrickPickup : PickUpItem
    {
        DungeonBrickMovement brickMove;
        public DungeonBrickPickup(Level level,
            TextureSprite self,
            DungeonBrickMovement brickMove,
            int offsetX,
            int offsetY) : base(level,
                                self,
                                null,
                                offsetX,
                                offsetY,
                                12)
        {
            // Starts with gravity off and registers the brick as a pickup. Speed, fall speed and
            // pull values are fixed here.
            Gravity.active = false;
            level.AddToPickupList(self);
            AdjustAngleOnGrab = true;
            SpeedMax = 6;
            Gravity.MaxFallSpeed = 12;
            Gravity.MaxPull = Gravity.PullDelay = 0.3f;
            IsThrowable = true;
            IsGripGlovesRequired = true;
            EnemyDamage = 10;
            this.brickMove = brickMove;
        }

        /// <summary>
        /// Once the hero has picked the brick up it stops acting as an obstacle; a failed pickup
        /// changes nothing.
        /// </summary>
        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {
            if (base.PickUpByHero(origCollisions, origIsCarrying))
            {
                self.ObstacleEnabled = false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The steam effect is placed at the brick's centre before Break destroys the sprite. The
        /// hit sounds and the base collision handling follow.
        /// </summary>
        protected override void CollisionEffect(int direction)
        {
            brickMove.CreateHitSteamEffect(self.X, self.CenterY);
            brickMove.Break();
            AudioManager.PlaySound("DungeonBrickPickupCollision", "sndHit");
            AudioManager.PlaySound("DungeonBrickPickupCollision", "jumpHard");
            base.CollisionEffect(direction);
        }
    }
}
