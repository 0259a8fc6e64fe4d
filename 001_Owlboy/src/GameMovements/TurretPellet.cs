/*
 * Flies a cannonball under its own velocity and gravity. Each tick it checks pirate blocks, walls
 * or leaving the view, the hero, nearby enemies and its lifetime. Block, wall and hero hits go
 * through Destroy, which plays a sound and explosion effects. An enemy kill or a timeout removes
 * the sprite with no effect.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;
namespace Owlboy.GameMovements
{
	public class TurretPellet : SpriteAnimator
	{
		/// <summary>
		/// A float position that the sprite is set to each tick.
		/// </summary>
		private Vector2 pos;
		private Vector2 velocity;
		private float speed;
		private float gravForce;
		private List<PirateBlock> blockList;

		private bool ignoreWalls;
		private int destroyTimer;

		public TurretPellet(Level level, TextureSprite self, float angle, List<PirateBlock> blockList = null, bool ignoreWalls = false, float speed = 10f, float gravForce = 0.1f) : base(level, self)
		{
			self.SetCollisionDefinition(-16, -16, 32, 32);
			self.setOriginMiddle();

			var smoke = new LightweightAnimator(level, self, 16, 0.04f, false, true);
			self.AddAnimator(smoke);

			// Balls slower than 10 get faster smoke, 0.08 instead of 0.04.
			if(speed < 10)
			{
				smoke.Speed = 0.08f;
			}

			pos = self.Pos;
			self.angle = angle;
			this.blockList = blockList;

			// A random extra is added to the speed before it is turned into velocity along the
			// firing angle.
			this.speed = speed + Utility.Randomize(2);
			velocity = Geometry.ToVector(this.speed, angle);

			this.ignoreWalls = ignoreWalls;
			this.gravForce = gravForce;

			destroyTimer = 240;
		}

		public override void Update(Sprite parent)
		{
			// Gravity is added before moving, so with 0.1 the downward speed grows by 1 every 10
			// ticks. The sprite angle then follows the velocity.
			velocity += new Vector2(0, gravForce);
			pos += velocity;
			self.SetPosition(pos);

			self.angle = Geometry.GetAngle(velocity);

			if(blockList != null)
			{
				// Blocks with no Hp left are skipped. Every live block that overlaps the ball is
				// damaged, and the later checks still run this tick.
				foreach(var block in blockList)
				{
					if(block != null && block.Hp > 0)
					{
						if(self.collisionRect.Intersects(block.self.collisionRect))
						{
							block.DamageBlock();
							Destroy();
						}
					}
				}
			}

			if(!ignoreWalls)
			{
				// Leaving the view counts as a wall hit unless ignoreWalls is set.
				if(level.col.HasObstacle(self.X, self.Y) || !self.IsInsideView(level))
				{
					CollisionWall();
				}
			}

			// hit hero
			if(self.collisionRect.Intersects(level.hero.collisionRect))
			{
				CollisionHero();
			}

			var enemies = level.enemySearcher.GetCloseSprites(self.collisionRect);
			foreach(var enemy in enemies)
			{
				if(enemy.CollidesWith(self))
				{
					var animator = enemy.TryGetAnimator<BaseEnemyMovement>();

					if(animator.HasValue)
					{
						var move = animator.Value;
						// Deals 20 damage; the ball is removed only if the enemy died and
						// otherwise keeps flying.
						bool died = move.HurtEnemy(20, "TurretPellet", this);

						if(died)
						{
							self.destroy();
						}
					}
				}
			}

			destroyTimer--;

			if(destroyTimer <= 0)
			{
				self.destroy();
			}

			base.Update(parent);
		}

		public void Destroy()
		{
			AudioManager.PlaySound("TurretPelletDestroy", "explode");
			// Uses the first of these layer names that exists in the level's layer dictionary.
			var layer = Option.GetMaybe(level.layerDictionary, new string[] { "above", "aboveLayer", "above1", "frontLayer" });
			level.effects.CreateSmallExplosion(self.Pos, layer.Value, 0f, -1f);
			level.effects.CreateHitLines(self.X, self.Y, 4);

			self.destroy();
		}

		public void CollisionWall()
		{
			CreateRubble(5);
			Destroy();
		}

		public void CollisionHero()
		{
			level.heroMove.HurtPlayer(25, true, true, true, 30, self, 30, 0, 0, 0, false, "sndHit");
			Destroy();
		}

		/// <summary>
		/// Rubble spawns 24 or more pixels behind the ball, with the angle reversed and spread
		/// about 35° either way. It flies outward, bounces, and fades after a 180-tick delay.
		/// </summary>
		private void CreateRubble(int number)
		{
			for(int i = 0; i < number; i++)
			{
				int distance = 24 + Utility.Randomize(16);
				float angle = self.angle + Utility.ToRadians(180) + Geometry.Rad(35 - Utility.Randomize(70));
				Vector2 pos = self.Pos + Geometry.ToVector(distance, angle);

				TextureSprite rubble = TextureSprite.CreateSprite(level, "Levels\\Dungeon1\\_Pillars\\rubbleType1_19x19_strip2", 19, 19, pos, self.Layer);
				rubble.setOriginMiddle();
				rubble.SetCollisionDefinition(-6, -6, 12, 12);

				// About half the pieces use the strip's second frame.
				if(Utility.Randomize(1f) >= 0.5f)
				{
					rubble.SetSourceRect(19, 0, 19, 19);
				}

				Vector2 vel = Geometry.ToVector(2f + Utility.Randomize(5f), angle);
				ParticleMovement move = new ParticleMovement(level, rubble, true, vel.X, vel.Y, Utility.Randomize(0.5f), 0.12f);
				move.bounceFromGround = true;
				move.grav.active = true;
				move.grav.PullDelay = move.grav.MaxPull = 0.3f;
				move.grav.force = move.vspeed;
				move.grav.FloatingPointPrecision = true;
				move.grav.Bounce = true;
				move.grav.RecalculateDetectors(rubble);
				move.IgnoreObstacles = true;
				move.rotateSpeed = -10f + Utility.Randomize(20f);
				move.frictionX = 0.02f;
				move.PlaySound = false;
				rubble.AddAnimator(move);

				rubble.AddAnimator(new FadeOutAndDestroy(level, rubble, 0.05f, 0, false)
				{
					delaySteps = 180
				});
			}
		}
	}
}
