/*
 * Sprite animator whose content loading also starts the game's map tests.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class MapTestManager : SpriteAnimator
    {
        public MapTestManager(Level level, TextureSprite self) : base(level, self) { }

        public override void LoadAdditionalContent()
        {
            // Map tests start before the inherited content loading runs.
            GameInfo.StartMapTests();
            base.LoadAdditionalContent();
        }
    }
}
