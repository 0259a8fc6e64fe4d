/*
 * Raises the parent sprite's alpha by a fixed step each update until it reaches targetAlpha, which
 * defaults to 1, and then deactivates.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class FadeIn : SpriteAnimator
	{
	public float alphaPerStep;
	public float targetAlpha = 1f;

	public FadeIn(Level level, TextureSprite self, float alphaPerStep) : base(level, self)
		{
		this.alphaPerStep = alphaPerStep;
		}

	public FadeIn(Level level, TextureSprite self, float alphaPerStep, float targetAlpha) : base(level, self)
		{
		this.alphaPerStep = alphaPerStep;
		this.targetAlpha = targetAlpha;
		}

	public override void Update(Sprite parent)
		{
		base.Update(parent);
		if (!active || (parent.Alpha >= 1f))
			return;

		parent.Alpha += alphaPerStep;

		// This test looks one step ahead after adding. From alpha 0 with step 0.25 and target 1,
		// alpha reads 0.25, then 0.5, then 1 on the third update.
		if (parent.Alpha + alphaPerStep >= targetAlpha)
			{
			parent.Alpha = targetAlpha;
			active = false;
			}
		}
	}
