/*
 * On level load, hides the map text and, unless the molstromAttacking flag is set, removes
 * Molstrom and both city leaders.
 */
namespace Owlboy.GameMovements.Movements
{
    public class LevelManagerAdvent : LevelManager
    {
        public LevelManagerAdvent(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            DeactivateMapText();

            if (!HasFlag("molstromAttacking"))
            {
                TryDestroy("Molstrom");
                TryDestroy(new[] { "CityLeader1", "CityLeader2" });
            }
        }

    }
}
