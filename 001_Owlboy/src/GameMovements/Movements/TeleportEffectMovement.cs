using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class TeleportEffectMovement : SpriteAnimator {

		TextureSpriteAnimator animations;
		SpriteList spriteLayer;

		bool startAnimating = true;


		public TeleportEffectMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, SpriteList sprLayer)
			: base(spriteHandler) {

			this.active = true;


			this.animations = anims;
			this.spriteLayer = sprLayer;
		}

		public override void Update(Sprite parent) {

			TextureSprite parent_ = parent as TextureSprite;

			if (parent_ != null && active) {

			    // startAnimating begins true and nothing here clears it, so this branch only runs
			    // if another class sets it false.
			    if (!startAnimating)
			    {
			        startAnimating = true;
			        animations.setAnimation(0, false, 0);
			    }
			}
		}
	}
}
