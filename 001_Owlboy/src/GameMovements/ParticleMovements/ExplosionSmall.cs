/*
 * Plays a small explosion animation on the sprite. When the animation finishes, it places one dust
 * cloud from a pool at the same spot and destroys the sprite. A hue above -1 makes the cloud use
 * its effect; otherwise the effect is off and the cloud is tinted light gray. UpdateOffscreen is
 * switched on by Reset and off just before destruction.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class ExplosionSmall : SpriteAnimator, IResettable
	{
		public float hue;
		public Rad dustAngle;
		private Pool<ReuseSprite> dust;

		public ExplosionSmall(Level level, TextureSprite self, Rad dustAngle, float hue = -1)
			: base(level, self)
		{
			self.CreateAnimations(level, 2, true, null);
			self.DefineAnimation(2, 0, 0, 0.07f, -1, "", null);
			self.setOriginMiddle();
			self.angle = Utility.ToRadians(Utility.Randomize(360));
			this.hue = hue;
			this.dustAngle = dustAngle;
			// The pool is created with size 1 and CreateDust as the factory that builds each
			// cloud.
			this.dust = new Pool<ReuseSprite>(1, CreateDust);
		}

		public void Reset()
		{
			self.Animator.PlayAnimation(0);
			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent)
		{
			if (self.Animator.AnimationFinished)
			{
				var particle = dust.PlaceParticle(self.X, self.Y, self.Layer);
				// PlaceParticle may return no value, and then the sprite is destroyed without a
				// cloud.
				if (particle.HasValue)
				{
					var part = particle.Value;
					if (this.hue > -1)
					{
						part.UseEffect = true;
					}
					else
					{
						part.UseEffect = false;
						part.Tint = Color.LightGray;
					}
					
				}
				self.UpdateOffscreen = false;
				self.destroy();
			}
			base.Update(parent);
		}

		private ReuseSprite CreateDust(Pool<ReuseSprite> pool)
		{
			// Each pooled cloud is a reusable sprite driven by SmallExplosionCloud.
			var retVal = new ReuseSprite(level, pool, @"Effects\Explosions\smallGreen_61x54_strip18", 61, 54);
			retVal.AddAnimator(new SmallExplosionCloud(level, retVal));
			return retVal;
		}
	}
}
