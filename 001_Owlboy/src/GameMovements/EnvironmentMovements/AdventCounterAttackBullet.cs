/*
 * Moves a bullet sprite in a fixed direction using a RoamMovement whose speed is scaled by the
 * layer's vertical scroll coefficient. Removal is either a default fade-out, with a default tint
 * and scale, or a delete animator supplied by the caller.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class AdventCounterAttackBullet : SpriteAnimator
	{
		private const int BaseSpeed = 100;
		private RoamMovement roam;

		public AdventCounterAttackBullet(Level level, TextureSprite self, float angle, SpriteList layer, DeleteWhen deleteStrategy = null, int destroyOver = 0)
			: base(level, self)
		{
			// Truncated to int, so a coefficient of 0.4 gives a speed of 40.
			var realSpeed = (int)(BaseSpeed * layer.scrollingCoeff.Y);
			roam = new RoamMovement(level, self) { 
				CurrentSpeed = realSpeed, 
				TargetSpeed = realSpeed,
				CurrentAngle = angle,
				TargetAngle = angle
			};
			if (deleteStrategy == null)
			{
				self.AddAnimator(new FadeOutAndDestroy(level, self, 0.02f, 0));
				// BaseSpeed also serves as the green channel here, giving the colour (255, 100,
				// 50).
				self.Tint = new Color(255, BaseSpeed, 50);
				self.SetScale(layer.scrollingCoeff.Y * 5);
			}
			else
			{
				self.AddAnimator(deleteStrategy);
			}
		}

		public float Speed
		{
			get { return roam.CurrentSpeed; }
			set { roam.CurrentSpeed = value; }
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active)
				return;

			roam.Tick();
		}
	}
}
