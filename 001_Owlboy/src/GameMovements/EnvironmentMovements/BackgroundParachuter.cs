/*
 * Drifts a sprite across a parallax layer and wraps it to the opposite side whenever it leaves the
 * camera view projected onto that layer. The first Update places it at a random spot inside that
 * view. Each wrap picks a new heading at twice the starting speed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class BackgroundParachuter : SpriteAnimator
	{
		private Vector2 move;
		private Vector2 pos;
		private SpriteList layer;

		public BackgroundParachuter(Level level, TextureSprite self)
			: base(level, self)
		{
			// Uses the custom layer index current at construction, which is 1-based.
			self.Layer = level.listOfLayers[MovementCreator.currentCustomLayer - 1];
			layer = self.Layer;
			// Speed is the mean of the two scroll coefficients, so (0.5, 0.3) gives 0.4 per
			// update. The heading is 45 degrees plus up to 90 more.
			var dist = 1f * (layer.scrollingCoeff.X + layer.scrollingCoeff.Y) / 2f;
			var angle = Geometry.Rad(45) + Utility.Randomize(Geometry.Rad(90));
			move = Geometry.ToVector(dist, angle);
			self.UpdateOffscreen = true;
			self.zOrder = int.MaxValue;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active)
				return;

			// A zero pos marks the unplaced state, so a sprite that lands exactly on (0, 0) is
			// placed again.
			if (pos == Vector2.Zero)
			{
				var cam = level.cam;
				var width = cam.getRealScreenWidth();
				var height = cam.getRealScreenHeight();
				var scroll = self.Layer.scrollingCoeff;
				var rect = new Rectangle((int)(cam.x * scroll.X - width / 2), (int)(cam.y * scroll.Y - height / 2), width, height);

				pos.X = rect.Left + Utility.Randomize(width);
				pos.Y = rect.Top + Utility.Randomize(height);
			}

			pos += move;
			self.SetPosition(pos);

			var cam2 = level.cam;
			var camScroll = self.Layer.scrollingCoeff;
			var camWidth = cam2.getRealScreenWidth();
			var camHeight = cam2.getRealScreenHeight();
			// This is the view rectangle centered on the camera position, scaled by the layer's
			// scroll coefficients.
			var camRect = new Rectangle((int)(cam2.x * camScroll.X - camWidth / 2), (int)(cam2.y * camScroll.Y - camHeight / 2), camWidth, camHeight);

			var edited = false;
			if (self.X - self.Width / 2 > camRect.Right)
			{
				self.X = camRect.Left - self.Width / 2;
				self.Y = camRect.Top + Utility.Randomize(camRect.Height);
				pos.X = self.X;
				edited = true;
			}
			if (self.X + self.Width / 2 < camRect.Left)
			{
				self.X = camRect.Right + self.Width / 2;
				self.Y = camRect.Top + Utility.Randomize(camRect.Height);
				pos.X = self.X;
				edited = true;
			}
			// Vertical checks use the full height as margin, while horizontal checks use half the
			// width.
			if (self.Y - self.Height > camRect.Bottom)
			{
				self.Y = camRect.Top - self.Height / 2;
				pos.Y = self.Y;
				edited = true;
			}
			if (self.Y + self.Height < camRect.Top)
			{
				self.Y = camRect.Bottom + self.Height / 2;
				pos.Y = self.Y;
				edited = true;
			}
			if (edited)
			{
				var dist = 2f * (layer.scrollingCoeff.X + layer.scrollingCoeff.Y) / 2f;
				var angle = Geometry.Rad(45) + Utility.Randomize(Geometry.Rad(90));
				move = Geometry.ToVector(dist, angle);
			}
		}
	}
}
