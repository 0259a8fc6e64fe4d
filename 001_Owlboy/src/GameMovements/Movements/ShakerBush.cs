/*
 * A bush that plays a random rustle and shakes by the given amount. Shakes above 2 also scatter up
 * to 20 leaf particles within 32 px of the bottom centre, at angles from 225 degrees plus a random
 * part, each leaf turned to its launch angle.
 */
namespace Owlboy.GameMovements.Movements {
	using GamedevUtility;
	using Microsoft.Xna.Framework;
	using Owlboy.ScreenManagement;

	public class ShakerBush : BushBase {
		public ShakerBush(Level level, TextureSprite self) : base(level, self) { }

		public void Shake(int shakeAmount) {
			AudioManager.PlayRandomSound("bush1", "bush2", "bush3", "bush4", "bush5");
			this.shakeMove.SetShakeAmount(shakeAmount, 0);
			if (shakeAmount > 2) {
				int centeredX = this.self.X + this.self.Width / 2;
				int flatBottom = this.self.Y + this.self.Height;
				var artificialTopCenter = new Vector2(centeredX, flatBottom);
				for (int i = 0; i < 20; ++i) {
					float randAngle = Utility.ToRadians(225 + Utility.Randomize(90));
					var partSpawn = artificialTopCenter + Geometry.ToVector(Utility.Randomize(32f), randAngle);
					var particle = this.leafParticles.PlaceParticle(partSpawn, this.level.spriteLayer);
					// The pool can run out, so a missing particle is skipped.
					if (particle.HasValue) {
						BirdyFeather leaf = particle.Value.MustGetAnimator<BirdyFeather>();
						leaf.SetAngle(randAngle);
					}
				}
			}
		}
	}
}
