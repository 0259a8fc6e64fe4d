/*
 * Moves a sprite in a straight line: Punch records the current position and a per-update velocity,
 * and each update adds that velocity and repositions the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class PunchedInFlashback : SpriteAnimator {
		private Vector2 vel;
		private Vector2 pos;

		public PunchedInFlashback(Level level, TextureSprite self) : base(level, self) {
		}

		public void Punch(float velX, float velY) {
			vel = new Vector2(velX, velY);
			pos = self.Pos;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			pos += vel;
			self.SetPosition(pos);
		}
	}
}
