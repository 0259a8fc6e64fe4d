/*
 * Spins its sprite on every update by a configurable amount plus a fixed extra amount.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.MenuMovements
{
	public class RotatingCloud : MenuSpriteAnimator
	{
		private readonly float rotateSpeed;

		public RotatingCloud(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			// Uses 0.01 when the arguments have no rotateSpeed.
			rotateSpeed = args.GetMaybe<float>("rotateSpeed").OrElse(0.01f);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			self.angle += Geometry.Rad(rotateSpeed);
			// With the default speed, the angle therefore grows by Rad(0.01) twice per update.
			self.angle += Geometry.Rad(0.01f);
		}
	}
}
