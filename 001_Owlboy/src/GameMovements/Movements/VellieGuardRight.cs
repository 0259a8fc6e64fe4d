/*
 * Sets up a guard sprite with a one-frame "idle" animation and a six-frame "talk" animation from
 * its right-facing strip, with no other behaviour.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements;

public class VellieGuardRight : SpriteAnimator
{
	public VellieGuardRight(Level level, TextureSprite self)
		: base(level, self)
	{
		self.AddTextures(level, "Characters\\VellieGuards\\", "rightTalk_strip6");
		self.CreateAnimations(level, 2, active: true);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
		self.DefineAnimation(6, -1, 0, 0.12f, -1, "talk");
	}
}
