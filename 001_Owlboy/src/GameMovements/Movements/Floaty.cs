/*
 * Makes a sprite bob up and down around its starting Y and, unless turned off, sway slightly in
 * angle. Each instance starts its sine waves at random phases, so sprites move out of step.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
	public class Floaty : SpriteAnimator {
		/// <summary>
		/// Static, so it is shared by every Floaty. Every constructor resets it to 1.
		/// </summary>
		public static float BobMultiplier = 1f;
		Vector2 origPos;
		float origAngle;
		float step;
		float stepPerStep;
		float stepAngle;
		float stepAnglePerStep;

		bool rotate = true;
		float floatFactor = 1f;

		public Floaty(Level level, TextureSprite self) : base(level, self) {
			BobMultiplier = 1f;
			step = (float)Rad.Random;
			stepPerStep = 0.02f + Utility.Randomize(0.01f);
			origPos = self.Pos;
			stepAngle = (float)Rad.Random;
			origAngle = self.angle;
		}

		public Floaty(Level level, TextureSprite self, string[] args) : base(level, self) {
			BobMultiplier = 1f;
			step = (float)Rad.Random;
			stepPerStep = 0.02f + Utility.Randomize(0.01f);
			origPos = self.Pos;
			stepAngle = (float)Rad.Random;
			origAngle = self.angle;
			if (args.Length != 0) {
				// Only the exact string "true" keeps rotation on. Any other first argument turns
				// it off.
				rotate = args[0] == "true";
			}
			if (args.Length > 1) {
				floatFactor = Parse.AsFloat(args[1]);
			}
		}

		public override void Update(Sprite parent) {
			if (active && GraphicsInfo.HoverEffects) {
				step += stepPerStep * BobMultiplier;
				// Amplitude is 2π times floatFactor, so at the default factor the sprite moves
				// about 6.3 units above and below its start.
				self.PreciseY = origPos.Y + Geometry.Sin(step) * (float)Rad.TwoPi * floatFactor;
				stepAngle += 0.01f + Utility.Randomize(0.005f);
				if (rotate) {
					float angleMax = 3f * floatFactor;
					// With the default factor, angleMax is 3, so the added angle runs from -4.5 to
					// 1.5 degrees.
					self.angle = origAngle + Utility.ToRadians((-(angleMax / 2f)) + (Geometry.Sin(stepAngle) * angleMax));
				}
			}

			// With hover effects off, the sprite keeps its last position and angle.
			base.Update(parent);
		}

		public void SetRotate(bool doRotate) {
			rotate = doRotate;
		}
	}
}
