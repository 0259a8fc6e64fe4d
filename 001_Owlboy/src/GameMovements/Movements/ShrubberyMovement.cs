/*
 * Drives a bush sprite that rustles when the hero moves through it or hits it, and can host a
 * swarm of fly sprites. The constructor sets up a shaker, a leaf-particle pool from
 * level.sharedPools and a resting animation frame, then adds the bush to the level's enemy list as
 * an IShootable. Update tests overlap with the hero each tick. StirBush plays a sound, restarts
 * the rustle and scatters any flies, optionally toward another named bush. bulletDamage adds a
 * shake and a leaf burst for two bullet types.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class ShrubberyMovement : SpriteAnimator, IShootable
	{
		List<ShrubberyFlyMovement> flyList;
		string nextBushName;
		ShakerMovement shaker;
		readonly Pool<ReuseSprite> leafParticles;

		public bool IgnoreAim
		{
			get { return true; }
		}

		public BulletCollisionType bulletCollision { get; private set; }

		public ShrubberyMovement(Level level, TextureSprite self) : base(level, self)
		{
			leafParticles = level.sharedPools.Get("bushLeaves", 25, level.effects.PremakeBushLeaf);
			shaker = new ShakerMovement(level, self);
			shaker.AddTo(self);

			self.CreateAnimations(level, 1);
			self.DefineAnimation(16, 0, 0, 0.08f, -1);
			// Frame 15 serves as the resting frame. Update stirs the bush only while it sits
			// there, so a rustle already in progress is not restarted.
			self.Animator.CurrentFrame = 15;

			self.zOrder = self.Y;
			if (self.collisionDefinition == Rectangle.Empty)
			{
				self.SetCollisionDefinition(-20, -35, 40, 35);
			}

			flyList = new List<ShrubberyFlyMovement>();

			if (self.spriteID.IsNull())
			{
				self.spriteID = "bush" + GameInfo.UniqueSpriteId;
			}

			self.AddToEnemyList(level);
			bulletCollision = BulletCollisionType.Nothing;
		}

		/// <summary>
		/// args[2] must be exactly "true" to turn on fastScatter. int.Parse throws if args[0] is
		/// not a number.
		/// </summary>
		public ShrubberyMovement(Level level, TextureSprite self, string[] args) : this(level, self)
		{
			// first is count of fly animators
			if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
			{
				var particleNumber = int.Parse(args[0]);
				var fastScatter = args.Length > 2 && args[2] == "true";
				for (var i = 0; i < particleNumber; i++)
				{
					var flySprite = new TextureSprite(_spriteHandler, "Effects\\sprParticle1_2x2_strip13", 2, 2);
					flySprite.LoadTexture();
					flySprite.Tint = Color.White;
					flySprite.AddAnimator(new LightweightAnimator(level, flySprite, 13, 0.1f + Utility.Randomize(0.05f), false, true));

					// Each fly starts on a ring around the bush: radius 16 plus Randomize(24), at
					// a random angle in degrees converted to radians.
					var spawnRadius = 16 + Utility.Randomize(24);
					var spawnRad = Utility.ToRadians(Utility.Randomize(360));
					flySprite.X = (int) (self.X  + spawnRadius * Math.Cos(spawnRad));
					flySprite.Y =  (int) (self.Y  + spawnRadius * Math.Sin(spawnRad));

					var animator = new ShrubberyFlyMovement(level, flySprite, self, fastScatter);
					animator.Follow = ShrubberyFlyMovement.FollowType.Bush;
					flySprite.AddLayerAndAnimators(level.layerDictionary["frontlayer"], animator);
					flySprite.zOrder = 1000000;
					flyList.Add(animator);
				}
			}

			// second is next target bush to scatter towards
			if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
			{
				nextBushName = args[1];
			}
		}

		public void Shake()
		{
			shaker.SetShakeAmount(3f, 0);
		}

		public void AddFly(ShrubberyFlyMovement flyMove)
		{
			flyList.Add(flyMove);
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				PlatformMovement movement = level.heroMove;
				TextureSprite hero = movement.self;
				// The hero counts as moving if it has any horizontal speed or any gravity force.
				// Standing still inside the bush does not stir it, but jumping or falling through
				// it does.
				var walking = Math.Abs(movement.horizontalSpeed) > 0 || Math.Abs(movement.gravity.force) > 0;
				Sprite movingSpriteOnHero = movement.CarryingSprite;

				var intersectsHero = self.collisionRect.Intersects(level.hero.collisionRect);
				bool intersectsSpriteOnHero = false;
				if (movingSpriteOnHero != null)
				{
					// Test box for a carried sprite: the hero's horizontal extent combined with
					// the carried sprite's vertical extent.
					var movingSpriteRect = new Rectangle(hero.collisionRect.X, movingSpriteOnHero.DestinationRect.Y, hero.collisionRect.Width,
						movingSpriteOnHero.DestinationRect.Height);
					intersectsSpriteOnHero = self.collisionRect.Intersects(movingSpriteRect);
				}

				if ((intersectsHero || intersectsSpriteOnHero) && walking)
				{
					if (self.Animator.CurrentFrame == 15)
					{
						StirBush();
					}
				}
			}
			base.Update(parent);
		}

		void StirBush()
		{
			var soundNumber = 1 + Utility.Randomize(5);
			var soundName = "bush" + soundNumber;
			if (AudioManager.isSoundPlaying(soundName))
			{
				AudioManager.stopSound(soundName); // retrigger sound if already playing
			}

			AudioManager.PlaySound("ShrubberyStirBush", soundName);
			self.Animator.setAnimationSpeed(0, 0.08f + Utility.Randomize(0.03f));
			self.Animator.setAnimation(0, true);
			self.Animator.CurrentFrame = 1;

			if (flyList.Count > 0)
			{
				AudioManager.PlaySound("ShrubberyBeesScatter", "sndBeeDie", -16);
				foreach (var fly in flyList)
				{
					fly.Scatter();					
					if (!nextBushName.IsNull())
					{
						fly.ChangeTarget(nextBushName);
					}
				}
				// With a next bush set, the flies are retargeted and dropped from this list, so a
				// later stir here finds none. Without one, they stay and scatter again on each
				// stir.
				if (!nextBushName.IsNull())
				{
					flyList.Clear();
				}
			}
		}

		public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (bullet != null)
			{
				var bulletType = bullet.bulletType;
				switch (bulletType)
				{
					case BulletType.GeddyBullet:
					case BulletType.HeroSpinAttack:
					{
						// Hits that arrive while the shaker is still shaking do nothing, which
						// allows at most one leaf burst per shake.
						if (!shaker.Shaking)
						{
							StirBush();

							shaker.SetShakeAmount(3f, 0);

							for (var i = 0; i < 8; i++)
							{
								// Eight leaves are tried, each at 225 degrees plus a random share
								// of 90 and up to 32 units from the center. When PlaceParticle
								// returns no value, that leaf is skipped.
								var rad = Utility.ToRadians(225 + Utility.Randomize(90));
								var displacement = self.CenterPos + Geometry.ToVector(Utility.Randomize(32f), rad);
								var result = leafParticles.PlaceParticle(displacement, self.Layer);
								if (result.HasValue)
								{
									var feather = result.Value.MustGetAnimator<BirdyFeather>();
									feather.SetAngle(rad);
								}
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns false for any damage.
		/// </summary>
		public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
		{
			return false;
		}
	}
}
