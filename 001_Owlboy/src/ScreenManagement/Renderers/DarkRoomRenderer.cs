/*
 * Draws a dark overlay over OuterBoundary, leaving lit torch areas: each light's Overlap rectangle
 * gets the light texture, and the bands around it are filled by stretching a 4 by 4 corner of the
 * dark texture. SetLights must provide the list before Draw runs. The band rectangles are stored
 * on each LitTorchMovement and rebuilt on every draw.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;

namespace Owlboy.ScreenManagement.Renderers
{
    public class DarkRoomRenderer : TextureSpriteRenderer
    {
        /// <summary>
        /// Source size read from the light texture for each Overlap.
        /// </summary>
        const int TEXTURE_WIDTH = 150;
        const int TEXTURE_HEIGHT = 150;
        List<LitTorchMovement> lights;

        /// <summary>
        /// Area to darken; Draw widens it by 20 on each side and then restores it, so the stored
        /// value stays the same.
        /// </summary>
        public Rectangle OuterBoundary;

        public void SetLights(List<LitTorchMovement> lights)
        {
            this.lights = lights;
        }

        public DarkRoomRenderer(SpriteHandler spriteHandler, string texture, string texture2) : base(spriteHandler)
        {
            // Index 0 is the fill texture for the dark bands; index 1 is the light texture.
            textureName = new string[2];
            textureName[0] = texture;
            textureName[1] = texture2;
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            // Example: a boundary of (0, 0, 100, 100) is drawn as (-20, -20, 140, 140).
            OuterBoundary.Inflate(20, 20);

            for (int i = 0; i < lights.Count; i++)
            {
                LitTorchMovement ltm = lights[i];
                #region Draw black and set squares
                spriteBatch.Draw(_texture[1], ltm.Overlap, new Rectangle( 0, 0, TEXTURE_WIDTH, TEXTURE_HEIGHT), new Color(1f, 1f, 1f, 1f), 0f, Vector2.Zero, SpriteEffects.None, 0f);
                float test = ltm.fadeIn;

                ltm.top = new Rectangle(OuterBoundary.Left, OuterBoundary.Top, OuterBoundary.Width, ltm.Overlap.Top - OuterBoundary.Top);
                ltm.bottom = new Rectangle(OuterBoundary.Left, ltm.Overlap.Bottom, OuterBoundary.Width, OuterBoundary.Bottom - ltm.Overlap.Bottom);
                ltm.left = new Rectangle(OuterBoundary.Left, ltm.Overlap.Top, ltm.Overlap.Left - OuterBoundary.Left, ltm.Overlap.Height);
                ltm.right = new Rectangle(ltm.Overlap.Right, ltm.Overlap.Top, OuterBoundary.Right - ltm.Overlap.Right, ltm.Overlap.Height);

                // Lights are chained as if listed top to bottom. A light's top band covers only
                // the gap below the previous light, and the previous light's bottom band is
                // dropped, so only the first light reaches the top edge and only the last reaches
                // the bottom.
                if (i > 0)
                {
                    lights[i - 1].bottom.Height = 0;
                    ltm.top.Y = lights[i - 1].Overlap.Bottom;
                    ltm.top.Height = ltm.Overlap.Top - lights[i - 1].Overlap.Bottom;
                }
                if (i < lights.Count - 1)
                {
                    ltm.bottom.Height = 0;
                }
                #endregion
            }

            // Bands take the parent sprite's alpha, while the light textures above are drawn fully
            // opaque.
            Color color = new Color(255, 255, 255, parent.AlphaAsByte);
            // Bands are drawn in a second pass because pass i changes light i-1's bottom band.
            for (int i = 0; i < lights.Count; i++)
            {
                LitTorchMovement ltm = lights[i];
                spriteBatch.Draw(_texture[0], ltm.top,    new Rectangle(0, 0, 4, 4), color, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
                spriteBatch.Draw(_texture[0], ltm.bottom, new Rectangle(0, 0, 4, 4), color, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
                spriteBatch.Draw(_texture[0], ltm.left,   new Rectangle(0, 0, 4, 4), color, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
                spriteBatch.Draw(_texture[0], ltm.right,  new Rectangle(0, 0, 4, 4), color, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
            }

            // With no lights, the whole widened boundary is dark.
            if (lights.Count == 0)
            {
                spriteBatch.Draw(_texture[0], OuterBoundary, new Rectangle(0, 0, 4, 4), color, 0.0f, Vector2.Zero, SpriteEffects.None, 0f);
            }

            OuterBoundary.Inflate(-20, -20);
        }
    }
}
