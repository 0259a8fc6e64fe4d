/*
 * Destroys its sprite on the first active update in which the supplied predicate returns true for
 * it. The predicate is not evaluated while inactive.
 */
using System;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DeleteWhen: SpriteAnimator
	{
		private Func<Sprite, bool> condition;

		public DeleteWhen(Level level, TextureSprite self, Func<Sprite, bool> condition)
			: base(level, self)
		{
			this.condition = condition;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;

			if (condition(this.self))
			{
				self.destroy();
			}
		}
	}
}
