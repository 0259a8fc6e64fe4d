/*
 * Manages rising brick platforms and their break particles, and updates and draws the platforms
 * only while its update area (first defined rectangle) is in camera view. Every 40 frames it
 * places a pooled platform on the spawn line (second defined rectangle), at the next fraction of
 * its width from a fixed pattern. Each platform speeds upward and is destroyed once it leaves the
 * update area. If its top reaches an obstacle tile, it is destroyed and also throws five brick
 * particles. Platforms reach the manager through Manager, which the constructor sets on every
 * pooled platform.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class D3PlatformFloater : SpriteManager
	{
		public D3PlatformFloater(Level level, TextureSprite self) : base(level, self)
		{
			toUpdate = new FastClearList<Sprite>();
			updateArea = self.definedRectangles[0];
			spawnArea = self.definedRectangles[1];
			// Only the X, Width and Y of the spawn rectangle are used, so it is reduced to a line.
			spawnArea.Height = 1;
			spawnPattern = new Pattern<float>(new float[]
			{
				0f,
				0.2f,
				0.4f,
				0.6f,
				0.8f,
				1f
			});
			brickParticles = Pool.Populate<LeapingParticle>(level, 50, "levels\\level1\\block-small", 15, 14);
			platforms = Pool.Populate<D3FloatingPlatform>(level, 20, "levels\\level2\\brick2", 42, 36);
			foreach (ReuseSprite reuseSprite in platforms)
			{
				reuseSprite.MustGetAnimator<D3FloatingPlatform>().Manager = this;
			}
		}

		public override void Update(Sprite parent)
		{
			ClearDrawList();
			if (level.cam.IsInCurrentView(updateArea))
			{
				timer--;
				if (timer <= 0)
				{
					// Example: with X 100 and Width 200, the pattern values 0, 0.2 … 1 give x =
					// 100, 140, 180, 220, 260, 300.
					int x = (int)(spawnArea.X + spawnArea.Width * spawnPattern.GetNext());
					platforms.PlaceParticle(x, spawnArea.Y, this);
					timer = 40;
				}
				// Active platforms are copied into toUpdate before any is updated, so the update
				// loop runs over a fixed set even if an update destroys a platform.
				toUpdate.Clear();
				foreach (ReuseSprite reuseSprite in platforms.ActiveParticles)
				{
					toUpdate.Add(reuseSprite);
					AddToDrawList(reuseSprite);
				}
				foreach (Sprite sprite in toUpdate)
				{
					UpdateSprite(sprite);
				}
			}
			// Runs even when the area is out of view, so destroyed platforms are still cleared.
			RemoveDestroyedSprites();
		}

		public bool Intersects(Sprite sprite)
		{
			return sprite.CollidesWith(updateArea);
		}

		private readonly FastClearList<Sprite> toUpdate;

		private readonly Pool<ReuseSprite> platforms;

		private readonly Rectangle updateArea;

		private readonly Rectangle spawnArea;

		private readonly Pattern<float> spawnPattern;

		private readonly Pool<ReuseSprite> brickParticles;

		private int timer;

		private class D3FloatingPlatform : BaseParticle
		{
			public D3FloatingPlatform(Level level, TextureSprite self) : base(level, self)
			{
				self.setOriginMiddle();
				// Box 42 wide and 26 high, centred horizontally and starting 10 pixels above the
				// sprite's centre.
				self.SetCollisionDefinition(-21, -10, 42, 26);
				self.SetObstacleRect(self.collisionDefinition);
				self.ObstacleEnabled = true;
				self.spriteID = "FloatingPlatform" + GameInfo.UniqueSpriteId;
			}

			public D3PlatformFloater Manager { private get; set; }

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				// An upward push of 0.04 per frame with 0.98 damping tends toward a speed of
				// -0.04×0.98/0.02 = -1.96 pixels per frame.
				velocity.Y -= 0.04f;
				velocity *= 0.98f;
				UpdatePos();
				if (!Manager.Intersects(self))
				{
					self.destroy();
				}
				if (ColTop)
				{
					self.destroy();
					Break();
				}
			}

			private void Break()
			{
				Manager.brickParticles.PlaceSeveral(self.Pos, 5, level.spriteLayer);
			}

			private bool ColTop
			{
				get
				{
					// Tests a single tile, at the horizontal centre of the platform's top edge.
					return level.col.IsObstacleTile(self.DestinationRect.Center.X, self.DestinationRect.Top);
				}
			}

			public override void Reset()
			{
				base.Reset();
				velocity = Vector2.Zero;
				// Reset runs on each reuse from the pool, so the platform is registered as an
				// obstacle every time it is placed.
				level.AddToObstacleList(self);
			}
		}
	}
}
