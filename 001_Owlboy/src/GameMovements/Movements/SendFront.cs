/*
 * Pins a sprite's zOrder at int.MaxValue and rewrites it on every update, so changes made
 * elsewhere last at most until the next update.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SendFront : SpriteAnimator {
		public SendFront(SpriteHandler spriteHandler, TextureSprite self) : base(spriteHandler) {
			this.self = self;
		}
		
		public override void Update(Sprite parent) {
			base.Update(parent);
			self.zOrder = int.MaxValue;
		}
	};
};
