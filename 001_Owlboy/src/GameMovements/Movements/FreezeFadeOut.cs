/*
 * At content load, registers this sprite with the EscapeAirHoleLite air area through
 * AddTileToFadeOut. The sprite's alpha is left untouched.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FreezeFadeOut : SpriteAnimator
    {
        EscapingAirArea escapeArea;

        public FreezeFadeOut(Level level, TextureSprite self) : base(level, self)
        {
        }
        
        public override void LoadAdditionalContent()
        {
            escapeArea = level.npcList["EscapeAirHoleLite"].MustGetAnimator<EscapingAirArea>();
            escapeArea.AddTileToFadeOut(self);
            base.LoadAdditionalContent();
        }
    }
}
