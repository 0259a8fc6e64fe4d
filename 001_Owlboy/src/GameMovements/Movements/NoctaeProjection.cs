/*
 * A hologram with its own flicker texture. Show raises its base alpha and plays show, and Glitch
 * plays the twenty-frame glitch clip. Once glitch finishes, Update hides the sprite by zeroing its
 * alpha.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal class NoctaeProjection : SpriteAnimator
	{
		private float baseAlpha;

		public NoctaeProjection(Level level, TextureSprite self) : base(level, self)
		{
			MoveHelper.SafeSetOriginBottom(self);
			self.AddTextures(level, "Levels\\Misc\\_Logs\\", "noctaeFlicker_57x91_strip20");
			self.CreateCustomTimingAnimations(level, 2);
			self.DefineAnimation(10, 0, 0, 0.06f, animName: "show");
			self.DefineAnimation(20, 0, 0, 0.06f, animName: "glitch");
			baseAlpha = 0;
			self.SetCustomFrameDelay(1, 1, 0.3f);
			self.SetCustomFrameDelay(1, 4, 0.3f);
			self.SetCollisionDefinition(-10, -50, 20, 50);
			self.AlterableValues["sbOffsetAbove"] = -30;
		}

		public void Show()
		{
			baseAlpha = 1;
			self.Animator.PlayAnimation("show");
		}

		public void Glitch()
		{
			self.Animator.PlayAnimation("glitch");
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			self.Alpha = baseAlpha - 0.2f + Utility.Randomize(0.2f);
			// This check runs after the flicker line, so the tick on which glitch finishes ends
			// fully transparent.
			if (self.Animator.AnimationPlaying == "glitch" && self.Animator.AnimationFinished)
			{
				baseAlpha = 0;
				self.Alpha = 0;
			}
		}
	}
}
