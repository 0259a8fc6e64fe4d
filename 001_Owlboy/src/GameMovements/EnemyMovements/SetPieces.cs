/*
 * Two empty SetPiece subclasses that differ only by type, so ChaseFinalDoors can look up the back
 * and front door pieces with Interactors.Is.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FinalDoorSetPieceBack : SetPiece
    {
        public FinalDoorSetPieceBack(Level level, TextureSprite self, Arguments args) : base(level, self, args) { }
    }

    public class FinalDoorSetPieceFront : SetPiece
    {
        public FinalDoorSetPieceFront(Level level, TextureSprite self, Arguments args) : base(level, self, args) { }
    }
}
