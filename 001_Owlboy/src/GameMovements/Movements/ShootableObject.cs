/*
 * Base for shootable objects. It sets a solid white flash shader and gives unnamed sprites a
 * unique id. On content load it joins the level's enemy and npc lists once each, and the obstacle
 * list when it has obstacle rectangles. Update counts down the hit flash and an optional death
 * timer before running the base update. Subclasses fill the empty effect hooks.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	public class ShootableObject : BaseEnemyMovement
	{
		protected int deathTimer; // Upon destroyed, start death timer and delay destroying effect

		public ShootableObject(Level level, TextureSprite self)
		   : base(level, self)
		{
			flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			self.Shader = flashEffect;
			enemyDamage = 0;
			deathTimer = -1;
			dropChance = 0;
			if (self.spriteID.IsNull())
				self.spriteID = "Shootable" + GameInfo.UniqueSpriteId;
		}

		public override void LoadAdditionalContent()
		{
			if (!level.enemyList.ContainsKey(self.spriteID))
				level.AddToEnemyList(self);
			if (!level.npcList.ContainsKey(self.spriteID))
				level.AddToNpcList(self);
			if (self.ObstacleCollisionList != null)
				level.AddToObstacleList(self);
			base.LoadAdditionalContent();
		}

		protected virtual void HitEffect(TextureSprite other)
		{

		}
		protected virtual void LastHitEffect(TextureSprite other)
		{

		}
		protected virtual void DestroyEffect()
		{
		}

		public virtual void Destroy(TextureSprite sprBullet)
		{
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				if (flashDelay > 0)
				{
					--flashDelay;
					// The flash shader stays on while flashDelay is above 0, so a delay of 7 shows
					// it for 6 more updates.
					self.SpriteRenderer.SetUseEffect(flashDelay > 0);
				}

				// Death timer
				if (deathTimer >= 0)
				{
					// A deathTimer of 3 fires on the third active update (3→2, 2→1, 1→0), and a
					// value of 0 fires on the next one.
					if (deathTimer > 0)
						deathTimer--;

					if (deathTimer <= 0)
					{
						AudioManager.PlaySound("ShootableObjectDeath", "sndExplosionSmall2");
						DropItem(self);
						DestroyEffect();
						self.destroy();
					}
				}
			}
			base.Update(parent);
		}
	}
}
