/*
 * A stalactite enemy that hangs until certain bullets wear down its health, then falls under
 * gravity. While falling it hurts enemies and the hero it touches. On reaching lava it stops and
 * becomes a solid obstacle. bulletDamage moves it from hanging to falling, Update runs the fall,
 * and the lava list fetched in LoadAdditionalContent decides where it lands.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
	public class Stalagtite : BaseEnemyMovement
	{
		List<LavaMovement> lavas;
		Vector2 pos;
		Vector2 velocity;

		State currentState;

		public Stalagtite(Level level, TextureSprite self) : base(level, self)
		{
			// A 36 px wide box centered on X that spans the sprite's height above its origin,
			// trimmed 2 px at each end.
			self.SetObstacleRect(-18, -self.Height + 2, 36, self.Height - 4);
			self.SetCollisionDefinition(-18, -self.Height + 2, 36, self.Height - 4);
			health = 5;
			flashEffect = new FullColorShader(_spriteHandler, Color.White);
			self.Shader = flashEffect;
			level.AddToEnemyList(self);
			level.AddToInteractors(this);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// Falling iterates this list, so LoadAdditionalContent must run before the first fall.
			lavas = level.Interactors.Are<LavaMovement>();
		}

		public bool Fallen
		{
			get => currentState != State.HangingTite;
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
			LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
			// Only hanging stalactites take damage. Geddy bullets and spin attacks remove 1, a
			// shotgun blast removes 5, and any other bullet type removes nothing and causes no
			// flash. So five small hits or one blast knock it down.
			if (currentState == State.HangingTite)
			{
				int damageToUse = 0;
				switch (bullet.bulletType)
				{
					case BulletType.GeddyBullet:
					case BulletType.HeroSpinAttack:
						damageToUse = 1;
						break;
					case BulletType.AlphonseShotgunBlast:
						damageToUse = 5;
						break;
				}

				health -= damageToUse;
				if (damageToUse > 0)
				{
					flashDelay = 7;
					SetShakeAmount(2, 0, true);

					level.effects.CreateHitSteamEffect(self.Center.X, self.Center.Y, bullet.Angle);
					if (health <= 0)
					{
						// Falling works from this copy of the position and writes it back at the
						// end of each update.
						pos = self.Pos;
						currentState = State.Falling;
					}
				}
			}
		}
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			switch (currentState)
			{
				case State.HangingTite:
					break;
				case State.Falling:
					// Gravity of 0.16 per update with no cap: after 10 updates the speed is 1.6 px
					// per update and it has fallen 8.8 px.
					velocity.Y += 0.16f;
					pos += velocity;
					
					var enemiesInLevel = level.enemySearcher.GetCloseSprites(self);
					foreach (Sprite sprite in enemiesInLevel)
					{
						if (sprite.CollidesWith(self))
						{
							Option<BaseEnemyMovement> enemy = sprite.TryGetAnimator<BaseEnemyMovement>();
							if (enemy)
							{
								BaseEnemyMovement enemyMovement = enemy.Value;
								// If the enemy dies from the 20 damage, the stalactite is
								// destroyed and stops checking further enemies.
								bool killed = enemyMovement.HurtEnemy(20, "Stalagtite", this);
								if (killed)
								{
									self.destroy();
									break;
								}
							}
						}
					}

					foreach (LavaMovement lm in lavas)
					{
						// The lava rectangle is moved 30 px down, so the tip has to sink in before
						// it counts. It is then placed 20 px below that shifted top.
						Rectangle lavaRect = lm.self.definedRectangles[0].WithOffset(0, 30);
						if (self.CollidesWith(lavaRect))
						{
							pos = new Vector2(pos.X, lavaRect.Top + 20);
							self.ObstacleEnabled = true;
							level.AddToObstacleList(self);
							currentState = State.Landed;
							break;
						}
					}
					
					if (self.CollidesWith(level.hero))
					{
						level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30);
					}
					self.SetPosition(pos);

					break;
				case State.Landed:
					break;
			}

			UpdateFlashEffect();
		}

		enum State
		{
			HangingTite,
			Falling,
			Landed
		}
	}
}
