/*
 * Lightning that, on its first active update, stretches once from the centre of the "BossBody" NPC
 * to this sprite's centre without clearing existing segments, then syncs and fades like any
 * Lightning.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class PlugLightning : Lightning
	{	
		private readonly TextureSprite bossNass;
		private bool addedLightning;

		public PlugLightning(Level level, TextureSprite self) : base(level, self)
		{
			bossNass = (TextureSprite)level.npcList["BossBody"];
		}

		public override void Update(Sprite parent)
		{
			if (!active) { return; }

			var bossPos = new Point(bossNass.CenterX, bossNass.CenterY);
			var pos = new Point(self.CenterX, self.CenterY);

			// The flag limits StretchToTarget, and the sounds it plays, to a single call.
			if (!addedLightning)
			{
				StretchToTarget(bossPos.AsVector2(), pos.AsVector2(), false);
				addedLightning = true;
			}

			base.Update(parent);
		}
	}
}
