/*
 * Tints a flag sprite with an RGB colour taken from three arguments and plays its three-frame
 * loop. The loop starts on a random frame so that nearby flags do not wave in step.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public class FlagColored : SpriteAnimator {
		public FlagColored(Level level, TextureSprite self, string[] args) : base(level, self) {
			// Each argument is cast to a byte, so values from 0 to 255 map straight to colour
			// channels.
			self.Tint = new Color((byte) Parse.AsInt(args[0]), (byte) Parse.AsInt(args[1]), (byte) Parse.AsInt(args[2]));
			LightweightAnimator lw = new LightweightAnimator(level, self, 3, 0.18f, false, true);
			lw.CurrentFrame = Utility.Randomize(3);
			self.AddAnimator(lw);
		}
	}
}
