/*
 * Adds no per-frame behaviour; it only gives the sprite a unique spriteID when its ID is null,
 * empty or whitespace.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class Idle : SpriteAnimator
    {
        public Idle(Level level, TextureSprite self) : base(level, self)
        {
            if (string.IsNullOrWhiteSpace(self.spriteID))
            {
                self.spriteID = GameInfo.UniqueSpriteId;
            }
        }
    }
}
