/*
 * Pulses a sprite's scale between 1 and 1.2 with sine easing and attaches a GlowAlphaMovement for
 * the alpha glow. factor moves back and forth between 0 and 1 at 0.01 per update, so a full
 * grow-and-shrink cycle takes 200 updates.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
public class GlowAndPulseMovement : SpriteAnimator
{
	public GlowAndPulseMovement(Level level, TextureSprite self) : base(level, self)
	{
		factor = 0f;
		self.AddAnimator(new GlowAlphaMovement(level, self));
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			if (fade)
			{
				factor = Utility.StepTowards(factor, 0.01f, 0f);
				if (factor <= 0f)
				{
					fade = false;
				}
			}
			else
			{
				factor = Utility.StepTowards(factor, 0.01f, 1f);
				if (factor >= 1f)
				{
					fade = true;
				}
			}
			// Example: a factor of 0.5 eases to the midpoint, so the scale is 1.1.
			float size = Tween.ByFunction(1f, 1.2f, factor, Tween.EaseInOutSine);
			self.SetScale(size);
		}
		base.Update(parent);
	}

	private float factor;

	private bool fade;
}
}
