/*
 * Supplies a blade offset that is only a stored, settable value with no update logic.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class EmptyOffsetProvider : SpriteAnimator, IBladeOffsetProvider
    {
		public EmptyOffsetProvider(Level level, TextureSprite self) : base(level, self)
		{
		}

		public float Offset { get; set; }
	}
}
