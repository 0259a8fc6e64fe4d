/*
 * Gives the hero a GlowingNPC animator when constructed and does nothing further.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	class LevelManagerShadowVellie : SpriteAnimator
	{
		public LevelManagerShadowVellie (Level level, TextureSprite self) :
			base (level, self)
		{
			GlowingNPC glow = new GlowingNPC (level, level.hero);
			level.hero.AddAnimator (glow);
		}
	}
}
