/*
 * Keeps a sprite at a fixed distance and direction from an anchor sprite. The anchor's angle is
 * added to that direction, so the sprite orbits as the anchor rotates. The constructor captures
 * the distance and base direction from the two positions, and RecalculatePosition captures them
 * again.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class RelativePositioner : SpriteAnimator, ITickable
	{
		private TextureSprite relativeTo;

		private float distance;

		public float OrigAngle { get; set; }

		/// <summary>
		/// Computes the same target point as Update without moving the sprite.
		/// </summary>
		public Point GetPosition
		{
			get
			{
				float currentAngle = OrigAngle + relativeTo.angle;
				Vector2 offset = Geometry.ToVector(distance, currentAngle);
				Vector2 value = relativeTo.Pos + offset;
				return Utility.AsPoint(value);
			}
		}

		public RelativePositioner(Level level, TextureSprite self, TextureSprite relativeTo)
			: base(level, self)
		{
			this.relativeTo = relativeTo;
			Vector2 anchorPos = relativeTo.Pos;
			Vector2 selfPos = self.Pos;
			distance = Geometry.PointDistance(anchorPos, selfPos);
			OrigAngle = Geometry.PointDirection(anchorPos, selfPos);
		}

		public void RecalculatePosition()
		{
			Vector2 anchorPos = relativeTo.Pos;
			Vector2 selfPos = self.Pos;
			distance = Geometry.PointDistance(anchorPos, selfPos);
			OrigAngle = Geometry.PointDirection(anchorPos, selfPos);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				float currentAngle = OrigAngle + relativeTo.angle;
				Vector2 offset = Geometry.ToVector(distance, currentAngle);
				Vector2 position = relativeTo.Pos + offset;
				self.SetPosition(position);
			}
		}

		public void Tick()
		{
			// Forces one position update even while inactive, then leaves the animator inactive
			// whatever its earlier state was.
			active = true;
			Update(self);
			active = false;
		}
	}
}
