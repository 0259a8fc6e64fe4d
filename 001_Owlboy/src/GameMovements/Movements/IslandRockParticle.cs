using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// Special movement module that allows a smoother registration between
	/// obstacle and movement, as well as handling the blend out in time.
	/// </summary>
	public class IslandRockParticle : SpriteAnimator, IResettable {
		private ParticleMovement particle;

		public IslandRockParticle(Level level, TextureSprite self): base(level, self) {
			self.setOriginMiddle();
			// Initial speed is zero; Reset sets the burst velocity when the particle is taken from
			// the pool.
			particle = new ParticleMovement(level, self, false, 0, 0, Utility.Randomize(0.5f), 0.16f + Utility.Randomize(0.04f));
			particle.frictionX = 0.02f;
			self.AddAnimator(particle);
			self.AddAnimator(new FadeOutAndDestroy(level, self, 0.01f, 120, false));
		}
		/// <summary>Sets velocity from where the parent rock burst the particle.
		/// Called from the pool, rock to block this particle pool for any other uses,
		/// as the velocity needs to be set after the reset.</summary>
		public void SetVelocity(float force, float angle) {
			particle.SetSpeed(force, angle);
		}

		public void Reset() {
			self.Alpha = 1;
			self.UpdateOffscreen = true;
			// Picks one of the 28px-wide frames of the rock strip by moving the source X.
			int rockTile = Utility.Randomize(6) * 28;
			self.SetSourceRectX(rockTile);
			int burstForce = 4 + Utility.Randomize(4);                                // 4-8
			float burstAngle = Geometry.Rad(295 - Utility.Randomize(50f)); // 295 - 245 deg 

			particle.SetSpeed(burstForce, burstAngle);
			// Spin is between -10 and 10.
			particle.rotateSpeed = -10 + Utility.Randomize(20f);
			particle.gravity = 0.16f + Utility.Randomize(0.04f);
		}
	}
}
