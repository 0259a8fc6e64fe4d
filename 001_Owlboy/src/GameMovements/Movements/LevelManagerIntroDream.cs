/*
 * Configures a level on load by running the base content load, then turning off dodging and
 * sprinting and deactivating map text.
 */
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerIntroDream : LevelManager
    {
        public LevelManagerIntroDream(Level level, TextureSprite self) : base(level, self) { }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            level.Unlocks.CanDodge = false;
            level.heroMove.DisableSprint = true;
            DeactivateMapText();
        }
    }
}
