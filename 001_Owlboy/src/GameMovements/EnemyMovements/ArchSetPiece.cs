/*
 * A set piece that passes its construction unchanged to SetPiece.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    public class ArchSetPiece : SetPiece
    {
        public ArchSetPiece(Level level, TextureSprite self, Arguments args)
            : base(level, self, args)
        {
        }
    }
}
