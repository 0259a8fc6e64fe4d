/*
 * Base for one blade sprite that its owning chain moves along a path.
 */
namespace Owlboy.GameMovements.Movements {

	abstract class BaseBlade {
		public TextureSprite self;
		public int Offset {get; set;}

		public abstract void Move(int diff);

		protected BaseBlade(Level level, TextureSprite sprite) {
			this.self = sprite;
		}
	}
}
