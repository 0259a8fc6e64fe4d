/*
 * Lets an enemy be picked up, carried and thrown. PickUp stores the carrier and swaps the sprite
 * origin to CarryOrigin. While IsCarried is set, Update pins the sprite to the carrier's position
 * plus CarryOffset each frame. Throw clears the carrier and restores the origin saved at pickup.
 */
using Owlboy.GameMovements.EnemyMovements;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.ItemMovements {
	public class CarryEnemy : BaseEnemyMovement, ICarryItem, ICanGrab
	{
		protected float throwSpeed;

		protected Sprite carrySprite;

		protected Vector2 originWhenPickedUp;
		
		public CarryEnemy(Level level, TextureSprite self)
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
			// The origin is saved before it is replaced. A second PickUp without a Throw in
			// between would save CarryOrigin here, and Throw would then restore that instead.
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
				// The X offset is mirrored when the sprite is flipped, e.g. an offset of 10
				// becomes -10. Both offsets are truncated to int before they are added.
				float xOffsetUsed = (self.IsFlipped ? -CarryOffset.X : CarryOffset.X);

				self.X = carrySprite.X + (int)xOffsetUsed;
				self.Y = carrySprite.Y + (int)CarryOffset.Y;
				// Keeps the carried sprite one step above its carrier in zOrder.
				self.zOrder = carrySprite.zOrder + 1;
			}
		}
	}
}
