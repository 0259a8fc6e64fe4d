/*
 * Holds two homing animators used by the beam spawner. DustParticle tweens a dust sprite from its
 * spawn point to a target over about 100 ticks with an ease-in curve, shifting its tint toward
 * yellow, and destroys it on arrival. Once Fall is set, it instead keeps its last heading at speed
 * 2, falls under gravity while fading, and removes itself from the shared container when alpha
 * reaches zero. Beam waits for its own 8-frame animation to reach its last frame and then speeds
 * toward the target, fading out once it is within 35 pixels.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class DustParticle : SpriteAnimator
	{
		private static Color[] colors = new Color[] { new Color(116, 64, 68), new Color(57, 19, 19) };

		readonly List<DustParticle> container;
		readonly TextureSprite target;
		readonly Vector2 origPos;
		readonly Color origColor;

		float ratio;
		bool falling;
		Vector2 pos;
		Vector2 lastPos;
		Vector2 move;

		public DustParticle(Level level, TextureSprite self, TextureSprite target, List<DustParticle> container) : base(level, self)
		{
			this.target = target;
			this.container = container;
			this.origPos = self.Position.AsVector2();
			// One of the two dark red tones is picked at random and used as the starting tint that
			// the tween blends from.
			if (Utility.Randomize(1) > 0.5f)
				this.origColor = colors[0];
			else
				this.origColor = colors[1];
			self.Tint = origColor;
		}

		public bool Fall
		{
			get => falling;
			set
			{
				// The launch vector is captured only on the false-to-true change, from the last
				// frame's movement, so the particle leaves in the direction it was travelling at
				// speed 2.
				if (!falling && value)
				{
					move = Geometry.ToVector(2f, Geometry.ToAngle(pos - lastPos));
				}
				falling = value;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			if (Fall)
			{
				// Gravity adds 0.04 per tick up to 0.8, and horizontal speed shrinks by 1.06 each
				// tick. An X speed of 2 drops to about 1.12 after ten ticks.
				move.Y += 0.04f;
				move.X /= 1.06f;
				move.Y = Math.Min(move.Y, 0.8f);
				pos.X += move.X;
				pos.Y += move.Y;
				self.SetPosition(pos);
				// Alpha falls by 0.01 per tick, so a particle at full alpha 1 fades away in about
				// 100 ticks before it leaves the container.
				self.Alpha -= 0.01f;
				if (self.Alpha <= 0)
				{
					container.Remove(this);
					self.destroy();
					return;
				}
			}
			else
			{
				lastPos = pos;
				// The end point is the target's current position, so the particle follows a moving
				// target. lastPos keeps the previous point so that Fall can derive a heading.
				pos = Tween.ByFunction(origPos, target.Position.AsVector2(), ratio, Tween.EaseInSine);
				Color c = Tween.ByFunction(origColor, Color.Yellow, ratio, Tween.EaseInSine);
				self.Tint = c;
				self.SetPosition(pos);
				// A ratio step of 0.01 means arrival and destruction come after roughly 100 ticks.
				ratio += 0.01f;
				if (ratio >= 1) self.destroy();
			}
		}
	}

	public class Beam : SpriteAnimator
	{
		private readonly LightweightAnimator animator;
		private readonly TextureSprite target;

		private Vector2 pos;

		private float speed;

		public Beam(Level level, TextureSprite self, TextureSprite target, float speed) : base(level, self)
		{
			this.target = target;
			this.speed = speed;
			this.pos = self.Position.AsVector2();
			animator = new LightweightAnimator(level, self, 8, 0.06f, false, false);
			self.AddAnimator(animator);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
			{
				return;
			}
			// Frame 7 is the last of the 8 frames, so the beam holds still while its animation
			// plays and moves only after that, gaining 0.2 speed per tick from the starting value.
			if (animator.CurrentFrame == 7)
			{
				speed += 0.2f;
				float angle = Geometry.PointDirection(self.Position, this.target.Position);
				float dist = Geometry.PointDistance(self.Position, this.target.Position);
				Vector2 move = Geometry.ToVector(speed, angle);
				pos += move;
				// The sprite is turned half a turn from its direction of travel.
				self.angle = angle + Geometry.Rad(180);
				self.SetPosition(pos);
				if (dist < 35)
				{
					self.AddAnimator(new FadeOutAndDestroy(level, self, 0.2f, 0, false));
				}
			}
		}
	}
}
