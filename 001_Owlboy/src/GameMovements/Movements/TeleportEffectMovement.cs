/*
 * Starts animation 0 on the supplied animator, without looping, the first time it updates while
 * active with a TextureSprite parent; later updates do nothing because startAnimating stays true.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class TeleportEffectMovement : SpriteAnimator {

		TextureSpriteAnimator animations;
		SpriteList spriteLayer;

		bool startAnimating = false;


		public TeleportEffectMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, SpriteList sprLayer)
			: base(spriteHandler) {

			this.active = true;


			this.animations = anims;
			this.spriteLayer = sprLayer;
		}

		public override void Update(Sprite parent) {

			// A parent that is not a TextureSprite gives null here, and the update is skipped.
			TextureSprite parent_ = parent as TextureSprite;

			if (parent_ != null && active) {

			    // startAnimating begins false, so the first update with a valid parent
			    // starts the animation once.
			    if (!startAnimating)
			    {
			        startAnimating = true;
			        animations.setAnimation(0, false, 0);
			    }
			}
		}
	}
}
