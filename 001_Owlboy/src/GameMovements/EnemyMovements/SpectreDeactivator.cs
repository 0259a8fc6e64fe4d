/*
 * While the hero is inside rectangle 0 the spectre cloak is taken off, and on leaving it is put
 * back only if it was equipped when the hero entered; heroInside and hadCloak carry this between
 * frames.
 */
namespace Owlboy.GameMovements.EnemyMovements;

using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.ScreenManagement.Animators;

public class SpectreDeactivator(Level level, TextureSprite self) : SpriteAnimator(level, self)
{
	private bool hadCloak;
	private bool heroInside;

	public override void Update(Sprite parent)
	{
		if (heroInside)
		{
			if (!level.hero.Intersects(self.definedRectangles[0]))
			{
				heroInside = false;
				if (hadCloak)
				{
					level.heroMove.EquipSpectreCloak(false);
				}
			}
		}
		else if (level.hero.Intersects(self.definedRectangles[0]))
		{
			heroInside = true;
			hadCloak = level.heroMove.SpectreCloakEquipped;
			level.heroMove.UnequipSpectreCloak();
		}

		base.Update(parent);
	}
}
