/*
 * Blends the sprite's tint from start to end along a tween curve, moving ratio by speed on each
 * active Update and switching itself off at 1; a speed of 0.05 finishes in 20 updates.
 */
namespace Owlboy.GameMovements.EnemyMovements;

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

public class TintEaser : SpriteAnimator
{
	private readonly Color start;
	private readonly Color end;
	private readonly TweenFunction tween;
	private readonly float speed;
	private float ratio;

	public TintEaser(Level level, TextureSprite self, Color start, Color end, TweenFunction tween, float speed)
		: base(level, self)
	{
		this.start = start;
		this.end = end;
		this.tween = tween;
		this.speed = speed;
	}

	public override void Update(Sprite parent)
	{
		// base.Update still runs after the blend has finished.
		base.Update(parent);
		if (!active)
		{
			return;
		}

		ratio = Utility.StepTowards(ratio, this.speed, 1f);
		self.Tint = Tween.ByFunction(start, end, ratio, tween);
		if (ratio == 1f)
		{
			active = false;
		}
	}
}
