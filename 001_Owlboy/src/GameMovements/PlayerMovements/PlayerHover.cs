/*
 * Holds the player in a hover. While active it cancels gravity's pull each update, eases the
 * vertical force toward zero and keeps the hovering or carrying animation playing. It can run with
 * no limit or for a set number of updates, after which it switches itself off.
 */
namespace Owlboy.GameMovements.PlayerMovements
{
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.SpriteClasses;

    public class PlayerHover : SpriteAnimator
    {
        private PlatformMovement playerMovement;
        private int maxY;
        private int timer;

        public PlayerHover(SpriteHandler spriteHandler, PlatformMovement playerMovement, int maxY)
            : base(spriteHandler)
        {
            this.playerMovement = playerMovement;
            this.maxY = maxY;
            // -1 means no time limit, since Update only counts down positive values and stops only
            // at exactly zero.
            timer = -1;
            active = true;
        }

        public PlayerHover(SpriteHandler spriteHandler, PlatformMovement playerMovement, int maxY, int timer)
            : base(spriteHandler)
        {
            this.playerMovement = playerMovement;
            this.maxY = maxY;
            // A timer of 0 deactivates on the first update; a positive value counts down by one
            // per update, and the update that reaches zero still applies the hover.
            this.timer = timer;
            active = true;
        }

        public override void Update(Sprite parent)
        {
            if(active)
            {
                // Pull is zeroed on every active update, so gravity cannot build speed while
                // hovering.
                playerMovement.gravity.MaxPull = 0f;
                playerMovement.gravity.PullDelay = 0f;

                if(timer > 0)
                {
                    timer--;
                }

                if(timer == 0)
                {
                    active = false;
                }

                // Force moves 0.25 toward zero per update from either side and is clamped so it
                // never overshoots; for example, -1 reaches 0 after 4 updates.
                if(playerMovement.gravity.force < 0f)
                {
                    playerMovement.gravity.force += 0.25f;

                    if(playerMovement.gravity.force > 0f)
                    {
                        playerMovement.gravity.force = 0f;
                    }
                }

                if(playerMovement.gravity.force > 0f)
                {
                    playerMovement.gravity.force -= 0.25f;

                    if(playerMovement.gravity.force < 0f)
                    {
                        playerMovement.gravity.force = 0f;
                    }
                }

                if(playerMovement.isCarrying == false)
                {
                    // Animation 2 is used without a carried object and 6 with one; each is set
                    // only when not already current, so it isn't restarted every update.
                    if(playerMovement.animator.CurrentAnimation != 2)
                    {
                        playerMovement.animator.setAnimation(2, true, 0);
                    }
                }
                else
                {
                    if(playerMovement.animator.CurrentAnimation != 6)
                    {
                        playerMovement.animator.setAnimation(6, true, 0);
                    }
                }
            }
        }
    }
}
