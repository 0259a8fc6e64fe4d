/*
 * Hole gnasher that stays inactive until a named blocking sprite is deleted, then wakes; only
 * args[0], the obstruction name, is read, so no feed point is linked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemyHoleGnasherObstructed : EnemyHoleGnasher
	{
		private TextureSprite obstruction;

		private string obstructionName;

		public EnemyHoleGnasherObstructed(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			obstructionName = args[0];
			active = false;
		}

		public override void LoadAdditionalContent()
		{
			obstruction = (level.storedSprites[obstructionName] as TextureSprite);
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			// An attack timer of 1 is stepped to zero this frame, allowing a lunge from the next
			// one.
			if (obstruction != null && obstruction.ShouldDelete())
			{
				obstruction = null;
				attackCooldown = 1;
				active = true;
			}
			base.Update(parent);
		}
	}
}
