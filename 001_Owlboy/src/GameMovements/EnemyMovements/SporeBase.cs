/*
 * A spore enemy that starts with a randomly rolled drift velocity and a life countdown, and that a
 * bullet launches away instead of damaging. Launch sets isPunched, which stops the countdown in
 * Update, and Update pushes the spore into its end animation when the countdown runs out. Reset
 * puts the spore back into its starting state and registers it with the enemy list again, so one
 * sprite can be reused. PlaySoundPop is shared with subclasses and only plays a sound when the
 * spore is on camera.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SporeBase : BaseEnemyMovement, IResettable
	{
		protected bool isPunched;

		protected float speed;

		protected float angle;

		protected int lifeTimer;

		protected Vector2 velocity;

		protected Vector2 pos;

		protected Vector2 targetPos;

		public SporeBase(Level level, TextureSprite self) : base(level, self)
		{
			self.Animator = AnimationCreator.CreateSporeAnims(_spriteHandler, self);
			self.setOriginMiddle();
			self.SetCollisionDefinition(-8, -12, 16, 16);
			self.spriteID = "Spore" + GameInfo.UniqueSpriteId;
			flashEffect = new FullColorShader(_spriteHandler, Color.White);
			pos = self.Pos;
			// Speed is 1 plus a random amount, in a random direction given in degrees and
			// converted to radians.
			velocity = Geometry.ToVector(1f + Utility.Randomize(0.5f), Geometry.Rad(Utility.Randomize(360f)));
			health = 1;
			enemyDamage = 0;
			// The countdown is 6 plus a random amount, times 60 ticks; Reset rolls it again with
			// the same formula.
			lifeTimer = (6 + Utility.Randomize(2)) * 60;
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// Nothing is the default, so a spore that already has zero health lets bullets pass
			// through it.
			bulletCollision = BulletCollisionType.Nothing;
			if (bullet != null && health > 0)
			{
				bulletCollision = BulletCollisionType.Destroy;
				health = 0;
				// The launch direction is the bullet's angle turned by 45 degrees minus a random
				// amount.
				float angle = bullet.Angle + Geometry.Rad(45 - Utility.Randomize(90));
				float spd = 5f + Utility.Randomize(1f);
				Launch(angle, spd);
			}
		}

		public override void Update(Sprite parent)
		{
			if (!isPunched)
			{
				// The countdown only runs while the spore has not been launched. Once it reaches
				// zero, health is set to 0 and animation 1 is set again on every later tick.
				lifeTimer--;
				if (lifeTimer <= 0)
				{
					health = 0;
					self.Animator.setAnimation(1, false, 0);
					self.Animator.active = true;
				}
			}
			base.Update(parent);
		}

		protected void Launch(float ang, float spd)
		{
			isPunched = true;
			// SetVelocity has to run first so that the one-step move on the next line uses the new
			// launch velocity.
			SetVelocity(ang, spd);
			pos += velocity;
			SetShakeAmount(0f, 6f, true);
			flashDelay = 12;
			self.Animator.active = false;
			AudioManager.PlaySound("SporeBaseLaunch", "sndHit");
		}

		public void SetVelocity(float ang, float spd)
		{
			angle = ang;
			speed = spd;
			velocity = Geometry.ToVector(spd, ang);
		}

		protected void PlaySoundPop()
		{
			if (!level.cam.IsInCurrentView(self.X, self.Y))
			{
				return;
			}
			// NextDouble is in [0, 1), so multiplying by 3 and truncating gives 0, 1 or 2.
			switch ((int)(GameInfo.random.NextDouble() * 3.0))
			{
			case 0:
				AudioManager.PlaySound("SporeBasePlaySoundPop", "sndPop01");
				break;
			case 1:
				AudioManager.PlaySound("SporeBasePlaySoundPop", "sndPop02");
				break;
			case 2:
				AudioManager.PlaySound("SporeBasePlaySoundPop", "sndPop03");
				break;
			}
		}

		/// <summary>
		/// Virtual so that subclasses can reset their own state as well; it ends by adding the
		/// sprite back to the level's enemy list.
		/// </summary>
		public virtual void Reset()
		{
			self.UpdateOffscreen = true;
			pos = self.Pos;
			health = 1;
			enemyDamage = 0;
			isPunched = false;
			self.Alpha = 1f;
			// The idle animation restarts at a random frame, so spores that are reset together do
			// not animate in step.
			self.Animator.setAnimation(0, true, Utility.Randomize(8));
			self.Animator.active = true;
			lifeTimer = (6 + Utility.Randomize(2)) * 60;
			level.AddToEnemyList(self);
		}
	}
}
