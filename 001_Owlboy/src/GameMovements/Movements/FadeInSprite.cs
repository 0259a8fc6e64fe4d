/*
 * Fades a sprite in from fully transparent: the constructor zeroes its alpha, and each update adds
 * step until alpha reaches 1 and the animator stops, so step 0.05 takes 20 updates.
 */
using System;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class FadeInSprite : SpriteAnimator
	{
	public float step, currentStep;

	public FadeInSprite(SpriteHandler spriteHandler, float step, Sprite target) : base(spriteHandler,
		target as TextureSprite)
		{
		active = true;
		this.step = step;
		target.Alpha = 0f;
		currentStep = 0f;
		}

	public override void Update(Sprite parent)
		{
		base.Update(parent);

		if (active)
			{
			currentStep += step;
			parent.Alpha = Math.Min(1.0f, currentStep);

			if (currentStep >= 1.0f)
				{
				active = false;
				}
			}
		}
	}
