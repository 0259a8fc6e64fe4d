/*
 * Runs one proximity bomb taken from a sprite pool. ThrowTowardsTarget or ShootTowardsTarget gives
 * it a velocity and a 45-tick flight, after which it stops, opens and arms a fuse of blowDelayMax
 * ticks. The fuse shortens when the hero comes near or touches the bomb, and it ticks audibly in
 * its last 30 ticks. Explode then damages the hero and nearby shootables and destroys the sprite.
 * Some hero shots knock the bomb away on a 30-tick fuse, and anneWhack sends it flying as a
 * projectile. Reset restores these fields so the pool can reuse the sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ProxBomb : SpriteAnimator, IShootable, IResettable
	{
		public bool IgnoreAim
		{
			get
			{
				return false;
			}
		}

		public ProxBomb(Level level, TextureSprite self) : base(level, self)
		{
			this.self.setOriginMiddle();
			this.self.CreateAnimations(level, 4, true, null);
			this.self.DefineAnimation(2, "idle", -1, 0, 0.12f, -1, null);
			this.self.DefineAnimation(4, 0, 0, 0.06f, 2, "open", null);
			this.self.DefineAnimation(8, "fall", -1, 0, 0.12f, -1, null);
			// The 32 by 32 collision box starts at -16,-16, so it is centred on the origin that
			// setOriginMiddle puts in the middle.
			this.self.SetCollisionDefinition(-16, -16, 32, 32);
			this.self.spriteID = "ProxBomb" + GameInfo.UniqueSpriteId;
			level.AddToEnemyList(this.self);
			this.shakeMove = new ShakerMovement(level, this.self);
			this.shakeMove.AddTo(this.self);
			this.self.Shader = new FullColorShader(this._spriteHandler, Color.White);
			this.self.Shader.LoadEffect();
			this.self.zOrder = int.MaxValue;
			this.hitGrav = 0.5f;
		}

		public override void Update(Sprite parent)
		{
			if (!this.level.CheckEnemyEnabled(this.self))
			{
				return;
			}
			// Position is kept in a float vector, integrated from velocity each tick, and then
			// copied to the sprite.
			this.pos += this.velocity;
			this.self.SetPosition(this.pos);
			if (this.flashDelay > 0)
			{
				this.flashDelay--;
				this.self.UseEffect = (this.flashDelay > 0);
			}
			if (this.openDelay > 0)
			{
				this.openDelay--;
				// Opening stops all motion and starts the fuse. With the default of 240, the bomb
				// blows 240 ticks after opening unless the hero shortens the fuse.
				if (this.openDelay <= 0)
				{
					this.velocity = Vector2.Zero;
					this.self.Animator.setAnimation("open", false, 0);
					this.blowDelay = this.blowDelayMax;
					this.shakeMove.SetShake(3f, 3f);
					this.flashDelay = 7;
				}
			}
			// While animation 2 plays, the bomb drifts down, gaining 0.01 per tick up to 1.5. A
			// hit bomb uses hitGrav instead, and animation 0 without a hit uses 0.3.
			if (this.self.Animator.CurrentAnimation == 2)
			{
				this.velocity.Y = this.velocity.Y + 0.01f;
				if (this.velocity.Y > 1.5f)
				{
					this.velocity.Y = 1.5f;
				}
			}
			else if (this.hit)
			{
				this.velocity.Y = this.velocity.Y + this.hitGrav;
			}
			else if (this.self.Animator.CurrentAnimation == 0)
			{
				this.velocity.Y = this.velocity.Y + 0.3f;
			}
			// Only a hit bomb moving faster than 10 horizontally hurts what it touches. anneWhack
			// gives it 16, but a bullet launch only gives 2. A target whose HurtEnemy accepts
			// ProxyBombHit makes the bomb explode.
			if (this.hit && Utility.Abs(this.velocity.X) > 10f)
			{
				FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(this.self.collisionRect);
				foreach (Sprite sprite in closeSprites)
				{
					if (sprite != this.self && this.self.CollidesWith(sprite))
					{
						Option<IShootable> option = sprite.TryGetAnimator<IShootable>();
						if (option.HasValue && option.Value.HurtEnemy(50, "ProxyBombHit", this))
						{
							this.Explode();
						}
					}
				}
			}
			// During the last 30 fuse ticks, every 5th tick flashes the bomb for 3 ticks and, when
			// it is in view, plays the tick sound. Hit bombs stay silent.
			if (this.blowDelay > 0 && this.blowDelay <= 30 && !this.hit && this.blowDelay % 5 == 0)
			{
				this.flashDelay = 3;
				if (this.self.IsInsideView(this.level))
				{
					AudioManager.PlaySoundPitched("ProxBombTick", "torqueThrow1", 0.5f, 0f, true);
				}
			}
			if (this.blowDelay > 0)
			{
				this.blowDelay--;
				if (this.blowDelay <= 0)
				{
					this.Explode();
				}
				// While heroMove.hurtDelay is 0 or less, a hero within 96 units cuts a longer fuse
				// to 45 ticks, and touching the bomb cuts it to 15. For example, with 200 ticks
				// left, stepping within 96 leaves 45.
				if (this.level.heroMove.hurtDelay <= 0)
				{
					if (this.blowDelay > 45)
					{
						float heroDistance = Geometry.PointDistance(this.self.Pos, this.level.hero.Pos);
						if (heroDistance < 96f)
						{
							this.blowDelay = 45;
						}
					}
					if (this.self.CollidesWith(this.level.hero) && this.blowDelay > 15)
					{
						this.blowDelay = 15;
					}
				}
			}
			base.Update(parent);
		}

		public void Explode()
		{
			// Sound and visual effects play only when the bomb is in view and on a layer; the
			// damage below applies either way.
			if (this.self.IsInsideView(this.level) && this.self.Layer != null)
			{
				AudioManager.PlaySound("ProxBombExplode", "sndExplosionSmall");
				this.level.effects.CreateExplosionCloud(this.self.Pos, this.self.Layer);
				this.level.effects.CreateHitLines(this.self.X, this.self.Y, 4);
				this.level.cam.SetWildShake(12, 0.5f, 3, null);
				for (int i = 0; i < 10; i++)
				{
					// Ten small blasts ring the bomb at random angles, each at radius 32 plus a
					// random part.
					Vector2 explosionPos = this.self.Pos + Geometry.ToVector(32f + Utility.Randomize(16f), Geometry.Rad(Utility.Randomize(360f)));
					this.level.effects.CreateSmallExplosion(explosionPos, this.self.Layer, 0f, -1f);
				}
			}
			float heroDistance = Geometry.PointDistance(this.self.CenterPos, this.level.hero.CenterPos);
			// The hero takes 35 damage within 80 units of the bomb's centre. Shootables found near
			// the collision rectangle get 25 with action explode when their centre is within 128
			// units.
			if (heroDistance < 80f)
			{
				this.level.heroMove.HurtPlayer(35, true, false, true, 30, this.self, 30, 0, 0, 0, false, "sndHit", false);
				this.level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.1f);
			}
			FastClearList<Sprite> closeSprites = this.level.enemySearcher.GetCloseSprites(this.self.collisionRect);
			foreach (Sprite sprite in closeSprites)
			{
				float spriteDistance = Geometry.PointDistance(this.self.Pos, sprite.CenterPos);
				if (spriteDistance < 128f)
				{
					Option<IShootable> option = sprite.TryGetAnimator<IShootable>();
					if (option.HasValue)
					{
						IShootable shootable = option.Value;
						shootable.HurtEnemy(25, "explode", this);
					}
				}
			}
			this.self.UpdateOffscreen = false;
			this.self.destroy();
		}

		public BulletCollisionType bulletCollision { get; private set; }

		public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (bullet == null)
			{
				return;
			}
			bool launched = false;
			float pushSpeed = 2f;
			float gravAmount = -6f;
			BulletType bulletType = bullet.GetBulletType;
			// Geddy bullets, the hero spin attack and shotgun blasts launch the bomb; other bullet
			// types do nothing.
			if (bulletType != BulletType.GeddyBullet)
			{
				if (bulletType != BulletType.HeroSpinAttack)
				{
					if (bulletType == BulletType.AlphonseShotgunBlast)
					{
						launched = true;
					}
				}
				else
				{
					launched = true;
				}
			}
			else
			{
				launched = true;
			}
			if (launched)
			{
				// The first launch switches to the hit state with a 30-tick fuse, and later
				// launches keep the running fuse. The push is 2 away from the hero's side plus 6
				// upward, and any pending opening is cancelled.
				if (!this.hit)
				{
					this.hit = true;
					this.blowDelay = 30;
				}
				if (this.level.hero.X < this.self.X)
				{
					this.velocity.X = pushSpeed;
				}
				else
				{
					this.velocity.X = -pushSpeed;
				}
				this.velocity.Y = gravAmount;
				this.openDelay = 0;
				this.level.effects.CreateHitSteamEffect(this.self.X, this.self.Y, 0f, 180f, 3, 8, this.self.Layer, 99999, -1f);
				this.self.Animator.setAnimation(0);
				AudioManager.PlaySound("ProxBombLaunch", "sndReflect01");
				this.shakeMove.SetShake(3f, 3f);
				this.flashDelay = 7;
			}
		}

		public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
		{
			// Only the first anneWhack on a bomb that has not been hit acts. It sets a 20-tick
			// fuse and a flat flight of 16 per tick in the whacker's facing direction, with
			// hitGrav 0 so the bomb does not drop. The method always returns false.
			if (action == "anneWhack" && !this.hit)
			{
				this.hit = true;
				this.blowDelay = 20;
				this.level.cam.SetWildShake(3, 0.5f, 3, null);
				GameInfo.ScreenManager.AddScreen(new StopTimeScreen(this.level, 5), -1);
				this.level.effects.CreateHitLines(this.self.X, this.self.Y, 4);
				if (!otherMovement.self.IsFlipped)
				{
					this.velocity.X = 16f;
				}
				else
				{
					this.velocity.X = -16f;
				}
				this.velocity.Y = 0f;
				this.hitGrav = 0f;
				this.openDelay = 0;
				this.level.effects.CreateHitSteamEffect(this.self.X, this.self.Y, 0f, 180f, 3, 8, this.self.Layer, 99999, -1f);
				this.self.Animator.setAnimation(0);
				AudioManager.PlaySound("ProxBombLaunch", "sndReflect05");
				this.shakeMove.SetShake(3f, 3f);
				this.flashDelay = 7;
			}
			return false;
		}

		/// <summary>
		/// Restores flight and fuse state for reuse from the pool, including blowDelayMax back to
		/// 240. The sprite is re-registered under its spriteID when the level's enemy list no
		/// longer holds it.
		/// </summary>
		public void Reset()
		{
			this.pos = this.self.Pos;
			this.velocity = Vector2.Zero;
			this.self.Animator.setAnimation(0);
			this.blowDelay = 0;
			this.blowDelayMax = 240;
			this.hit = false;
			this.hitGrav = 0.5f;
			this.self.UpdateOffscreen = true;
			if (!this.level.enemyList.ContainsKey(this.self.spriteID))
			{
				this.self.AddToEnemyList(this.level);
			}
		}

		public void ThrowTowardsTarget(int targetX, float velocityY = -9f)
		{
			// Dividing the horizontal distance by 45 reaches targetX in 45 ticks, the same as
			// openDelay, so the bomb opens over its target; 180 units away gives 4 per tick. The
			// cap of 6 plus a random part means a target 360 away, which would need 8 per tick, is
			// undershot.
			this.velocity.X = (targetX - this.self.X) / 45f;
			float maxSpeed = 6f + Utility.Randomize(1f);
			this.velocity.X = Utility.Clamp(this.velocity.X, -maxSpeed, maxSpeed);
			this.velocity.Y = velocityY;
			this.openDelay = 45;
		}

		public void ShootTowardsTarget(int targetX, float velocityY)
		{
			// Same aim as ThrowTowardsTarget but without the speed cap, so distant targets are
			// still reached in 45 ticks.
			this.velocity.X = (targetX - this.self.X) / 45f;
			this.velocity.Y = velocityY;
			this.openDelay = 45;
		}

		public Vector2 GetVelocity()
		{
			return this.velocity;
		}

		/// <summary>
		/// Sets the fuse length used the next time the bomb opens; Reset puts it back to 240.
		/// </summary>
		public void SetBlowDelayMax(int bDelay)
		{
			this.blowDelayMax = bDelay;
		}

		private Vector2 pos;

		private Vector2 velocity;

		private ShakerMovement shakeMove;

		private float hitGrav;

		private int openDelay;

		private int blowDelay;

		private int blowDelayMax = 240;

		private int flashDelay;

		private bool hit;
	}
}
