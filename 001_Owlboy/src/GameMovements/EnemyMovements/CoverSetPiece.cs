/*
 * A big set piece whose base is given a light gray colour, with no behaviour of its own.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

using _Color = Microsoft.Xna.Framework.Color;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CoverSetPiece : BigSetPiece
    {
        public CoverSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args, _Color.LightGray)
        { }
    }
}
