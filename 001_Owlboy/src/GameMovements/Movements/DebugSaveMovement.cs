/*
 * Marks itself active on creation, and on each update it only runs the base SpriteAnimator update;
 * the given hero sprite is kept in a field.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;

namespace Owlboy.GameMovements.Movements
{
	public class DebugSaveMovement : SpriteAnimator
	{
		private Sprite hero;

		public DebugSaveMovement(SpriteHandler sprites, Sprite hero)
			: base(sprites)
		{
			this.hero = hero;
			active = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
	}
}
