/*
 * Makes a sprite rise at 0.35 pixels per frame while turning at a constant rate, and puts its
 * original origin back when the effect ends. The constructor saves the origin, then moves the
 * pivot to the middle or to a given point so the rotation turns around it. Subclasses replace the
 * random turn rate and call RemoveThis to finish. RemoveThis turns the animator off now and takes
 * it out of the sprite's animator list one frame later.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class D3ElevatorFloat : SpriteAnimator
	{
		public D3ElevatorFloat(Level level, TextureSprite self, int origX = -2147483648, int origY = -2147483648) : base(level, self)
		{
			origOrigin = self.origin;
			// int.MinValue marks an argument as not given. If either coordinate is missing, the
			// pivot goes to the middle.
			if (origX == -2147483648 || origY == -2147483648)
			{
				MoveHelper.SafeSetOriginMiddle(self);
			}
			else
			{
				MoveHelper.SafeChangeOrigin(self, origX, origY);
			}
			// Each float gets its own turn rate between -0.01 and 0.01 radians per frame.
			rotateSpeed = (float)Rad.Between(-0.01f, 0.01f);
			// y is kept as a float so that sub-pixel rises add up. For example, starting at 100, y
			// goes 99.65, 99.3, 98.95 and the sprite is drawn at 99, 99, 98.
			y = self.Y;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			self.angle += rotateSpeed;
			y -= 0.35f;
			self.Y = Utility.Floor(y);
		}

		protected virtual void RemoveThis()
		{
			MoveHelper.SafeChangeOrigin(self, Utility.Floor(origOrigin.X), Utility.Floor(origOrigin.Y));
			active = false;
			// The origin is restored here and again in RemoveFromAnimatorList, one frame later,
			// when the animator is removed.
			Delay(1, new System.Action(RemoveFromAnimatorList));
			self.angle = 0f;
		}

		private void RemoveFromAnimatorList()
		{
			MoveHelper.SafeChangeOrigin(self, Utility.Floor(origOrigin.X), Utility.Floor(origOrigin.Y));
			self.SpriteAnimators.Remove(this);
		}

		protected Vector2 origOrigin;

		protected float rotateSpeed;

		protected float y;
	}
}
