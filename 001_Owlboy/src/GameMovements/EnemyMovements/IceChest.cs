/*
 * An ice block enemy that encases a hidden chest; the chest's id and coin counts come from the
 * constructor arguments and are handed to the chest on load. Lighter damage makes smoke every
 * third tick and, whenever no shake is running, costs one of three hit points with explosions and
 * shards. A fire blast shatters the block at once. Destroying the block moves the chest to the
 * block's position and makes it appear.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class IceChest : BaseEnemyMovement
	{
		ShakerMovement shakeMove;
		Pool<ReuseSprite> icePool;
		Pool<ReuseSprite> shardPool;

		string chestId;
		ChestHidden chest;

		int hp = 3;
		int copper;
		int silver;
		int blue;

		public IceChest(Level level, TextureSprite self, Arguments args)
		: base(level, self)
		{ 
			// Arguments are, in order, the chest's npc id and its copper, silver and blue coin
			// counts.
			chestId = args[0];
			copper = args[1].AsInt();
			silver = args[2].AsInt();
			blue = args[3].AsInt();
			Init();
		}

		protected void Init()
		{
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			self.SetCollisionDefinition(-32, -32, 64, 64);
			// The 64x64 box is laid out relative to the origin, so any origin other than 36x41
			// throws at construction.
			if ((int)self.origin.X != 36 || (int)self.origin.Y != 41)
			{
				throw new ArgumentException("Please set origin to 36x41 on " + self.spriteID + ", please.(can use shift + 5)");
			}
			
			self.ObstacleCollisionList = new Rectangle[] 
			{
				self.collisionDefinition,
			};

			self.ObstacleEnabled = true;

			// Both pools are fetched by a shared key name rather than created per block.
			shardPool = Pool.SharedSprites<IceShardParticle>("iceShards", level, 50, "Effects\\icefragments_44x45", 44, 45);
			icePool = Pool.SharedSprites<SmashableIceParticle>("smashableIce", level, 25, "Effects\\icefragments_44x45", 44, 45);

			self.AddToEnemyList(level);
			self.AddToObstacleList(level);
			level.effects.PrepareSmallSmokes(50);
			bulletCollision = BulletCollisionType.DestroyWithEffect;
		}

		public override void LoadAdditionalContent()
		{
			// The chest must already be in npcList with a ChestHidden animator. When its flag is
			// above zero, the chest origin is shifted by 3 and the block switches to source x 72.
			chest = level.npcList[chestId].MustGetAnimator<ChestHidden>();
			chest.SetCoins(copper, silver, blue);
			if (level.Flags[chest.FlagId] > 0)
			{
				chest.self.AddOriginY(3);
				self.SetSourceRectX(72);
			}

			base.LoadAdditionalContent();
		}
		
		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (hp <= 0)
			{
				return false;
			}

			if (action == "lighter")
			{
				if (level.ticks % 3 == 0)
				{
					int playX = self.CenterX - self.Width / 2 + Utility.Randomize(self.Width);
					int playY = self.CenterY - self.Height / 2 + Utility.Randomize(self.Height);
					var pos = new Vector2(playX, playY);
					level.effects.CreateSmallSmoke(pos, self.Layer);
				}

				// The running shake acts as a cooldown: a lighter hit costs hp only when no shake
				// is active, and SetShake(5, 0) opens the next window. Three counted hits destroy
				// the block, and the calls in between still return true.
				if (!shakeMove.Shaking)
				{
					AudioManager.PlaySound("SmashableIceLightered", "break");

					shakeMove.SetShake(5, 0);

					hp--;
					for (int i = 0; i < 3; i++)
					{
						int expX = self.CenterX - 16 + Utility.Randomize(32);
						int expY = self.CenterY - 16 + Utility.Randomize(32);
						var pos = new Vector2(expX, expY);
						level.effects.CreateSmallExplosion(pos, self.Layer, 0);
					}

					for (int i = 0; i < 5; i++)
					{
						int shardX = self.CenterX - 16 + Utility.Randomize(32);
						int shardY = self.CenterY - 32 + Utility.Randomize(32);
						var pos = new Vector2(shardX, shardY);
						shardPool.PlaceParticle(pos, self.Layer);
					}

					if (hp <= 0)
					{
						for (int i = 0; i < 10; i++)
						{
							int shardX = self.CenterX - 16 + Utility.Randomize(32);
							int shardY = self.CenterY - 16 + Utility.Randomize(32);
							var pos = new Vector2(shardX, shardY);
							shardPool.PlaceParticle(pos, self.Layer);
						}
						self.destroy();
					}
				}
				return true;
			}
			else if (action == "fireBlast")
			{
				AudioManager.PlaySound("SmashableIceLightered", "break");

				// A fire blast skips both the shake and the hp countdown, spraying ten shards and
				// destroying the block in one call.
				hp = 0;
				for (int i = 0; i < 10; i++)
				{
					int shardX = self.CenterX - 16 + Utility.Randomize(32);
					int shardY = self.CenterY - 16 + Utility.Randomize(32);
					var pos = new Vector2(shardX, shardY);
					shardPool.PlaceParticle(pos, self.Layer);
				}
				self.destroy();
				return true;
			}
			else
			{
				// Any other action leaves the block untouched.
				return false;
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			chest.self.SetPosition(self.X, self.Y);
			chest.self.Alpha = 0.9999f;
			chest.Appear();

			base.OnDestroy(parent);
		}
	}
}
