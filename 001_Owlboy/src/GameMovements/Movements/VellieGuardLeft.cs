/*
 * Sets up a guard sprite with a one-frame "idle" animation and a ten-frame "talk" animation from
 * its left-facing strip, and switches its animator on.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class VellieGuardLeft : SpriteAnimator
{
	public VellieGuardLeft(Level level, TextureSprite self)
		: base(level, self)
	{
		self.AddTextures(level, "Characters\\VellieGuards\\", "leftTalk_strip10");
		self.CreateAnimations(level, 2, active: true);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
		self.DefineAnimation(10, -1, 0, 0.12f, -1, "talk");
		self.Animator.active = true;
	}
}
