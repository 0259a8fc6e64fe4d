using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	/// <summary>
	/// Shakes the camera up and down while active, harder when the hero is closer to this sprite.
	/// </summary>
	public class RumbleMovement : SpriteAnimator
	{	
		private int shakeDelay = 0;
		private int shakeOffset = 1;
		private float maxDistance = 640f;

		//Constructor
		public RumbleMovement(Level level, TextureSprite self, float maxDistance) : base(level, self)
		{
			this.maxDistance = maxDistance;
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				shakeDelay--;
				float distance_to_hero = Geometry.PointDistance(self.X, self.Y, level.hero.X, level.hero.Y);
				// At a distance of maxDistance the intensity is 0; beyond it the value stays
				// at 0. Example: at 160 of 640 the intensity is 0.75, so the offset is ±1.5.
				float intensity = 1f - (distance_to_hero / maxDistance);
				if (intensity < 0f) intensity = 0f;
				if (shakeDelay <= 0)
				{
					level.cam.offsetY = shakeOffset * (intensity * 2f);
					shakeOffset *= -1;
					// The offset sign flips every 3 steps.
					shakeDelay = 3;
				}

				if (self.ShouldDelete())
				{
					// Resets the camera offset when the sprite is being deleted, so the shake does
					// not stay on screen.
					level.cam.offsetY = 0;
				}
			}
			base.Update(parent);
		}
	}
}
