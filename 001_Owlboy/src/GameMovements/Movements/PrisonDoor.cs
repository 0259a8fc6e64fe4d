/*
 * A destructible prison door handled as an enemy. It has 12 health, loses one per bullet hit
 * outside its flash window, and crumbles in stages before it blasts open. Bullets of type
 * AlphonseLighter do not damage it, and a hurt action named "anneWhack" opens it at once. Opening
 * sets health to 0, shows the final frame, removes its collision area and stops bullets from
 * hitting it. BlastOpen also adds explosions, debris and sounds, and starts the optional onOpened
 * event.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
	public class PrisonDoor : BaseEnemyMovement
	{
		private readonly LightweightAnimator anims;
		/// <summary>
		/// This is the health at which the next damage stage shows: 9, then 6, then 3.
		/// </summary>
		private int damageLimitHp;
		private readonly Option<String> onOpened;

		public PrisonDoor(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// An optional event name; it is registered here and started when the door blasts open.
			onOpened = args.GetMaybe<String>("onOpened");

			anims = new LightweightAnimator(level, self, 5, 0.12f, false, true);
			anims.active = false;

			level.effects.PrepareMetalDebris(50);
			damageLimitHp = 9; //Spawns debris when storing up damage

			health = 12;

            onOpened.Try(AddEvent);

			// A flipped door's 50x150 box extends to the left of its origin instead of to the
			// right.
			int x = self.IsFlipped ? -50 : 0;
			self.SetCollisionDefinition(x, 0, 50, 150);

			flashEffect = new FullColorShader(_spriteHandler, Color.White);
			flashEffect.LoadEffect();

			level.AddToEnemyList(self);
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
		{
			// The base handler runs first for every bullet, including the lighter bullets that are
			// ignored below.
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

			//Don't destroy
			if (bullet.GetBulletType == BulletType.AlphonseLighter) { return; }

			if (health > 0)
			{
				// While flashDelay is positive, hits cost no health; each damaging hit sets it to
				// 7.
				if (flashDelay <= 0)
				{
					health--;
					if (health <= 0) //The prison door explodes
					{
						BlastOpen();

						self.RemoveFromLists();
					}
					else //The bullet hit the prison door, recovers flcking fast
					{
						AudioManager.PlaySound("PrisonDoorHit", "sndHit");
						SetShakeAmount(3, 0);
						flashDelay = 7; //Flashing effect

						level.effects.CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3, 8, self.Layer);

						// Starting from 12 health, the stages fire when health drops to 9, 6 and
						// 3, and each one advances the door one animation frame. The twelfth hit
						// blasts the door open instead.
						if (health <= damageLimitHp)
						{
							damageLimitHp -= 3; //Spawn more debris
							AudioManager.PlaySound("PrisonDoorBroken", "crush", 6.0f);
							anims.CurrentFrame++;

							// Five explosions are placed at 3/8 to 7/8 of the way down the
							// collision box, each at a random X.
							for (int i = 3; i < 8; i++)
							{
								int randomX = self.collisionRect.X + Utility.Randomize(self.collisionRect.Width);
								int y = self.collisionRect.Y + ((self.collisionRect.Height / 8) * i);
								Vector2 smokePosition = new Vector2(randomX, y);

								level.effects.CreateSmallExplosion(smokePosition, self.Layer);
							}

							// The debris starts 32 pixels left of centre, or 32 pixels right of
							// centre when the door is flipped.
							int x = self.CenterX - 32;
							if (self.IsFlipped) { x = self.CenterX + 32; }
							int y2 = self.CenterY;
							level.effects.CreateMetalDebris(x, y2, self.Layer, 180, 10, 0, 0, 3, 2);
						}
					}
				}
			}
		}

		public override bool HurtEnemy(int damage, String action = null, SpriteAnimator otherMovement = null)
		{
			if (action == "anneWhack")
			{
				// The health check stops a second whack from opening a door that is already open.
				if(health > 0)
				{
					BlastOpen();
					self.RemoveFromLists();
					return true;
				}
			}

			return base.HurtEnemy(damage, action, otherMovement);
		}

		public void BlastOpen()
		{
			Open();
			CreateParticles();

			AudioManager.PlaySound("PrisonDoorBlastOpen", "impact");
			AudioManager.PlaySound("PrisonDoorBlastOpen2", "barsLock");

			onOpened.Try(StartEvent);
		}

		public void Open()
		{
			health = 0;

			anims.CurrentFrame = anims.MaxFrame - 1;
			level.col.RemoveCollisionArea(self.definedRectangles[0]);
			bulletCollision = BulletCollisionType.Nothing;
		}

		private void CreateParticles()
		{
			// Seven explosions go in rows from 3/10 to 9/10 down the box. Then 25 debris pieces
			// come from random points inside the drawn rectangle shrunk by the inflate amounts,
			// thrown at angle 0 when flipped and at 180 degrees otherwise.
			for (int i = 3; i < 10; i++)
			{
				int x = self.collisionRect.X + Utility.Randomize(self.collisionRect.Width);
				int y = self.collisionRect.Y + ((self.collisionRect.Height / 10) * i);
				Vector2 smokePosition = new Vector2(x, y);

				level.effects.CreateSmallExplosion(smokePosition, self.Layer);
			}

			for (int j = 0; j < 25; j++)
			{
				var checkPoint = Utility.RandomPosition(self.RealDestRect.WithInflate(-2, -10));

				int x = checkPoint.X;
				int y = checkPoint.Y;
				float angle = self.IsFlipped ? 0 : Geometry.Rad(180);
				level.effects.CreateMetalDebris(x, y, self.Layer, 0, 1, 0, angle, 3, 2, false);
			}
		}

		public override void Update(Sprite parent)
		{
			UpdateFlashEffect();
			base.Update(parent);
		}
	}
}
