/*
 * Keeps a sprite at fixed screen coordinates (BaseX, BaseY) whatever the camera's position and
 * zoom. It does this by recomputing its world position and scale in an action registered on the
 * main game frame after updates.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class FollowCamera : SpriteAnimator
	{
		private int origX;
		private int origY;
		private CameraMovement cam;

		public FollowCamera(Level level, TextureSprite self, int x, int y) : base(level, self)
		{
			this.BaseX = x;
			this.BaseY = y;
			this.cam = level.cam;

			this.level.MainGameFrame.AddPostUpdateAction(DoUpdate);
		}

		public CameraMovement Camera
		{
			get { return this.cam; }
			set { this.cam = value; }
		}

		public int BaseX { get; set; }
		public int BaseY { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}

		void DoUpdate()
		{
			// Screen offsets are divided by LayerScale and added to the screen's top-left. BaseX
			// 100 with LayerScale 0.5 and left edge 1000 gives X 1200, and scale 2 keeps its
			// on-screen size unchanged.
			this.self.X = (int) (this.BaseX / this.cam.LayerScale + this.cam.getLeftScreenX());
			this.self.Y = (int) (this.BaseY / this.cam.LayerScale + this.cam.getTopScreenY());

			this.self.SetScale(1f / this.level.cam.LayerScale);
		}
	}
}
