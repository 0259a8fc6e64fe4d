/*
 * Floats the hero with the elevator drift and slow turn, with platform movement and gravity
 * switched off. The hero first plays "jumpDown". When any direction is pressed, control goes back:
 * flying is set, gravity and movement are turned on, the origin and angle are reset, and the drift
 * stops. After that, while this animator is still updated, it keeps the hero within 32 pixels of
 * the camera's top and bottom edges.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class D3HeroFloat : D3ElevatorFloat
	{
		public D3HeroFloat(Level level, TextureSprite self, int origX, int origY) : base(level, self, origX, origY)
		{
			rotateSpeed = -0.002f;
			level.heroMove.animator.PlayAnimation("jumpDown", false, 0);
			heroMove = self.MustGetAnimator<PlatformMovement>();
			grav = self.MustGetAnimator<Gravity>();
			heroMove.active = false;
			grav.active = false;
		}

		public override void Update(Sprite parent)
		{
			// The drift in the base runs only while active. The branch below depends on
			// heroMove.active instead, so the camera clamp keeps working after this animator has
			// gone inactive.
			base.Update(parent);
			if (!heroMove.active)
			{
				Input state = Input.State;
				if (state.UpPressed || state.LeftPressed || state.RightPressed || state.DownPressed)
				{
					level.heroMove.IsFlying = true;
					self.MustGetAnimator<Gravity>().active = true;
					self.MustGetAnimator<PlatformMovement>().active = true;
					MoveHelper.SafeChangeOrigin(self, Utility.Floor(origOrigin.X), Utility.Floor(origOrigin.Y));
					active = false;
					self.angle = 0f;
					return;
				}
			}
			else
			{
				TextureSprite hero = level.hero;
				// The hero is moved one pixel per pass until its rectangle is back inside the
				// bounds. Flying and the flying animation are set on every pass.
				while (hero.RealDestRect.Bottom > level.cam.Bottom() + 32)
				{
					hero.Y--;
					level.heroMove.IsFlying = true;
					level.heroMove.PlayFlyingAnimation();
				}
				while (hero.RealDestRect.Top < level.cam.Top() - 32)
				{
					hero.Y++;
					level.heroMove.IsFlying = true;
					level.heroMove.PlayFlyingAnimation();
				}
			}
		}

		private readonly PlatformMovement heroMove;

		private readonly Gravity grav;
	}
}
