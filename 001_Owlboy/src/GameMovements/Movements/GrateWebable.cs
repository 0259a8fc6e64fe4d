using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// This controls a special pickup item that breaks when it comes off.
	/// </summary>
	public class GrateWebable : SpriteAnimator, IWebAttachable {
		/// <summary>
		/// Web tangled onto this grate; cleared when its sprite is deleted or the grate pops off.
		/// </summary>
		private TwigWebAnchor _webAnchor = null;
		/// <summary>
		/// The shake movement/
		/// </summary>
		private readonly ShakerMovement shakeMove;
		/// <summary>
		/// Flag to determine if the grate came off already.
		/// </summary>
		private bool cameOff;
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

		private int flashDelay = 0;
		private int comingOffTimer = 0;

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="level"></param>
		/// <param name="self"></param>
		/// <param name="args"></param>
		public GrateWebable(Level level, TextureSprite self, string[] args) : base(level, self) {
			// This pickup is storable.
			level.interactiveObjectList.Add(this);

			self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			self.Shader.LoadEffect();

			level.col.AddCollisionArea(self.definedRectangles[0]);

			// Get all the arguments.
			wallList = args;
			
			// Add the shaker movement.
			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
			origAngle = self.angle;
		}

		public override void Update(Sprite parent) {
			if (active) {
				// Flash.
				if (flashDelay > 0) {
					flashDelay--;
					
					self.TexRenderer.SetUseEffect(flashDelay > 0);
				}

				if (_webAnchor != null) {
					// Pulling starts once the other anchor has stopped moving, and only once,
					// while the timer is zero.
					if (comingOffTimer == 0 && _webAnchor.SisterAnchor != null && _webAnchor.SisterAnchor.speed <= 0) {
						comingOffTimer = 45;
						flashDelay = 7;

						// Play sounds.
						AudioManager.PlaySound("GrateWebableStartWebPull", "stepMetalsurface");
						AudioManager.PlaySound("GrateWebableStartWebPull2", "sndHit");
						shakeMove.SetShakeAmount(0, 3, true);

						// Adjust the angle of the grate.
						offsetAngle = Utility.ToRadians(5+Utility.Randomize(5));
						self.angle = origAngle + offsetAngle;

						// Pull the webber.
						if (_webAnchor != null && _webAnchor.webController != null) {
							_webAnchor.webController.ApplyPullForce(2.5f);
						}
					}
					// Drops the reference once the web sprite is gone; a running countdown still
					// completes.
					if (_webAnchor.self.ShouldDelete()) {
						_webAnchor = null;
					}
				}

				// If it's coming off, start the timer and then
				// start wiggling.
				if (comingOffTimer > 0 && !cameOff) {
					comingOffTimer--;
					if (comingOffTimer <= 0) {
						// Timed pull launches at 8 or more, faster than the 3 to 4 of a hero
						// knock.
						int popSpeed = 8 + Utility.Randomize(1);
						PopOff(popSpeed);
					}
					// Do an shake every 15 frames.
					if (comingOffTimer % 15 == 0) {
						level.effects.CreateHitSteamEffect(self.X, self.Y, self.angle, 5, 1, 32, self.Layer);
						level.effects.CreateHitSteamEffect(self.X, self.Y, self.angle+Utility.ToRadians(180), 5, 1, 32, self.Layer);
						flashDelay = 7;
						float pitchFactor = 1-(comingOffTimer / 45f);
						AudioManager.PlaySoundPitched("GrateWebableYank", "stepMetalsurface", pitchFactor);
						AudioManager.PlaySound("GrateWebableYank2", "sndHit");
						shakeMove.SetShakeAmount(0, 2, true);
						if (offsetAngle > 0) {
							offsetAngle = -Utility.ToRadians(3 + Utility.Randomize(2));
						} else {
							offsetAngle = Utility.ToRadians(3 + Utility.Randomize(2));
						}
						self.angle = origAngle + offsetAngle;
						// As in the pickup, 90 is subtracted from a radian angle here.
						Vector2 offsetVec = Geometry.ToVector(4, (float)(self.angle - 90));
						self.Offset += offsetVec;
					}
				}

				// Test collisions if it's not coming off.
				if (self.definedRectangles.Count > 1 && !cameOff && level.hero.CollidesWith(self.definedRectangles[1])) {
					// Either make it fall naturally or destroy it.
					if (Utility.IsCloseTo(self.angle, Geometry.Rad(180))) {
						// Get the hero to fall and destroy the crate.
						if (level.heroMove.gravity.collision[3]) {
							float speed = 3 + Utility.Randomize(1f);
							PopOff(speed);
						}
					} else if (level.heroMove.attackAnimationActive) {
						// Get the hero to fly past it and destroy the crate.
						float speed = 3 + Utility.Randomize(1f);
						PopOff(speed);
					}
				}
			}
			base.Update(parent);
		}

		private void PopOff(float speed) {
			// Remove these areas to prevent the grate from grappling + causing lag.
			self.ObstacleEnabled = false;
			level.col.RemoveCollisionArea(self.definedRectangles[0]);

			// Make sounds.
			AudioManager.PlaySound("GrateWebablePopOff", "crush");
			AudioManager.PlaySound("GrateWebablePopOff2", "sndPillarBreak");
			AudioManager.PlaySound("GrateWebablePopOff3", "knifeHit");

			// Adjust the angle so the twig is facing the proper direction after the pull.
			float angle = self.angle - Utility.ToRadians(90);
			if (_webAnchor != null && _webAnchor.SisterAnchor != null) {
				angle = Geometry.PointDirection(self.Pos, _webAnchor.SisterAnchor.pos);
				// Webs are cut and the reference dropped so the loose grate can no longer be
				// pulled.
				_webAnchor.DestroyWebs();
				// Allow the pulled object to be unpulled.
				_webAnchor = null;
			}

			// Move at a fixed speed.
			Vector2 hs = Geometry.ToVector(speed, angle);
			// The grate itself becomes a particle that flies, falls and spins before fading out.
			ParticleMovement debrisMove = new ParticleMovement(level, self, false, hs.X, hs.Y, 3, 0.12f);
			// Spin a bit.
			if (Utility.Randomize(2) == 0) {
				debrisMove.rotateSpeed = 10 + Utility.Randomize(5);
			} else {
				debrisMove.rotateSpeed = -(10 + Utility.Randomize(5));
			}
			debrisMove.frictionX = 0.02f;
			self.AddAnimator(debrisMove);

			self.AddAnimator(new FadeOutAndDestroy(level, self, 0.05f, 5));
			cameOff = true;
			// Get all the walls and fade them.
			foreach (string wallName in wallList) {
				Sprite wallSprite = level.storedSprites[wallName];
				GrateWall grateWall = wallSprite.GetAnimator<GrateWall>();
				grateWall.fade = true;
			}

			// Alert pirates to the sound of falling grate.
			FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
			foreach (Sprite cSprite in closeSprites) {
				float dist = Geometry.PointDistance(self.Pos, cSprite.Pos);
				// Check to see if the enemy is close enough to alert them.
				if (dist < 350) {
					Option<PirateMinionMovement> pirMin = cSprite.TryGetAnimator<PirateMinionMovement>();
					if (pirMin.HasValue) {
						pirMin.Value.Spot(self.Pos, this);
					}
				}
			}
		}

		/// <summary>
		/// Ignored once off, matching Tangleable; the anchor is snapped to the grate's position.
		/// </summary>
		public void TangleInWeb(TwigWebAnchor _webAnchor) {
			if (!cameOff) {
				this._webAnchor = _webAnchor;
				_webAnchor.attachedObject = this;
				_webAnchor.pos.X = self.X;
				_webAnchor.pos.Y = self.Y;
				flashDelay = 7;
				AudioManager.PlaySound("GrateWebableTangle", "stepMetalsurface");
				AudioManager.PlaySound("GrateWebableTangle2", "sndHit");
				shakeMove.SetShakeAmount(0, 3, true);
			}
		}

		public bool Tangleable => !cameOff;
	}
}
