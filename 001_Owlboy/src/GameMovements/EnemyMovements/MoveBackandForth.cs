/*
 * Moves a sprite back and forth along one axis, reversing its direction at walls found by the
 * level's collision checks. The position is accumulated as a float and written as an integer to X
 * or Y each tick. HitWall is true only for the tick on which a wall was met.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class MoveBackAndForth : SpriteAnimator
	{
		private Gravity gravity;
		private float maxSpeed, currentSpeed, posCoord;
		private bool isHorizontal, hitWall;
		public bool IsHorizontal => isHorizontal;
		public float CurrentSpeed => currentSpeed;
		public bool HitWall => hitWall;
		/// <summary>
		/// Scales only the distance moved per tick; the stored speed and its direction are
		/// unchanged.
		/// </summary>
		public float SpeedFactor = 1f;

		public MoveBackAndForth(SpriteHandler sprites, Sprite thisSprite, float speed, bool moveRightOrDown, Gravity gravity, bool isHorizontal) : base(sprites, thisSprite as TextureSprite)
		{
			this.posCoord = isHorizontal ? thisSprite.X : thisSprite.Y;
			this.gravity = gravity;
			this.isHorizontal = isHorizontal;
			this.active = true;
			this.maxSpeed = speed;
			this.currentSpeed = speed;
			this.movementType = "MoveBackAndForth";

			if(!moveRightOrDown)
				this.currentSpeed *= -1;
		}

		/// <summary>
		/// The new maximum is used from the next wall reversal on; the current speed is left as is.
		/// </summary>
		public void SetMaxSpeed(float newMaxSpeed)
		{
			this.maxSpeed = newMaxSpeed;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Cleared each tick, so HitWall reports only contact found during this Update.
			this.hitWall = false;

			if(this.active)
			{
				this.posCoord += this.currentSpeed * SpeedFactor;

				if(this.isHorizontal)
				{
					// The right check comes first, so if both sides touch walls the sprite is sent
					// left.
					if(this.level.col.CheckRight(parent, this.gravity))   // When it has hit a wall at the right
					{
						this.currentSpeed = this.maxSpeed * -1;
						this.hitWall = true;
					}
					else if(this.level.col.CheckLeft(parent, this.gravity))   // When it has hit a wall at the left
					{
						this.currentSpeed = this.maxSpeed;
						this.hitWall = true;
					}

					parent.X = (int)this.posCoord;
				}
				else
				{
					// Likewise the bottom check wins over the top one, sending the sprite upward.
					if (this.level.col.CheckBottom(parent, this.gravity))   // When it has hit a wall at bottom
					{
						this.currentSpeed = this.maxSpeed * -1;
						this.hitWall = true;
					}
					else if (this.level.col.CheckTop(parent, this.gravity))   // When it has hit a wall at top
					{
						this.currentSpeed = this.maxSpeed;
						this.hitWall = true;
					}

					parent.Y = (int)this.posCoord;
				}
			}
		}
	}	
}
