/*
 * Destroys its sprite when the sprite's position lands on an obstacle tile of the level's
 * collision map, and creates the spray effect if one is set. With SpawnFromFront on, the spray is
 * placed half the collision width away from the position, against the spray's angle. A gravity
 * movement is created when none is passed in.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EffectCreators;

namespace Owlboy.GameMovements.Movements
{
	public class DestroyOnCollision : SpriteAnimator
	{
		private SpriteSprayEffect spray;
		Gravity grav;
		bool spawnFromFront;

		public DestroyOnCollision(Level level, TextureSprite self, Gravity grav = null)
			: base(level, self)
		{
			if (grav == null)
				grav = MovementCreator.CreateGravityMovement(self, level);
			this.grav = grav;
		}

		public SpriteSprayEffect Spray
		{
			get { return spray; }
			set { spray = value; }
		}

		public bool SpawnFromFront
		{
			get { return spawnFromFront; }
			set { spawnFromFront = value; }
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;

			bool destroy = false;
			destroy = level.col.IsObstacleTile(self.X, self.Y);
			if (destroy)
			{
				if (!spawnFromFront)
				{
					self.destroy();
					if (spray != null)
					{
						spray.X = self.X;
						spray.Y = self.Y;
						spray.Create();
					}
				}
				else
				{
					self.destroy();
					if (spray != null)
					{
						var width = self.collisionRect.Width / 2;
						// Adding 180° turns the spray direction around: with a collision width of
						// 16, the spray spawns 8 pixels back along the reversed angle.
						var angle = spray.Angle + Geometry.Rad(180);
						var spawnPoint = self.Position.AsVector2() + Geometry.ToVector(width, angle);
						var point = spawnPoint.AsPoint();
						spray.X = point.X;
						spray.Y = point.Y;
						spray.Create();
					}
				}
			}
		}
	}
}
