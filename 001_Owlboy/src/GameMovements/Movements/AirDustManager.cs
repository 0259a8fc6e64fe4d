/*
 * Spawns pooled dust particles at random points inside the camera's current view while the
 * animator is active. The constructor fetches a shared sprite pool for the particle strip. Update
 * counts down a cooldown and, each time it reaches zero, places one particle on the owning
 * sprite's layer.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
	//Controls the creation of floating particles around the level camera
	public class AirDustManager : SpriteAnimator
	{
		protected int particleCooldown;
		protected CameraMovement cam;
		protected Pool<ReuseSprite> dustPool;

		public AirDustManager(Level level, TextureSprite self)
			: base(level, self)
		{
			// Kept updating offscreen so dust keeps spawning wherever the camera looks, even when
			// this sprite is out of view.
			self.UpdateOffscreen = true;
			particleCooldown = 0;
			cam = level.cam;
			dustPool = Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 50, "Effects\\sprParticle1_2x2_strip13");
		}

		public override void Update(Sprite parent)
		{
			if (active) {
				particleCooldown--;
				if (particleCooldown <= 0) {
					Rectangle viewRect = cam.GetViewRect();
					int randomX = viewRect.X + Utility.Randomize(viewRect.Width);
					int randomY = viewRect.Y + Utility.Randomize(viewRect.Height);

					// Resetting to 10 gives one new particle every ten active updates.
					particleCooldown = 10;
					dustPool.PlaceParticle(randomX, randomY, (NonNull<SpriteList>)self.Layer);
				}
			}
		}
	}
}
