/*
 * Grows a vine arm the first time the hero overlaps this anchor's collision area and tints each
 * part with a white solid-color shader. After that, while the anchor is on screen, the arm eases
 * toward the hero when the hero is in range, or back to its base angle otherwise, and attacks on a
 * cooldown. Subclasses can change the growth test and add work at growth time or on each visible
 * tick.
 */
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements.ArmMonsterParts;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class VineArmBase : ArmBase
	{
		private bool grown;
		private int attackCooldown;

		public VineArmBase(Level level, TextureSprite self) : base(level, self)
		{
			// Every constructor goes through Init; the default base angle is 90°.
			Init(new Deg(90));
		}

		public VineArmBase(Level level, TextureSprite self, Deg baseAngle) : base(level, self)
		{
			Init(baseAngle);
		}

		public VineArmBase(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			float angle = args.GetMaybe<float>("baseAngle").OrElse(90.0f);
			Init(new Deg(angle));
		}

		private void Init(Deg baseAngle)
		{
			BaseAngle = baseAngle;
			grown = false;
			attackCooldown = 60;
			// Starts the arm at rest on its base angle.
			Angle = (float)BaseAngle.Rad;
		}

		public Deg BaseAngle { get; set; }

		public virtual void OnGrowArm() { }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active) { return; }

			bool visible = self.IsInsideView(level);
			// Checked every tick, so after growth it tells WhenVisible whether the hero is still
			// in range.
			bool grow = ShouldGrow();
			if (grow && !grown)
			{
				grown = true;
				GrowVineArm();
				OnGrowArm();
				if (Arm != (Arm)null)
				{
					Arm arm = Arm.Value;
					foreach (var part in arm.parts)
					{
						part.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
						part.Shader.LoadEffect();
					}
				}
			}

			if (grown && visible)
			{
				WhenVisible(grow);
			}
		}

		protected virtual bool ShouldGrow()
		{
			TextureSprite targetSprite = level.hero;
			Rectangle targetRectangle = targetSprite.collisionRect;
			Rectangle collisionRect = self.definedRectangles[0];
			bool collides = collisionRect.Intersects(targetRectangle);
			return collides;
		}

		public virtual void WhenVisible(bool inRange)
		{
			TextureSprite targetSprite = level.hero;
			Rad target = BaseAngle.Rad;
			if (inRange)
			{
				target = new Rad(Geometry.PointDirection(self.X, self.Y, targetSprite.X, targetSprite.Y));
			}

			// Turns a fifteenth of the remaining distance per tick; example: an arm at 0 aiming at
			// π/2 moves about 0.105 rad on the first tick.
			float turnDist = Geometry.TurnDistance(Angle, (float)target) / 15;
			turnDist = turnDist.AbsMoreThan(0.005f);
			Angle += turnDist;
			Angle = new Rad(Angle).Wrapped;

			if (inRange)
			{
				// The first attack comes after 60 in-range visible ticks and later ones every 160;
				// the count holds while the hero is out of range.
				if (attackCooldown > 0)
				{
					attackCooldown--;
				}
				if (attackCooldown <= 0)
				{
					SendAttackSignal();
					attackCooldown = 160;
				}
			}
		}
	}
}
