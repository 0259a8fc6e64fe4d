/*
 * Pirate that stands with its gun pointed forward until RunToAndJump starts it running. Its speed
 * then builds toward 5, and past the target X it applies the jump force once and gains 0.16
 * gravity per frame. The gun hides while it is airborne and shows with the run animation on the
 * ground.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ThreateningPirate : BusyPirate
	{
		private readonly Shadow shadow;
		private Vector2 pos;
		private Vector2 vel;
		private float jumpTarget;
		private float jumpStrength;
		public ThreateningPirate(Level level, TextureSprite self) : base(level, self)
		{
			gun.Visible = true;
			self.SetCollisionDefinition(-20, -40 - self.Height / 2, 40, 30);

			shadow = new Shadow(level, self);
			self.AddAnimator(shadow);
		}

		protected override void StartedWorking()
		{
			self.Animator.PlayAnimation("idlenoarm", force: false);
			PointGunForwards();
		}

		protected override void UpdateWorking()
		{
			// pos stays zero until RunToAndJump, so nothing moves before that call.
			if (pos != Vector2.Zero)
			{
				self.IsFlipped = vel.X > 0;

				// Speed rises by 0.2 per frame toward 5.
				vel.X = Utility.StepTowards(vel.X, 0.2f, 5);
				pos += vel;

				// Past the target, the jump force is subtracted once and gravity added every
				// frame; force 6 gives -6 + 0.16 = -5.84 on the first frame.
				if (pos.X >= jumpTarget)
				{
					vel.Y -= jumpStrength;
					vel.Y += 0.16f;
					jumpStrength = 0;
				}

				if (vel.Y != 0)
				{
					self.Animator.PlayAnimation(vel.Y < 0 ? "jumpup" : "jumpdown", force: false);
					gun.Visible = false;
				}
				else
				{
					RunningInCutscene = true;
					PlayWalkingAnimation();
					PointGunForwards();
				}

				self.SetPosition(pos);
			}
		}

		public void RunToAndJump(float targetX, float jumpForce)
		{
			jumpTarget = targetX;
			jumpStrength = jumpForce;
			// Small positive nudge makes the pirate face right; the nonzero pos starts the run in
			// UpdateWorking.
			vel.X += 0.05f;
			pos = self.Pos;
		}

		private void PointGunForwards()
		{
			gun.angle = self.IsFlipped ? Geometry.Rad(180) : 0;

			// Angle is only 0 or 180 degrees; at 180 the gun flips vertically and sits 11 pixels
			// higher, at -59 instead of -48.
			if (gun.angle > Geometry.Rad(90) && gun.angle < Geometry.Rad(270))
			{
				gun.flipped = SpriteEffects.FlipVertically;
				gun.SetPosition(self.Pos.WithOffset(0, -59f));
			}
			else
			{
				gun.flipped = SpriteEffects.None;
				gun.SetPosition(self.Pos.WithOffset(0, -48f));
			}
		}

		public override void RestoreAnimation()
		{
			self.Animator.PlayAnimation("idleNoArm");
			gun.Visible = true;
			PointGunForwards();
		}

		public override void PlayWalkingAnimation()
		{
			self.Animator.PlayAnimation(RunningInCutscene ? "run" : "walk");

			if (RunningInCutscene)
			{
				gun.Visible = true;
				gun.Alpha = 1;
			}
		}
	}
}
