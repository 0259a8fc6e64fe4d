/*
 * Attaches to a crosshair sprite as a SpriteAnimator and adds nothing beyond what the base class
 * does.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.PlayerMovements
{
    public class CrosshairMovement : SpriteAnimator
    {
        public CrosshairMovement(Level level, TextureSprite self) : base(level, self)
        {
        }
    }
}
