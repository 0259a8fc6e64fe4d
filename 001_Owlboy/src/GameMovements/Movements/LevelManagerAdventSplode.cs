/*
 * On load, points the level camera at the CamTarget sprite and locks both axes, so the view stays
 * fixed on that target.
 */
namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerAdventSplode : LevelManager
    {
        public LevelManagerAdventSplode(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            var camTarget = this.GetSprite("CamTarget");
            level.cam.setTarget(camTarget);
            level.cam.lockX = true;
            level.cam.lockY = true;
        }
    }
}
