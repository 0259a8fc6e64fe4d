/*
 * On load, sets the coin speed of the PopChest animator on TChest1 to 1.5 for both arguments;
 * nothing else differs from the base level manager.
 */
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerMesosCorridor : LevelManager
    {
        public LevelManagerMesosCorridor(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var popChest = GetAnimator<PopChest>("TChest1");
            popChest.SetCoinSpeed(1.5f, 1.5f);
        }
    }
}
