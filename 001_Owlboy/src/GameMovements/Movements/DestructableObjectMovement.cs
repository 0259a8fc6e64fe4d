/*
 * Breakable prop that falls and spins under its own logic, takes bullet hits, and shatters into
 * bouncing debris. Its Gravity animator stays inactive and is used only for ground checks,
 * collision detectors and crushing. Update moves the sprite by accumulating fractional speeds.
 * Lethal bullets, the "spectreRoll" action and crushing all end in DestroyEffect, which sizes the
 * debris burst by sprite area.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements;
using Owlboy.GameMovements.NPCMovements;

namespace Owlboy.GameMovements.Movements
{
	public class DestructableObjectMovement : ShootableObject, IGravityCrusher
	{
		public Gravity grav;
		TextureSpriteAnimator anims;
		public float gravForce;
		public float hspeed;
		/// <summary>
		/// These hold the fractional leftovers of hspeed and gravForce between updates, so slow
		/// speeds still move the sprite by whole pixels.
		/// </summary>
		float cumulativeX, cumulativeY;
		float rotateSpeed;
		protected bool CanBeDestroyedByThrowables;
		/// <summary>
		/// Direction the debris flies. It is set only from the killing bullet, so it stays 0 for
		/// any other kind of destruction.
		/// </summary>
		float bulletAngle;
		protected float GravityPull = 0.16f;
		string eventOnDestroy;

		// Thrown related
		public bool Thrown { get; set; }
		public bool PushesAway { get; private set; }

		public DestructableObjectMovement(Level level, TextureSprite self)
		   : base(level, self)
		{
			self.SpriteRenderer.loadTexture();
			health = 2;

			dropChance = 0;
			grav = MovementCreator.CreateGravityMovement(level, self, 0);
			// The gravity animator is attached but left inactive; Update does the falling itself
			// and uses grav for CheckBottom and CheckCrushing.
			grav.active = false;
			grav.ShadowRender = null;
			self.AddAnimator(grav);
			reflectShader = new ReflectShader(_spriteHandler, self, 0.1f, 0.1f);
			sndReflect = "jumpHard";
			knockBackAmount = 0;
		}

		public string EventOnDestroy
		{
			get { return eventOnDestroy; }
			set
			{
				eventOnDestroy = value;
				if (!level.availableEvents.ContainsKey(eventOnDestroy))
				{
					LevelCreator.AddEvent(level, value);
				}
			}
		}
		public float RotateSpeed
		{
			get { return rotateSpeed; }
			set
			{
				// Setting the same value returns early, so setting 0 on every grounded update runs
				// the landing branch only once.
				if (value == rotateSpeed)
					return;

				if (value != 0)
				{
					// Horizontal rotational speed
					rotateSpeed = value;

					// Shift sprite to center to fit gravity axis
					self.SetOriginY(self.Height / 2);
					self.Y -= self.origin.Y.Floor();

					//Reaccqire the collission size
					Rectangle collRect = self.collisionDefinition;
					// The collision box grows 16 up and 8 taller, so (0, -32, 32, 32) becomes (0,
					// -48, 32, 40). The gravity detectors and obstacle collision then use the new
					// box.
					self.SetCollisionDefinition(collRect.X, collRect.Y - 16, collRect.Width, collRect.Height + 8);

					// Apply collision definition to gravity
					grav.SetDetectors(self.collisionDefinition);

					// Apply collision defintion to obstacles
					self.ObstacleCollisionList = new Rectangle[1];
					self.ObstacleCollisionList[0] = self.collisionDefinition;
				}
				else
				{
					// Vertical rotational speed
					rotateSpeed = value;

					// Move sprite back down, view will shake as the sprite lands back in place
					self.Y += self.origin.Y.Floor();
					self.setOriginBottom();

					// Reset damage timer from hoverboard
					flashDelay = 7;

					// Play sound
					AudioManager.PlaySound("DestructableObjectLand", "sndHit");

					SetShakeAmount(0, 3, true);
				}
			}
		}
		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			// This action breaks the object at any health, using the same steps as a lethal
			// bullet.
			if (action == "spectreRoll")
			{
				health = 0;
				self.destroy();

				bulletCollision = BulletCollisionType.Nothing;
				if (eventOnDestroy != null && !level.Flags.ContainsKey(eventOnDestroy))
					StartEvent(eventOnDestroy);

				self.ObstacleEnabled = false;
				level.RemoveFromObstacleList(self);

				DestroyEffect();

				return true;
			}

			return base.HurtEnemy(damage, action, otherMovement);
		}
		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			bool bullet_is_not_a_shotgun_blast = !(bullet.bulletType == BulletType.AlphonseShotgunBlast);
			// Thrown projectiles do nothing unless CanBeDestroyedByThrowables is set, except
			// AlphonseShotgunBlast, which always counts.
			if (isProjectile && bullet_is_not_a_shotgun_blast)
			{
				if (!CanBeDestroyedByThrowables)
					return;
			}


			if (health > 0)
			{
				// A spin attack is reflected with a shake and deals no damage; the AlphonseLighter
				// type neither damages nor reflects here.
				if (bullet.bulletType == BulletType.HeroSpinAttack)
				{
					// Sword spin reflect
					bulletCollision = BulletCollisionType.Reflect;
					SetShakeAmount(0, 2, true);
					reflectDelay = reflectShader.Ticks.Value;
				}
				else if (bullet.GetBulletType != BulletType.AlphonseLighter)
				{
					bulletCollision = BulletCollisionType.Destroy;
					health -= damage;
					flashDelay = 7;

					CreatePixelParticle(self.CenterX, self.CenterY, bullet.Angle + Utility.ToRadians(180), 35f, 8, 8, bullet.pixelColorList);

					// Destroy
					if (health <= 0)
					{
						if (newBullet != null)
							bulletAngle = newBullet.self.angle;

						self.destroy();

						bulletCollision = BulletCollisionType.Nothing;
						// The destroy event starts only while its flag is not yet set in
						// level.Flags.
						if (eventOnDestroy != null && !level.Flags.ContainsKey(eventOnDestroy))
							StartEvent(eventOnDestroy);

						self.ObstacleEnabled = false;
						level.RemoveFromObstacleList(self);

						DestroyEffect();
					}
					else
					{
						SetShakeAmount(3, 0, true);
						CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8);
						AudioManager.PlaySound("DestructableObjectHit", "sndHit");
						HitEffect(bullet.self);
					}
				}
				// The base class handles the hit for every bullet that arrives while health is
				// above 0, including the lethal one.
				base.bulletDamage(bullet, parent, damage, isProjectile);
			}
			else
				bulletCollision = BulletCollisionType.Nothing;
		}
		protected override void DestroyEffect()
		{
			AudioManager.PlaySound("DestructableObjectDestroy", "sndCrack");
			AudioManager.PlaySound("DestructableObjectDestroy", "sndExplosionSmall2");
			CreateHitSteamEffect(self.CenterX, self.CenterY, bulletAngle, 180, 5, self.Width - 10);

			CreateWhiteCircleEffect(self.CenterX, self.CenterY, scale: 1f);

			// The two drum textures get green debris, and every other texture gets wood.
			var texture = self.TexRenderer.textureName[0].ToLowerInvariant();
			bool greenTexture =
				texture == @"destructables\spr_drum1_36x36" || texture == @"destructables\spr_drum3_26x21";

			var textures =
				greenTexture ?
					new[] {
                                Tex("green_13x10", 13, 10),
                                Tex("green_20x13", 20, 13),
					}
					:
					new[] {
                                Tex("wood_11x14", 11, 14),
                                Tex("wood_19x22", 19, 22),
					};

			var position = self.Center.AsVector2();
			int area = self.Width * self.Height;
			// One piece is made per 100 square pixels, rounded down: a 36×36 drum gives 1296 / 100
			// = 12 pieces, and sprites under 100 pixels of area give none.
			for (int i = area / 100; i-- > 0;)
			{
				// Each piece flies at bulletAngle shifted by a random amount over an 80° range. It
				// starts from a point Width / 2 − 5 from the centre, at a random angle.
				float angle = bulletAngle - Geometry.Rad(40) + Utility.Randomize(Geometry.Rad(80));
				var offset = Geometry.ToVector(self.Width / 2 - 5, Utility.Randomize(Geometry.Rad(360)));
				var spawnAt = (position + offset).AsPoint();

				int t = Utility.Randomize(textures.Length);
				string texName = textures[t].Item1;
				int w = textures[t].Item2, h = textures[t].Item3;

				TextureSprite debris = TextureSprite.CreateSprite(
					level, texName, w, h, spawnAt.X, spawnAt.Y,
					self.Layer, /*collidable*/true);
				debris.SetCollisionDefinition(-3, -3, 6, 6);
				debris.zOrder = int.MaxValue;

				var velocity = Geometry.ToVector(1f + Utility.Randomize(3f), angle);
				ParticleMovement particle =
					new ParticleMovement(level, debris, true, velocity.X, velocity.Y, Utility.Randomize(0.5f));

				particle.bounceFromGround = true;
				particle.grav.active = true;
				particle.grav.ObstacleList = null;
				particle.grav.PullDelay
					= particle.grav.MaxPull
					= 0.16f;
				// The particle's initial vertical speed becomes the gravity force, so the launch
				// carries into the fall.
				particle.grav.force = particle.vspeed;
				particle.grav.FloatingPointPrecision = true;
				particle.grav.Bounce = true;
				particle.grav.RecalculateDetectors(debris, 0);
				particle.grav.ShadowRender = null;
				particle.PlaySound = false;

				particle.rotateSpeed = -10 + Utility.Randomize(20f);
				particle.frictionX = 0.01f;

				debris.AddAnimator(particle);
				debris.AddAnimator(new FadeOutAndDestroy(level, debris, alphaPerStep: 0.02f, delaySteps: 60));
			}
		}

		static Tuple<string, int, int> Tex(string tex, int width, int height)
		{
			return new Tuple<string, int, int>("destructables\\debris\\" + tex, width, height);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			UpdateFlashEffect();
			if (active && parent.Visible)
			{
				self.ObstacleEnabled = true;
				bool inGround = level.col.CheckBottom(self, grav);

				if (!inGround)
				{
					// Fall speed grows by GravityPull on each airborne update, up to 7.
					gravForce += GravityPull;
					gravForce = Math.Min(gravForce, 7);
				}
				else
				{
					// A thrown object that lands loses its GravityPull, so later airborne updates
					// add no fall speed.
					if (Thrown)
						GravityPull = 0;
					gravForce = 0;
					hspeed = 0;
					RotateSpeed = 0;
					self.angle = 0;
				}

				self.angle += rotateSpeed;

				// Cumulative Horizontal
				cumulativeX += hspeed;
				// Only the whole part moves the sprite: hspeed 0.4 gives moves of 0, 0 and 1 pixel
				// over three updates, leaving 0.2. The cast truncates toward zero, so negative
				// speeds behave the same way.
				self.X += (int)cumulativeX;
				cumulativeX -= (int)cumulativeX;

				// Cumulative Vertical
				cumulativeY += gravForce;
				self.Y += (int)cumulativeY;
				cumulativeY -= (int)cumulativeY;

				grav.CheckCrushing(self, gravForce);
			}
			else
			{
				self.ObstacleEnabled = false;
			}
		}

		/// <summary>
		/// Being asked for crush damage breaks and removes this object, and it reports 20.
		/// </summary>
		public int GetCrushDamage(SpriteAnimator sa)
		{
			DestroyEffect();
			self.destroy();
			return 20;
		}
	}
}
