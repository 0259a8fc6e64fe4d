/*
 * Bursts grey cannon-smoke particles out of the sprite's first rectangle when the hero dives into
 * it, then waits 30 ticks before checking again. The arguments give the launch angle in degrees
 * and the minimum and maximum particle speed.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;

namespace Owlboy.GameMovements.Movements
{
	public class LaunchPoofChecker : SpriteAnimator
	{
		private float angle;
		private float minSpeed;
		private float maxSpeed;
		private bool spawned;
		private int checkDelay;
		private Pool<ReuseSprite> poofParticles;

		public LaunchPoofChecker(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			// Converted once with Geometry.Rad, and every particle in a burst shares this
			// direction.
			angle = Geometry.Rad(Parse.AsFloat(args[0]));
			minSpeed = Parse.AsFloat(args[1]);
			maxSpeed = Parse.AsFloat(args[2]);
			poofParticles = Pool.SharedSprites<CannonSmokeParticle>("cannonSmoke", level, 30, "Effects\\Explosions\\smallGreen_61x54_strip18", 61, 54);
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (checkDelay > 0) {
				checkDelay--;
				return;
			}
			if (level.hero.CollidesWith(self.definedRectangles[0]) && level.heroMove.DiveMove.active)
			{
				AudioManager.PlaySound("CloudBurst", "impact");
				level.cam.SetWildShake(16, 0.5f, 3);
				checkDelay = 30;
				// Fifteen particles are requested from a shared pool of 30, and any it cannot
				// supply are skipped.
				for (int i = 0; i < 15; i++)
				{
					Microsoft.Xna.Framework.Vector2 dest = Utility.RandomPos(self.definedRectangles[0]);
					Option<ReuseSprite> cannonSmoke = poofParticles.PlaceParticle(dest, self.Layer);
					if (cannonSmoke.HasValue)
					{
						CannonSmokeParticle anims = cannonSmoke.Value.MustGetAnimator<CannonSmokeParticle>();
						// Speed is minSpeed plus a random part of the gap between maxSpeed and
						// minSpeed.
						float speed = minSpeed + Utility.Randomize(maxSpeed - minSpeed);
						anims.SetVelocity(angle, speed);
						anims.self.Tint = Microsoft.Xna.Framework.Color.Gray;
					}
				}
			}
		}
	}
}
