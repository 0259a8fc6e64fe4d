/*
 * Adds no behaviour to SetPiece; the constructor passes level, sprite and arguments straight
 * through.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements {
    public class BackSideWallSetPiece : SetPiece {
        public BackSideWallSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
        }
    }
}
