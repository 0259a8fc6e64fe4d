using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// This controls a special pickup item that breaks when it comes off.
	/// </summary>
	public class GratePickup : PickUpItem, IShootable {
		/// <summary>
		/// Where didnthe pickup come off spawn debris.
		/// </summary>
		readonly Pool<ReuseSprite> metalDebris;
		/// <summary>
		/// The event that happens after detachment
		/// </summary>
		readonly string eventOnPull;
		/// <summary>
		/// Ignores the aim of a parent that is shooting.
		/// </summary>
		public bool IgnoreAim => false;
		/// <summary>
		/// The shake movement/
		/// </summary>
		private readonly ShakerMovement shakeMove;
		/// <summary>
		/// Flag to determine if the grate came off already.
		/// </summary>
		private bool cameOff = false;
		/// <summary>
		/// The list of walls to fade after coming off.
		/// </summary>
		private string[] wallList;
		/// <summary>
		/// The original angle.
		/// </summary>
		private float origAngle;
		/// <summary>
		/// The offset angle.
		/// </summary>
		private float offsetAngle;

		/// <summary>
		/// Per-frame rotation applied while thrown after coming off; set only when an attack pops
		/// the grate loose.
		/// </summary>
		private float rotateSpeed;
		/// <summary>
		/// Frames left of the white flash; the solid-color shader stays on while this is above
		/// zero.
		/// </summary>
		private int flashDelay = 0;
		/// <summary>
		/// Counts down from 45 after a web pull; reaching zero pops the grate off, and every
		/// multiple of 15 on the way triggers a yank.
		/// </summary>
		private int comingOffTimer = 0;

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="self"></param>
		/// <param name="args"></param>
		public GratePickup(Level level, TextureSprite self, Arguments args)
			: base(level, self, null, 1, -30, 12, false, 0) {
			// This pickup is storable.
			level.interactiveObjectList.Add(this);
			// Carry, throw and damage settings apply only once CanBePickedUp is enabled by a web
			// pull.
			CarryOffsetY = -25;
			IsThrowable = true;
			SpeedMax = 7f;
			
			collisionEffect = CollisionEffectType.None;
			collisionSound = "sndBoulderLand";

			EnemyDamage = 10;
			IgnoreEnemyBounce = true;

			ResizeCollisions = true;

			AdjustAngleOnGrab = true;
			CanBePickedUp = false;

			// The wide 94x20 box covers the grate while attached; WebPull shrinks it to 32x16 for
			// carrying.
			self.SetCollisionDefinition(-47, -7, 94, 20);

			// Gravity stays off while attached so the grate hangs in place until pulled.
			grav.active = false;

			// Add the pickup to all these lists.
			level.AddToPickupList(self);
			// Registering as an enemy lets hero attacks and explosions reach HurtEnemy.
			level.AddToEnemyList(self);

			self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			self.Shader.LoadEffect();

			// Grapple area for the attached grate; PopOff and the explode path remove it again.
			level.col.AddCollisionArea(self.definedRectangles[0]);

			// Get all the arguments.
			wallList = args.UnnamedArgs;
			// Missing argument becomes an empty string, so the event is added and started only if
			// IsNotNull accepts that value.
			eventOnPull = args.GetMaybe<string>("eventOnPull").OrElse("");
			if (eventOnPull.IsNotNull()) {
				AddEvent(eventOnPull);
			}
			
			// Add the shaker movement.
			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
			// Base angle that all wiggle offsets are added to, so repeated yanks never accumulate
			// rotation.
			origAngle = self.angle;

			// This gets pulled by the webber.
			WebPullHp = 3;

			// Load debris pool.
			metalDebris = level.sharedPools.Get("metalDebris", 30, level.effects.PremakeMetalDebris);

		}
		/// <summary>
		/// On web pull.
		/// </summary>
		public override void WebPull(TwigWebAnchor web) {
			// Flash the grate.
			flashDelay = 7;

			// Play sounds.
			AudioManager.PlaySound("GratePickupWebPull", "stepMetalsurface");
			AudioManager.PlaySound("GratePickupWebPull2", "sndHit");

			// Shake the grate deliberately and left it begin the coming off timer.
			shakeMove.SetShakeAmount(0, 3, true);
			// 45 frames gives three yanks at 30, 15 and 0 before popping off.
			comingOffTimer = 45;

			// Adjust the angle of the grate.
			offsetAngle = Utility.ToRadians(5+Utility.Randomize(5));
			// First tilt is always positive (5 to 10 degrees), so the first yank swings it
			// negative.
			self.angle = origAngle + offsetAngle;

			// Pull the webter.
			WebAnchor = web;
			if (WebAnchor != null && WebAnchor.webController != null) {
				WebAnchor.webController.ApplyPullForce(2.5f);
			}

			// Remove gravity.
			grav.active = false;
			
			// Allow it to be picked up.
			CanBePickedUp = true;

			// Reset collision areas to make this picked up be an obstacle.
			self.ObstacleEnabled = false;
			// Shrinks to carry size; must happen before RecalculateDetectors so gravity uses the
			// new box.
			self.SetCollisionDefinition(-16, -8, 32, 16);

			// Update the gravity.
			grav.RecalculateDetectors(self, 0);
			
			// Start event
			if (eventOnPull.IsNotNull()) {
				StartEvent(eventOnPull);
			}
		}

		/// <summary>
		/// On picked up.
		/// </summary>
		/// <returns></returns>
		public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null) {
			// If this didn't get picked up, destroy.
			bool pickedUp = base.PickUpByHero(origCollisions, origIsCarrying);
			// A grate that cannot be held is broken instead of being left hanging in the air.
			if (!pickedUp) {
				Destroy();
				return false;
			}
			// Draws just in front of the hero while carried.
			self.Layer = level.hero.Layer;
			self.zOrder = level.hero.zOrder + 1;
			
			return true;
		}

		/// <summary>
		/// On collision.
		/// </summary>
		/// <param name="direction"></param>
		protected override void CollisionEffect(int direction) {
			// Directions 0 to 3 are left, top, right, bottom; only a bottom hit alerts enemies.
			switch (direction) {
				case 0:
					// We collided with the left.
					CreateLandingDust(self.collisionRect.Right, self.CenterY, Utility.ToRadians(270));
					AudioManager.PlaySound("GratePickupCollision", collisionSound, -3);
					break;
				case 2:
					// We collided with the right.
					CreateLandingDust(self.collisionRect.Left, self.CenterY, Utility.ToRadians(90));
					AudioManager.PlaySound("GratePickupCollision", collisionSound, -3);
					break;
				case 1:
					// We collided with the top.
					CreateLandingDust(self.CenterX, self.collisionRect.Top, Utility.ToRadians(180));
					AudioManager.PlaySound("GratePickupCollision", collisionSound, -3);
					break;
				case 3:
					// We collided with the bottom.
					CreateLandingDust(self.CenterX, self.collisionRect.Bottom, 0);
					AudioManager.PlaySound("GratePickupCollision", collisionSound);
					// Search for nearby enemies.
					FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
					foreach (Sprite cSprite in closeSprites) {
						float dist = Geometry.PointDistance(self.Pos, cSprite.Pos);
						// Check to see if the enemy is close enough to alert them.
						if (dist < 250) {
							Option<PirateMinionMovement> pirMin = cSprite.TryGetAnimator<PirateMinionMovement>();
							if (pirMin.HasValue) {
								pirMin.Value.Spot(self.Pos, this);
							}
						}
					}
					break;
			}
			// Every collision direction, including unknown ones, breaks the grate.
			Destroy();
			self.angle = 0;
			base.CollisionEffect(direction);
		}

		/// <summary>
		/// Destroys the grate.
		/// </summary>
		private void Destroy() {
			// Shared break routine for landing, failed pickup, hitting an enemy while thrown and
			// explosions.
			level.cam.SetWildShake(6, 0.5f, 3);
			AudioManager.PlaySound("GratePickupDestroy", "sndCrack");
			AudioManager.PlaySound("GratePickupDestroy2", "sndExplosionSmall2");

			for (int i = 0; i < 3;i++) {
				level.effects.CreateDustEffect(self.X, self.Y, 32, self.Layer, 1, 1.5f);
			}

			// Create some debris.
			for (int i = 0; i < 7; i++) {
				// The pool can be exhausted; missing particles are skipped rather than created.
				Option<ReuseSprite> debris = metalDebris.PlaceParticle(self.Pos, self.Layer);
				if (debris.HasValue) {
					var parMove = debris.Value.MustGetAnimator<ParticleMovement>();
					var rotSpd = Utility.Randomize(0.5f);
					// Sum of an upward-biased launch (250 to 290 degrees, speed 2 to 5) and a
					// random 3-unit scatter, lifted a further 1 below.
					Vector2 hsp = Geometry.ToVector(2 + Utility.Randomize(3f), Geometry.Rad(290 - Utility.Randomize(40)));
					Vector2 vsp = Geometry.ToVector(3, Rad.Random);
					var sp = hsp + vsp;
					parMove.hspeed = sp.X;
					parMove.vspeed = sp.Y - 1;
					parMove.rotateSpeed = rotSpd;
				}
			}
			self.destroy();
		}
		public override void Update(Sprite parent) {
			if (active) {
				// Flash.
				if (flashDelay > 0) {
					flashDelay--;
					
					self.TexRenderer.SetUseEffect(flashDelay > 0);
				}
				// If it doesn't come off.
				if (!cameOff) {
					// If it's coming off, start the timer and then
					// start wiggling.
					if (comingOffTimer > 0) {
						comingOffTimer--;
						if (comingOffTimer <= 0) {
							// Pops off away from the facing, at angle minus 90 degrees; PopOff
							// overrides this when the web's other anchor is known.
							PopOff(1, self.angle- Utility.ToRadians(90));
						}
						// Do an shake every 15 frames.
						if (comingOffTimer % 15 == 0) {
							level.effects.CreateHitSteamEffect(self.X, self.Y, self.angle, 5, 1, 32, self.Layer);
							level.effects.CreateHitSteamEffect(self.X, self.Y, self.angle+Utility.ToRadians(180), 5, 1, 32, self.Layer);
							flashDelay = 7;
							// Pitch rises as the timer runs down: 0 at 45, 0.33 at 30, 0.67 at 15,
							// 1 at 0.
							float pitchFactor = 1-(comingOffTimer / 45f);
							AudioManager.PlaySoundPitched("GratePickupYank", "stepMetalsurface", pitchFactor);
							AudioManager.PlaySound("GratePickupYank2", "sndHit");
							shakeMove.SetShakeAmount(0, 2, true);
							// Alternates the tilt sign each yank so the grate rocks back and
							// forth.
							if (offsetAngle > 0) {
								offsetAngle = -Utility.ToRadians(3 + Utility.Randomize(2));
							} else {
								offsetAngle = Utility.ToRadians(3 + Utility.Randomize(2));
							}
							self.angle = origAngle + offsetAngle;
							// This subtracts 90 from a radian angle, not 90 degrees as in the
							// lines above.
							Vector2 offsetVec = Geometry.ToVector(4, self.angle - 90);
							// Offset accumulates on every yank and is never reset.
							self.Offset += offsetVec;
						}
					}

					// Test collisions if it's not coming off.
					if (self.definedRectangles.Count > 1 && !cameOff && level.hero.CollidesWith(self.definedRectangles[1])) {
						// Either make it fall naturally or destroy it.
						if (Utility.IsCloseTo(self.angle, Geometry.Rad(180))) {
							// Get the hero to fall and destroy the crate.
							if (level.heroMove.gravity.collision[3]) {
								// Upside-down grate is knocked loose only when the hero stands on
								// it.
								PopOff(1, Geometry.Rad(90));
							}
						} else if (level.heroMove.attackAnimationActive) {
							// Get the hero to fly past it and destroy the crate.
							rotateSpeed = Geometry.Rad(4 + Utility.Randomize(2f));
							if (Utility.Randomize(100) < 50) {
								rotateSpeed *= -1;
							}
							float dir = Geometry.PointDirection(level.hero.Pos, self.CenterPos);
							// Attack knocks the grate straight away from the hero.
							PopOff(1, dir);
						}
					}
				} else {
					// We came off, now rotate.
					if (PlayerThrown) {
						// Spins only after a player throw, and only then does it hurt enemies it
						// touches.
						self.angle += rotateSpeed;

						FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
						foreach (Sprite cSprite in closeSprites) {
							if (cSprite.CollidesWith(self)) {
								Option<BaseEnemyMovement> bEnemy = cSprite.TryGetAnimator<BaseEnemyMovement>();
								if (bEnemy.HasValue) {
									bEnemy.Value.HurtEnemy(0, "chestPickup", this);
									Destroy();
								}
							}
						}
					}
				}
			}

			base.Update(parent);
		}

		private void PopOff(float speedFactor, float angle) {
			// Remove these areas to prevent the grate from grappling + causing lag.
			level.col.RemoveCollisionArea(self.definedRectangles[0]);

			// Make sounds.
			AudioManager.PlaySound("GratePickupPopOff", "crush");
			AudioManager.PlaySound("GratePickupPopOff2", "sndPillarBreak");
			AudioManager.PlaySound("GratePickupPopOff3", "knifeHit");

			// Adjust the angle so the twig is facing the proper direction after the pull.
			if (WebAnchor != null && WebAnchor.SisterAnchor != null) {
				angle = Geometry.PointDirection(self.Pos, WebAnchor.SisterAnchor.pos);
			}

			// While the web is still tied to a twig, the grate stays for carrying; otherwise it
			// flies off and fades away.
			if (WebAnchor == null || !WebAnchor.AttachedToTwig) {
				Launch(angle, speedFactor);
				ignoreWallCollisions = true;
				grav.IgnoreCollisions = true;
				grav.IgnorePlatforms = true;
				level.heroMove.canTeleport = true;

				self.AddAnimator(new FadeOutAndDestroy(level, self, 0.05f, 5));
				// Allow the pulled object to be unpulled.
				if (WebAnchor != null) {
					WebAnchor.DestroyWebs();
				}
			} else {
				// Zero pull HP lets the twig drag the freed grate.
				WebPullHp = 0;
			}

			// Set before the wall and enemy loops so later updates skip the attached-state logic.
			cameOff = true;
			// Get all the walls and fade them.
			if (wallList != null) {
				foreach (string wallName in wallList) {
					// Every listed name must exist in storedSprites and carry a GrateWall, or the
					// lookup throws.
					Sprite wallSprite = level.storedSprites[wallName];
					GrateWall grateWall = wallSprite.GetAnimator<GrateWall>();
					grateWall.fade = true;
				}
			}

			// Alert pirates to the sound of falling grate.
			FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
			foreach (Sprite cSprite in closeSprites) {
				float dist = Geometry.PointDistance(self.Pos, cSprite.Pos);
				// Check to see if the enemy is close enough to alert them.
				if (dist < 350 && self.Y < cSprite.Y) {
					Option<PirateMinionMovement> pirMin = cSprite.TryGetAnimator<PirateMinionMovement>();
					if (pirMin.HasValue) {
						pirMin.Value.Spot(self.Pos, this);
					}
				}
			}
		}

		/// <summary>
		/// The grapple point so the grappling hook knows where to "hook."
		/// </summary>
		public override Option<Vector2> GrapplePoint {
			get {
				// Hook point is 10 units along the grate's up direction, angle minus a quarter
				// turn.
				float angle = self.angle - Rad.PiOverTwo;
				Vector2 offset = Geometry.ToVector(10, angle);
				return self.Pos + offset;
			}
		}

		/// <summary>
		/// How do we collide with this on bullets?
		/// </summary>
		public BulletCollisionType bulletCollision { get; private set; }

		/// <summary>
		/// When hit by a bullet, shake as if to say: we're shielding the spike!
		/// </summary>
		/// <param name="bullet"></param>
		/// <param name="parent"></param>
		/// <param name="damage"></param>
		/// <param name="isProjectile"></param>
		public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
			// Bullets only shake the grate; they never break it.
			AudioManager.PlaySoundPitched("GratePickupHit", "stepMetalsurface");
			AudioManager.PlaySound("GratePickupHit2", "sndHit");
			shakeMove.SetShakeAmount(0, 2, true);
		}	

		/// <summary>
		/// When hurt like enemy, destroy this.
		/// </summary>
		/// <param name="damage"></param>
		/// <param name="action"></param>
		/// <param name="otherMovement"></param>
		/// <returns></returns>
		public new bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null) {
			// Hides the base HurtEnemy with new, so calls through a base-typed reference do not
			// reach this method.
			if (action == "twigWeb") {
				AudioManager.PlaySoundPitched("GratePickupWebbed", "stepMetalsurface");
				AudioManager.PlaySound("GratePickupWebbed2", "sndHit");
				shakeMove.SetShakeAmount(0, 2, true);
				return true;
			}else if (action == "explode") {
				// Collision area is removed here because Destroy does not remove it itself.
				level.col.RemoveCollisionArea(self.definedRectangles[0]);
				Destroy();
				return true;
			}
			return false;
		}
	}
}
