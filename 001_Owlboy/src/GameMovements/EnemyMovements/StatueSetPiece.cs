/*
 * Adds nothing to SetPiece; its distinct type lets the statue spawner find it.
 */
namespace Owlboy.GameMovements.EnemyMovements {
	public class StatueSetPiece : SetPiece {
		public StatueSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args) { }
	}
}
