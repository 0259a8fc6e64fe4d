/*
 * Set piece that the background manager finds in the level, takes its tile sprites from and then
 * destroys.
 */
namespace Owlboy.GameMovements.EnemyMovements {
using Owlboy.ScreenManagement.Animators;

public class D3ElevBackgroundSetPiece : SetPiece {
	public D3ElevBackgroundSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args) {}
}
}
