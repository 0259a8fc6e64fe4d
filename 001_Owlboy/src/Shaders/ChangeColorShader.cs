/*
 * Passes two parallel color lists to its effect, pairing each source color with the destination
 * color at the same index. On BeginEffect it restarts the sprite batch in immediate mode, converts
 * both lists to RGB vectors, and sets the count and both arrays as effect parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
    public class ChangeColorShader : SpriteShader {
        public Color[] SourceColor { get; set; }

        public Color[] DestColor { get; set; }

        public ChangeColorShader(SpriteHandler spriteHandler, string effectname, Color[] sourceColor, Color[] destColor) : base(spriteHandler, effectname) {
            this.SourceColor = sourceColor;
            this.DestColor = destColor;
        }


        public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            Vector3[] sourceColors = new Vector3[this.SourceColor.Length];
            // Both arrays are sized by SourceColor, so DestColor needs at least as many entries,
            // or the loop throws IndexOutOfRangeException.
            Vector3[] destColors = new Vector3[this.SourceColor.Length];

            for (int i = 0; i < this.SourceColor.Length; i++) {
                // ToVector3 drops alpha and scales RGB to 0..1; for example, Color(255, 0, 0)
                // becomes (1, 0, 0).
                sourceColors[i] = this.SourceColor[i].ToVector3();
                destColors[i] = this.DestColor[i].ToVector3();
            }

            this.effect.Parameters["numberOfColors"].SetValue(this.SourceColor.Length);
            this.effect.Parameters["SourceColor"].SetValue(sourceColors);
            this.effect.Parameters["DestColor"].SetValue(destColors);
        }
    }
}
