/*
 * Keeps a fixed set of snowflakes on each parallax layer filling the camera view, each layer with
 * its own texture, size and fall limits. SnowflakeSpawnerBase eases a shared windStrength toward
 * random targets, and every flake adds it to its position. SnowflakeSpawner resolves its layers in
 * LoadAdditionalContent and spawns 40 flakes per layer when its first timer runs out. After that,
 * every 60 ticks it makes one flake per layer fade, in round-robin order. Flakes wrap around their
 * layer's view bounds, which SnowflakeLayerCamInfo recomputes every tick, so they are recycled and
 * never destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.PositionStructExtensions;

namespace Owlboy.GameMovements.Movements
{
	public class SnowflakeSpawnerBase : SpriteAnimator
	{
		public float windStrength;
		public float windTarget = 0;
		public int windTimer = 120;

		public SnowflakeSpawnerBase(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			windTimer--;
			if (windTimer <= 0)
			{
				// A new target comes every 300 to 419 ticks, drawn from (-0.5, 0.5]. At 0.001 per
				// tick, swinging from -0.4 to 0.4 takes 800 ticks, so the wind often has not
				// reached one target before the next is picked.
				windTimer = 300 + GameInfo.random.Next(120);
				windTarget = 0.5f - (float)GameInfo.random.NextDouble() * 1;
			}

			if (windStrength < windTarget)
			{
				windStrength += 0.001f;
				if (windStrength >= windTarget)
				{
					windStrength = windTarget;
				}
			}
			else if (windStrength > windTarget)
			{
				windStrength -= 0.001f;
				if (windStrength <= windTarget)
				{
					windStrength = windTarget;
				}
			}

			base.Update(parent);
		}
	}

	/// <summary>
	/// This draws the snow "all over the view."
	/// Unfortunately, the only way to search through all the layers presented by the level (which ideally we want to do)
	/// is to parse through them and then check each level against the scrolling coefficients and manually calculate their
	/// camera area every tick that we want the flakes to spawn. Since we don't *actually* know the parallax formula (who does
	/// without spending days reconstructing it???), then we have to hack it in and hope it works.
	/// </summary>
	public class SnowflakeSpawner : SnowflakeSpawnerBase
	{
		int timer = 30;
		bool spawnedFirstFlakes = false;
		int viewLeft, viewRight, viewTop, viewBottom;
		int viewW, viewH;

		SpriteList[] layers;
		SnowLayerInfo[] spawnLayerInfos;

		Queue<SnowFlakeMovement>[] layerFadeOrders;
		SnowflakeLayerCamInfo[] camInfos;

		public SnowflakeSpawner(Level level, TextureSprite self) : base(level, self)
		{
		}

		public override void LoadAdditionalContent()
		{
			// The order GetSpawnLayers returns fixes the index shared by layers, layerFadeOrders
			// and camInfos. Each layerName must exist in level.layerDictionary.
			spawnLayerInfos = GetSpawnLayers();
			layerFadeOrders = new Queue<SnowFlakeMovement>[spawnLayerInfos.Length];
			layers = new SpriteList[spawnLayerInfos.Length];
			for (var i = 0; i < layers.Length; i++)
			{
				var spawnLayerInfo = spawnLayerInfos[i];
				layers[i] = level.layerDictionary[spawnLayerInfo.layerName];
				layerFadeOrders[i] = new Queue<SnowFlakeMovement>();
			}
			camInfos = new SnowflakeLayerCamInfo[layers.Length];
			for (var i = 0; i < layers.Length; i++)
			{
				var spriteList = layers[i];
				camInfos[i] = new SnowflakeLayerCamInfo(level, spriteList);
			}
			base.LoadAdditionalContent();
		}

		protected struct SnowLayerInfo
		{
			public readonly string layerName;
			public readonly string textureName;
			public readonly int textureSize;

			public readonly float maxVelocity;
			public readonly float gravity;

			public SnowLayerInfo(string layerName, string textureName, int textureSize, float maxVelocity, float gravity)
			{
				this.layerName = layerName;
				this.textureName = textureName;
				this.textureSize = textureSize;
				this.maxVelocity = maxVelocity;
				this.gravity = gravity;
			}
		}

		/// <summary>
		/// Each entry gives the layer name, texture, texture size, maxVelocity and gravity.
		/// Subclasses override this method to snow on other layers.
		/// </summary>
		protected virtual SnowLayerInfo[] GetSpawnLayers()
		{
			var layerInfos = new List<SnowLayerInfo>();
			layerInfos.Add(new SnowLayerInfo("015", "sprSnowFlake_1x1", 1, -0.1f, -0.0001f));
			layerInfos.Add(new SnowLayerInfo("02", "sprSnowFlake_1x1", 1, -0.2f, -0.0002f));
			layerInfos.Add(new SnowLayerInfo("backLayer", "sprSnowFlake_1x1", 1, -1f, -0.0005f));
			layerInfos.Add(new SnowLayerInfo("frontLayer", "sprSnowFlake_3x3", 3, -3f, -0.001f));
			return layerInfos.ToArray();
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// timer starts at 30, so the 30th update spawns the first flakes. The camera view is
			// captured only at that moment and used for their placement.
			timer--;
			if (timer <= 0)
			{
				if (!spawnedFirstFlakes)
				{
					timer = 45;
					spawnedFirstFlakes = true;
					viewLeft = level.cam.getLeftScreenX();
					viewRight = level.cam.getRightScreenX();
					viewTop = level.cam.getTopScreenY();
					viewBottom = level.cam.getBottomScreenY();
					viewW = level.cam.getRealScreenWidth();
					viewH = level.cam.getRealScreenHeight();
					// Forty rounds over all layers: the four default layers get 160 flakes, and
					// each queue holds 40.
					for (var i = 0; i < 40; i++)
					{
						for (var layerIndex = 0; layerIndex < spawnLayerInfos.Length; layerIndex++)
						{
							var spawnLayerInfo = spawnLayerInfos[layerIndex];
							var camInfo = camInfos[layerIndex];
							var spriteList = layers[layerIndex];
							var flakeOrder = layerFadeOrders[layerIndex];
							var textureName = spawnLayerInfo.textureName;
							var textureSize = spawnLayerInfo.textureSize;
							var maxVelocity = spawnLayerInfo.maxVelocity;
							var gravity = spawnLayerInfo.gravity;
							var flakeMovement = CreateFlakeEverywhere(spriteList,
								textureName, textureSize, maxVelocity, gravity, camInfo);
							flakeOrder.Enqueue(flakeMovement);
						}
					}
				}

				// Every 60 ticks, one flake per layer is dequeued, told to fade and put back at
				// the end. With 40 flakes, a given flake is picked every 2400 ticks, longer than
				// the 1000 ticks a fade from alpha 1 takes.
				timer = 60;
				foreach (var flakeOrder in layerFadeOrders)
				{
					var flakeMovement = flakeOrder.Dequeue();
					flakeMovement.FadeOut();
					flakeOrder.Enqueue(flakeMovement);
				}
			}
			// Bounds are refreshed every tick from the first one, so they are set long before the
			// first flakes read them.
			foreach (var camInfo in camInfos)
			{
				camInfo.UpdateBounds();
			}
		}

		SnowFlakeMovement CreateFlakeEverywhere(SpriteList layer, string spriteName, int spriteSize, float maxVelocity, float gravity, SnowflakeLayerCamInfo camInfo)
		{
			var scroll = layer.scrollingCoeff.X;
			var flake = new TextureSprite(_spriteHandler, spriteName, spriteSize, spriteSize);
			flake.SpriteRenderer.loadTexture();
			// Position is drawn across the view divided by scroll, then multiplied by scroll once
			// the sprite is on its layer. Example: viewLeft 100, viewW 640, scroll 0.5 and a
			// random 0.5 give 100 + 640 = 740, then 370. The layer's scrolling coefficient must be
			// nonzero.
			flake.X = viewLeft + (int) (GameInfo.random.NextDouble() * viewW / scroll);
			flake.Y = viewTop + (int) (GameInfo.random.NextDouble() * viewH / scroll);
			flake.setOriginBottom();

			// Initial vertical speed lies in (-0.25, 0].
			var startSpeed = (float) (GameInfo.random.NextDouble() * -0.25);
			var flakeMovement = new SnowFlakeMovement(level, flake, new Vector2(0, startSpeed), this, camInfo);
			flakeMovement.maxVelocity = maxVelocity;
			flakeMovement.gravity = gravity;
			flakeMovement.scroll = scroll;
			flake.AddAnimator(flakeMovement);

			var frameAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
			frameAnimator.setAnimationDetails(0, 5, -1, 0, 0.12f + Utility.Randomize(0.08f), -1, "", 0, null);
			// A random start frame and a speed of 0.12 plus Randomize(0.08) keep the flakes from
			// animating in step.
			frameAnimator.CurrentFrame = Utility.Randomize(5);
			frameAnimator.active = true;
			frameAnimator.Loop = true;
			flake.AddAnimator(frameAnimator);

			layer.AddSprite(flake);
			flake.X = (int) (flake.X * scroll);
			flake.Y = (int) (flake.Y * scroll);
			// pos is resynced here, because the SnowFlakeMovement constructor copied the position
			// before scaling.
			flakeMovement.pos.X = flake.X;
			flakeMovement.pos.Y = flake.Y;
			return flakeMovement;
		}

		class SnowflakeLayerCamInfo
		{
			readonly Level level;
			readonly SpriteList spriteList;
			public int left, right, top, bot;
			public int width, height;

			public SnowflakeLayerCamInfo(Level level, SpriteList spriteList)
			{
				this.level = level;
				this.spriteList = spriteList;
			}

			/// <summary>
			/// Camera edges in this layer's parallax space, from its scrolling coefficients. Width
			/// and height follow as right minus left and bot minus top.
			/// </summary>
			public void UpdateBounds()
			{
				left = level.cam.Left(spriteList.scrollingCoeff.X);
				right = level.cam.Right(spriteList.scrollingCoeff.X);
				top = level.cam.Top(spriteList.scrollingCoeff.Y);
				bot = level.cam.Bottom(spriteList.scrollingCoeff.Y);
				width = right - left;
				height = bot - top;
			}
		}

		class SnowFlakeMovement : SpriteAnimator
		{
			public float maxVelocity = -2;
			public float gravity = -0.001f;
			public float scroll = 1.0f;
			public Vector2 pos;
			public Vector2 velocity;
			public bool deleteWhenOutside;
			int fadeTimer = 600;
			bool fading = false;
			Rectangle lastView = new Rectangle(0, 0, 0, 0);
			SnowflakeSpawner master;
			SnowflakeLayerCamInfo camInfo;
			LevelManagerDungeonPirate levelManagerMothership;

			public SnowFlakeMovement(Level level, TextureSprite self, Vector2 velocity, SnowflakeSpawner master, SnowflakeLayerCamInfo camInfo) : base(level, self)
			{
				self.UpdateOffscreen = true;
				pos = new Vector2(self.X, self.Y);
				this.velocity = velocity;
				this.master = master;
				this.camInfo = camInfo;
				// Looks for an NPC named "LevelManager" carrying LevelManagerDungeonPirate.
				// Without one, the flake only follows its own gravity.
				if (level.npcList.ContainsKey("LevelManager"))
				{
					var ship = level.npcList["LevelManager"];
					if (ship != null)
					{
						var optionalComponent = ship.TryGetAnimator<LevelManagerDungeonPirate>();
						if (optionalComponent.HasValue)
						{
							levelManagerMothership = optionalComponent.Value;
						}
					}
				}
			}

			public void FadeOut()
			{
				fading = true;
			}

			public override void Update(Sprite parent)
			{
				if (active)
				{
					//Make x wind decelerate.
					if (velocity.X > 0)
					{
						velocity.X -= 0.01f;
						if (velocity.X <= 0)
						{
							velocity.X = 0;
						}
					}
					else if (velocity.X < 0)
					{
						velocity.X += 0.01f;
						if (velocity.X >= 0)
						{
							velocity.X = 0;
						}
					}

					// During ship takeoff, vertical speed is replaced by the ship speed each tick,
					// which bypasses gravity and the cap.
					if (levelManagerMothership != null && levelManagerMothership.ShipTakeoff)
					{
						velocity.Y = levelManagerMothership.GetShipSpeed();
					}
					//Normal gravity.
					else if (velocity.Y > maxVelocity)
					{
						velocity.Y += gravity;
					}

					pos += velocity;
					if (master != null)
					{
						pos.X += master.windStrength;
					}

					var left = camInfo.left;
					var right = camInfo.right;
					var top = camInfo.top;
					var bot = camInfo.bot;
					var width = camInfo.width;
					var height = camInfo.height;

					// A flake more than 10 units past an edge reappears on the opposite side. The
					// respawn strip is at least the view width, because Max takes the larger of
					// camera movement and width: with width 640 and a 5-unit camera move, it spans
					// 640.
					if (pos.X - 10 > right)
					{
						var movedX = left - lastView.Left;
						movedX = Utility.Max(Utility.Abs(movedX), width);
						pos = new Vector2(left + Utility.Randomize(movedX), top + Utility.Randomize(height));
					}
					if (pos.X + 10 < left)
					{
						var movedX = right - lastView.Right;
						movedX = Utility.Max(Utility.Abs(movedX), width);
						pos = new Vector2(right - Utility.Randomize(movedX), top + Utility.Randomize(height));
					}
					var updateVelocity = false;
					// Vertical wraps set updateVelocity, so a recycled flake gets a fresh vertical
					// speed.
					if (pos.Y + 10 < top)
					{
						var movedY = top - lastView.Top;
						movedY = Utility.Max(Utility.Abs(movedY), height);
						pos = new Vector2(left + Utility.Randomize(width), bot - Utility.Randomize(movedY));
						updateVelocity = true;
					}
					if (pos.Y - 10 > bot)
					{
						var movedY = bot - lastView.Bottom;
						movedY = Utility.Max(Utility.Abs(movedY), height);
						pos = new Vector2(left + Utility.Randomize(width), top + Utility.Randomize(movedY));
						updateVelocity = true;
					}
					self.X = (int) pos.X;
					self.Y = (int) pos.Y;

					// Saved after the wrap checks, so next tick's checks measure camera movement
					// since this tick.
					lastView = new Rectangle(left, top, right - left, bot - top);

					if (fading)
					{
						// Fading at 0.001 per tick takes 1000 ticks from alpha 1. The flake then
						// restarts on the bottom edge at full alpha with a new speed.
						self.Alpha -= 0.001f;
						if (self.Alpha <= 0)
						{
							pos = new Vector2(left + Utility.Randomize(width), bot);
							self.Alpha = 1;
							updateVelocity = true;
							fading = false;
						}
					}

					if (updateVelocity)
					{
						velocity.Y = Utility.Randomize(1f) * -0.25f;
					}
				}
			}
		}
	}
}
