/*
 * Each update, before the usual lightweight-bullet checks, searches the level's enemies for the
 * visible, on-screen one nearest the bullet's stored position, starting from the first enemy in
 * the list. The search is skipped when there are no enemies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.BulletMovements
{
	public class HomingBullet : LightweightBullet
	{
		public HomingBullet(Level level, TextureSprite self, Vector2 endPos) : base(level, self)
		{
			this.origPos = new Vector2(self.X, self.Y);
			this.pos = this.origPos;
			this.endPos = endPos;
		}

		public override void Update(Sprite parent)
		{
			if (this.level.enemyList.Values.Count > 0)
			{
				Sprite target = this.level.enemyList.Values[0];
				Vector2 targetPos = new Vector2(target.X, target.Y);
				foreach (Sprite enemy in this.level.enemyList.Values)
				{
					if (enemy.Visible && enemy.IsInsideView(this.level))
					{
						Vector2 enemyPos = new Vector2(enemy.X, enemy.Y);
						if (Vector2.Distance(this.pos, enemyPos) < Vector2.Distance(this.pos, targetPos))
						{
							targetPos = enemyPos;
							target = enemy;
						}
					}
				}
			}
			base.Update(parent);
		}

		private Vector2 pos;

		private Vector2 origPos;

		private Vector2 endPos;

		private float factor;
	}
}
