/*
 * A vine hangs in the level and reacts to the hero and to bullets. If the level has a
 * CaveWindManager, the vine sways with a speed taken from the wind. Otherwise it plays a dangle
 * when the hero first overlaps it or a non-fire bullet hits it. The first fire bullet burns it:
 * animation 1 plays and ChaseFlies scatters the flies registered through AddFly. That hit also
 * points a StratoBush named by the second argument at the first argument's target. The sprite is
 * destroyed when the burn animation ends. The vine adds itself to the enemy list so that bugs can
 * find it by spriteID.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class HangVine : BaseEnemyMovement
	{
		public TextureSpriteAnimator anims;
		bool soundPlayed;
		bool dangled;
		bool holdingOtus;
		List<ShrubberyFlyMovement> flyList;
		string nextFlyTarget;
		string previousFlyTarget;

		int hp = 1;

		CaveWindManager windManager;
		float oldWindSpeed;

		public HangVine(Level level, TextureSprite self, string[] args)
		: base(level, self)
		{
			// textures
			self.AddTextures(level, "Levels\\Dungeon2\\", new string[] { "sprHangVineBurn_55x117_strip8" });
			// A collision box is only built when none is defined; it is the sprite's drawn
			// rectangle moved into local coordinates.
			if (self.collisionDefinition == Rectangle.Empty)
			{
				self.SetCollisionDefinition(self.RealDestRect.WithOffset(-self.Pos));
			}

			anims = new TextureSpriteAnimator(_spriteHandler, 2);
			anims.setAnimationDetails(0, 18, 0, 0, 0.12f, -1, "");
			anims.setAnimationDetails(1, 8, 0, 0, 0.1f, -1, "");
			anims.active = false;
			// The vine starts at a randomised frame of its 18-frame dangle; the animator stays
			// inactive until something triggers it.
			anims.CurrentFrame = 18.Randomize();
			self.AddAnimator(anims);

			AlwaysPush = false;
			enemyDamage = 0;
			InvulnerableToPunch = true;

			flyList = new List<ShrubberyFlyMovement>();

			// args[0] names the target the flies are sent to, and args[1] names the StratoBush
			// that is retargeted on burning; either may be absent and stays null.
			if (args != null)
			{
				if (args.Length > 0)
				{
					nextFlyTarget = args[0];
				}
				if (args.Length > 1)
				{
					previousFlyTarget = args[1];
				}
			}

			// A spriteID is generated when none is set, because AddToEnemyList files the vine
			// under it.
			if (self.spriteID.IsNull())
			{
				self.spriteID = "HangVine" + GameInfo.UniqueSpriteId;
			}
			level.AddToEnemyList(self);
		}

		public HangVine(Level level, TextureSprite self)
		: this(level, self, null)
		{
		}

		public override void LoadAdditionalContent()
		{
			// Setting windManager is what moves Update onto its wind branch; animation 0 becomes a
			// 10-frame sway at 0.2 that starts at a random frame and runs from load onward.
			if (level.npcList.ContainsKey("CaveWindManager"))
			{
				windManager = level.npcList["CaveWindManager"].GetAnimator<CaveWindManager>();
				anims.setAnimation(0, true, 0);
				anims.setAnimationDetails(0, 10, -1, 0, 0.2f, -1, "");
				anims.CurrentFrame = 10.Randomize();
				anims.active = true;
			}

			base.LoadAdditionalContent();
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
		{
			// hp starts at 1 and is set to 0 by the first fire hit, so burning happens once and
			// any later bullet skips this block.
			if (hp > 0)
			{
				bulletCollision = BulletCollisionType.Destroy;
				if (bullet.fireDamage > 0)
				{
					hp = 0;
					AudioManager.PlaySound("HangVineIgnite", "Flame");
					anims.setAnimation(1, false, 0);
					anims.active = true;
                    ChaseFlies();

					if (Utility.IsNotNull(previousFlyTarget))
					{
						Sprite sprFly = level.storedSprites[previousFlyTarget];
						if (sprFly != null)
						{
							StratoBush BushMove = sprFly.GetAnimator<StratoBush>();
							BushMove.SetTarget(nextFlyTarget);
						}
					}
				}
				else
				{
					// A non-fire bullet passes through the vine and only makes it dangle.
					bulletCollision = BulletCollisionType.Nothing;
					Dangle();
				}
			}

			base.bulletDamage(bullet, parent, damage, isProjectile, null);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				if (windManager != null)
				{
					// While the hero overlaps a wind-swayed vine, ChaseFlies runs on every update.
					if (level.hero.collisionRect.Intersects(self.collisionRect))
					{
                        ChaseFlies();
					}

					if (anims.CurrentAnimation != 1)
					{
						// Sway speed falls as the wind rises: WindSpeed 3.5 gives 0.2 - 0.1 = 0.1.
						// The burn animation is left at its own speed.
						anims.setAnimationSpeed(0, 0.2f - windManager.WindSpeed / 35f);
					}
				}
				else
				{
					// dangled limits the dangle to one per contact; it is cleared only after the
					// hero leaves the box.
					if (!dangled)
					{
						if (level.hero.collisionRect.Intersects(self.collisionRect))
						{
							Dangle();
						}
					}
					else
					{
						if (!level.hero.collisionRect.Intersects(self.collisionRect))
						{
							dangled = false;
						}
					}
					// When the dangle finishes, the animator is stopped and rewound so that
					// Dangle's inactive check can pass again.
					if (anims.AnimationFinished && anims.CurrentAnimation == 0)
					{
						anims.active = false;
						anims.CurrentFrame = 0;
					}
				}

				if (anims.AnimationFinished && anims.CurrentAnimation == 1)
				{
					self.destroy();
				}
			}
		}

		public void AddFly(ShrubberyFlyMovement flyMove)
		{
			flyList.Add(flyMove);
		}

		public void Dangle()
		{
			// Dangle does nothing while the vine burns or while any animation runs, including the
			// wind sway.
			if (anims.CurrentAnimation != 1 && !anims.active)
			{
				dangled = true;
				anims.setAnimation(0, true, 0);
				// An unflipped vine with the hero on its left, or a flipped vine with the hero on
				// its right, starts the dangle at frame 6 instead of frame 0.
				if (self.flipped == SpriteEffects.None)
				{
					if (level.hero.X < self.X)
					{
						anims.CurrentFrame = 6;
					}
				}
				else
				{
					if (level.hero.X > self.X)
					{
						anims.CurrentFrame = 6;
					}
				}

                anims.active = true;

				ChaseFlies();
			}
		}

        void ChaseFlies()
        {
			// scatter all the flys
			if (flyList.Count > 0)
			{
				AudioManager.PlaySound("HangVineChaseFlies", "sndBeeDie", -16);
				foreach (ShrubberyFlyMovement flyMove in flyList)
				{
					flyMove.Scatter();
					// With no next target, flies scatter but stay in the list and scatter again on
					// the next call; with a target they are redirected and forgotten.
					if (!nextFlyTarget.IsNull())
					{
						flyMove.ChangeTarget(nextFlyTarget);
					}
				}

				if (!nextFlyTarget.IsNull())
				{
					flyList.Clear();
				}
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			if (holdingOtus)
			{
				holdingOtus = false;
				level.heroMove.maxRunningSpeed = 3.0f;
			}
		}
	}
}
