/*
 * Turns a wall anchor into a shooting arm that grows the first time the hero enters its collision
 * area. While the hero stays inside, it sends an attack signal every 120 ticks. Each Update aims
 * the base at the hero and the arm 90° to one side of it, unless a fixed base angle was given.
 */
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements.ArmMonsterParts;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ShootArmBase : ArmBase
	{
		private readonly bool top;
		private bool grown = false;
		private int timer;
		private bool useBasePosition;
		/// <summary>
		/// Optional offset lists; they are handed to the arm only when all three are given.
		/// </summary>
		private Option<List<int>> p2;
		private Option<List<int>> p3;
		private Option<List<int>> p4;
		private Option<Rad> baseAngle;
		private bool aimForHero;

        public ShootArmBase(Level level, TextureSprite self) : this(level, self, new string[0]) { }

        public ShootArmBase(Level level, TextureSprite self, Arguments args)
            : base(level, self)
		{
			top = args.GetMaybe<bool>("top").OrElse(false);
			timer = 120;
			aimForHero = args.GetMaybe<bool>("aimForHero").OrElse(true);
			useBasePosition = args.GetMaybe<bool>("useBasePosition").OrElse(true);
			p2 = args.GetMaybe<List<int>>("p2");
			p3 = args.GetMaybe<List<int>>("p3");
			p4 = args.GetMaybe<List<int>>("p4");
			Option<int> baseDeg = args.GetMaybe<int>("baseAngle");
			if (baseDeg.HasValue)
			{
				baseAngle = new Deg(baseDeg.Value).Rad;
			}
		}

        private Option<ShootArm> ShootArm
        {
            get { return Arm.Cast<ShootArm>(); }
        }

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active) { return; }

			TextureSprite targetSprite = level.hero;
			Rectangle collisionRect = self.definedRectangles[0];
			bool heroInRange = targetSprite.collisionRect.Intersects(collisionRect);
			if (heroInRange)
			{
				// Counts only while the hero is in range and resets to 120 on reaching zero, so
				// the signal repeats and the timer never stays at zero.
				if (timer > 0)
				{
					timer--;
					if (timer == 0)
					{
						timer = 120;
						SendAttackSignal();
					}
				}

				if (!grown)
				{
					GrowShootArm(top);
					if (p2.HasValue && p3.HasValue && p4.HasValue)
					{
						List<int> p2Value = p2.Value;
						List<int> p3Value = p3.Value;
						List<int> p4Value = p4.Value;
						ShootArm.Value.SetOffsets(useBasePosition, p2Value, p3Value, p4Value);
					}
					grown = true;
				}
			}

			if (!baseAngle.HasValue)
			{
				Rad targetAngle = new Rad(self.PointDirection(targetSprite));
				TargetAngle = targetAngle;
				// A top arm looks 90° past the hero direction, and other arms look 90° short of
				// it.
				Rad lookAngle = top ? targetAngle + new Deg(90).Rad : targetAngle - new Deg(90).Rad;
				if (ShootArm.HasValue)
				{
					var arm = ShootArm.Value;
					// An attacking arm keeps its own aim.
					if (!arm.Attacking)
					{
						arm.TargetAngle = (float)lookAngle;
					}
				}
			}
			else if (ShootArm.HasValue)
			{
				Arm.Value.TargetAngle = (float)baseAngle.Value;
			}

			if (ShootArm.HasValue)
			{
				// Pushed each Update once the arm exists.
				ShootArm.Value.AimForHero = aimForHero;
			}
		}
	}
}
