/*
 * A breakable ice block that takes either three counted lighter hits, with a running shake as the
 * cooldown between them, or one fire blast, spraying explosions and shards as it breaks. Its
 * collision box and required origin depend on the texture, and it registers as both an enemy and
 * an obstacle. When destroyed, the sculpture textures release a frozen Torque or a Gawk that jumps
 * out, angled by the hero's side.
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
	public class SmashableIce : BaseEnemyMovement
	{
		ShakerMovement shakeMove;
		Pool<ReuseSprite> icePool;
		Pool<ReuseSprite> shardPool;

		int hp = 3;

		public SmashableIce(Level level, TextureSprite self)
		: base(level, self)
		{
			// An unnamed sprite gets a generated unique id. The three-argument constructor skips
			// this step, so an id set by the caller is kept, as SmashableIceCoins requires.
			if (Utility.IsNull(self.spriteID))
			{
				self.spriteID = "smashIce" + GameInfo.UniqueSpriteId;
			}

			Init();
		}

		public SmashableIce(Level level, TextureSprite self, bool isCoinSpawner)
		: base(level, self)
		{
			Init();
		}

		protected void Init()
		{
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			var textureName = self.Texture;
			// icesculpture2 uses a flatter 64x34 box and needs origin 66x26. Every other texture
			// uses a 64x64 box with origin 36x41, and a mismatched origin throws.
			if (textureName ==  "levels\\mesos\\icesculpture2")
			{
				self.SetCollisionDefinition(-32, -16, 64, 34);

				if ((int)self.origin.X != 66 || (int)self.origin.Y != 26)
				{
					throw new ArgumentException("Please set origin to 66x26 on " + self.spriteID + ", please.");
				}
			}
			else
			{
				self.SetCollisionDefinition(-32, -32, 64, 64);
				if ((int)self.origin.X != 36 || (int)self.origin.Y != 41)
				{
					throw new ArgumentException("Please set origin to 36x41 on " + self.spriteID + ", please.(can use shift + 5)");
				}
			}
			// The collision box doubles as the only obstacle rectangle, so the block is solid
			// exactly where it can be hit.
			self.ObstacleCollisionList = new Rectangle[] 
			{
				self.collisionDefinition,
			};

			self.ObstacleEnabled = true;

			shardPool = Pool.SharedSprites<IceShardParticle>("iceShards", level, 50, "Effects\\icefragments_44x45", 44, 45);
			icePool = Pool.SharedSprites<SmashableIceParticle>("smashableIce", level, 25, "Effects\\icefragments_44x45", 44, 45);

			self.AddToEnemyList(level);
			self.AddToObstacleList(level);
			level.effects.PrepareSmallSmokes(50);
			bulletCollision = BulletCollisionType.DestroyWithEffect;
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
				// Smoke rises every third tick for as long as the lighter touches the block,
				// whether or not the hit is counted.
				if (level.ticks % 3 == 0)
				{
					int playX = self.CenterX - self.Width / 2 + Utility.Randomize(self.Width);
					int playY = self.CenterY - self.Height / 2 + Utility.Randomize(self.Height);
					var pos = new Vector2(playX, playY);
					level.effects.CreateSmallSmoke(pos, self.Layer);
				}

				// Only hits that land while no shake runs cost hp; SetShake(5, 0) starts the next
				// window.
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

					// The final counted hit adds ten more shards around the center before
					// destroying the block.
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

				// Unlike IceChest, a fire blast here also starts a shake before the block is
				// destroyed.
				shakeMove.SetShake(5, 0);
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
				return false;
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			// The texture decides what was frozen inside; for this one, a Torque sprite is created
			// at the block's position and set up with FreezePop.
			if (self.Texture == "levels\\mesos\\icesculpturetorque")
			{
				var name = "Enemies\\Torque\\spr_Torque_100x70";
				var torque = TextureSprite.CreateSprite(level, name, 100, 70, self.X, self.Y, level.spriteLayer);
				torque.spriteID = "frozenTorque" + GameInfo.UniqueSpriteId;
				torque.setOriginBottom();
				var animator = new Torque(level, torque);
				animator.FreezePop();
				torque.AddAnimator(animator);
			}
			if (self.Texture == "levels\\mesos\\icesculpturegawk")
			{
				var name = "Enemies\\Gawk\\spr_gawkupsidedown_81x70_strip2";
				var gawk = TextureSprite.CreateSprite(level, name, 81, 70, self.X, self.Y, level.spriteLayer);
				gawk.spriteID = "frozenGawk" + GameInfo.UniqueSpriteId;
				gawk.setOriginBottom();
				gawk.AddToEnemyList(level);
				var animator = new GawkHiding(level, gawk);
				// Content is loaded by hand before JumpOut. The Gawk launches at 255 degrees, or
				// at 285 degrees and flipped when the hero is left of the block.
				animator.LoadAdditionalContent();
				var ang = 255f;
				if (level.hero.X < self.X)
				{
					ang = 285;
					gawk.IsFlipped = true;
				}
				animator.JumpOut(9f, Geometry.Rad(ang), 60, 0.3f);
				gawk.AddAnimator(animator);
			}

			base.OnDestroy(parent);
		}
	}
}
