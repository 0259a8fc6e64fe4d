/*
 * Runs a boss helicopter that eases between the four corners of a fight rectangle with a cannon
 * sprite hung below it, takes damage from missiles, and, once its health is gone, burns, drifts
 * sideways and destroys itself. Each FightChopper tick shares pos, previousPos, targetPos and
 * moveRatio between the corner logic and the eased movement, then places the cannon and applies
 * shake and flash. MoveIntoBattleRoom must run before StartBattle, and only StartBattle lets each
 * reached corner lead on to the next. The file also holds a missile that flies straight at the
 * hero before handing over to its base homing, and an animator that steers a sprite through
 * waypoints and then brakes to a stop.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements {

	public class FightChopper : ChopperBase {

		/// <summary>
		/// args[0] names the event started on defeat, and definedRectangles[0] is the room whose
		/// corners the chopper visits. The cannon is created at the chopper's position, linked to
		/// it, and given flashEffect as its shader.
		/// </summary>
		public FightChopper(Level level, TextureSprite self, Arguments args) : base(level, self) {
			eventOnDefeat = args[0];
			AddEvent(eventOnDefeat);
			fightRoomRect = self.definedRectangles[0];
			TextureSprite cannon = TextureSprite.CreateSprite(level, "Misc\\PirateCannon\\spr_piratecannon_109x40", 109, 40, self.Pos, self.Layer);
			cannonMove = new CannonMissile(level, cannon, self);
			cannon.AddAnimator(cannonMove);
			cannon.zOrder = 99999;
			self.addLinkedSprite(cannon);
			reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, new float?(0.06f));
			flashEffect = new FullColorShader(_spriteHandler, Color.White);
			// Takes up to 25 flame-burst sprites from the level's shared pool under the key
			// "flameBurst", building them with PremakeFlameBurst.
			flameParticles = level.sharedPools.Get("flameBurst", 25, new Func<Pool<ReuseSprite>, ReuseSprite>(level.effects.PremakeFlameBurst));
			cannon.Shader = flashEffect;
			// With 7 health, the damage effects in Update begin at 5 and get heavier at 2. The
			// first corner pause lasts 240 ticks and is then capped to 100.
			health = 7;
			moveFrequency = 240;
			pos = self.Pos;
			targetPos = pos;
			previousPos = targetPos;
			level.effects.PrepareMetalDebris(50);
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();
			cannonMove.self.Layer.sortList = true;
		}


		public void MoveIntoBattleRoom() {
			active = true;
			self.SetPosition(self.X, fightRoomRect.Top);
			// SetCorner makes the tween start at the previous target, which is the spawn position
			// set in the constructor, and end at the top-right corner. moveDelay is still zero, so
			// the next UpdateMovement starts easing at once.
			SetCorner(CornerId.TopRight);
			moveRatio = 0f;
			pos = self.Pos;
		}

		public void StartBattle() {
			pos = self.Pos;
			isBattleStarted = true;
			moveRatio = 0f;
			cannonMove.Alert();
			// Without isBattleStarted, reaching a corner leaves moveRatio at 1 and the chopper
			// hovers in place.
			SetCorner(CornerId.BottomRight);
			// Overrides the previousPos set by SetCorner, so the first battle leg starts from
			// where the chopper actually is.
			previousPos = self.Pos;
		}

		public override void Update(Sprite parent) {
			if (!active) {
				return;
			}
			if (isDefeated) {
				UpdateDefeat();
				return;
			}
			UpdatePropellerSound();
			// Keeps the cannon pinned at 90 degrees whatever the body's tilt.
			cannonMove.self.angle = Geometry.Rad(90);
			if (isBattleStarted) {
				// At 2 health or less, flame, smoke and shake appear every 5 ticks; at 3 to 5
				// health they appear every 3 ticks; above 5 there are none.
				if (health <= 2) {
					if (level.ticks%5u == 0u) {
						Vector2 centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 40 - GamedevUtility.Utility.Randomize(64));
						flameParticles.PlaceParticle(centerPos, self.Layer);
						centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 40 - GamedevUtility.Utility.Randomize(64));
						level.effects.CreateSmallSmoke(centerPos, self.Layer);
						SetShakeAmount(2f, 2f, true);
					}
				} else if (health <= 5 && level.ticks%3u == 0u) {
					Vector2 centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 40 - GamedevUtility.Utility.Randomize(64));
					flameParticles.PlaceParticle(centerPos, self.Layer);
					centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 40 - GamedevUtility.Utility.Randomize(64));
					level.effects.CreateSmallSmoke(centerPos, self.Layer);
					SetShakeAmount(2f, 2f, true);
				}
			}
			UpdateShake(self);
			UpdateMovement();
			UpdateTurretPosition();
			UpdateFlashEffect();
			UpdateCheats();
		}

		private void UpdateCheats() {
			bool cheatsOn = level.heroMove.cheats || GameInfo.CheatsEnabled;
			if (!cheatsOn) {
				return;
			}
			if (Input.State.KeyPressed(Keys.P)) {
				// Each call lowers health by one, so the loop ends after exactly as many calls as
				// there is health left and leaves the chopper in the defeated state.
				while (health > 0) {
					HurtChopper();
				}
			}
		}

		private void UpdateDefeat() {
			self.UpdateOffscreen = true;
			// defeatDelay starts at 240 from HurtChopper. The chopper hangs in place for 240
			// ticks, then drifts. Volume starts fading 360 ticks after defeat, and the chopper is
			// destroyed after 840.
			defeatDelay--;
			if (defeatDelay <= 0) {
				// A flipped chopper drifts right, any other drifts left, gaining 0.05 per tick up
				// to 12. At full speed the pitch is 12/4 = 3 and the tilt is 72 degrees.
				if (self.IsFlipped) {
					velocity.X += 0.05f;
				} else {
					velocity.X -= 0.05f;
				}
				velocity.X = Utility.Clamp(velocity.X, -12f, 12f);
				pos.X += velocity.X;
				self.SetPosition(pos);
				oo.SetPitch(Utility.Abs(velocity.X)/4f);
				self.angle = Geometry.Rad(velocity.X*6f);
				if (defeatDelay < -120) {
					oo.DecreaseVolume(0.15f, -48f);
				}
			}
			// Fire, smoke, explosions and debris are spawned only while the chopper is on screen,
			// but the countdown and the drift keep running offscreen.
			if (self.IsInsideView(level)) {
				if (level.ticks%3u == 0u) {
					Vector2 centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 32 - GamedevUtility.Utility.Randomize(64));
					flameParticles.PlaceParticle(centerPos, self.Layer);
					centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 32 - GamedevUtility.Utility.Randomize(64));
					level.effects.CreateSmallSmoke(centerPos, self.Layer);
					SetShakeAmount(2f, 2f, true);
				}
				if (level.ticks%5 == 0) {
					CreateSmokeParticle();
				}
				if (level.ticks%30u == 0u) {
					flashDelay = 7;
				}
				if (level.ticks%10u == 0u) {
					Vector2 pos = self.Pos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 80 - GamedevUtility.Utility.Randomize(64));
					level.effects.CreateSmallExplosion(pos, self.Layer);
					SetShakeAmount(6f, 6f, true);
					AudioManager.PlaySound("FightChopperExplosion", "sndExplosionSmall2");
				}
				if (level.ticks%90u == 0u) {
					level.effects.CreateMetalDebris(self.X, self.Y, self.Layer, (float)Rad.Random, 10, 20f, 0f, 4f, 4f, false);
				}
			}
			UpdateShake(self);
			UpdateFlashEffect();
			if (defeatDelay <= -600) {
				oo.Stop();
				self.destroy();
				active = false;
			}
		}

		private void UpdatePropellerSound() {
			if (!self.IsInsideView(level)) {
				return;
			}
			if (oo.IsPlaying()) {
				oo.IncreaseVolume(1f, 4f);
			} else {
				oo.Play();
				// Playback restarts nearly silent, and later ticks raise the volume while the
				// chopper is in view.
				oo.SetVolume(-96f);
			}
		}

		private void UpdateMovement() {
			// While moveDelay is positive the chopper pauses at its corner, but the sine bob below
			// still runs.
			moveDelay--;
			if (moveDelay <= 0) {
				pos = Tween.ByFunction(previousPos, targetPos, moveRatio, Tween.EaseOutSine);
				// Adding 0.012 per tick makes each leg last about 84 ticks. midMoveFactor rises
				// from 0 to 1 at the halfway point and falls back to 0.
				moveRatio = Utility.StepTowards(moveRatio, 0.012f, 1f);
				float midMoveFactor = 0f;
				if (moveRatio < 0.5f) {
					midMoveFactor = moveRatio*2f;
				} else {
					midMoveFactor = 1f - (moveRatio - 0.5f)*2f;
				}
				// With 7 health the pitch runs from 0.15 to 0.65 at mid-leg; with 1 health it runs
				// from 0.45 to 0.95.
				float basePitch = (1f - health/10f)*0.5f;
				float pitch = basePitch + midMoveFactor/2f;
				oo.SetPitch(pitch);
				// Corners cycle TopLeft, TopRight, BottomRight, BottomLeft, so during battle only
				// the horizontal legs ending at TopRight or BottomLeft tilt, by up to 20 degrees
				// toward the direction of travel.
				if (currentCornerId == CornerId.BottomLeft || currentCornerId == CornerId.TopRight) {
					if (targetPos.X > previousPos.X) {
						self.angle = midMoveFactor*Geometry.Rad(20f);
					} else {
						self.angle = midMoveFactor*-Geometry.Rad(20);
					}
				}
				self.IsFlipped = self.X < fightRoomRect.Center.X;
				if (moveRatio >= 1f) {
					pos = targetPos;
					if (isBattleStarted) {
						DetermineNextCorner();
						moveRatio = 0f;
					}
					// The first arrival pauses for 240 ticks. After that the pause is at most 100,
					// or whatever HurtChopper has set.
					moveDelay = moveFrequency;
					if (moveFrequency > 100) {
						moveFrequency = 100;
					}
				}
			}
			sinRatio += 0.05f;
			// pos holds the unbobbed path, and only the drawn Y gets the sine offset of up to 10
			// pixels.
			self.X = (int)pos.X;
			self.Y = (int)(pos.Y + Geometry.Sin(sinRatio)*10f);
		}

		/// <summary>
		/// Every call spawns an explosion, debris, a 30-tick flash and a shake, even once health is
		/// zero. moveFrequency is taken from health before the decrement, so a hit at 7 health sets
		/// a 70-tick pause.
		/// </summary>
		public void HurtChopper() {
			var bombExplosion = TextureSprite.CreateSprite(_spriteHandler, "sprite", 32, 32, self.X, self.Y + 50, self.Layer, true);
			bombExplosion.Visible = false;
			bombExplosion.AddAnimator(new CrossExplosionSequence(level, bombExplosion));
			SetShakeAmount(6f, 6f, true);
			level.effects.CreateMetalDebris(self.X, self.Y, self.Layer, (float)Rad.Random, 10, 20f, 0f, 4f, 4f, false);
			flashDelay = 30;
			moveFrequency = health*10;
			Utility.Clamp(moveFrequency, 10, 100);
			if (health > 0) {
				health--;
				if (health <= 0) {
					cannonMove.BlowLaunchedMissiles();
					float? shakeCenter = null;
					level.cam.SetWildShake(32, 0.25f, 3, shakeCenter);
					AudioManager.PlaySound("FightChopperDeath", "flameSpark");
					AudioManager.PlaySound("FightChopperDeath2", "sndExplodeBig");
					self.angle = 0f;
					isDefeated = true;
					StartEvent(eventOnDefeat);
					// The defeat drift starts from the drawn position, bob included.
					pos = self.Pos;
					cannonMove.self.Visible = false;
					oo.SetPitch(0f);
					defeatDelay = 240;
				}
			}
		}

		public override void OnDestroy(Sprite parent) {
			if (oo.IsPlaying()) {
				oo.Stop();
			}
		}

		private void UpdateTurretPosition() {
			Vector2 one = new Vector2(self.X, self.Y);
			if (self.IsFlipped) {
				one.X -= 6f;
				// Puts the cannon 62 pixels from the body along the body's angle plus 90 degrees,
				// shifted 6 pixels to one side depending on which way the chopper faces.
				one += Geometry.ToVector(62f, self.angle + Geometry.Rad(90f));
			} else {
				one.X += 6f;
				one += Geometry.ToVector(62f, self.angle + Geometry.Rad(90f));
			}
			cannonMove.self.SetPosition(one);
			// Copies the body's Offset so the cannon follows the body's offset, shake included.
			cannonMove.self.Offset = self.Offset;
		}

		private void DetermineNextCorner() {
			previousPos = targetPos;
			// Incrementing past BottomLeft wraps to TopLeft, so the order of the CornerId members
			// sets the route.
			currentCornerId++;
			if (currentCornerId > CornerId.BottomLeft) {
				currentCornerId = CornerId.TopLeft;
			}
			Point point = Point.Zero;
			switch (currentCornerId) {
			case CornerId.TopLeft:
				point = new Point(fightRoomRect.Left, fightRoomRect.Top);
				break;
			case CornerId.TopRight:
				point = new Point(fightRoomRect.Right, fightRoomRect.Top);
				break;
			case CornerId.BottomRight:
				point = new Point(fightRoomRect.Right, fightRoomRect.Bottom);
				break;
			case CornerId.BottomLeft:
				point = new Point(fightRoomRect.Left, fightRoomRect.Bottom);
				break;
			}
			targetPos = Utility.AsVector2(point);
		}

		private void SetCorner(CornerId cornerId) {
			currentCornerId = cornerId;
			previousPos = targetPos;
			Point point = Point.Zero;
			switch (cornerId) {
			case CornerId.TopLeft:
				point = new Point(fightRoomRect.Left, fightRoomRect.Top);
				break;
			case CornerId.TopRight:
				point = new Point(fightRoomRect.Right, fightRoomRect.Top);
				break;
			case CornerId.BottomRight:
				point = new Point(fightRoomRect.Right, fightRoomRect.Bottom);
				break;
			case CornerId.BottomLeft:
				point = new Point(fightRoomRect.Left, fightRoomRect.Bottom);
				break;
			}
			targetPos = Utility.AsVector2(point);
		}

		private void CreateSmokeParticle() {
			Vector2 centerPos = self.CenterPos + new Vector2(32 - GamedevUtility.Utility.Randomize(64), 90 - GamedevUtility.Utility.Randomize(64));
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Levels\\Level2\\molt-fire", 55, 55, (int)centerPos.X, (int)centerPos.Y, null, true);
			textureSprite.setOriginMiddle();
			textureSprite.angle = Geometry.Rad(270);
			// Smoke heads off at speed 2, at 225 degrees when it spawns right of the chopper's X
			// and at -45 degrees otherwise, turned by the chopper's tilt and a random spread.
			bool centerIsRight = centerPos.X > self.X;
			float smokeAngle = centerIsRight ? Geometry.Rad(225) : -Geometry.Rad(45);
			smokeAngle = self.angle + smokeAngle - Geometry.Rad(40) + GamedevUtility.Utility.Randomize(Geometry.Rad(80));
			Vector2 vector = Geometry.ToVector(2f, smokeAngle);
			textureSprite.AddAnimator(new ParticleMovement(level, textureSprite) {
				hspeed = vector.X,
				vspeed = vector.Y,
				gravity = 0f,
				grav = null,
				frictionX = 0.005f
			});
			textureSprite.AddAnimator(new DeleteOffScreen(level, textureSprite));
			// The 9-frame animation plays once; OldZoomOutAndDestroy starts its zoom-out after 60
			// ticks.
			textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 9, 0.06f, false, true) {
				Loop = false
			});
			textureSprite.AddAnimator(new OldZoomOutAndDestroy(level, textureSprite, 0.02f) {
				ZoomOutDelay = 60
			});
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement) {
			// Only the "missle" action hurts the chopper, always for exactly one health regardless
			// of damage; other actions go to the base class.
			if (action == "missle") {
				HurtChopper();
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}


		private readonly CannonMissile cannonMove;

		private Pool<ReuseSprite> flameParticles;

		private Rectangle fightRoomRect;

		private CornerId currentCornerId;

		/// <summary>
		/// Progress along the current leg, from 0 to 1.
		/// </summary>
		private float moveRatio;

		private float sinRatio;

		private int moveFrequency;

		private int moveDelay;

		/// <summary>
		/// Counts down from 240 into negative values during the defeat sequence.
		/// </summary>
		private int defeatDelay;

		private bool isBattleStarted;

		private bool isDefeated;

		private string eventOnDefeat;

		/// <summary>
		/// Logical position without the sine bob.
		/// </summary>
		private Vector2 pos;

		private Vector2 targetPos;

		private Vector2 previousPos;

		private Vector2 velocity;

		private enum CornerId {
			TopLeft,

			TopRight,

			BottomRight,

			BottomLeft
		}
	}

}

namespace Owlboy.GameMovements.EnemyMovements {

	public class FighterHomingMissile : PirateHomingMissile {

		public FighterHomingMissile(Level level, TextureSprite self) : base(level, self) {
			self.UpdateOffscreen = true;
			// The origin sits 5 pixels from the right edge, at mid-height, so rotation pivots near
			// that end.
			self.SetOrigin(self.Width - 5, self.Height/2);
			MaxSpeed = 8f;
			MinSpeed = 2f;
			MaxAccel = 0.6f;
			MinAccel = 0.1f;
			AccelDelta = 0.01f;
			// Reset reads MinAccel and MinSpeed, so it has to run after they are assigned.
			Reset();
		}


		public float MaxSpeed {
			get;
			set;
		}

		public float MinSpeed {
			get;
			set;
		}

		public float MaxAccel {
			get;
			set;
		}

		public float MinAccel {
			get;
			set;
		}

		public float AccelDelta {
			get;
			set;
		}

		public override void Update(Sprite parent) {
			if (!active) {
				return;
			}
			// Acceleration rises by AccelDelta per tick, from 0.1 to 0.6 in 50 ticks with the
			// defaults.
			acceleration = Utility.StepTowards(acceleration, AccelDelta, MaxAccel);
			if (straightAhead) {
				Vector2 one = Geometry.ToVector(acceleration, self.angle);
				velocity += one;
				if (velocity.Length() > MaxSpeed) {
					velocity = Geometry.ToVector(MaxSpeed, Geometry.ToAngle(velocity));
				}
				pos += velocity;
				self.SetPosition(pos);
				// Once the missile is 256 or more pixels from the hero, it switches to the base
				// homing update and stays there until the next Reset. It hurts the hero by contact
				// only in this straight phase.
				straightAhead = self.DistanceTo(level.hero) < 256f;
				if (self.CollidesWith(level.hero)) {
					level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit", false);
				}
			} else {
				base.Update(parent);
			}
		}

		protected override bool TurnAround(float turnDist) {
			// Turning around is allowed only while the missile is inside the view.
			return base.TurnAround(turnDist) && self.IsInsideView(level);
		}

		public override void Reset() {
			base.Reset();
			straightAhead = true;
			acceleration = MinAccel;
			self.UseEffect = false;
			// Relaunches at MinSpeed pointed at the hero.
			velocity = Geometry.ToVector(MinSpeed, self.Direction(level.hero));
		}

		private bool straightAhead;
	}


}

namespace Owlboy.GameMovements.EnemyMovements {

	public class GetChopperIntoPosition : SpriteAnimator, IDone {

		public GetChopperIntoPosition(Level level, TextureSprite self) : base(level, self) {
			// Waypoints are every defined rectangle after the first, turned into vectors.
			points = Parse.ToVectorArray(self.definedRectangles.Skip(1).ToArray());
			pos = self.Pos;
		}


		public bool Done {
			get;
			private set;
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			if (!active || Done) {
				return;
			}
			Vector2 vector = Vector2.Zero;
			if (currentPoint == points.Length) {
				float brakeForce = 0.1f;
				// The brake is at least as strong as the current speed, so a speed of 2 is
				// cancelled in a single tick and Done is set on that same tick.
				brakeForce = Utility.Max(brakeForce, velocity.Length());
				float brakeAngle = Geometry.GetAngle(velocity)+Geometry.Rad(180f);
				vector = Geometry.ToVector(brakeForce, brakeAngle);
				velocity += vector;
				pos += velocity;
				self.SetPosition(pos);
				if (velocity.Length() < 0.1f) {
					Done = true;
				}
			} else {
				Vector2 waypoint = points[currentPoint];
				float steerForce = 0.1f;
				float direction = Geometry.PointDirection(self.Pos, waypoint);
				// Adds 0.1 per tick toward the waypoint and caps the speed at 2. Coming within 50
				// pixels moves on to the next waypoint.
				vector = Geometry.ToVector(steerForce, direction);
				velocity += vector;
				velocity = Utility.Clamp(velocity, 2f);
				pos += velocity;
				self.SetPosition(pos);
				if (Geometry.PointDistance(self.Pos, waypoint) < 50f) {
					currentPoint++;
				}
			}
			float pushX = vector.X;
			float maxTilt;
			float baseTilt;
			if (vector.X > 0f) {
				maxTilt = Geometry.Rad(30f);
				baseTilt = 0f;
			} else {
				baseTilt = 0f;
				maxTilt = -Geometry.Rad(30f);
			}
			// A full steer force of 0.1 to the right gives a ratio of 0.5 and a target tilt of 15
			// degrees, which the angle approaches by 0.025 radians per tick.
			float tiltRatio = pushX/0.2f;
			float targetTilt = baseTilt + (maxTilt - baseTilt)*tiltRatio;
			self.angle = Utility.StepTowards(self.angle, 0.025f, targetTilt);
		}

		private readonly Vector2[] points;

		private int currentPoint;

		private Vector2 velocity;

		private Vector2 pos;
	}


}
