/*
 * Starts the "mechanic_cloud_entrance" event when the hero climbs high enough in the
 * cloud_entrance level while the player is free to act. The constructor registers three custom
 * events with the sprite handler and finds the hero's PlatformMovement, which Update reads to see
 * whether input is disabled. The checker turns itself off when the "lab_exterior" player flag is
 * missing or below 1.
 */
using Owlboy.GameEvents;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;


namespace Owlboy.GameMovements.NPCMovements
{
    public class MechanicCloundEntranceChecker : SpriteAnimator
    {
        private PickUpNPC pickUpNpc;
        private Sprite hero;
        private PlatformMovement playerMovement;
        private GameEventHandler gameEvents;
        private Dictionary<string, EventQueue> availableEvents;
        private MainGameFrame thisFrame;

        public MechanicCloundEntranceChecker(SpriteHandler spriteHandler, PickUpNPC pickUpNpc, Sprite hero, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, MainGameFrame thisFrame)
            : base(spriteHandler)
        {
            this.pickUpNpc = pickUpNpc;
            this.hero = hero;
            // If the hero has several PlatformMovement animators, the last one found is kept.
            foreach (SpriteAnimator heroMovement in hero.SpriteAnimators)
            {
                if (heroMovement is PlatformMovement platformMovement)
                {
                    playerMovement = platformMovement;
                }
            }
            this.availableEvents = availableEvents;
            this.gameEvents = gameEvents;
            active = true;
            _spriteHandler.AddCustomEvent("mechanic_check_top");
            _spriteHandler.AddCustomEvent("mechanic_check_bottom");
            _spriteHandler.AddCustomEvent("mechanic_cloud_entrance");
            this.thisFrame = thisFrame;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(active)
            {
                // This check runs before anything else each frame. Its own code never sets active
                // back to true.
                if((!level.CurrentPlayerInfo.gameFlags.ContainsKey("lab_exterior")) || (level.CurrentPlayerInfo.gameFlags["lab_exterior"] < 1))
                {
                    active = false;
                    return;
                }

                // This block is skipped whenever the hero is not near the top of either named level
                // or the game is busy.
                if(!((playerMovement.InputDisabled) || (!gameEvents.isEmpty())
                    || (pickUpNpc.IsPickedUp) || (((thisFrame.LevelName != "firstSettlement") || (hero.Y >= 110))
                    && ((thisFrame.LevelName != "cloud_entrance") || (hero.Y >= 420)))))
                {
                    // Reached only with input enabled, no queued events, the NPC not picked up,
                    // and the hero above Y 110 in firstSettlement or above Y 420 in
                    // cloud_entrance.
                    if ((!playerMovement.InputDisabled) && (gameEvents.isEmpty()))
                    {
                        // The event needs the tighter Y < 404: at Y 410 the outer test passes but
                        // no event starts, while at Y 400 it starts.
                        if (thisFrame.LevelName == "cloud_entrance" && (hero.Y < 404))
                        {
                            StartEvent("mechanic_cloud_entrance");
                        }
                    }
                }
            }
        }
    }
}
