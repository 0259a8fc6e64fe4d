/*
 * Makes a ship sprite bob like Floaty while drifting sideways. Its scale and X speed come from its
 * layer's horizontal scrolling factor. Horizontal drift never stops and continues off screen.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class FloatyShip : SpriteAnimator {
		Vector2 pos;
		Vector2 origPos;
		float step;
		float stepPerStep;
		float stepAnglePerStep;
		float speed;

		float floatFactor = 1f;

		public FloatyShip(Level level, TextureSprite self, Arguments args) : base(level, self) {
			step = (float)Rad.Random;
			stepPerStep = 0.02f + Utility.Randomize(0.01f);
			origPos = self.Pos;

			pos = self.Pos;

			// A factor of 0.5, for example, halves the ship's size and moves it 0.5 per update.
			self.SetScale(self.Layer.scrollingCoeff.X);
			speed = (self.Layer.scrollingCoeff.X) * 1f;

			self.UpdateOffscreen = true;
		}

		public override void Update(Sprite parent) {
			if (active) {
				if (GraphicsInfo.HoverEffects) {
					step += stepPerStep;
					self.PreciseY = origPos.Y + Geometry.Sin(step) * (float)Rad.TwoPi * floatFactor;
				}

				// Drift is tracked apart from the bob, so turning off hover effects stops the bob
				// but not the travel.
				pos.X += speed;
				self.PreciseX = pos.X;
			}

			base.Update(parent);
		}
	}
}
