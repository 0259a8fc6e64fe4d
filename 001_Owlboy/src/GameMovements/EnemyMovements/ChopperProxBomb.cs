/*
 * Drives a flying enemy that carries a cannon, moves it inside the first defined rectangle of its
 * sprite, and plays a long crash sequence when its health runs out. The constructor creates the
 * cannon sprite and its movement. Update then does one of three things each tick: it only aims the
 * cannon while inactive, it runs UpdateDefeat once defeated, or it moves the chopper. The chopper
 * either patrols between rectangle edges or picks random targets across the rectangle centre.
 * Explosions reach HurtChopper through HurtEnemy and change the cannon's bomb limit, while the
 * isDefeated setter and DefeatEvent both make the cannon blow the bombs it has launched.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{

	/// <summary>
	/// Position is kept in the float field pos and written to the sprite with SetPosition, so all
	/// movement code has to change pos rather than the sprite.
	/// </summary>
	public class ChopperProxBomb : ChopperBase
	{
		/// <summary>
		/// prevPos is the previous target; comparing it with targetPos fixes the direction of
		/// travel for the current leg.
		/// </summary>
		protected Vector2 pos;
		protected Vector2 targetPos;
		protected Vector2 prevPos;
		protected Vector2 velocity;
		protected bool isPausing;
		protected bool isPatroling;
		protected bool patrolVertical;
		protected CannonProxBombChopper cannonMove;

		private bool m_isDefeated;
		private Pool<ReuseSprite> flameParticles;
		private string deathEvent;
		private bool deathEventPlayed;
		private float spotFactor;
		private int flyDelay;
		private int shootDelay;
		private int moveDelay;
		private int defeatDelay;

		public ChopperProxBomb(Level level, TextureSprite self) : base(level, self)
		{
			pos = self.Pos;
			targetPos = self.Pos;
			prevPos = self.Pos;
			moveDelay = 120;
			shootDelay = 180;

			health = 6;
			var cannon = TextureSprite.CreateSprite(level, "Misc\\PirateCannon\\spr_piratecannon_109x40", 109, 40, self.Layer);

			cannonMove = new CannonProxBombChopper(level, cannon);
			cannonMove.AddTo(cannon);

			cannonMove.self.zOrder = 10000;
			cannonMove.self.angle = 180f.Rad();

			flameParticles = level.sharedPools.Get("flameBurst", 25, level.effects.PremakeFlameBurst);
			if (self.IsFlipped)
			{
				cannonMove.self.angle = 315f.Rad();
			}
			else
			{
				cannonMove.self.angle = 225f.Rad();
			}

			movementType = "ChopperProxBomb";
		}

		/// <summary>
		/// Optional arguments, by index: 0 active, 1 initial move delay, 2 health, 3 start
		/// patrolling, 4 vertical patrol, 5 event started on death.
		/// </summary>
		public ChopperProxBomb(Level level, TextureSprite self, Arguments args) : this(level, self)
		{
			if (args.Count > 0) active = args[0].AsBool();
			if (args.Count > 1) {
				moveDelay = args[1].AsInt();
			}
			if (args.Count > 2) {
				health = args [2].AsInt ();
			}

			if (args.Count > 3) {
				isPatroling = args [3].AsBool ();
			}

			var rc = self.definedRectangles [0];
			if (patrolVertical) {
				targetPos = new Vector2 (rc.Left, rc.Top);
			} else {
				targetPos = new Vector2 (rc.Left, rc.Bottom);
			}

			if (args.Count > 4) {
				patrolVertical = args [4].AsBool ();
			}

			if (args.Count > 5) {
				deathEventName = args [5];
				AddEvent (deathEventName);
			}
				
		}

		/// <summary>
		/// Setting this also makes the cannon blow its launched bombs, so HurtChopper clears them
		/// just by setting the flag.
		/// </summary>
		public bool isDefeated {
			get { return m_isDefeated; }
			protected set { m_isDefeated = value; cannonMove.BlowLaunchedBombs(); }
		}

		/// <summary>
		/// defeatDelay is how many ticks UpdateDefeat waits before the wreck starts drifting;
		/// without this call it is 0 and drifting starts on the first defeated tick.
		/// </summary>
		public void DefeatEvent(int defDelay)
		{
			defeatDelay = defDelay;
			cannonMove.BlowLaunchedBombs();
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public void Activate()
		{
			active = true;
		}

		public void Alert()
		{
			isPatroling = false;
			moveDelay = 30;
		}

		public override void Update(Sprite parent)
		{
			if (self.IsInsideView(level))
			{
				if (!oo.IsPlaying())
				{
					oo.Play();
					// The loop starts at full volume (0) when the chopper comes on screen. Only
					// the crash sequence raises its pitch and then fades it out.
					oo.SetVolume(0f);
				}
			}
			else
			{
				if (oo.IsPlaying())
				{
					oo.Stop();
				}
			}

			if (!active)
			{
				UpdateCannon();
				return;
			}

			if (isDefeated)
			{
				UpdateDefeat();
				return;
			}

			// Burning grows faster as health drops: flames every 15 ticks at 3 health, every 10 at
			// 2 and every 5 at 1; above 3 there are none.
			int fireStep = -1;
			if (health <= 3)
			{
				fireStep = 15;
			}

			if (health <= 2)
			{
				fireStep = 10;
			}

			if (health <= 1)
			{
				fireStep = 5;
			}

			if (fireStep != -1 && (level.ticks % fireStep) == 0)
			{
				var pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 40 - Utility.Randomize(64));
				flameParticles.PlaceParticle(pos, self.Layer);
				pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 40 - Utility.Randomize(64));
				level.effects.CreateSmallSmoke(pos, self.Layer);
				SetShakeAmount(2, 2);
			}

			if (isPatroling)
			{
				UpdatePatrol();
				return;
			}

			// While chasing, the cannon is alerted every 180 ticks.
			if (shootDelay > 0)
			{
				shootDelay--;
				if (shootDelay <= 0)
				{
					cannonMove.Alert();
					shootDelay = 180;
				}
			}

			var rc = self.definedRectangles [0];

			const float velocityLimit = .05f;

			if (moveDelay > 0)
			{
				moveDelay--;
				if (moveDelay <= 0)
				{
					// The new target lies across the rectangle centre on each axis from the
					// current position, so the chopper keeps crossing the area; for example, at X
					// 420 in a rectangle centred on X 500, the random offset is added to 500.
					prevPos = targetPos;
					if (pos.X < rc.Center.X)
					{
						targetPos.X = rc.Center.X + Utility.Randomize(rc.Width / 2);
					}
					else
					{
						targetPos.X = rc.Center.X - Utility.Randomize(rc.Width / 2);
					}

					if (pos.Y < rc.Center.Y)
					{
						targetPos.Y = rc.Center.Y + Utility.Randomize(rc.Height / 2);
					}
					else
					{
						targetPos.Y = rc.Center.Y - Utility.Randomize(rc.Height / 2);
					}
				}
			}
			else
			{
				// Direction comes from prevPos versus targetPos, not from the current position.
				// The chopper accelerates toward 3 px/tick on X and 2 on Y until it passes the
				// target, then brakes to zero.
				if (prevPos.X < targetPos.X) {
					if (pos.X < targetPos.X) {
						velocity.X = velocity.X.StepTowards (velocityLimit, 3);
					} else {
						velocity.X = velocity.X.StepTowards (velocityLimit, 0);
						if (Utility.Abs (velocity.X) <= velocityLimit) {
							velocity.X = 0;
							// Only arrival on X restarts the wait before the next target; Y just
							// stops.
							moveDelay = 30 + Utility.Randomize (30);
						}
					}
				} else {
					if (pos.X > targetPos.X) {
						velocity.X = velocity.X.StepTowards (velocityLimit, -3);
					} else {
						velocity.X = velocity.X.StepTowards (velocityLimit, 0);
						if (Utility.Abs (velocity.X) <= velocityLimit) {
							velocity.X = 0;
							moveDelay = 30 + Utility.Randomize (30);
						}
					}

				}


				if (prevPos.Y < targetPos.Y) {
					if (pos.Y < targetPos.Y) {
						velocity.Y = velocity.Y.StepTowards (velocityLimit, 2);
					} else {
						velocity.Y = velocity.Y.StepTowards (velocityLimit, 0);
						if (Utility.Abs (velocity.Y) <= velocityLimit) {
							velocity.Y = 0;
						}
					}
				} else {
					if (pos.Y > targetPos.Y) {
						velocity.Y = velocity.Y.StepTowards (velocityLimit, -2);
					} else {
						velocity.Y = velocity.Y.StepTowards (velocityLimit, 0);
						if (Utility.Abs (velocity.Y) <= velocityLimit) {
							velocity.Y = 0;
						}
					}
				}
			}

			// Tilts the body with horizontal speed, 4 degrees per px/tick.
			self.angle = velocity.X.Rad() * 4;

			pos += velocity;
			self.SetPosition(pos);

			UpdateFlashEffect();
			UpdateCannon();

			base.Update(parent);
		}

		/// <summary>
		/// Steers toward targetPos on one axis at 0.025 per tick. Above the cap (1 vertically, 2
		/// horizontally) the extra step cancels that tick's acceleration. On passing an edge of the
		/// rectangle it swaps targetPos to the opposite edge.
		/// </summary>
		protected virtual void UpdatePatrol()
		{
			const float velocityLimit = .025f;
			const float velocityMax = 2;

			if (isPausing)
			{
				velocity = velocity.StepTowards(velocityLimit, velocityLimit, Vector2.Zero);
			}
			else
			{

				if (patrolVertical)
				{
					if (targetPos.Y < self.Y)
					{
						velocity.Y -= velocityLimit;
					}
					else
					{
						velocity.Y += velocityLimit;
					}
					if (velocity.Y > velocityMax / 2)
					{
						velocity.Y -= velocityLimit;
					}
					if (velocity.Y < -velocityMax / 2)
					{
						velocity.Y += velocityLimit;
					}
				}
				else
				{
					if (targetPos.X < self.X)
					{
						velocity.X -= velocityLimit;
					}
					else
					{
						velocity.X += velocityLimit;
					}
					if (velocity.X > velocityMax)
					{
						velocity.X -= velocityLimit;
					}
					if (velocity.X < -velocityMax)
					{
						velocity.X += velocityLimit;
					}
				}
			}

			// The animation slows with speed: 0.075 at rest, 0.025 at 2 px/tick, and clamped to 0
			// from 3 px/tick.
			float factor = velocityLimit * 3 - Utility.Abs(velocity.X) * .025f;
			if (factor < 0)
			{
				factor = 0;
			}
			self.angle = (velocity.X * 6f).Rad();
			self.Animator.setAnimationSpeed(0, factor);
			pos += velocity;
			self.SetPosition(pos);

			var rc = self.definedRectangles[0];
			if (patrolVertical)
			{
				if (targetPos.Y < rc.Center.Y && pos.Y <= rc.Top)
				{
					targetPos = new Vector2(rc.Left, rc.Bottom);
				}
				if (targetPos.Y > rc.Center.Y && pos.Y >= rc.Bottom)
				{
					targetPos = new Vector2(rc.Left, rc.Top);
				}
			}
			else
			{
				if (targetPos.X < rc.Center.X && pos.X <= rc.Left)
				{
					targetPos = new Vector2(rc.Right, rc.Top);
				}
				if (targetPos.X > rc.Center.X && pos.X >= rc.Right)
				{
					targetPos = new Vector2(rc.Left, rc.Top);
				}
			}

			UpdateCannon();
		}

		/// <summary>
		/// Only the "explode" action counts, and each one removes exactly one health whatever the
		/// damage. It still reports true once health is gone.
		/// </summary>
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (action == "explode")
			{
				if (health > 0)
				{
					HurtChopper();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Keeps the cannon 63 units below the body, rotated with it. While chasing, it aims the
		/// cannon 45 degrees either side of straight down by the hero's horizontal distance: a hero
		/// 150 to the right gives factor 0.5 and 292.5 degrees.
		/// </summary>
		private void UpdateCannon()
		{
			if (self.IsFlipped)
			{
				Vector2 pos = self.Pos + 63f.ToVector(self.angle + 93f.Rad());
				cannonMove.self.SetPosition(pos);
			}
			else
			{
				Vector2 pos = self.Pos + 63f.ToVector(self.angle + 87f.Rad());
				cannonMove.self.SetPosition(pos);
			}

			float factor = (level.hero.X - self.X) / 300;
			factor = Utility.Clamp(factor, -1, 1);
			if (!isPatroling)
			{
				cannonMove.self.angle = (270f + 45 * factor).Rad();
			}

			// Copying the body's offset during the cannon's own shake would cancel that shake.
			if (!cannonMove.shakeMove.Shaking)
			{
				cannonMove.self.Offset = self.Offset;
			}
		}

		private void HurtChopper()
		{
			health--;
			// The patrol subclass changes movementType, so only this class raises the bomb limit:
			// to 2 at health 4 and to 3 at health 2.
			if (movementType == "ChopperProxBomb")
			{
				if (health == 4)
				{
					cannonMove.SetMaxBombs(2);
				}

				if (health == 2)
				{
					cannonMove.SetMaxBombs(3);
				}
			}

			var exp = TextureSprite.CreateSprite(_spriteHandler, "sprite", 32, 32, self.X, self.Y + 50, self.Layer);
			exp.Visible = false;
			exp.AddAnimator(new CrossExplosionSequence(level, exp));

			SetShakeAmount(6, 6);
			level.effects.CreateMetalDebris(self.X, self.Y, self.Layer, Rad.Random, 10, 20f, 0f, 4f, 4f, false);
			flashDelay = 20;

			if (health <= 0)
			{
				level.cam.SetWildShake(32, 0.25f, 3);

				AudioManager.PlaySound("ChopperProxBombDestroy", "flameSpark");
				AudioManager.PlaySound("ChopperProxBombDestroy", "sndExplodeBig");
				self.angle = 0f;
				isDefeated = true;
				velocity = Vector2.Zero;
				cannonMove.self.Visible = false;

				if (deathEventName != null)
					StartEvent(deathEventName);
			}
		}

		/// <summary>
		/// defeatDelay keeps counting down past zero. After the delay the wreck speeds up sideways
		/// by 0.05 per tick up to 12, with pitch following speed. The sound fades from 120 ticks
		/// past zero, and everything is destroyed at 600 ticks past zero.
		/// </summary>
		private void UpdateDefeat()
		{
			//override offscreen culling
			self.UpdateOffscreen = true;

			defeatDelay--;

			if (defeatDelay <= 0)
			{
				if (self.IsFlipped)
				{
					velocity.X += .05f;
				}
				else
				{
					velocity.X -= .05f;
				}
				velocity.X = Utility.Clamp(velocity.X, -12f, 12f);
				pos.X += velocity.X;
				self.SetPosition(pos);
				oo.SetPitch(Utility.Abs(velocity.X) / 4);

				self.angle = (velocity.X * 6f).Rad();

				//audio
				if (defeatDelay < -120)
				{
					oo.DecreaseVolume(.15f, -48f);
				}
			}

			// Fire, smoke, explosions and debris are only spawned while the wreck is in view.
			if (self.IsInsideView(level))
			{
				if (level.ticks % 3 == 0)
				{
					var pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 32 - Utility.Randomize(64));
					flameParticles.PlaceParticle(pos, self.Layer);
					pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 32 - Utility.Randomize(64));
					level.effects.CreateSmallSmoke(pos, self.Layer);

					SetShakeAmount(2, 2);
				}
				if (level.ticks % 5 == 0)
				{
					CreateSmokeParticle();
				}

				if (flashDelay <= 0 && ((level.ticks % 30) == 0))
				{
					flashDelay = 7;
				}

				if (level.ticks % 10 == 0)
				{
					var pos = self.Pos + new Vector2(32 - Utility.Randomize(64), 80 - Utility.Randomize(64));
					level.effects.CreateSmallExplosion(pos, self.Layer);
					SetShakeAmount(6, 6);

					AudioManager.PlaySound("ChopperProxBombExplode", "sndExplosionSmall2");
				}

				if (level.ticks % 90 == 0)
				{
					level.effects.CreateMetalDebris(self.X, self.Y, self.Layer, Rad.Random, 10, 20f, 0f, 4f, 4f, false);
				}

			}
			UpdateShake(self);
			UpdateFlashEffect();

			if (self.IsFlipped)
			{
				var pos = self.Pos + 63f.ToVector(self.angle + 93f.Rad());
				cannonMove.self.SetPosition(pos);
			}
			else
			{
				var pos = self.Pos + 63f.ToVector(self.angle + 87f.Rad());
				cannonMove.self.SetPosition(pos);
			}

			if (defeatDelay <= -600)
			{
				oo.Stop();
				self.destroy();
				cannonMove.self.destroy();
			}
		}

		/// <summary>
		/// Spawns a burning particle around and below the centre. It drifts at 2 px/tick away from
		/// the body, at 225 or -45 degrees plus the body angle, spread 40 degrees either way, and
		/// is destroyed after zooming out.
		/// </summary>
		private void CreateSmokeParticle()
		{
			var pos = self.CenterPos + new Vector2(32 - Utility.Randomize(64), 90 - Utility.Randomize(64));
			var p = TextureSprite.CreateSprite(level, "Levels\\Level2\\molt-fire", 55, 55, (int)pos.X, (int)pos.Y);
			p.setOriginMiddle();
			p.angle = 270.Rad();

			bool isRight = pos.X > self.X;
			float hAngle = isRight ? 225.Rad() : -45.Rad();
			hAngle = self.angle + hAngle - 40.Rad() + Utility.Randomize(80.Rad());

			var hs = 2f.ToVector(hAngle);

			p.AddAnimator(new ParticleMovement(level, p) { hspeed = hs.X, vspeed = hs.Y, gravity = 0f, grav = null, frictionX = .005f });
			p.AddAnimator(new DeleteOffScreen(level, p));
			p.AddAnimator(new LightweightAnimator(level, p, 9, .06f, false, true) { Loop = false });
			p.AddAnimator(new ParticleMovements.OldZoomOutAndDestroy(level, p, .02f) { ZoomOutDelay = 60 });
		}

	}
}
