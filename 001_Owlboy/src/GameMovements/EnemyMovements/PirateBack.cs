/*
 * Background pirate that walks across its first defined rectangle, scaled by the layer's parallax
 * coefficient. It moves 6 pixels on each animation frame change and wraps to the opposite edge
 * with a new random animation speed. Flipped sprites walk left, and each pirate gets a random gray
 * tint.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class PirateBack : SpriteAnimator
	{
		private Vector2 pos;
		private Vector2 para;
		public PirateBack(Level level, TextureSprite self) : base(level, self)
		{
			pos = self.Pos;
			self.CreateAnimations(level, 1, true);
			self.DefineAnimation(8, -1, 0, 0.05f + Utility.Randomize(0.05f), -1, "", null);

			int shade = 200 + Utility.Randomize(55);
			self.Tint = new Color(shade, shade, shade);
		}

		public override void LoadAdditionalContent()
		{
			// Must run before Update; PirateBackManager calls it right after creating each sprite.
			para = self.Layer.scrollingCoeff;
		}

		public override void Update(Sprite parent)
		{
			if (self.Animator.CheckFrameChange())
			{
				if (!self.IsFlipped)
				{
					pos.X += 6f;

					// Edges are scaled by scrollingCoeff.X, e.g. a right edge of 400 with
					// coefficient 0.5 wraps at X 200.
					if (self.X >= self.definedRectangles[0].Right * para.X)
					{
						self.X = (int)(self.definedRectangles[0].Left * para.X);
						pos = self.Pos;
						self.Animator.setAnimationSpeed(0, 0.05f + Utility.Randomize(0.05f));
					}
				}
				else
				{
					pos.X -= 6f;

					if (self.X <= self.definedRectangles[0].Left * para.X)
					{
						self.X = (int)(self.definedRectangles[0].Right * para.X);
						pos = self.Pos;
						self.Animator.setAnimationSpeed(0, 0.05f + Utility.Randomize(0.05f));
					}
				}
			}
			self.SetPosition(pos);

			base.Update(parent);
		}
	}
}
