/*
 * Runs one spark of a miniboss attack in three phases. First it slides from the room's horizontal
 * middle to a point ratio across the room while fading in. Next a 180-update countdown runs, with
 * a shake, flash, sound and white circle when 30 updates are left. Finally it speeds vertically
 * away from the roof or floor it started near and explodes past the opposite side. After the
 * slide, touching the hero hurts them and explodes the spark. The boss losing its hat or a
 * cutscene also explodes it, which scatters 15 pooled sparks.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class MinibossFirstStageSpark : BaseEnemyMovement
	{
		private readonly MiniBossDungeon2 boss;
		private readonly int startX;
		private readonly int targetX;
		private readonly bool roof;
		private Rectangle bossRoom;

		private float speed;
		private float y;
		private float tweenStep;
		private uint timer;
		private Pool<ReuseSprite> sparkPool;
		
		public MinibossFirstStageSpark(Level level, TextureSprite self, MiniBossDungeon2 boss, Rectangle bossRoom, float ratio, bool roof, Pool<ReuseSprite> sparkPool)
			: base(level, self)
		{
			this.bossRoom = bossRoom;
			this.roof = roof;
			this.boss = boss;
			// For example, room X 100, width 400 and ratio 0.25 give targetX 200, while the slide
			// starts at X 300.
			this.targetX = (int)(bossRoom.X + (bossRoom.Width * ratio));
			self.X = bossRoom.X + bossRoom.Width / 2;
			this.startX = self.X;
			self.spriteID = GameInfo.UniqueSpriteId;
			self.setOriginMiddle();
			self.SetCollisionDefinition(-self.Width / 2, -self.Height / 2, self.Width, self.Height);
			// The spark starts 32 units inside the roof or the floor.
			self.Y = roof ? bossRoom.Top + 32 : bossRoom.Bottom - 32;
			this.timer = 180;
			this.bulletCollision = BulletCollisionType.Nothing;
			AudioManager.PlaySound("MinibossFirstStageSparkStart", "sndBulletChargeShot");
			this.y = self.Y;
			this.health = 1;
			self.Shader = new FullColorShader(_spriteHandler);
			self.Shader.LoadEffect();
			this.sparkPool = sparkPool;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;
			// tweenStep below 1 means the slide is still running; after that come the countdown
			// and the flight.
			if (tweenStep >= 1)
			{
				// timer is unsigned, so this test is true only at zero.
				if (timer <= 0)
				{
					if (roof)
					{
						// A roof spark moves down and explodes once its drawn bottom passes the
						// room bottom. A floor spark moves up and explodes near the room top.
						y += speed;
						var r = self.RealDestRect;
						if (r.Bottom > bossRoom.Bottom)
							Explode();
					}
					else
					{
						y -= speed;
						if (self.Y - self.Width / 2 < bossRoom.Y)
							Explode();
					}
					// Speed grows by 0.05 per update up to 5, and y keeps the fractional part that
					// self.Y truncates.
					speed += 0.05f;
					speed = Utility.Clamp(speed, 0, 5);
					self.Y = (int)y;
				}
				else if (timer > 0)
				{
					timer--;
					if (timer == 30)
					{
						this.SetShakeAmount(6, 6, true);
						// flashDelay 20 keeps the full-color shader effect on for the next 19
						// updates.
						flashDelay = 20;
						AudioManager.PlaySound(
							"MinibossFirstStageSparkCircleEffect",
							"throw",
							4);
						this.level.effects.CreateWhiteCircleEffect(this.self.X, this.self.Y, 0.75f);
					}
				}
			}
			else
			{
				self.X = (int)Tween.ByFunction(startX, targetX, tweenStep, Tween.EaseOutSine);
				// Alpha is tweenStep doubled, so the spark is fully visible halfway through the
				// slide. tweenStep reaches 1 after about 50 updates.
				self.Alpha = tweenStep * 2;
				tweenStep += 0.02f;
			}

			if (tweenStep >= 1)
			{
				// Hero contact counts only after the slide and while the boss still has its hat.
				if (!boss.LostHat && self.CollidesWith(level.hero))
				{
					level.heroMove.HurtPlayer(
						10,
						true, false, true, 30,
						self,
						30, 0, 0, 0,
						false, "sndHit", false);
					Explode();
				}
			}
			// This check runs every update, in any phase.
			if (boss.LostHat || level.CutsceneIsPlaying)
				Explode();

			self.Tint = Color.White;
			if (flashDelay > 0)
			{
				flashDelay--;
				self.UseEffect = flashDelay > 0;
			}
		}
		
		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		private void Explode()
		{
			for (int i = 0; i < 15; i++)
			{
				// Each spark lands at a random point within 32 units of the center.
				var pos = self.Pos + Geometry.ToVector(Utility.Randomize(32), Geometry.Rad(Utility.Randomize(360f)));
				sparkPool.PlaceParticle(pos, self.Layer);
			}
			level.cam.SetWildShake(6, 0.5f);
			AudioManager.PlaySound(
				"MinibossFirstStageSparkExplode",
				"impact");
			self.destroy();
		}
	}
}
