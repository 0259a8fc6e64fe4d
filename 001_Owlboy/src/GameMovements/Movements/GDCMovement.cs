/*
 * A breakable enemy object with six health. The constructor adds a break texture, sets a 128 by 64
 * collision box offset by -64,-32, defines two one-frame animations, prepares a white full-color
 * shader for hit flashes and registers the sprite as an enemy. Every bullet hit removes exactly
 * one health, whatever its damage, and flashes, shakes, plays a hit sound and throws rubble. At 3
 * health it switches to animation 1 and adds a screen flash and a camera shake. At 0 it bursts
 * into 30 long-lived rubble pieces, flashes the screen white, shakes the camera and destroys
 * itself. Update advances the flash countdown.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
public class GDCMovement : BaseEnemyMovement
{
	public GDCMovement(Level level, TextureSprite self) : base(level, self)
	{
		health = 6;
		enemyDamage = 5;
		self.AddTextures(level, "Levels\\Misc\\", new string[]
		{
			"GDCBreak"
		});
		self.SetCollisionDefinition(-64, -32, 128, 64);
		self.CreateAnimations(level, 2, true, null);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
		self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
		flashEffect = new FullColorShader(_spriteHandler, Color.White);
		flashEffect.LoadEffect();
		self.spriteID = "GDC";
		level.AddToEnemyList(self);
	}

	/// <summary>
	/// The damage argument is ignored here and each hit counts as one. Once health is 0, later hits
	/// only reach the base handler.
	/// </summary>
	public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
	{
		if (health > 0)
		{
			health--;
			if (health <= 0)
			{
				// On the final hit, flashDelay, the shake and the sound repeat the per-hit
				// effects, because the else branch below does not run.
				flashDelay = 7;
				SetShakeAmount(3f, 3f, true);
				AudioManager.PlaySound("GDCMovementHit", "sndHit", 0f);
				for (int i = 0; i < 30; i++)
				{
					// The argument is the number of steps before the fade starts. Final-burst
					// rubble lingers 120 steps, the mid-stage rubble 60, and normal hit rubble 30.
					CreateRubbleParticle(120);
				}
				level.MainGameFrame.SetScreenFlashEffect(Color.White, 1f, 0.025f);
				level.cam.SetWildShake(12, 0.5f, 3, null);
				self.destroy();
			}
			else
			{
				// Health starts at 6, so the third hit lands here (6 → 3) and switches to the
				// damaged animation.
				if (health == 3)
				{
					self.Animator.setAnimation(1, false, -1);
					level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
					level.cam.SetWildShake(12, 0.5f, 3, null);
					for (int j = 0; j < 10; j++)
					{
						CreateRubbleParticle(60);
					}
				}
				flashDelay = 7;
				SetShakeAmount(3f, 3f, true);
				AudioManager.PlaySound("GDCMovementHit", "sndHit", 0f);
				for (int k = 0; k < 10; k++)
				{
					CreateRubbleParticle(30);
				}
			}
		}
		base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
	}

	public override void Update(Sprite parent)
	{
		UpdateFlashEffect();
		base.Update(parent);
	}

	/// <summary>
	/// Spawns one rubble particle at a random angle, 16 px plus a random amount of up to 8 px from
	/// the sprite's position. It also launches the particle outward along that same angle at 3 plus
	/// up to 1 speed. The particle uses a random one of the four 8 px frames in the strip, falls
	/// with gravity, bounces off the ground, spins, slows horizontally, and fades out after `delay`
	/// steps.
	/// </summary>
	private void CreateRubbleParticle(int delay = 30)
	{
		float angle = Geometry.Rad((float)Utility.Randomize(360));
		Vector2 spawnPos = self.Pos + Geometry.ToVector(16 + Utility.Randomize(8), angle);
		TextureSprite particle = TextureSprite.CreateSprite(level, "Levels\\Misc\\GDCParticles_8x7_strip4", 8, 7, spawnPos, self.Layer);
		particle.setOriginMiddle();
		particle.SetCollisionDefinition(-4, -4, 4, 4);
		int frame = Utility.Randomize(4);
		// The frame index times the 8 px frame width selects the frame's x offset in the strip.
		particle.SetSourceRectX(frame * 8);
		Vector2 velocity = Geometry.ToVector(3f + (float)Utility.Randomize(1f), angle);
		ParticleMovement particleMove = new ParticleMovement(level, particle, true, velocity.X, velocity.Y, (float)Utility.Randomize(0.5f), 0.12f);
		particleMove.bounceFromGround = true;
		particleMove.grav.active = true;
		// PullDelay and MaxPull are both set to 0.3. The gravity force is seeded from the
		// particle's vertical speed, so the launch velocity carries into the fall.
		particleMove.grav.PullDelay = (particleMove.grav.MaxPull = 0.3f);
		particleMove.grav.force = particleMove.vspeed;
		particleMove.grav.FloatingPointPrecision = true;
		particleMove.grav.Bounce = true;
		// Detectors are recomputed after the gravity settings above, using the particle's 8 by 8
		// collision box set earlier.
		particleMove.grav.RecalculateDetectors(particle, 0);
		particleMove.IgnoreObstacles = true;
		particleMove.rotateSpeed = -10f + (float)Utility.Randomize(20f);
		particleMove.frictionX = 0.02f;
		particleMove.PlaySound = false;
		particle.AddAnimator(particleMove);
		FadeOutAndDestroy fadeOut = new FadeOutAndDestroy(level, particle, 0.05f, 0, false)
		{
			delaySteps = delay
		};
		particle.AddAnimator(fadeOut);
	}

	private Gravity grav;

	private TextureSpriteAnimator anims;
}
}
