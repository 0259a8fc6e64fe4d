/*
 * Describes one frame of a mask texture that is split into equal-width frames side by side: width
 * is one frame's width and srcX is its left edge in pixels.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public struct Mask {
		public Texture2D texture;
		public int width;
		public int srcX;
		public int numMasksInTexture;

		public Mask(SpriteHandler spriteHandler, string textureName, int numMasksInTexture = 1, int frameNumber = 0) {
			texture = TextureHandler.GetTexture(textureName, spriteHandler.LoadHandle);
			// Example: a 300-pixel texture with 3 masks and frame 2 gives width 100 and srcX 200.
			// Integer division drops any remainder.
			width = texture.Width / numMasksInTexture;
			srcX = width * frameNumber;
			this.numMasksInTexture = numMasksInTexture;
		}
	}
}
