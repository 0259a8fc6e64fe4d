/*
 * Gives a sprite a slow breathing bulge by stretching its drawn height by up to one sixteenth of
 * its source height. The phase starts random and moves by a new random step each update.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class Puffy : SpriteAnimator{
		float angle;
		float anglePerStep;

		public Puffy(Level level, TextureSprite self) : base(level, self) {
			angle = Geometry.Rad(Utility.Randomize(360));
			anglePerStep = Geometry.Rad(0.5f + Utility.Randomize(0.5f));

			// A sprite with a top-left origin is moved to a centred origin. Its position is moved
			// by the origin rotated through its angle, with X mirrored when flipped, so it stays
			// where it was drawn.
			if (self.origin == Vector2.Zero) {
				Vector2 posPrev = self.Pos;
				self.setOriginMiddle();
				Vector2 originAdjust = Geometry.ToVector(self.IsFlipped ? -self.origin.X : self.origin.X, self.angle);
				Vector2 extraOriginAdjust = Geometry.ToVector(self.origin.Y, self.angle + Geometry.Rad(90));
				self.SetPosition(posPrev + originAdjust + extraOriginAdjust);
			}
		}

		public override void Update(Sprite parent) {
			angle += anglePerStep;
			// Each update picks a new random step of at least 0.5 degrees and up to 2.
			anglePerStep = Geometry.Rad(0.5f + Utility.Randomize(1.5f));

			Rectangle source = self.TexRenderer.SourceRect;
			float bulgeStep = (1 + Geometry.Cos(angle)) / 2;
			bulgeStep /= 16f; // reduce max sinus amplitude
			// For example, a 32 high source is drawn between 32 and 34 high.
			int bulgeFactor = (int)(source.Height * (1f + bulgeStep));
			self.SetDestinationRectHeight(bulgeFactor); // bulging

			base.Update(parent);
		}
	}
}
