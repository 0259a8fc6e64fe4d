/*
 * Adds an animator to a sprite with no behaviour of its own, so all updating comes from
 * SpriteAnimator.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AlphonseGeddyAndOtusWeb : SpriteAnimator
    {
        public AlphonseGeddyAndOtusWeb(Level level, TextureSprite self)
            : base(level, self)
        {
        }
    }
}
