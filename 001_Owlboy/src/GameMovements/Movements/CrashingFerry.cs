/*
 * Flies a burning ferry along a fixed velocity of length 2 at a 20-degree angle, turning the
 * sprite to face its motion, and destroys it after it drops below the camera view. Three companion
 * sprites are made at construction: an invisible wind holder, a fire particle source that Update
 * ticks right after its RelativePositioner, and a looping flame linked to the ferry. OnDestroy
 * destroys the wind and fire holders. Two bullet pools fire background beams across the view:
 * pirate beams from the top edge every 8 ticks and advent beams from the bottom edge at a random
 * 15-plus interval, each switched on by its Set...Firing method. A self-rescheduling chain of
 * explosions shakes the ferry until it is deleted.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class CrashingFerry : SpriteAnimator
	{
		readonly FireParticleSource fireSource;
		readonly RelativePositioner positioner;
		readonly WindManager windManager;

		readonly Pool<ReuseSprite> adventBullets;
		readonly Pool<ReuseSprite> pirateBullets;

		Vector2 velocity;
		Vector2 pos;

		int pirateAttackDelay;
		int adventAttackDelay;

		ShakerMovement shakeMove;

		public CrashingFerry(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;

			// Ten advent and thirty pirate beams are premade; each pool's factory builds beams
			// with that side's texture, tint, speed and delete rule.
			adventBullets = new Pool<ReuseSprite>(10, pool => MakeBullet(pool, true));
			pirateBullets = new Pool<ReuseSprite>(30, pool => MakeBullet(pool, false));

			windManager = CreateWindManager();
			fireSource = CreateFireSource();

			positioner = new RelativePositioner(level, fireSource.self, self);

			velocity = Geometry.ToVector(2, Rad.FromDeg(20));
			pos = self.Pos;

			CreateFlame();

			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);

			// The first explosion comes after 60 ticks plus a random delay; each explosion
			// schedules the next.
			Delay(60 + Utility.Randomize(60), Explosion);
		}

		public void SetPiratesFiring(bool firing)
		{
			// Setting the delay to 1 makes the next Update fire at once; setting it to 0 stops
			// firing, because the countdown only runs while the value is positive.
			pirateAttackDelay = firing ? 1 : 0; 
		}

		public void SetAdventFiring(bool firing)
		{
			adventAttackDelay = firing ? 1 : 0;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(!active)
				return;

			// Update relative positions
			positioner.Tick();

			// Spawn fire
			fireSource.Tick();

			// Spawn bullets
			if(pirateAttackDelay > 0)
			{
				pirateAttackDelay--;
				if(pirateAttackDelay == 0)
				{
					SpawnBullet(pirateBullets, true);
					pirateAttackDelay = 8;
				}
			}

			if(adventAttackDelay > 0)
			{
				adventAttackDelay--;
				if(adventAttackDelay == 0)
				{
					SpawnBullet(adventBullets, false);
					adventAttackDelay = 15 + Utility.Randomize(15);
				}
			}

			ControlFlameSound();

			// Move
			pos += velocity;
			self.angle = Geometry.GetAngle(velocity);
			self.SetPosition(pos);

			// The off-screen check is skipped for the first 100 level ticks.
			if(level.ticks > 100)
			{
				if(self.RealDestRect.Top > level.cam.ViewRect.Bottom)
					self.destroy();
			}
		}

		void ControlFlameSound()
		{
			var cameraPos = new Vector2(level.cam.x, level.cam.y);
			var distToCam = Geometry.PointDistance(cameraPos, self.Pos) / 1000f;
		}

		void SpawnBullet(Pool<ReuseSprite> pool, bool top)
		{
			// Start pos
			Rectangle area = level.cam.ViewRect;
			// A beam starts at a random x across the view, on the top edge for pirate beams or the
			// bottom edge for advent beams.
			Vector2 startPos = new Vector2(area.Left + Utility.Randomize(area.Width), top ? area.Top : area.Bottom);

			// Offset from ferry pos
			float pointDir = top ? Geometry.PointDirection(0, 0, 60, 120) : Geometry.PointDirection(0, 0, -60, -120);
			// The offset is 86 pixels opposite to the beam's direction of travel, so the beam
			// starts behind the view edge and moves in toward it.
			Vector2 offset = Geometry.ToVector(86, Geometry.Rad(180) + pointDir);

			// Place particle
			Point pos = (startPos + offset).AsPoint();
			pool.PlaceParticle(pos.X, pos.Y, self.Layer);
			AudioManager.PlayRandomSound("CrashingFerrySpawnBullet", 10, "sndHeavyShot1", "sndHeavyShot2", "sndHeavyShot3");
		}

		void CreateFlame()
		{
			// The flame sits 70 pixels left of and 40 above the ferry, and its own
			// RelativePositioner moves it with the ferry.
			var x = self.X - 70;
			var y = self.Y - 40;
			TextureSprite flame = TextureSprite.CreateSprite("Effects\\flame_30x47_strip8", 30, 47, x, y, "laserLayer", level);
			flame.spriteID = "FerryFlame";
			flame.UpdateOffscreen = true;
			flame.angle = -Geometry.Rad(30);
			flame.setOriginBottom();

			SpriteAnimator looper = new LightweightAnimator(level, flame, 8, 0.04f, false, true);
			flame.AddAnimator(looper);
			flame.AddAnimator(new RelativePositioner(level, flame, self));
			self.addLinkedSprite(flame);
		}

		void Explosion()
		{
			// The chain ends here once the ferry is deleted, since no new Delay is queued.
			if(self.ShouldDelete())
				return;

			shakeMove.SetShake(3, 3);

			// A random point in a box around the ferry, 64 wide and 32 tall, whose vertical range
			// runs from 64 to 32 above the ferry.
			var pos = new Point(self.X + 32 - Utility.Randomize(64), self.Y - 64 + Utility.Randomize(32));
			// The shake always happens; the explosion, screen flash and sound happen only when the
			// point is in the current view.
			if(level.cam.IsInCurrentView(pos.X, pos.Y))
			{
				level.effects.CreateSmallExplosion(pos.AsVector2(), self.Layer);
				level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
				AudioManager.PlaySound("CrashingFerryExplosion", "sndExplosionSmall2", 1f);
			}

			Delay(15 + Utility.Randomize(60), Explosion);
		}


		public override void OnDestroy(Sprite parent)
		{
			//destroy linked sprites
			base.OnDestroy(parent);
			windManager.self.destroy();
			fireSource.self.destroy();
		}

		WindManager CreateWindManager()
		{
			// The holder has zero alpha, so it stays invisible while still carrying the
			// WindManager animator.
			TextureSprite windHolder = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, 0, 0, self.Layer);
			windHolder.Alpha = 0;
			windHolder.SetPosition(self.X - 40, self.Y - 10);
			windHolder.UpdateOffscreen = true;

			WindManager wind = new WindManager(level, windHolder);
			windHolder.AddAnimator(wind);

			return wind;
		}

		FireParticleSource CreateFireSource()
		{
			// The fire source is not added to the holder as an animator; CrashingFerry.Update
			// drives it through Tick, and the positioner moves the holder.
			TextureSprite holder = new TextureSprite(_spriteHandler);
			holder.SetPosition(self.X - 80, self.Y - 60);
			holder.Visible = false;
			holder.UpdateOffscreen = true;
			FireParticleSource fireSource = new FireParticleSource(level, holder);
			fireSource.WindManager = windManager;
			fireSource.Force = 0;
			fireSource.Radius = 10;
			fireSource.Angle = (float)Rad.FromDeg(200);
			return fireSource;
		}

		ReuseSprite MakeBullet(Pool<ReuseSprite> pool, bool fromAdvent)
		{
			// Advent beams aim toward (-60, -120) and pirate beams toward (60, 120), the same
			// directions SpawnBullet uses for their offsets.
			float angle = fromAdvent ? Geometry.PointDirection(0, 0, -60, -120) : Geometry.PointDirection(0, 0, 60, 120);

			int speed = 20;
			ReuseSprite sprite;
			Func<Sprite, bool> deleteCheck;
			if(fromAdvent)
			{
				sprite = new ReuseSprite(level, pool, "Bullets\\backgroundHyperBeam_56x10", 56, 10);
				sprite.Tint = new Color(190, 190, 255);
				deleteCheck = AdventDeleteFunc;
			}
			else
			{
				sprite = new ReuseSprite(level, pool, "Bullets\\backgroundHyperBeam_86x17", 86, 17);
				speed = 24;
				sprite.Tint = new Color(255, 170, 170);
				deleteCheck = PirateDeleteFunc;
			}
			// Each beam gets a unique sprite id from GameInfo.UniqueSpriteId.
			sprite.spriteID = "FerryBullet" + GameInfo.UniqueSpriteId;
			sprite.UpdateOffscreen = true;
			sprite.LoadTexture();
			sprite.angle = angle;
			sprite.setOriginMidRight();
			sprite.UpdateOffscreen = true;

			// Both sides use the same bullet type; they differ only in the delete rule passed
			// through DeleteWhen, the speed (20 or 24) and the angle, which is given in degrees.
			AdventCounterAttackBullet bullet = new AdventCounterAttackBullet(level, sprite, Geometry.Deg(angle), self.Layer, new DeleteWhen(level, sprite, deleteCheck));
			bullet.Speed = speed;
			
			sprite.AddAnimator(bullet);

			return sprite;
		}

		bool PirateDeleteFunc(Sprite sprite)
		{
			// Pirate beams travel downward and are removed once their position passes the bottom
			// of the view.
			return sprite.Y > level.cam.ViewRect.Bottom;
		}

		bool AdventDeleteFunc(Sprite sprite)
		{
			// Advent beams travel upward and are removed once their whole rectangle is above the
			// top of the view.
			return sprite.RealDestRect.Bottom < level.cam.ViewRect.Top;
		}
	}
}
