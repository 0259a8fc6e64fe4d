/*
 * An explosive barrel whose fuse is lit by LightFuse or by a bullet carrying fire damage. Either
 * way, lighting only takes effect after MakeLightable. Once lit, Update shows the countdown on the
 * GUI clock, then flashes the clock for 30 updates, and then hurts the player for 10000 damage.
 */
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.ItemMovements
{
    public class PirateExplosives : BaseEnemyMovement
	{
		private const int TimeBeforeExplosion = 60;

		private float explodeTimer = 0;
		private GuiUpdater guiUpdater;
		private int deathTimer;
		/// <summary>
		/// False until MakeLightable runs; while false, LightFuse is ignored.
		/// </summary>
		private bool canBeLit;

		public PirateExplosives(Level level, TextureSprite self)
			: base(level, self)
		{
			guiUpdater = level.heroMove.GuiUpdater;
			deathTimer = 30;
			self.UpdateOffscreen = true;
		}

		public void MakeLightable()
		{
			canBeLit = true;
		}

		public void LightFuse()
		{
			if (canBeLit) 
			{
				self.Animator.PlayAnimation (0);
				// The timer drops by 0.016 per update, so starting from 60 it reaches zero after
				// about 3750 updates.
				explodeTimer = TimeBeforeExplosion;
				FuseLit = true;
			}
		}

	    public bool FuseLit
		{
			get;
			private set;
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, null);
			// Any fire damage on the bullet lights the fuse, after the normal damage handling in
			// the base class.
			if (bullet.fireDamage > 0)
			{
				LightFuse();
			}
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				if (explodeTimer > 0)
				{
					guiUpdater.ClockTime = explodeTimer;
					explodeTimer -= 0.016f;
					// While the countdown runs, the return skips the flashing and damage steps
					// below.
					return;
				}

				if (FuseLit)
				{
					guiUpdater.ClockFlashing = true;

					// deathTimer starts at 30, so the flashing clock lasts 30 updates before the
					// damage step.
					if (deathTimer > 0)
					{
						--deathTimer;
						return;
					}

					level.heroMove.HurtPlayer(10000, false, false, true, 30);
					// A clock time of -1 is written after the damage step.
					guiUpdater.ClockTime = -1;
				}
			}
		}
	}
}
