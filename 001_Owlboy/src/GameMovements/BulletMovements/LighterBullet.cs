/*
 * Sets up an indestructible fire projectile with a 32-pixel square hitbox that ignores walls and
 * the view. It deals 1 fire and no physical damage through a companion BulletMovement of type
 * AlphonseLighter. Each update it also calls HurtEnemy on overlapping enemies that have an
 * IShootable animator, before the base class applies bulletDamage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.BulletMovements
{
	public class LighterBullet : LightweightBullet
	{
		public LighterBullet(Level level, TextureSprite self) : base(level, self)
		{
			self.AddTextures(level, "Effects\\Lighter\\", new string[]
			{
				"lighterStop_strip5"
			});
			self.CreateAnimations(level, 2, true, null);
			self.DefineAnimation(5, -1, 0, 0.08f, -1, "", null);
			self.DefineAnimation(5, 0, 0, 0.08f, -1, "", null);
			self.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			this.damage = 0;
			this.fireDamage = 1;
			this.ignoreWalls = true;
			this.ignoreView = true;
			this.ignoreEnemies = false;
			this.indestructable = true;
			// Because it is created here, AsBulletMovement and Update use it instead of building
			// the default companion from CreateBullet.
			this.bulletMove = new BulletMovement(level, self, BulletType.AlphonseLighter);
			this.bulletMove.fireDamage = 1;
			this.bulletMove.powerValue = 0;
		}

		public override void Update(Sprite parent)
		{
			FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(this.self.collisionRect);
			foreach (Sprite sprite in closeSprites)
			{
				if (this.self.CollidesWith(sprite))
				{
					GamedevUtility.Option<IShootable> option = sprite.TryGetAnimator<IShootable>();
					if (option.HasValue)
					{
						option.Value.HurtEnemy(0, "lighter", this);
					}
				}
			}
			base.Update(parent);
		}
	}
}
