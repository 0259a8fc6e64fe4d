/*
 * Draws the beam texture and then every live dust mote from the owning TrashLightBeam as small
 * white quads. Each mote's alpha is faded by its horizontal distance from a point 41 pixels right
 * of the beam sprite's X, and shadowed motes also get a column of fading black rows below them.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class TrashLightRenderer : TextureSpriteRenderer
    {
        readonly Texture2D white;
        readonly TrashLightBeam beam;
        readonly Rectangle sourceRect;
        public TrashLightRenderer(SpriteHandler spriteHandler, TrashLightBeam beam, string texture)
            : base(spriteHandler, texture)
        {
            this.beam = beam;
            // Each quad samples a 32x32 region of the white texture, stretched into the mote's
            // destination rectangle.
            this.sourceRect = new Rectangle(0, 0, 32, 32);
            this.white = TextureHandler.GetTexture("white", spriteHandler.LoadHandle);
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            base.Draw(spriteBatch, parent);
            if (IsSpriteVisible)
            {
                foreach (var dust in beam.ActiveDust)
                {
                    float a = dust.alpha;
                    int dist = 40;
                    float distX = (beam.self.X + 41 - dust.pos.X).Abs();
                    // Motes fade linearly over 40 pixels from the beam's center line. A mote 20
                    // pixels away keeps half its alpha, and beyond 40 pixels the clamp hides it.
                    a *= (1 - distX / dist);
                    a = a.Clamp(0, 1);
                    if (dust.hasShadow)
                    {
                        Color c = Color.Black * (a / 4);
                        // Equals 7 plus twice the mote's width, so a width-1 mote gets 9 rows and
                        // a width-5 mote gets 17. Since height is at least 9, the division below
                        // never divides by zero.
                        int height = 15 - (8 - dust.destRect.Width * 2);
                        for (int i = 0; i < height; i++)
                        {
                            // Rows fade linearly from full strength at the mote down to zero on
                            // the last row.
                            float scl = (height - 1 - i) / (float)(height - 1);
                            Color rowColor = c;
                            rowColor *= scl;
                            Rectangle rect = dust.destRect;
                            rect.Y += i;
                            spriteBatch.Draw(white, rect, this.sourceRect, rowColor, dust.angle, dust.origin, SpriteEffects.None, 0);
                        }
                    }
                    // Drawn after the shadow rows, so the mote sits on top of its own trail.
                    spriteBatch.Draw(white, dust.destRect, this.sourceRect, Color.White * a, dust.angle, dust.origin, SpriteEffects.None, 0);
                }
            }
        }
    }
}
