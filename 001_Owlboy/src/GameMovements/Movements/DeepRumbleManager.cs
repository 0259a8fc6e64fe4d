/*
 * Rumble manager that keeps all of the base rumbling behaviour but always plays the single
 * "rumble1" sound when a rumble starts.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class DeepRumbleManager : RumbleManager
    {
        public DeepRumbleManager ( Level level, TextureSprite self )
            : base ( level, self )
        {
        }

        protected override void PlayRumbleSound ()
        {
            AudioManager.PlaySound ( "DeepRumbleManagerPlayRumbleSound", "rumble1" );
        }
    }
}
