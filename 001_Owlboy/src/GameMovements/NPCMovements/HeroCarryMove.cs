/*
 * Base for animators that take the hero out of player control while something carries or holds
 * them. The constructor passes the hero's PlatformMovement to RemoveHeroControl straight away.
 * Subclasses call RestoreHeroControl to give control back and detach themselves from the sprite.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements
{
    public abstract class HeroCarryMove : SpriteAnimator
    {
        protected readonly PlatformMovement mo;

        protected HeroCarryMove(Level level, PlatformMovement heroMove) : base(level, heroMove.self)
        {
            this.mo = heroMove;
            RemoveHeroControl();
        }

        /// <summary>
        /// Turns off the hero's own movement and gravity and adds the "hero" disable request.
        /// RestoreHeroControl must cancel the same key, or input stays blocked.
        /// </summary>
        protected void RemoveHeroControl()
        {

            this.mo.active = false;

            this.mo.InputDisabled.AddRequest("hero");

            this.mo.gravity.active = false;
            this.mo.horizontalSpeed = 0;
            this.mo.useCustomAnimation = true;
            mo.IsFlying = true;
            this.mo.SetAnim("flyCarry", false);
        }

        public void RestoreHeroControl()
        {
            this.active = false;
            this.mo.active = true;
            this.mo.InputDisabled.CancelRequest("hero");
            this.mo.IsFlying = true;
            this.mo.gravity.active = true;
            this.mo.SetAnim("fly", false);
            this.mo.useCustomAnimation = false;
            this.active = false;
            self.SpriteAnimators.Remove(this);
            level.cam.CrossHairSprite.Alpha = 1f;
        }
    }
}
