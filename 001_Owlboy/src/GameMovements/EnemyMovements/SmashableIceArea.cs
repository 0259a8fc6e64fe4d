/*
 * An invisible group controller that collects the named SmashableIce and IceChest enemies listed
 * in its arguments. When any of them is deleted, or a fire blast with a source hits the area, it
 * destroys every member and itself. The break throws 15 ice chunks and 25 shards from inside its
 * rectangle and plays a shatter sound. When an event argument was given, it also starts that
 * event.
 */
using System.Linq;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SmashableIceArea : SpriteAnimator, IShootable
	{
		public bool IgnoreAim { get { return false; } }

		readonly string[] iceSpriteNames;
		readonly Pool<ReuseSprite> icePool;
		readonly Pool<ReuseSprite> shardPool;

		List<SmashableIce> iceList;
		List<IceChest> iceChestList;

		string eventOnDestroy;

		public SmashableIceArea(Level level, TextureSprite self, Arguments args)
		:base(level, self)
		{
			// The unnamed arguments are the enemy sprite ids of the grouped ice.
			iceSpriteNames = args.UnnamedArgs.ToArray();

			var maybeEvent = args.GetMaybe<string>("event");
			if (maybeEvent.HasValue)
			{
				eventOnDestroy = maybeEvent.Value;
				AddEvent(eventOnDestroy);
			}

			shardPool = Pool.SharedSprites<IceShardParticle>("iceShards", level, 50, "Effects\\icefragments_44x45", 44, 45);
			icePool = Pool.SharedSprites<SmashableIceParticle>("smashableIce", level, 25, "Effects\\icefragments_44x45", 44, 45);

			self.Visible = true;
			self.Alpha = 0;

			// Adding the sprite only when it is absent keeps the same id from being registered
			// twice.
			if (!level.enemyList.ContainsKey(self.spriteID))
			{
				level.AddToEnemyList(self);
			}

			bulletCollision = BulletCollisionType.Nothing;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			// The first defined rectangle is shifted into sprite-local coordinates and becomes the
			// collision box, so at least one rectangle must be defined.
			var def = self.definedRectangles[0].WithOffset(-self.X, -self.Y);
			self.SetCollisionDefinition(def);

			iceList = new List<SmashableIce>();
			iceChestList = new List<IceChest>();
			foreach (var name in iceSpriteNames)
			{
				var sprite = level.enemyList[name];
				// Names whose sprite has neither animator are skipped.
				var iceOption = sprite.TryGetAnimator<SmashableIce>();
				if (iceOption.HasValue)
				{
					var ice = iceOption.Value;
					iceList.Add(ice);
				}
				else
				{
					var iceChestOption = sprite.TryGetAnimator<IceChest>();
					if (iceChestOption.HasValue)
					{
						var ice = iceChestOption.Value;
						iceChestList.Add(ice);
					}
				}
			}
		}

		public override void Update(Sprite parent)
		{
			foreach (var ice in iceList)
			{
				// Members are polled every frame. Several deleted members in one frame call
				// DestroyIceArea repeatedly, which its own guard absorbs.
				if (ice.self.ShouldDelete())
				{
					DestroyIceArea();
				}
			}
			foreach (var ice in iceChestList)
			{
				if (ice.self.ShouldDelete())
				{
					DestroyIceArea();
				}
			}

			base.Update(parent);
		}

		public BulletCollisionType bulletCollision { get; private set; }
		public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{ }

		public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
		{
			if (action == "fireBlast" && otherMovement != null)
			{
				DestroyIceArea();
				return true;
			}
			return false;
		}

		void DestroyIceArea()
		{
			// Once self is marked for deletion, later calls return here, so the group breaks only
			// once.
			if (self.ShouldDelete())
			{
				return;
			}
			self.destroy();

			// For a 200x100 rectangle at (0, 0), inflating by -20 gives (20, 20, 160, 60), and the
			// shift up makes it (20, 0, 160, 60).
			var area = self.collisionRect;
			area.Inflate(-20, -20);
			area.Y -= 20;

			area.Width 	= Utility.Min(area.Width,  2);
			area.Height = Utility.Min(area.Height, 2);

			if(iceList.Count >0)
			{
				foreach (var ice in iceList)
				{
					ice.self.destroy();
				}
			}
			if(iceChestList.Count >0)
			{
				foreach (var ice in iceChestList)
				{
					ice.self.destroy();
				}
			}

			var dir = Geometry.Rad(190);

			// Chunks fly at 190 degrees, or at 350 degrees when the hero is left of the area's
			// center.
			if (level.hero.X < area.Center.X)
			{
				dir = Geometry.Rad(350);
			}

			for (var i = 0; i < 15; i++)
			{
				var x = area.X + i*area.Width/20;
				var iceRS = icePool.PlaceParticle(x, area.Y + Utility.Randomize(area.Height), self.Layer);
				if (iceRS.HasValue)
				{
					var ice = iceRS.Value;
					var particle = ice.self.MustGetAnimator<SmashableIceParticle>();

					var ang = dir;
					var spd = 3f + Utility.Randomize(3f);
					var vec = Geometry.ToVector(spd, ang);

					// With no obstacle list, the chunk's gravity checks no obstacles, and its
					// gravity force starts from the vertical speed.
					particle.grav.ObstacleList = null;
					particle.hspeed = vec.X;
					particle.vspeed = vec.Y;
					particle.grav.force = vec.Y;
				}
			}

			for (var i = 0; i < 25; i++)
			{
				shardPool.PlaceParticle(area, self.Layer);
			}

			AudioManager.PlaySound("SmashableIceAreaShatter", "IceCrackingCycle");

			if (Utility.IsNotNull(eventOnDestroy))
			{
				StartEvent(eventOnDestroy);
			}
		}
	}
}
