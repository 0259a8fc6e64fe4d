/*
 * Destroys its sprite on the first update in which the sprite's real destination rectangle lies
 * outside the level camera's current view. Off-screen updating is enabled so the check keeps
 * running once the sprite leaves view.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DeleteOffScreen : SpriteAnimator
	{
		private CameraMovement camera;

		public DeleteOffScreen(Level level, TextureSprite self)
			: this(level, self, level.cam)
		{ }
		public DeleteOffScreen(Level level, TextureSprite self, CameraMovement camera)
			: base(level, self)
		{
			this.camera = camera;
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			var rect = self.RealDestRect;
			if (!level.cam.IsInCurrentView(ref rect))
				self.destroy();
		}
	}
}
