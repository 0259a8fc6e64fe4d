/*
 * An ice block drawn from background tiles that melts when a shotgun blast hits it. While melting,
 * its height shrinks by meltSpeed each update, it fades once shorter than 70, it gives off steam
 * every 10 ticks, and it destroys itself when fully transparent. An optional event is registered
 * at construction and started both when melting begins and on destruction.
 */
using System.Linq;

using GamedevUtility;
using Microsoft.Xna.Framework;


using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class MeltableIce : BaseEnemyMovement
	{
		/// <summary>
		/// All unnamed arguments after the first, which is the layer name.
		/// </summary>
		private readonly string[] backdrops;
		private readonly string layerName;

		// MOTION
		private bool melting = false;
		/// <summary>
		/// Height lost per update; it defaults to 0.5.
		/// </summary>
		private float meltSpeed;

		/// <summary>
		/// Empty until the first visible update, when the destination rectangle's height is
		/// captured.
		/// </summary>
		private Option<float> height;

		// EVENTS
		private Option<string> eventName;

		private Rectangle tilesRect;

		public MeltableIce(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			meltSpeed = args.GetMaybe<float>("meltSpeed").OrElse(.5f);

			eventName = args.GetMaybe<string>("event");
			eventName.Try(AddEvent);

			{
				var unnamedArgs = args.UnnamedArgs;
				this.layerName = unnamedArgs[0];
				this.backdrops = unnamedArgs.Skip(1).ToArray();
			}
			PermanentDeath = true;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			var pos = Vector2.Zero;
			var renderRect = Rectangle.Empty;
			// Requires three defined rectangles: tile origin, render area and tile rectangle, in
			// that order.
			pos = self.definedRectangles[0].ToVector2();

			renderRect = self.definedRectangles[1];

			tilesRect = self.definedRectangles[2];

			var tiles = new BackgroundTileCombiner(level: level, origin: pos, layerName: layerName, backdrops: backdrops);
			self.SpriteRenderer = new TileCombinerRenderer(level, tiles, renderRect);

			self.Layer.RendertargetModifiedSprites.Add(self);
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

			// Only this bullet type starts melting; any other bullet gets only the base damage
			// handling.
			if (bullet.GetBulletType == BulletType.AlphonseShotgunBlast)
			{
				melting = true;
				eventName.Try(StartEvent);
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!height.HasValue && self.Visible)
			{
				height = self.DestinationRect.Height;
			}

			if (melting && height.HasValue)
			{
				var curHeight = height.Value;

				// Example: from a height of 100 at 0.5 per update, the block reaches 70 after 60
				// updates. From full alpha it then fades over 60 more updates while shrinking to
				// about 40.
				curHeight = curHeight.StepTowards(meltSpeed, 0);


				self.SetDestinationRectHeight((int)curHeight);

				if (curHeight < 70)
				{
					self.Alpha -= 1f / 60;
				}

				if (level.ticks % 10 == 0)
				{
					var collisionRect = self.collisionRect;

					// One steam puff per started 100 pixels of width, so a width of 250 gives 3
					// puffs.
					var times = (collisionRect.Width / 100f).Ceil();
					for (var i = 0; i < times; i += 1)
					{
						level.effects.CreateSlowSteamEffect(x: collisionRect.X + collisionRect.Width.Randomize(), y: collisionRect.Y + collisionRect.Height, layer: self.Layer, minScale: 0.5f, maxScale: 1, amount: 1);
					}
				}

				if (self.Alpha <= 0)
				{
					self.destroy();
				}

				height = curHeight;
			}
			UpdateFlashEffect();
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			eventName.Try(StartEvent);
		}

	}
}
