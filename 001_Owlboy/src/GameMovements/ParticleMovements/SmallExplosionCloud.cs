/*
 * Plays a single cloud animation and destroys the sprite once the animator reports it finished.
 * Reset restarts the animation from frame 0 at a randomized speed of about 0.03 and turns on
 * off-screen updates, which are turned off again at destruction.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class SmallExplosionCloud : SpriteAnimator, IResettable
	{
		public SmallExplosionCloud(Level level, TextureSprite self)
			: base(level, self)
		{
			self.SetOrigin(30, 48);
			self.CreateAnimations(level, 1, true);
			self.DefineAnimation(18, 0, 0, 0.12f, -1, "");
			self.zOrder = 10000;
		}

		public override void Update(Sprite parent)
		{
			if (self.Animator.IsFinished)
			{
				self.UpdateOffscreen = false;
				self.destroy();
			}
			base.Update(parent);
		}

		public void Reset()
		{
			self.UpdateOffscreen = true;
			// The random part gives each reused cloud a slightly different pace.
			self.Animator.setAnimationSpeed(0, 0.03f + Utility.Randomize(0.01f));
			self.Animator.setAnimation(0, true, 0);
		}
	}
}
