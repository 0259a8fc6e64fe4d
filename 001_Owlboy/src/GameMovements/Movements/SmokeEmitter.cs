/*
 * Makes dust at the sprite's position every few frames, but only while the sprite is inside the
 * view. args[0] sets the dust radius and the optional args[1] sets the interval, which defaults to
 * 5.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class SmokeEmitter : SpriteAnimator
{
	private int radius;

	private int cooldown;

	private int targetCooldown;

	public SmokeEmitter(Level level, TextureSprite self, string[] args)
		: base(level, self)
	{
		radius = int.Parse(args[0]);
		if (args.Length > 1)
		{
			targetCooldown = int.Parse(args[1]);
			cooldown = targetCooldown;
		}
		else
		{
			targetCooldown = 5;
			cooldown = 5;
		}
	}

	public override void Update(Sprite parent)
	{
		if (self.IsInsideView(level) && cooldown > 0)
		{
			cooldown--;
			// The countdown is reset before the dust spawns, so an interval of 5 gives dust on
			// every fifth visible frame. An interval of 0 or less never counts down, so no dust is
			// made.
			if (cooldown <= 0)
			{
				cooldown = targetCooldown;
				level.effects.CreateDustEffect(self.X, self.Y, radius, self.Layer);
			}
		}
		base.Update(parent);
	}
}
