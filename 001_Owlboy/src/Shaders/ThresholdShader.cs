/*
 * Sends per-channel thresholds, which stay at 0 until a caller sets them, to the level's
 * "threshold" effect on every BeginEffect, then restarts the batch with that effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class ThresholdShader : SpriteShader {
		public float RThreshold;
		public float GThreshold;
		public float BThreshold;

		public ThresholdShader (Level level) : base(level.sprites, "threshold") {

		}

		public override void BeginEffect ( SpriteBatch spriteBatch, GameTime gameTime ) {
			effect.Parameters["rThreshold"].SetValue(RThreshold);
			effect.Parameters["gThreshold"].SetValue(GThreshold);
			effect.Parameters["bThreshold"].SetValue(BThreshold);
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
		}
	}
}
