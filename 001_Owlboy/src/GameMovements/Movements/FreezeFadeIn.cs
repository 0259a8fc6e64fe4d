/*
 * Makes the sprite fully transparent at construction. At content load it registers the sprite with
 * the EscapeAirHoleLite air area through AddTileToFadeIn.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FreezeFadeIn : SpriteAnimator
    {
        EscapingAirArea escapeArea;

        public FreezeFadeIn(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = 0;
        }

        public override void LoadAdditionalContent()
        {
            escapeArea = level.npcList["EscapeAirHoleLite"].MustGetAnimator<EscapingAirArea>();
            escapeArea.AddTileToFadeIn(self);
            base.LoadAdditionalContent();
        }
    }
}
