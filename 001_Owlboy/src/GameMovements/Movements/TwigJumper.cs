/*
 * Runs an enemy that hops through a scripted list of jumps, each parsed from an argument of the
 * form "speed;angle;maxY". The next jump starts when the hero touches the defined rectangle
 * matching the jump index, or when a GeddyBullet hits the enemy while it is grounded. A jump sets
 * the horizontal speed and gravity force and ignores collisions until Y passes maxY; after that,
 * touching the floor lands it. Landing after the last listed jump destroys the sprite. Hits shake
 * it and flash it white, and HurtEnemy never accepts damage.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements;

public class TwigJumper : SpriteAnimator, IShootable
{
	private float xSpeed;

	private float maxY;

	private bool isJumping;

	private int currentCheck;

	private int currentJumpIndex;

	private int flashDelay;

	private Vector2 pos;

	private List<Vector3> jumpValues;

	private Gravity grav;

	private ShakerMovement shakeMove;

	public BulletCollisionType bulletCollision { get; private set; }

	public bool IgnoreAim => false;

	public TwigJumper(Level level, TextureSprite self, Arguments args)
		: base(level, self)
	{
		self.SetCollisionDefinition(-30, -63, 60, 63);
		grav = MovementCreator.CreateGravityMovement(level, self, 0);
		grav.MaxFallSpeed = 16f;
		grav.MaxPull = (grav.PullDelay = 0.5f);
		grav.AddTo(self);
		self.AddTextures(level, "Characters\\TwigShadow\\", "jumpStart_strip2", "jumpUp_strip2", "jumpDown_strip3", "land_strip4");
		self.CreateAnimations(level, 5, active: true);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
		self.DefineAnimation(2, 0, 0, 0.08f, -1, "jumpStart");
		self.DefineAnimation(2, -1, 0, 0.12f, -1, "jumpUp");
		self.DefineAnimation(3, -1, 1, 0.12f, -1, "jumpDown");
		self.DefineAnimation(4, 0, 0, 0.08f, -1, "land");
		self.Animator.setAnimation("land");
		pos = self.Pos;
		jumpValues = new List<Vector3>();
		// Each argument becomes (speed, angle converted with Rad, maxY). For example, "10;300;500"
		// is a speed-10 jump at 300 degrees that turns collisions back on once Y exceeds 500.
		foreach (string text in args)
		{
			string[] parts = text.Split(';');
			float speed = parts[0].AsFloat();
			float angle = parts[1].AsFloat().Rad();
			int jumpMaxY = parts[2].AsInt();
			jumpValues.Add(new Vector3(speed, angle, jumpMaxY));
		}
		shakeMove = new ShakerMovement(level, self);
		shakeMove.AddTo(self);
		self.Shader = new FullColorShader(_spriteHandler, Color.White);
		self.Shader.LoadEffect();
		self.AddToEnemyList(level);
	}

	public override void Update(Sprite parent)
	{
		if (!self.Visible)
		{
			return;
		}
		if (isJumping)
		{
			// A float accumulator carries fractional speed between frames before the value is
			// truncated into self.X.
			pos.X += xSpeed;
			self.X = (int)pos.X;
			// With collisions off the jumper passes through platforms on the way up. The floor is
			// checked only after Y has gone past maxY.
			if (grav.IgnoreCollisions)
			{
				if (self.Y > maxY)
				{
					grav.IgnoreCollisions = false;
				}
			}
			else if (grav.CheckBottom())
			{
				// currentJumpIndex was already advanced when the jump began, so facing is set from
				// the upcoming jump: flipped when its angle is below 270 degrees.
				if (jumpValues.Count > currentJumpIndex)
				{
					float angleDegrees = jumpValues[currentJumpIndex].Y.ToDegrees();
					self.IsFlipped = (angleDegrees < 270f);
				}
				xSpeed = 0f;
				isJumping = false;
				self.Animator.setAnimation("land");
				// An index equal to the count means the jump that just landed was the last one.
				if (jumpValues.Count == currentJumpIndex)
				{
					self.destroy();
				}
			}
			// A positive gravity force means the jumper is falling, so the rising animation gives
			// way to the falling one.
			if (grav.force > 0f && self.Animator.AnimationPlaying == "jumpUp")
			{
				self.Animator.setAnimation("jumpDown");
			}
		}
		else if (level.hero.collisionRect.Intersects(self.definedRectangles[currentJumpIndex]) && jumpValues.Count > currentJumpIndex)
		{
			float x = jumpValues[currentJumpIndex].X;
			float y = jumpValues[currentJumpIndex].Y;
			float z = jumpValues[currentJumpIndex].Z;
			Jump(x, y, z);
			currentJumpIndex++;
		}
		// A hit sets flashDelay to 7. The white shader effect stays on while it is above zero and
		// switches off on the frame it reaches zero.
		if (flashDelay > 0)
		{
			flashDelay--;
			self.UseEffect = flashDelay > 0;
		}
		base.Update(parent);
	}

	private void Jump(float speed, float angle, float newMaxY)
	{
		// Updating off screen lets the arc and gravity continue if the jumper leaves the view
		// mid-jump.
		self.UpdateOffscreen = true;
		grav.ActiveOffScreen = true;
		isJumping = true;
		// The speed is split along the angle: X becomes the horizontal speed and Y the starting
		// gravity force.
		Vector2 vector = Geometry.ToVector(speed, angle);
		xSpeed = vector.X;
		grav.force = vector.Y;
		maxY = newMaxY;
		grav.IgnoreCollisions = true;
		AudioManager.PlaySound("TwigJumperJump", "sndOtusJump");
		self.Animator.setAnimation("jumpUp");
		level.effects.CreateLandingDust(self.X, self.Y + 16, self.Layer);
	}

	public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		// Only GeddyBullet hits react. A grounded jumper with jumps left is launched into its next
		// jump, and every such hit shakes and flashes it.
		if (bullet != null && bullet.GetBulletType == BulletType.GeddyBullet)
		{
			if (!isJumping && jumpValues.Count > currentJumpIndex)
			{
				float x = jumpValues[currentJumpIndex].X;
				float y = jumpValues[currentJumpIndex].Y;
				float newMaxY = jumpValues[currentJumpIndex].Z;
				Jump(x, y, newMaxY);
				currentJumpIndex++;
			}
			AudioManager.PlaySound("TwigJumperHit", "sndHit");
			shakeMove.SetShakeAmount(3f, 0f, true);
			flashDelay = 7;
		}
	}

	public bool HurtEnemy(int damage, string? action = null, SpriteAnimator otherMovement = null)
	{
		return false;
	}
}
