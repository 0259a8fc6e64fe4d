/*
 * Moves a vent enemy in steps around a loop of points taken from its defined rectangles, snapped
 * to a 16-unit grid, starting from the 1-based index in args[0]. A step starts every moveDelay
 * ticks, or every 15 ticks while the alarm is active. Each step is a burst of speed 6 that loses
 * 0.5 per frame, or 0.3 under the alarm. When the vent reaches or passes its target it snaps onto
 * it and aims at the next point. It explodes on contact with the hero or when hit by a spin
 * attack. A pulse light sprite follows its position every frame. LoadAdditionalContent must run
 * before Update, since Update relies on the alarm and darkness controllers it looks up.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.LightMovements;
using Owlboy.LightSystem;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ChaseBombVent : BaseEnemyMovement
	{      
		/// <summary>
		/// Ticks between steps while the alarm is off; defaults to 30. It must be positive because
		/// Update takes level.ticks modulo it.
		/// </summary>
		private int moveDelay;
		private float speed;
		private float angle;
		private float animSpeed;
		private Vector2 pos;
		/// <summary>
		/// The point the current step heads for; it is set by DetermineDirection and only changes
		/// when a step arrives.
		/// </summary>
		private Vector2 posTarget;
		private List<Vector2> posList;
		private int currentPosIndex;
		private Direction direction;
		private TextureSprite sprLight;
		PulseLight light;
		AlarmManager alarm;
		DarknessControlMovement darknessControl;
		enum Direction
		{
			Vertical,
			Horizontal
		}
		public ChaseBombVent(Level level, TextureSprite self, string[] args)
			: base(level, self)
		{
			self.CreateAnimations(level, 4, true);
			self.DefineAnimation(4, -1, 0, 0.06f, -1, "roll");
			self.DefineAnimation(4, 0, 0, 0.06f, 2, "unfold");
			self.DefineAnimation(7, -1, 0, 0.04f, -1, "fly");
			self.DefineAnimation(2, 0, 0, 0.12f, 2, "turn");
			self.Animator.setAnimation("fly", false, 0);
			health = 5;        
			enemyDamage = 75;
            KnockOutHero = true;
			self.setOriginMiddle();
			self.SetCollisionDefinition(-32, -32, 64, 64);
			posList = new List<Vector2>();
			foreach (var item in self.definedRectangles)
			{
				// Integer division snaps each corner onto a 16-unit grid: X 37 becomes 32, and -5
				// becomes 0 because C# division truncates toward zero.
				int x = (item.X / 16) * 16;
				int y = (item.Y / 16) * 16;
				posList.Add(new Vector2(x, y));
			}
			// The sprite is placed on the start point, and the index then moves to the following
			// point (wrapping to 0) so the first step leaves the start.
			currentPosIndex = args[0].AsInt() - 1;
			moveDelay = 30;
			if (args.Length > 1)
			{
				moveDelay = args[1].AsInt();
			}      
			self.SetPosition(posList[currentPosIndex]);
			pos = self.Pos;
			currentPosIndex++;
			if (currentPosIndex >= posList.Count)
			{
				currentPosIndex = 0;
			}
			DetermineDirection();
			if (self.IsFlipped)
            {
                self.Animator.setAnimation("fly", false, 0);
            }
		}
		public override void LoadAdditionalContent()
		{
			alarm = level.npcList["AlarmManager"].MustGetAnimator<AlarmManager>();
			darknessControl = level.npcList["DarknessControl"].MustGetAnimator<DarknessControlMovement>();
			// Guarded so only one light sprite is made even if content is loaded more than once.
			if (sprLight == null)
			{
				sprLight = TextureSprite.CreateSprite(level, "Misc\\Lights\\spr_Light64_64x64", 64, 64, self.X, self.Y, self.Layer, true);
				sprLight.setOriginMiddle();
				sprLight.Visible = false;
				light = new PulseLight(level, sprLight, true);
				light.SetRadius(32);
				light.SetTargetRadius(32);
				sprLight.AddAnimator(light);
			}
			base.LoadAdditionalContent();
		}
		public void Explode()
		{
			level.cam.SetWildShake(12, 0.25f, 3);
			AudioManager.PlaySound("ChaseBombVentExplode", "sndExplodeBig", 4);
			TextureSprite sprBigExplode = TextureSprite.CreateSprite(level, "Effects\\explosionCloud_104x128_strip18", 104, 128, self.X, self.Y, level.spriteLayer, true);
			sprBigExplode.origin = new Vector2(52, 78);
			sprBigExplode.AddAnimator(new LightweightAnimator(level, sprBigExplode, 19, 0.06f, true));
			// Gives the explosion cloud the largest possible zOrder.
			sprBigExplode.zOrder = int.MaxValue;
			// The ring of small explosions is centred 48 units below the vent.
			Vector2 explodePos = self.Pos + new Vector2(0, 48);
			for (int i = 0; i < 10; i++)
			{
				Vector2 distTarget = explodePos + Geometry.ToVector(32 + Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360)));
				level.effects.CreateSmallExplosion(distTarget, level.spriteLayer);
			}
			level.effects.CreateHitLines(self.X, self.Y, 4);
			self.destroy();
		}
		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// A spin attack destroys the vent at once; the base class still handles the bullet
			// afterwards.
			if (bullet.GetBulletType == BulletType.HeroSpinAttack)
			{
				Explode();
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}
		public override void OnDestroy(Sprite parent)
		{
			sprLight.destroy();
			base.OnDestroy(parent);
		}
		public override void CollisionWithPlayer(TextureSprite sprHero)
		{
			Explode();
			base.CollisionWithPlayer(sprHero);
		}
		public override void Update(Sprite parent)
		{
			// Does nothing while inactive or while the level reports this enemy as disabled.
			if (!active || !level.CheckEnemyEnabled(self))
			{
				return;
			}
			if (alarm.AlarmActive)
			{
				if (level.ticks % 15 == 0)
				{
					speed = 6f;
					animSpeed = 0f;
					self.Animator.setAnimation(2, true, 3);
					if (self.IsInsideView(level))
					{
						alarm.PlayMoveSound();
					}
				}
			}
			else if (level.ticks % moveDelay == 0)
			{
				speed = 6f;
				animSpeed = 0f;
				self.Animator.setAnimation(2, true, 3);
				if (self.IsInsideView(level))
				{
					alarm.PlayMoveSound();
				}
			}
			// animSpeed drops to 0 at each step and then rises by 0.003 per frame, reaching 0.12
			// after about 40 frames.
			self.Animator.setAnimationSpeed(2, animSpeed);
			if (animSpeed < 0.12f)
			{
				animSpeed += 0.003f;
			}  
			// The speed is reduced before each move. Starting from 6, normal decay gives moves of
			// 5.5, 5, down to 0, about 33 units in total; alarm decay gives about 57 units over 20
			// frames. If the target is farther away, the vent stops short and the next burst
			// continues toward the same target.
			if (speed > 0f)
			{
				if (alarm.AlarmActive)
				{
					speed -= 0.3f;
				}
				else
				{
					speed -= 0.5f;
				}
				if (speed <= 0f)
				{
					speed = 0;
				}
				Vector2 move = Geometry.ToVector(speed, angle);
				pos += move;
				self.SetPosition(pos);
				// Snapping onto posTarget after an overshoot stops small errors from building up
				// as the vent moves around the loop.
				bool stop = CheckStop(move);
				if (stop)
				{
					speed = 0f;
					pos = posTarget;
					self.SetPosition(pos);
					SetShakeAmount(3f, 3f, true);
					// The stop sound plays only when the vent is in view and the darkness
					// controller reports being inside darkness.
					if (self.IsInsideView(level) && darknessControl.IsInsideDarkness)
					{
						AudioManager.PlaySound("ChaseBombVentStop", "stepMetalsurface");
					}
					currentPosIndex++;
					if (currentPosIndex >= posList.Count)
					{
						currentPosIndex = 0;
					}
					DetermineDirection();
				}
			}
			sprLight.SetPosition(self.Pos);
			base.Update(parent);
		}
		/// <summary>
		/// Tests for reaching or passing the target only on the axis of travel; a zero move on that
		/// axis returns false.
		/// </summary>
		private bool CheckStop(Vector2 move)
		{
			bool stop = false;
			if (direction == Direction.Horizontal)
			{
				if (move.X > 0f && self.X >= posTarget.X)
				{
					stop = true;
				}
				if (move.X < 0f && self.X <= posTarget.X)
				{
					stop = true;
				}
			}
			else
			{
				if (move.Y < 0f && self.Y <= posTarget.Y)
				{
					stop = true;
				}
				if (move.Y > 0f && self.Y >= posTarget.Y)
				{
					stop = true;
				}
			}
			return stop;
		}
		/// <summary>
		/// Treats a target as horizontal only when the truncated Y values match; any other target
		/// counts as vertical for the stop check. The turn animation plays only when the facing
		/// actually changes, and the vent faces flipped when its target is to the left.
		/// </summary>
		private void DetermineDirection()
		{
			posTarget = posList[currentPosIndex];
			angle = Geometry.PointDirection(self.Pos, posTarget);
			if ((int)self.Pos.Y == (int)posTarget.Y)
			{
				direction = Direction.Horizontal;
				if (self.X > posTarget.X)
				{
					if (!self.IsFlipped)
					{
						self.Animator.setAnimation("turn", false, 0);
					}
					self.IsFlipped = true;
				}
				else
				{
					if (self.IsFlipped)
					{
						self.Animator.setAnimation("turn", false, 0);
					}
					self.IsFlipped = false;
				}
			}
			else
			{
				direction = Direction.Vertical;
			}
		}      
	}
}
