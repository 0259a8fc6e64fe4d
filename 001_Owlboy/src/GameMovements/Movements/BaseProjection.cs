/*
 * Shared base for flickering hologram sprites. The subclass supplies the frame count of the single
 * show clip. Show makes the sprite visible with a sound, and Disappear starts a fade that Update
 * applies each tick.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	internal abstract class BaseProjection : SpriteAnimator
	{
		private float baseAlpha;
		private bool fading;

		protected BaseProjection(Level level, TextureSprite self, int frames) : base(level, self)
		{
			MoveHelper.SafeSetOriginBottom(self);
			self.CreateAnimations(level, 1);
			self.DefineAnimation(frames, 0, 0, 0.06f, animName: "show");
			self.Alpha = 0;
			level.AddToNpcList(self);
			self.SetCollisionDefinition(-10, -50, 20, 50);
		}

		public void Show()
		{
			fading = false;
			baseAlpha = 1;
			self.Animator.PlayAnimation("show", true);
			AudioManager.PlaySound("ShowBaseProjection", "hologram3");
		}

		public void Disappear()
		{
			AudioManager.PlaySound("BaseProjectionDisappear", "teleportVanish");
			fading = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (fading)
			{
				baseAlpha -= 0.02f;
				// Starting from 1, the fade reaches the -1 floor after 100 updates and stays
				// there.
				baseAlpha = System.Math.Max(baseAlpha, -1);
			}

			// Alpha sits 0.2 below baseAlpha plus a random term that changes each tick, which
			// produces the flicker.
			self.Alpha = baseAlpha - 0.2f + Utility.Randomize(0.2f);
		}
	}
}
