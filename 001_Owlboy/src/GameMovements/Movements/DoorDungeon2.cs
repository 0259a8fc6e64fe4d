/*
 * Barred door that closes in two stages, reflects bullets only when fully shut, and shakes when
 * hit by explosions or rocks. Animation 0 is the 16-frame close, 1 is the 4-frame closePart2, 2 is
 * the 18-frame open and 3 is the single opened frame. Close adds the collision rectangle and plays
 * animation 0. Once that finishes, Update waits stage2Timer frames (30) before playing closePart2
 * with its sound. Open and OpenInstant remove the collision, and the args constructor chooses the
 * starting state.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using static Owlboy.ScreenManagement.AudioManager;

namespace Owlboy.GameMovements.Movements
{
	public class DoorDungeon2 : BaseEnemyMovement
	{
		private readonly ShakerMovement shakeMove;

		private readonly Shift shift;

		private int stage2Timer;

		public DoorDungeon2(Level level, TextureSprite self) : base(level, self)
		{
			// definedRectangles[0] is the door's blocking area, which every open and close method
			// relies on.
			if (self.definedRectangles == null) throw new ArgumentException("No defined rect for DoorDungeon2: " + self.spriteID);
			var rotAngle = Parse.AsRad(self.angle);
			// The shift is 0 when the rotation is within 0.1 of 0 or pi and 1 otherwise; it is
			// passed whenever collision is added.
			shift = (Shift) ((rotAngle.CloseTo(new Rad(0f), 0.1f) || rotAngle.CloseTo(Rad.Pi, 0.1f)) ? 0 : 1);
			self.AddTextures(level, "Levels\\Dungeon2\\Door\\", "closePart2_strip4", "open_strip18", "opened");

			self.CreateAnimations(level, 4, true);
			self.DefineAnimation(16, 0, 0, 0.1f, -1, "close");
			self.DefineAnimation(4, 0, 0, 0.1f, -1, "closePart2");
			self.DefineAnimation(18, 0, 0, 0.1f, 3, "open");
			self.DefineAnimation(1, 0, 0, 0.1f, -1, "opened");
			
			// A sprite with no collision definition gets a 64 by 160 box centred on its origin.
			if (self.collisionDefinition == Rectangle.Empty) self.SetCollisionDefinition(-32, -80, 64, 160);
			
			stage2Timer = 30;
			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
			flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			reflectShader = new ReflectShader(_spriteHandler, self, 0.04f, 0.02f);
		}

		public DoorDungeon2(Level level, TextureSprite self, string[] args) : this(level, self)
		{
			// Any first argument other than "true" starts the door fully closed, on the last
			// closePart2 frame with collision in place. "true" starts it opened with no collision.
			if (args[0] != "true")
			{
				level.col.AddCollisionArea(self.definedRectangles[0]);
				self.Animator.setAnimation("closePart2", false, 0);
				self.Animator.CurrentFrame = 3;
			}
			else
			{
				self.Animator.setAnimation("opened", false, 0);
			}
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// Frame 3 of animation 1 is the last closePart2 frame, so only a fully closed door
			// reflects; in every other state the collision type is set to Nothing.
			if (self.Animator.CurrentAnimation == 1 && self.Animator.CurrentFrame == 3)
			{
				bulletCollision = BulletCollisionType.Reflect;
			}
			else
			{
				bulletCollision = BulletCollisionType.Nothing;
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			// Only "explode" and "GeddyRock" are handled. Both shake the door, play a sound and
			// restart the reflect shader timing, then return true; any other action returns false.
			if (action == "explode")
			{
				shakeMove.SetShakeAmount(3, 0, true);
				PlaySound("DoorDungeon2Explode", "barsLock");
				reflectDelay = reflectShader.Ticks.OrElse(10);
				reflectShader.Offset = reflectShader.StartOffset.OrElse(0f);
				return true;
			}
			if (action == "GeddyRock")
			{
				shakeMove.SetShakeAmount(3, 0, true);
				PlaySound("DoorDungeon2GeddyRock", "barsLock");
				reflectDelay = reflectShader.Ticks.OrElse(10);
				reflectShader.Offset = reflectShader.StartOffset.OrElse(0f);
				return true;
			}

			return false;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				if (self.Animator.AnimationFinished && self.Animator.CurrentAnimation == 0)
				{
					stage2Timer--;
					// Once the timer runs out the animation changes to closePart2, which stops the
					// countdown; Close resets it to 30.
					if (stage2Timer <= 0)
					{
						if (self.IsInsideView(level)) PlaySound("DoorDungeon2Closed", "barsLock");
						self.Animator.setAnimation("closePart2", false, 0);
					}
				}
				UpdateFlashEffect();
			}
		}

		public void Close()
		{
			if (self.IsInsideView(level)) PlaySound("DoorDungeon2Close", "guardianPullAway");
			level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
			self.Animator.setAnimation(0);
			stage2Timer = 30;
		}

		public void Open()
		{
			if (self.IsInsideView(level))
			{
				PlaySound("DoorDungeon2Open", "crush");
				SetTimedSound("DoorDungeon2Open", "guardianPullAway", 30);
			}
			level.col.RemoveCollisionArea(self.definedRectangles[0]);
			self.Animator.setAnimation("open", false, 0);
		}

		public void OpenInstant()
		{
			level.col.RemoveCollisionArea(self.definedRectangles[0]);
			self.Animator.setAnimation("opened", false, 0);
		}
		
		public void CloseInstant()
		{
			level.col.AddCollisionsAndMoveCharacters(self.definedRectangles[0], shift, true);
			self.Animator.setAnimation("closePart2", false, 0);
			// Shows the last closePart2 frame, the same fully closed state the args constructor
			// sets with frame 3.
			self.Animator.CurrentFrame = self.Animator.CurrentMaxFrame - 1;
		}
	}
}
