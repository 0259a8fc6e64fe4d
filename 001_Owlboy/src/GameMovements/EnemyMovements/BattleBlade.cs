/*
 * Runs a spinning blade trap. The blade follows a ScriptedMovement until its circle touches a
 * sprite whose id starts with "BattleActivatePillar", then switches to a ParticleMovement arc
 * launched from the point of contact. While falling, it hurts the hero on overlap and either
 * strikes the BattleStatue1 statue or, once below y 7101, breaks with dust and camera shake and
 * fades out. When the fade takes alpha under 0.02, the blade returns to its start and its script
 * restarts. LoadAdditionalContent has to run before Update because it looks up the statue and
 * pillars.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using NU = GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BattleBlade : SpriteAnimator
	{
		private readonly ScriptedMovement script;
		private readonly ParticleMovement particleMove;
		private FadeOutMovement fadeOut;
		private EnemyStatue statue;
		private System.Collections.Generic.List<Sprite> pillars;
		private bool doneDamage;
		private bool collided;

		public BattleBlade(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			self.SetCollisionDefinition(new Rectangle(-self.Width / 2, -self.Height / 2, self.Width, self.Height));

			self.setOriginMiddle();

			script = new ScriptedMovement(level, self, args);
			// Launch arc goes up and to the left under gravity 0.16; a zero pos marks that the arc
			// has not yet been seeded from the blade's position.
			particleMove = new ParticleMovement(level, self)
			{
				vspeed = -1,
				gravity = 0.16f,
				hspeed = -2.2f,
				frictionX = 0.02f,
			};
			particleMove.pos = Vector2.Zero;

			origPos = new Point(self.X, self.Y);
		}

		#region Overrides of SpriteAnimator

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();

			Sprite statuePlinth = level.enemyList["BattleStatue1"];
			statue = statuePlinth.SpriteAnimators.OfType<EnemyStatue>().First();

			pillars = level.obstacleList.Values
				.Where(ts => ts.spriteID.StartsWith("BattleActivatePillar"))
				.ToList();
		}

		private Point origPos;

		public override void Update(Sprite parent)
		{
			if (!active) { return; }

			self.angle += 0.2f;

			// Latched with |=, so once a pillar is touched the blade stays in falling mode until
			// Reset clears the flag.
			collided |= CheckPillarCollision();

			bool resetAll = self.Alpha < 0.02f;
			if (resetAll)
			{
				Reset();
			}

			if (!collided)
			{
				script.Tick();
				return;
			}
			
			// Seeds the arc from the blade's current position on the first falling frame only.
			if (particleMove.pos == Vector2.Zero)
			{
				particleMove.pos = new Vector2(self.X, self.Y);
			}

			particleMove.Tick();

			if (!doneDamage)
			{
				
				if (self.collisionRect.Intersects(level.hero.collisionRect))
				{
					// The hero check stays active every frame until the statue is hit or the blade
					// passes the floor, so the hero can be hurt on several frames.
					level.heroMove.HurtPlayer(30, true, false, true, 30, null, 30);
				}

				if (self.collisionRect.Intersects(statue.self.collisionRect))
				{
					statue.HitWithBlade();
					Destroy();
					doneDamage = true;
				}
			}

			// The floor test only runs while doneDamage is false, so a blade that already hit the
			// statue is not destroyed a second time.
			if (!doneDamage && self.Y > 7101)
			{
				Destroy();
				doneDamage = true;
			}
		}

		private void Reset()
		{
			particleMove.pos = Vector2.Zero;
			doneDamage = false;
			collided = false;
			script.Reset();
			self.Alpha = 1;
			// Removes this cycle's fade; Destroy runs at most once a cycle, as doneDamage guards it.
			self.SpriteAnimators.Remove(fadeOut);

			self.SetPosition(origPos);
		}

		#endregion

		private bool CheckPillarCollision()
		{
			// Treats the blade as a circle around its position with a radius of half its height.
			return pillars.Any(pillar => Geometry.CircleCollision(self.X, self.Y, self.Height / 2, pillar.collisionRect));
		}

		private void Destroy()
		{
			level.effects.CreateDustEffect(self.X, self.Y, 60, level.spriteLayer, 0.005f, -1, -3, -2f, 2, 1f, 1.0f);
			level.cam.SetShakeAmount(6, 0.75f);

			fadeOut = new FadeOutMovement(level, self)
			{
				Step = 0.05f
			};

			self.AddAnimator(fadeOut);

			// Reverses the vertical speed so the broken blade heads back the other way while it
			// fades.
			particleMove.vspeed = -particleMove.vspeed;
		}
	}
}
