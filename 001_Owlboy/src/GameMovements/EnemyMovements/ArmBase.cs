/*
 * Anchors an enemy arm to a sprite. The constructor paints the owning sprite solid white and
 * creates a hidden base sprite tied to it through a RelativePositioner. GrowVineArm or
 * GrowShootArm then attaches an arm animator to that base. Each Update turns the positioner's
 * angle toward TargetAngle while a vine arm attacks, otherwise toward BaseAngle, and passes the
 * result to the arm as its TargetAngle. Most remaining members expose the owning sprite's id,
 * position, shader, layer order and facing to the arm through IMonsterArmBase.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NU = GamedevUtility.Utility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnemyMovements.ArmMonsterParts;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ArmBase : SpriteAnimator, IMonsterArmBase
	{
		/// <summary>
		/// Null until one of the Grow methods runs; Update returns early while Arm has no value,
		/// and SendAttackSignal checks it directly.
		/// </summary>
		private Arm arm;
		public TextureSprite armBase;
		protected RelativePositioner positioner;

		public ArmBase(Level level, TextureSprite self) : base(level, self)
		{
			self.Shader = new FullColorShader(level.sprites, "solidColor", Color.White);

			// Hidden 32x32 carrier that holds the positioner and arm animators; its id is the
			// owner's id with "ArmBase" appended.
			armBase = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer);
			armBase.Visible = false;
			armBase.spriteID = self.spriteID + "ArmBase";
			
			positioner = new RelativePositioner(level, armBase, self);
		}

		public Option<Arm> Arm
		{
			get
			{
				return arm;
			}
		}

		public virtual bool IsArmMonster
		{
			get
			{
				return false;
			}
		}

		public float Angle
		{
			get
			{
				return positioner.OrigAngle;
			}
			set
			{
				positioner.OrigAngle = value;
			}
		}

		public Option<Rad> BaseAngle { get; set; }
		public Option<Rad> TargetAngle { get; set; }

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			// Besides the active flag, the level can switch this enemy off through
			// CheckEnemyEnabled, which freezes the arm's angle as well.
			if (!active || !level.CheckEnemyEnabled(parent)) { return; }
			
			if (!Arm.HasValue)
			{
				return;
			}

			var arm = Arm.Value;

			if (TargetAngle.HasValue && arm.Attacking && arm is VineArm)
			{
				Rad target = TargetAngle.Value;

				// Each frame's step is one fifteenth of the remaining turn, floored at 0.005, so
				// the angle eases in yet still arrives: 0.3 rad away gives a 0.02 step.
				float diff = NU.Abs(Geometry.TurnDistance((float)target, Angle) / 15.0f);
				diff = System.Math.Max(0.005f, diff);
				Angle = NU.StepTowards(Angle, diff, target.Angle);
				arm.TargetAngle = Angle;
			}

			else if (BaseAngle.HasValue)
			{
				Rad target = BaseAngle.Value;

				float diff = NU.Abs(Geometry.TurnDistance((float)target, Angle) / 15.0f);
				diff = System.Math.Max(0.005f, diff);
				Angle = NU.StepTowards(Angle, diff, target.Angle);
				arm.TargetAngle = Angle;
			}

			Option<ShootArm> opShootArm = arm.TryCast<ShootArm>();
			if (opShootArm.HasValue)
			{
				if (BaseAngle.HasValue)
				{
					var shootArm = opShootArm.Value;
					// A shoot arm is flagged Top while the base angle exceeds 45 degrees, compared
					// in radians.
					shootArm.Top = (BaseAngle.Value > new Deg(45).Rad);
				}
			}
		}

		public void GrowVineArm()
		{
			arm = new VineArm(level, armBase, positioner, this);
			positioner.Tick();
			armBase.AddAnimator(positioner);
			armBase.AddAnimator(arm);	
		}
		
		public void GrowShootArm(bool top = true)
		{
			arm = new ShootArm(level, armBase, positioner, this, top);
			armBase.AddAnimator(positioner);
			armBase.AddAnimator(arm);
		}

		public void SendAttackSignal()
		{
			if (arm != null)
			{
				arm.Attack();
			}
		}

		public string SpriteID
		{
			get
			{
				return self.spriteID;
			}
		}

		public bool Flipped
		{
			get
			{
				// True while the hero is to the right of the owning sprite.
				return level.hero.X > self.X;
			}
		}

		public SpriteShader Shader
		{
			get
			{
				return self.Shader;
			}
		}

		public Point Pos
		{
			get
			{
				return self.Position;
			}
		}

		public int ZOrder
		{
			get
			{
				return self.zOrder;
			}
		}

		public Option<TextureSpriteAnimator> ShieldRingAnims
		{
			get
			{
				return (TextureSpriteAnimator)null;
			}
		}

		public void QueueArmRegrowth()
		{
		}
	}
}
