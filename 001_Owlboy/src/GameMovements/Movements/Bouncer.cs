/*
 * Makes a sprite hop. A coin toss at construction picks its facing, and after the start delay it
 * is launched with force -12 whenever the shared gravity's collision[3] flag is set.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;
using System;

namespace Owlboy.GameMovements.Movements;

internal class Bouncer : SpriteAnimator
{
	private Gravity gravity;

	private bool direction;

	public Bouncer(SpriteHandler spriteHandler, Gravity g, Random rand)
		: base(spriteHandler)
	{
		int coinToss = rand.Next(2);
		direction = true;
		if (coinToss == 0)
		{
			direction = false;
		}
		active = true;
		gravity = g;
	}

	public override void Update(Sprite parent)
	{
		if (parent is TextureSprite textureSprite && active)
		{
			if (direction)
			{
				textureSprite.flipped = SpriteEffects.None;
			}
			else
			{
				textureSprite.flipped = SpriteEffects.FlipHorizontally;
			}
			if (_spriteHandler.CurrentElapsedTime - StartSeconds >= DelaySeconds && gravity.collision[3])
			{
				gravity.force = -12f;
			}
		}
	}
}
