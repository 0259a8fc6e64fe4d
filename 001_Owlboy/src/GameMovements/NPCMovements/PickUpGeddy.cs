/*
 * Specializes pickup for Geddy by forwarding to a MechanicMovement. A successful pickup stops its
 * sliding and a drop plays the fall clip. A thrown hit against a wall counts as abuse, zeroes
 * horizontal speed and passes the side on.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.NPCMovements
{
    public class PickUpGeddy : PickUpNPC
    {
        MechanicMovement geddyMove;

        public PickUpGeddy(Level level, TextureSprite self, Gravity grav, TextureSpriteAnimator animations, string teleportEvent, int yOffsetOnPickup, int carryOffsetY, int carryOffsetX = 0) : base(level, self, grav, animations, teleportEvent, yOffsetOnPickup, carryOffsetY, carryOffsetX)
        {
        }

        /// <summary>
        /// Must be called before a pickup or a wall hit, since both use geddyMove.
        /// </summary>
        public void SetGeddyMovement(MechanicMovement geddy)
        {
            this.geddyMove = geddy;
        }

        public override bool PerformPickup(TextureSprite p)
        {
            bool result = base.PerformPickup(p);
            if(result)
                geddyMove.StopSliding();
            return result;
        }

        public override void DropGunner(Sprite parent, bool thrownByHero = true)
        {
            base.DropGunner(parent, thrownByHero);
            self.Animator.PlayAnimation("fall", false);
        }

        protected override bool HitWall(bool right)
        {
            level.Flags.AddGeddyAbuse();
            this.velocityX = 0;
            geddyMove.HitWall(right);
            return true;
        }
    }
}
