/*
 * Waits until both flying targets are gone from the enemy list, then starts the
 * "mechanic_first_scene" event once and records this in the "mechanic_gawks" player flag. It
 * starts inactive and does nothing until something sets active.
 */
using Owlboy.GameEvents;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;


namespace Owlboy.GameMovements.NPCMovements
{
    public class MechanicCheckGawks : SpriteAnimator
    {
        private GameEventHandler gameEvents;
        private Dictionary<string, EventQueue> availableEvents;
        SortedList<string, Sprite> enemList;
        public MechanicCheckGawks(SpriteHandler spriteHandler, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, SortedList<string, Sprite> enemList) : base(spriteHandler)
        {
            this.gameEvents = gameEvents;
            this.enemList = enemList;
            this.availableEvents = availableEvents;
            active = false;
            movementType = "CheckGawks";
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Once the flag is 1, the checker shuts itself off. This includes the update right
                // after it sets the flag, so the scene starts only once.
                if ((level.CurrentPlayerInfo.gameFlags.ContainsKey("mechanic_gawks")) && (level.CurrentPlayerInfo.gameFlags["mechanic_gawks"] == 1))
                {
                    active = false;
                }
                else if ((!enemList.ContainsKey("TargetFlying1")) && (!enemList.ContainsKey("TargetFlying2")) && (gameEvents.isEmpty()))
                {
                    // Reached only when both target keys are absent and no event is queued. The
                    // flag is written before StartEvent so the next update takes the shut-off
                    // branch.
                    level.CurrentPlayerInfo.gameFlags["mechanic_gawks"] = 1;
                    StartEvent("mechanic_first_scene");
                }
            }
        }
    }
}
