/*
 * Drives a hatch that releases a single chase bomb from a one-sprite pool. A countdown plays the
 * hatch animation and places the bomb 66 pixels above the hatch. The hatch then closes 30 updates
 * later. Once the released bomb has become invisible, it is destroyed and a 120-update countdown
 * restarts, so a new bomb appears only after the previous one is gone.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BarrelHatchMesosChaseBomb : BarrelHatchBase
	{
		public BarrelHatchMesosChaseBomb(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			this.args = args;
			chaseBombPool = new Pool<ReuseSprite>(1, CreateBomb);
			spawnDelay = 20;
		}

		private ReuseSprite CreateBomb(Pool<ReuseSprite> pool)
		{
			ReuseSprite sprite = new ReuseSprite(level, pool, "Enemies\\ChaseBomb\\spr_ChaseBomb_58x56", 58, 56);
			sprite.definedRectangles = self.definedRectangles;
			sprite.AddAnimator(new ChaseBombMesos(level, sprite, args));
			return sprite;
		}

		public override void Update(Sprite parent)
		{
			if (chaseBomb != null)
			{
				if (!chaseBomb.self.Visible && spawnDelay == 0)
				{
					chaseBomb.self.destroy();
					spawnDelay = 120;
				}
			}
			if(spawnDelay > 0)
			{
				spawnDelay--;
				// Animation 1 starts 100 updates into the 120 countdown, 20 before the bomb
				// appears. The constructor's initial count of 20 is decremented to 19 before this
				// check, so the first bomb comes without it.
				if(spawnDelay == 20)
				{
					self.Animator.setAnimation(1);
				}
				if(spawnDelay <= 0)
				{
					Option<ReuseSprite> maybeBomb = chaseBombPool.PlaceParticle(self.X, self.Y - 66, level.spriteLayer);
					if (maybeBomb.HasValue)
					{
						chaseBomb = maybeBomb.Value.MustGetAnimator<ChaseBombMesos>();
						chaseBomb.self.Visible = true;
						chaseBomb.self.zOrder = int.MinValue;
						chaseBomb.Reset();
						chaseBomb.self.SetPosition(self.X, self.Y - 66);
						chaseBomb.Shoot(0, 0);
						chaseBomb.SetPatrolAfterRoll(true);
						chaseBomb.self.Animator.setAnimation(0);
						chaseBomb.SetUnfoldDelay(30);
					}
				}
				// This is rewritten on every counting update, so Close runs 30 updates after the
				// countdown ends.
				closeDelay = 30;
			}
			if(closeDelay > 0)
			{
				closeDelay--;
				if(closeDelay <= 0)
				{
					Close();
				}
			}
			if(self.Animator.IsFinished && self.Animator.CurrentAnimation == 1)
			{
				self.Animator.setAnimation(2);
			}
			base.Update(parent);
		}

		private ChaseBombBorderPatrol chaseBomb = null;
		private Arguments args;
		private Pool<ReuseSprite> chaseBombPool;

		private int spawnDelay;
		private int closeDelay;
	}
}
