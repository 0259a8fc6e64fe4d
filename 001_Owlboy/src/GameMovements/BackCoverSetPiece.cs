/*
 * BackCoverSetPiece only forwards its constructor arguments to CoverSetPiece. Its manager differs
 * from the base manager only by setting Tint to gray when it is built, and its Update just calls
 * the base.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements {
    public class BackCoverSetPiece : CoverSetPiece {
        public BackCoverSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
        }
    }

    public class BackCoverSetPieceManager : CoverSetPieceManager<BackCoverSetPiece> {
        public BackCoverSetPieceManager(Level level, TextureSprite self) : base(level, self) {
            Tint = Microsoft.Xna.Framework.Color.Gray;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
        }
    }
}
