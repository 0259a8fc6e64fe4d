using Owlboy.ScreenManagement;
using GamedevUtility.BrightSideRandom;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

using _Color = Microsoft.Xna.Framework.Color;
using Owlboy.ScreenManagement.TriggerRequirements;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// A big set piece that is always tinted light gray.
    /// </summary>
    public class CoverSetPiece : BigSetPiece
    {
        public CoverSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args, _Color.LightGray)
        { }
    }
}
