/*
 * Makes a sprite's alpha rise and fall between 0 and 0.2 at a random rate. It starts at a random
 * alpha and heads for 0 if above 0.1, otherwise for 0.2. After each fall to 0, it waits a random
 * delay of up to 30 updates and picks a new rate of 0.001 plus up to 0.001 per update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
public class GlowAlphaMovement : SpriteAnimator
{
	public GlowAlphaMovement(Level level, TextureSprite self) : base(level, self)
	{
		self.Alpha = Utility.Randomize(0.2f);
		targetAlpha = ((self.Alpha > 0.1f) ? 0f : 0.2f);
		alphaPerStep = 0.001f + Utility.Randomize(0.001f);
	}

	public override void Update(Sprite parent)
	{
		if (active)
		{
			if (delay <= 0)
			{
				self.Alpha = Utility.StepTowards(self.Alpha, alphaPerStep, targetAlpha);
				// Example: at a rate of 0.0015, a rise from 0 to 0.2 takes about 133 updates
				// before the target flips back to 0.
				if (targetAlpha >= 0.2f)
				{
					if (self.Alpha >= targetAlpha)
					{
						targetAlpha = 0f;
					}
				}
				else if (self.Alpha <= targetAlpha)
				{
					targetAlpha = 0.2f;
					delay = Utility.Randomize(30);
					alphaPerStep = 0.001f + Utility.Randomize(0.001f);
				}
			}
			else
			{
				// While the delay runs, the alpha stays at 0.
				delay--;
			}
		}
		base.Update(parent);
	}

	private float targetAlpha;

	private float alphaPerStep;

	private int delay;
}
}
