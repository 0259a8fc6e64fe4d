/*
 * Turns enemy movement on or off for the level and finishes at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class ControlEnemyMovement : GameEvent
    {
        private readonly bool enable;

        public override event EventFinishedHandler onFinish;

        public ControlEnemyMovement(EventQueue thisQueue, bool enable) : base(thisQueue)
        {
            this.enable = enable;
        }

        public override void createEvent()
        {
            base.createEvent();
            level.enemyMovementEnabled = enable;
            // Re-enabling movement also empties CutsceneEnabledEnemies, the list
            // EnableEnemiesForCutscene fills, so that list must be set again for the next
            // cutscene.
            if(enable)
            {
                level.CutsceneEnabledEnemies.Clear();
            }
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
