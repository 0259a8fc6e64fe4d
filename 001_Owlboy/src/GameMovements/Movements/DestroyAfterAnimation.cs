/*
 * Destroys its parent sprite, plus each sprite in AlsoDelete when that list is set, once
 * DelaySeconds have passed since StartSeconds and the given animator reports its animation
 * finished. Both conditions are checked on every active update, so an animation that finishes
 * early still waits out the delay.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements;

namespace Owlboy.GameMovements.Movements
{
	public class DestroyAfterAnimation : SpriteAnimator
	{
		List<TextureSprite> alsoDelete;

		public List<TextureSprite> AlsoDelete
		{
			get { return alsoDelete; }
			set { alsoDelete = value; }
		}

		public TextureSpriteAnimator animations;
		public DestroyAfterAnimation(SpriteHandler spriteHandler, TextureSpriteAnimator anims)
			: base(spriteHandler)
		{
			active = true;
			animations = anims;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				var timer = _spriteHandler.CurrentElapsedTime - StartSeconds;
				if (timer >= DelaySeconds)
				{
					if (animations.AnimationFinished)
					{

						parent.destroy();
						if (alsoDelete != null)
						{
							foreach (TextureSprite sprite in alsoDelete)
								sprite.destroy();
						}
					}
				}
			}
		}
	}
}
