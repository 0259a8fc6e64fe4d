/*
 * A set piece type with no behaviour beyond what SetPiece supplies.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FallSetPiece : SetPiece
    {
        public FallSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        { }
    }
}
