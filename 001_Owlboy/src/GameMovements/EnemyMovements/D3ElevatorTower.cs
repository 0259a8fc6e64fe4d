/*
 * Stages a tower collapse. The collapse animator owns six debris spawners, each a pool of one
 * debris kind on one parallax layer, and in LoadAdditionalContent it finds the tower background
 * and a BackgroundMountain and gives every spawner and pooled piece a back-reference to itself.
 * Explode triggers a flash, shake and sound, changes collision, fires a burst from each spawner,
 * switches off the wall layers and background, and shows the mountain. From then on Update ticks
 * each spawner and raises the shared SpiralStrength that debris reads as sideways acceleration; it
 * also moves the wall offset and screen fade each frame. BackgroundMountain drifts at a set speed
 * and sheds rubble from its bottom edge.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class D3ElevatorTowerCollapse : SpriteAnimator
	{
		/// <summary>
		/// Spawner backed by a pool of T; after each spawn the gap is multiplied by the manager's
		/// IntervalMultiplier, so with 1.01 an interval of 15 becomes 15.15 and then 15.30,
		/// truncated to whole frames for the timer.
		/// </summary>
		private class DebrisSpawner<T> : DebrisSpawner, ITickable
			where T : ExplodedDebris
		{
			private readonly Pool<ReuseSprite> pool;
			private readonly SpriteList layer;
			private float interval;
			private int timer;

			public DebrisSpawner(Level level, int capacity, string texture, int width, int height, SpriteList layer, int interval, SpawnArea spawnArea) 
				: base(level, layer, spawnArea)
			{
				this.interval = interval;
				this.layer = layer;
				pool = Pool.Populate<T>(level, capacity, texture, width, height);
			}
			
			public override void SetManager(D3ElevatorTowerCollapse manager)
			{
				base.SetManager(manager);
				// Debris reads SpiralStrength through Manager, so SetManager has to run, as
				// LoadAdditionalContent does, before any pooled piece updates.
				foreach (var debris in pool)
				{
					debris.MustGetAnimator<ExplodedDebris>().Manager = manager;
				}
			}

			public override void Tick()
			{
				timer--;
				if (timer <= 0)
				{
					var layerVp = GetLayerViewport(layer);
					var spawnRect = GetSpawnRect(layerVp);

					pool.PlaceParticle(spawnRect, layer);

					interval *= manager.IntervalMultiplier;
					timer = (int)interval;
				}
			}

			public override void Explode(int amount)
			{
				var layerVp = GetLayerViewport(layer);
				var spawnRect = GetSpawnRect(layerVp, SpawnArea.FullScreen);
				// Enlarges the burst when the interval is below 15: amount 50 with interval 10
				// gives 50 / 0.667 = 75 pieces, while intervals of 15 or more keep 50.
				int realAmount = (int)(amount / Utility.Min(interval / 15, 1f));
				pool.PlaceSeveral(spawnRect, realAmount, layer);
			}

			private Rectangle GetLayerViewport(SpriteList layer)
			{
				return level.cam.GetLayerAdjustedViewRect(layer);
			}
		}

        private class BrickDebris : ExplodedDebris
		{
			public BrickDebris(Level level, TextureSprite self) 
				: base(level, self)
			{
				// Upward acceleration is 0.04 less a random amount, and a random frame of the
				// 28-pixel-wide strip is chosen.
				accel = 0.04f - Utility.Randomize(0.03f);
				self.TexRenderer.SetSourceRectX( 28 * Utility.Randomize(6) );
			}

			public override float AccelFromSpiral
			{
				get
				{
					return Manager.SpiralStrength;
				}
			}
			
			public override void Update(Sprite parent)
			{
				// Pushed sideways by the spiral before the base update moves it.
				velocity.X += AccelFromSpiral;
				base.Update(parent);
			}
		}
		
		private class SideWallDebris : ExplodedDebris
		{
			public SideWallDebris(Level level, TextureSprite self) 
				: base(level, self)
			{			
				self.Tint = Color.Gray;
				self.TexRenderer.SetSourceRectX( self.Width * Utility.Randomize(4) );
				// A random z order spreads wall chunks in front of and behind other sprites on the
				// layer.
				self.zOrder = -1000 + Utility.Randomize(2000);
			}
			public override float AccelFromSpiral
			{
				get
				{
					return 0;
				}
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				velocity.X += AccelFromSpiral;
				base.Update(parent);
			}

		}
		
		/// <summary>
		/// Fixed to the first frame of its strip, replacing the random frame that SideWallDebris
		/// picked.
		/// </summary>
		private class BigSideWallDebris : SideWallDebris
		{
			public BigSideWallDebris(Level level, TextureSprite self) 
				: base(level, self)
			{
				self.TexRenderer.SetSourceRectX(0);
			}
		}
		
		private class ForegroundDebris : ExplodedDebris
		{
			public ForegroundDebris(Level level, TextureSprite self) 
				: base(level, self)
			{
				accel = 0.04f + Utility.Randomize(0.03f);
				self.TexRenderer.SetSourceRectX( self.Width * Utility.Randomize(12) );
				self.Tint = Color.Gray;
			}

			public override float AccelFromSpiral
			{
				get
				{
					// Negated, so foreground debris drifts the opposite way to bricks.
					return -Manager.SpiralStrength;
				}
			}

			public override void Update(Sprite parent)
			{
				velocity.X += AccelFromSpiral;
				
				base.Update(parent);
			}
		}
		
		private class FarFrontDebris : ExplodedDebris
		{
			public FarFrontDebris(Level level, TextureSprite self) 
				: base(level, self)
			{
			}
			
			public override float AccelFromSpiral
			{
				get
				{
					return -Manager.SpiralStrength * 3;
				}
			}

			/// <summary>
			/// Replaces ExplodedDebris.Update with its own motion: a sideways push of six times the
			/// spiral strength, a fixed upward 0.16, the same damping, and removal once fully above
			/// the camera top for its layer.
			/// </summary>
			public override void Update(Sprite parent)
			{
				velocity.X += AccelFromSpiral * 2;
				velocity.Y -= 0.16f;

				velocity *= 0.94f;
				rotateSpeed *= 0.99f;
				self.angle += rotateSpeed;

				UpdatePos();
				
				if (ob.Y + self.Height < level.cam.Top(self.Layer.scrollingCoeff.Y))
				{
					self.destroy();
				}
			}
		}
		
		/// <summary>
		/// Shared debris base: after an optional delay it accelerates upward by accel each frame,
		/// damps velocity by 0.94 and spin by 0.99, and destroys itself once its drawn rectangle is
		/// above the layer-adjusted camera top.
		/// </summary>
		private class ExplodedDebris : BaseParticle
		{
			protected float accel;
			protected float rotateSpeed;

			public ExplodedDebris(Level level, TextureSprite self) 
				: base(level, self)
			{
				self.UpdateOffscreen = true;
				accel = 0.04f;
			}

			public D3ElevatorTowerCollapse Manager { get; set; }
			public int TimeUntilAccelerating { get; set; }

			public virtual float AccelFromSpiral
			{
				get
				{
					return 0;
				}
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				
				if (!active) { return; }

				// TimeUntilAccelerating counts down frames before the upward push starts; Reset
				// sets it to zero.
				if (TimeUntilAccelerating <= 0)
				{
					velocity.Y -= accel;
				}
				else
				{
					TimeUntilAccelerating--;
				}
				
				if (self.RealDestRect.Bottom < level.cam.Top(self.Layer.scrollingCoeff.Y))
				{
					self.destroy();
				}

				velocity *= 0.94f;
				rotateSpeed *= 0.99f;
				self.angle += rotateSpeed;
				
				UpdatePos();
			}

			public override void Reset()
			{
				base.Reset();

				TimeUntilAccelerating = 0;
				velocity = Geometry.ToVector(2, Rad.Random);
				rotateSpeed = (float) Rad.Between(-0.2f, 0.2f);

				// compensate for the spiral, else it will go out of the gameplay area
				float additionalAccel = -AccelFromSpiral * 10000 / self.Layer.scrollingCoeff.X;
				// The shift is the spiral acceleration times 10000 divided by the layer's
				// horizontal scroll coefficient: with SpiralStrength 0.04, a brick on a layer with
				// coefficient 0.5 starts 800 units to the left.
				ob.X += additionalAccel;
			}
		}

		/// <summary>
		/// Layers moved by OffsetX during shakes and switched off on explosion.
		/// </summary>
		private readonly ShiftableSpriteList[] wallLayers;
		private readonly DebrisSpawner[] debrisSpawners;
		
		private D3ElevBackgroundManager towerBackground;
		private BackgroundMountain mountain;
		private bool exploded;
		private float wallOffsetX;
		private float backBufferFade;
		private int wallShakeCooldown;
		private int fadeDelay;

		public D3ElevatorTowerCollapse(Level level, TextureSprite self) 
			: base(level, self)
		{
			SpriteList layerBack = level.layerDictionary["parallaxLayer1"];
			SpriteList layerFront = level.spriteLayer;
			SpriteList layerFrontest = level.layerDictionary["frontParallax"];
			SpriteList layerFarFront = level.layerDictionary["para15"];
			// Darkens the farthest-front layer with a near-black blend at alpha 0.9.
			var darkShader = new BlendColorShader(_spriteHandler, Color.FromNonPremultiplied(10, 10, 10, 255), 1.0f);
			darkShader.Active = true;
			darkShader.LoadEffect();
			darkShader.Alpha = 0.9f;
			layerFarFront.LayerShader = darkShader;
			
			// Each spawn makes the next gap 1% longer.
			IntervalMultiplier = 1.01f;
			
			var brick = new DebrisSpawner<BrickDebris>(level, 200, "Levels\\Strato\\yellowBrickSmall_28x22_strip6", 28, 22, layerBack, 15, SpawnArea.Bottom);
			var brick2 = new DebrisSpawner<BrickDebris>(level, 200, "Levels\\Strato\\yellowBrickSmall_28x22_strip6", 28, 22, layerBack, 10, SpawnArea.Bottom);
			var sideWall = new DebrisSpawner<BigSideWallDebris>(level, 100, "Levels\\Dungeon3\\libraryledgeside", 56, 104, layerFront, 80, SpawnArea.Sides);
			var sideWall2 = new DebrisSpawner<SideWallDebris>(level, 100, "Levels\\Strato\\fallingrockbig_46x41_strip4", 46, 41, layerFront, 30, SpawnArea.Sides);
			var frontDebris = new DebrisSpawner<ForegroundDebris>(level, 100, "Levels\\Strato\\fallingRock_54x41_strip12", 54, 41, layerFrontest, 10, SpawnArea.Bottom);
			var farFrontDebris = new DebrisSpawner<FarFrontDebris>(level, 20, "Levels\\Strato\\wallPara1-3", 114, 96, layerFarFront, 180, SpawnArea.Bottom);
			
			debrisSpawners = new DebrisSpawner[] { brick, brick2, sideWall, sideWall2, frontDebris, farFrontDebris };

			SpriteList layerBackLayer = level.layerDictionary["backLayer"];
			SpriteList layerWallLayer = level.layerDictionary["wallLayer"];

			// Both layers must be ShiftableSpriteList instances, otherwise the cast throws.
			wallLayers = new[] {layerBackLayer, layerWallLayer}.Select(layer => (ShiftableSpriteList)layer).ToArray();
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			// BackgroundMountain registers itself as an interactor in its own constructor, which
			// lets it be found here.
			mountain = level.Interactors.Is<BackgroundMountain>();
			towerBackground = level.Interactors.Is<D3ElevBackgroundManager>();
			foreach (var d in debrisSpawners)
			{
				d.SetManager(this);
			}
		}

		public float SpiralStrength { get; set; }
		public float IntervalMultiplier { get; set; }
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			
			if (!active) { return; }

			if (exploded)
			{
				foreach (var spawner in debrisSpawners)
				{
					spawner.Tick();
				}

				// After the explosion the spiral grows by 0.00002 each frame.
				SpiralStrength += 0.00002f;
				SpiralStrength = Utility.Max(SpiralStrength, 0.04f);
			}

			if (wallShakeCooldown > 0)
			{
				wallShakeCooldown--;
				if (wallShakeCooldown == 0)
				{
					wallOffsetX = -wallOffsetX;
					wallShakeCooldown = 0;
				}
			}

			// Steps the wall offset by 0.05 each frame; layers take it truncated to int, so an
			// offset below 1 in size leaves the walls unmoved.
			wallOffsetX = Utility.StepTowards(wallOffsetX, 0.05f);

			foreach (var wallLayer in wallLayers)
			{
				wallLayer.OffsetX = (int)wallOffsetX;
			}
			
			// Explode sets backBufferFade to 1 and the delay to 60; after the delay it steps by
			// 0.01 per frame and is written to ScreenFade scaled to 0-255 and clamped.
			if (backBufferFade != 0)
			{
				fadeDelay--;
				if (fadeDelay <= 0)
				{
					backBufferFade = Utility.StepTowards(backBufferFade, 0.01f);
				
					level.MainGameFrame.ScreenFade = (int)Utility.Clamp(255 * backBufferFade, 0f, 255);
				}
			}
		}

		private void DelayAcceleration(ReuseSprite debris)
		{
			var exploded = debris.MustGetAnimator<ExplodedDebris>();
			exploded.TimeUntilAccelerating = Utility.Randomize(180);
		}

		public void ShakeWalls(float force)
		{
			wallOffsetX = force;
		}

		/// <summary>
		/// Uses towerBackground and mountain, so it has to be called after LoadAdditionalContent.
		/// </summary>
		public void Explode()
		{
			exploded = true;
			SpriteList parallaxLayer = level.layerDictionary["parallaxLayer5"];
			parallaxLayer.Active = false;

			AudioManager.PlaySound("D3ElevatorTowerCollapseExplode", "sndExplosionSmall");
			level.cam.SetWildShake(12, 0.2f, 3);
			level.MainGameFrame.SetScreenFlashEffect(Color.White, 1, 0);
			backBufferFade = 1;
			fadeDelay = 60;

			level.AddCollision(33, 6233, 33, 6242);
			level.RemoveCollision(38, 6073, 38, 6242);
			level.RemoveCollision(69, 6073, 69, 6242);

			foreach (var spawner in debrisSpawners)
			{
				spawner.Explode(50);
			}
			
			foreach (var wallLayer in wallLayers)
			{
				wallLayer.Active = false;
			}

			towerBackground.Destroy();
			towerBackground.active = false;
			
			// The mountain appears 160 units above the view's vertical centre and then moves down
			// 0.06 per frame.
			mountain.ShowAt(level.cam.ViewRect.Center.Y - 160, 0.06f);
		}
	

		private void SetParallaxProperties(ReuseSprite spr)
		{
			Vector2 scrollingCoeff = spr.Layer.scrollingCoeff;
			int oldPos = (int)(255 * (0.8f - scrollingCoeff.Y / 3));
			spr.Tint = Color.FromNonPremultiplied(255 - oldPos, 255 - oldPos, 255, 255);
		}

		private enum SpawnArea
		{
			FullScreen,
			Sides,
			Bottom
		}

		private abstract class DebrisSpawner : SpriteAnimator
		{
			private readonly SpawnArea spawnArea;
			private readonly SpriteList layer;
			protected D3ElevatorTowerCollapse manager;

			protected DebrisSpawner(Level level, SpriteList layer, SpawnArea spawnArea) : base(level)
			{
				this.spawnArea = spawnArea;
				this.layer = layer;
			}

			public abstract void Explode(int amount);

			public abstract void Tick();

			public virtual void SetManager(D3ElevatorTowerCollapse manager)
			{
				this.manager = manager;
			}

			/// <summary>
			/// Builds the rectangle in which pooled debris appears from the layer's view rectangle,
			/// using the spawner's own area unless one is passed.
			/// </summary>
			protected Rectangle GetSpawnRect(Rectangle spawnRect, SpawnArea? customSpawnArea = null)
			{
				customSpawnArea = customSpawnArea ?? this.spawnArea;

				switch (customSpawnArea)
				{
					case SpawnArea.FullScreen:
						// Inflated by 100 vertically and moved down 100, so a burst covers the
						// view and the area below it.
						return spawnRect.WithInflate(0, 100).WithOffset(0, 100);
					case SpawnArea.Sides:
						bool spawnLeft = Utility.Randomize(1f) > 0.5f;
						// Offset below the view is its height plus 200 times the layer's vertical
						// scroll coefficient: a 720-high view with coefficient 1 gives 920, and
						// the strip is 100 wide at the left or right edge, chosen at random.
						int offset = spawnRect.Height + (int)(200f * layer.scrollingCoeff.Y);
						if (spawnLeft)
						{
							return spawnRect.WithOffset(0, offset).WithWidth(100);
						}
						else
						{
							return spawnRect.WithOffset(spawnRect.Width - 100, offset).WithWidth(100);
						}
					case SpawnArea.Bottom:
						// A one-high line below the view, widened by 1000 times SpiralStrength, so
						// 0.04 widens it by 40 and the spawn area follows the growing drift.
						int inflate = (int)(1000f * manager.SpiralStrength);
						int offsetY = spawnRect.Height + (int)(200f * layer.scrollingCoeff.Y);
						return spawnRect.WithInflate(inflate, 0).WithOffset(0, offsetY).WithHeight(1);
				}

				throw new Exception("Unhandled SpawnArea");
			}
		}
	}

	/// <summary>
	/// Hidden until ShowAt makes it opaque; each Update moves it by speed, which stays zero until
	/// ShowAt, and every 60 frames places a rubble particle along its bottom edge.
	/// </summary>
	public class BackgroundMountain : SpriteAnimator
	{
		private class BackgroundMountainDebris : BaseParticle
		{
			static readonly Color[] Colors = new[]
			{
				new Color(0 ,0, 0, 255),
				new Color(40, 0, 0, 255),
				new Color(80, 0, 0, 255),
				new Color(120, 0, 0, 255),
			};
			
			public BackgroundMountainDebris(Level level, TextureSprite self) 
				: base(level, self)
			{
				// Rubble rises slowly and is destroyed once 4 units above the camera top.
				velocity.Y = -0.2f - Utility.Randomize(0.1f);
				self.Tint = Colors.GetRandomItem();
			}
			
			public override void Update(Sprite parent)
			{
				base.Update(parent);
				
				UpdatePos();
				
				if (ob.Y < level.cam.Top() - 4)
				{
					self.destroy();
				}
			}
		}
		
		private readonly Pool<ReuseSprite> debris;

		private float y;
		private float speed;
		private int spawnParticle;

		public BackgroundMountain(Level level, TextureSprite self) : base(level, self)
		{
			debris = Pool.Populate<BackgroundMountainDebris>(level, 50, "Levels\\Dungeon1\\_Pillars\\rubbleType1_19x19_strip2", 19, 19);
			
			y = self.Y;
			self.Alpha = 0;
			level.AddToInteractors(this);
		}

		public void ShowAt(int y, float speed)
		{
			this.speed = speed;
			this.y = y;
			
			self.Alpha = 1;

			// ShowAt also scatters 20 rubble particles within the mountain's drawn rectangle.
			for (int i = 0; i < 20; i++)
			{
				debris.PlaceParticle(self.RealDestRect, self.Layer);
			}
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			
			if (!active) { return; }

			y += speed;
			self.Y = (int)y;

			spawnParticle--;
			if (spawnParticle <= 0)
			{
				spawnParticle = 60;
				Rectangle rect = self.RealDestRect;
				Rectangle spawnRect = rect.WithOffset(0, rect.Height).WithHeight(1);
				debris.PlaceParticle(spawnRect, self.Layer);
			}
		}
	}
}
