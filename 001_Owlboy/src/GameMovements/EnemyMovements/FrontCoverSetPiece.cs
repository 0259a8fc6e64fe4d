/*
 * Declares a cover set piece that adds nothing to CoverSetPiece, and a CoverSetPieceManager bound
 * to it that passes the level and sprite straight through, so all behaviour comes from the base
 * types.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FrontCoverSetPiece : CoverSetPiece
    {
        public FrontCoverSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
        }
    }

    public class FrontCoverSetPieceManager : CoverSetPieceManager<FrontCoverSetPiece>
    {
        public FrontCoverSetPieceManager(Level level, TextureSprite self) : base (level, self)
        {
        }
    }
}
