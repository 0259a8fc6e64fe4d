/*
 * Spawns one pooled dust particle at a random point inside the camera view every second update,
 * drawing from a shared pool of 150 sprites. The host sprite stays hidden but updates offscreen,
 * so spawning never pauses. Each particle's speed is read from the chase manager when the particle
 * is spawned.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class AirDustManagerD3Chase : SpriteAnimator {
		private readonly CameraMovement cam;
		private readonly Pool<ReuseSprite> dustPool;
		private readonly D3ChaseManager chaseManager;

		private float targetVelocity;
		private float currentVelocity;
		private int particleDelay;
		
		public AirDustManagerD3Chase(Level level, TextureSprite self, D3ChaseManager chaseManager) : base(level, self) {
			self.UpdateOffscreen = true;
			self.Visible = false;
			cam = level.cam;
			const string spr = "Effects\\sprParticle1_2x2_strip13";
			dustPool = Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 150, spr, 2, 2);
			this.chaseManager = chaseManager;
		}

		public override void Update(Sprite parent) {
			particleDelay--;
			if (particleDelay <= 0) {
				CreateParticle();
				particleDelay = 2;
			}
		}

		public void CreateParticle() {
			var viewRect = cam.GetViewRect();
			var x = viewRect.X + Utility.Randomize(viewRect.Width);
			var y = viewRect.Y + Utility.Randomize(viewRect.Height);

			var option = dustPool.PlaceParticle(x, y, self.Layer);
			if (option.HasValue) {
				var dust = option.Value.MustGetAnimator<FloatingDustParticle>();
				// While the chase runs the base speed is fixed at 0.15; once it has ended the base
				// is random within about ±0.15. For example, a move factor of 1 mid-chase gives
				// 0.15 + 2 = 2.15.
				var dir = chaseManager.isEnded ? -0.15f + Utility.Randomize(0.3f) : 0.15f;
				var speed = dir + 2.0f * chaseManager.GetMoveFactor();
				dust.SetVelocity(speed, Geometry.Rad(90));
			}
		}
	}
}
