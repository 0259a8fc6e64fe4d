/*
 * Shows the gunner unlock screen and holds the queue until that screen closes. createEvent pushes
 * an UnlockGunnerScreen for the given gunner id, and update polls the global ScreenManager each
 * frame, signalling finish and destroying itself once no such screen remains.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
    public class GunnerUnlockScreen : GameEvent
    {
        private string gunnerId;
        public override event EventFinishedHandler onFinish;

        public GunnerUnlockScreen(EventQueue thisQueue, string gunnerId) 
            : base(thisQueue)
        {
            this.gunnerId = gunnerId;
        }

        public override void createEvent()
        {
            // Add the unlock screen
            base.createEvent();
            level.heroMove.screenManager.AddScreen(new Owlboy.Screens.UnlockGunnerScreen(level, gunnerId), -1);
        }

        /// <summary>
        /// The check is by screen type, so any UnlockGunnerScreen still open keeps this event
        /// waiting, not only the one added here.
        /// </summary>
        public override void update(GameTime gameTime)
        {
            base.update(gameTime);

            // Keep waiting untill this screen is no longer active.
            if(!GameInfo.ScreenManager.ContainsScreen(typeof(Owlboy.Screens.UnlockGunnerScreen)))
            {
                onFinish(this, new EventFinishedArgs());
                this.destroy();
            }
        }
    }
}
