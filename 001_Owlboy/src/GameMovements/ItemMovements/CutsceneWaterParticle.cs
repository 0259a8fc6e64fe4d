/*
 * Animates a cutscene water drop that moves by its own position and velocity. It counts down a
 * randomized lifetime while airborne, and the gravity movement is kept inactive, serving only as
 * the landing check. Hitting the hero or landing turns the animator on, which stops the movement;
 * once that animation finishes, the sprite fades out and is destroyed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
	public class CutsceneWaterParticle : SpriteAnimator
	{
		private Vector2 pos;
		private Vector2 velocity;
		private int destroyDelay;
		private Gravity grav;
		
		public CutsceneWaterParticle(Level level, TextureSprite self, Vector2 velocity) : base(level, self)
		{
			pos = self.Pos;
			this.velocity = velocity;
			// Counted down only while the animator is inactive, so a drop that has landed is not
			// destroyed by this timer.
			destroyDelay = 60 + Utility.Randomize(15);

			self.setOriginMiddle();
			self.SetCollisionDefinition(-8, -8, 16, 16);

			grav = MovementCreator.CreateGravityMovement(level, self, 0);
			grav.AddTo(self);
			// Left inactive so that gravity does not move the sprite as well; Update still calls
			// its CheckAll for landing.
			grav.active = false;

			self.CreateAnimations(level, 1, false);
			self.DefineAnimation(2, 0, 0, 0.06f, -1, "");
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!self.Animator.active)
			{
				--destroyDelay;
				if (destroyDelay <= 0)
					self.destroy();

				pos += velocity;
				velocity.Y = Utility.StepTowards(velocity.Y, 0.15f, 12f);
				self.SetPosition(pos);
				// The negative inflate narrows the hero's rectangle by 8 on the left and right, so
				// only a more central hit counts.
				if (self.CollidesWith(level.hero.collisionRect.WithInflate(-8, 0)))
				{
					level.heroMove.animator.setAnimation("surprised");
					self.Animator.active = true;
				}
				if (grav.CheckAll(self))
					self.Animator.active = true;
			}
			else if (self.Animator.IsFinished)
			{
				// The drop fades over five frames from full alpha.
				self.Alpha -= 0.2f;
				if (self.Alpha <= 0f)
					self.destroy();
			}
		}
	}
}
