using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	/// <summary>
	/// Keeps this sprite at a fixed distance and angle offset from another sprite, turning with
	/// that sprite's rotation.
	/// </summary>
	public class RelativePositioner : SpriteAnimator, ITickable
	{
		private TextureSprite relativeTo;

		private float distance;

		/// <summary>
		/// Angle from relativeTo to self when measured; the sprite's own angle is added to it at
		/// each update.
		/// </summary>
		public float OrigAngle { get; set; }

		public Point GetPosition
		{
			get
			{
				float num = OrigAngle + relativeTo.angle;
				Vector2 a = Geometry.ToVector(distance, num);
				Vector2 value = relativeTo.Pos + a;
				return Utility.AsPoint(value);
			}
		}

		public RelativePositioner(Level level, TextureSprite self, TextureSprite relativeTo)
			: base(level, self)
		{
			this.relativeTo = relativeTo;
			Vector2 pos = relativeTo.Pos;
			Vector2 pos2 = self.Pos;
			distance = Geometry.PointDistance(pos, pos2);
			OrigAngle = Geometry.PointDirection(pos, pos2);
		}

		/// <summary>
		/// Call this after either sprite is moved by other code, otherwise the old offset is kept.
		/// </summary>
		public void RecalculatePosition()
		{
			Vector2 pos = relativeTo.Pos;
			Vector2 pos2 = self.Pos;
			distance = Geometry.PointDistance(pos, pos2);
			OrigAngle = Geometry.PointDirection(pos, pos2);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				float num = OrigAngle + relativeTo.angle;
				Vector2 a = Geometry.ToVector(distance, num);
				Vector2 position = relativeTo.Pos + a;
				self.SetPosition(position);
			}
		}

		/// <summary>
		/// Positions the sprite once, even while the animator is inactive, and leaves it inactive.
		/// </summary>
		public void Tick()
		{
			active = true;
			Update(self);
			active = false;
		}
	}
}
