/*
 * Gives the same pick-up, carry and throw behaviour as CarryEnemy, but to a plain SpriteAnimator
 * rather than an enemy movement. PickUp stores the carrier and switches the origin to CarryOrigin.
 * Update follows the carrier with CarryOffset while IsCarried is set. Throw clears the carrier and
 * restores the origin saved at pickup.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Animators = Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements {
	public class CarryItem : Animators.SpriteAnimator, ICarryItem, ICanGrab
	{
		protected float throwSpeed;

		protected Sprite carrySprite;

		protected Vector2 originWhenPickedUp;
		
		public CarryItem(Level level, TextureSprite self)
			: base(level, self)
		{
			throwSpeed = 7f;
			AdjustAngleOnGrab = true;
		}
	   
		public bool AdjustAngleOnGrab
		{
			get;
			set;
		}

		public Vector2 CarryOrigin
		{
			get;
			set;
		}

		public Vector2 CarryOffset
		{
			get;
			set;
		}
		
		public bool IsCarried
		{
			get;
			protected set;
		}
		
		public virtual bool CanPickUp(Rectangle carrierColRect)
		{
			return self.CollidesWith(carrierColRect);
		}

		public virtual bool PickUp(Sprite carrier)
		{
            carrySprite = carrier;
			IsCarried = true;
			// Throw restores this saved origin, so PickUp has to run before Throw. A repeated
			// PickUp overwrites the saved value with CarryOrigin.
			originWhenPickedUp = self.origin;
			self.origin = CarryOrigin;

		    return true;
		}

		public virtual void Throw(Rad angle)
		{
			IsCarried = false;
			carrySprite = null;
			self.origin = originWhenPickedUp;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if ( !active )
				return;

			if ( IsCarried )
			{
				// When flipped, the X offset changes sign, e.g. 12 becomes -12. Values are
				// truncated to int when added to the carrier's position.
				float xOffsetUsed = (self.IsFlipped ? -CarryOffset.X : CarryOffset.X);

				self.X = carrySprite.X + (int)xOffsetUsed;
				self.Y = carrySprite.Y + (int)CarryOffset.Y;
				// Draws one step above the carrier so it is not hidden behind it.
				self.zOrder = carrySprite.zOrder + 1;
			}
		}
	}
}
