/*
 * Once StartFollowingCamera records the camera X and the sprite position, each update lifts the
 * sprite by 0.35 of the camera's horizontal travel since then. For example, a camera move of 100
 * to the right lifts it by 35. Before that call the animator does nothing.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class PoorFlashbackPirate : SpriteAnimator {
		private Vector2 origPos;
		private float startCamX;

		public PoorFlashbackPirate(Level level, TextureSprite self) : base(level, self) {
			active = false;
		}

		public void StartFollowingCamera() {
			active = true;
			startCamX = level.cam.x;
			origPos = self.Pos;
		}


		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!active) {
				return;
			}
			var difference = level.cam.x - startCamX;
			var newPos = origPos - new Vector2(0, difference * 0.35f);
			self.SetPosition(newPos);
		}
	}
}
