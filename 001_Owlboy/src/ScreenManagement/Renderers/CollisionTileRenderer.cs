/*
 * Draws the level's collision grid as a half-transparent overlay, one source rectangle per tile
 * from the "ColLevel1" texture. Only tiles inside the camera view are drawn, and nothing is drawn
 * when the camera's layer scale is 0.8 or less.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;

namespace Owlboy.ScreenManagement.Renderers
{
    public class CollisionTileRenderer : SpriteRenderer
    {
        readonly Texture2D tex;
        readonly Level level;

        public CollisionTileRenderer(Level level)
        {
            this.level = level;
            tex = TextureHandler.GetTexture("ColLevel1", level.sprites.GameScreen.LoadHandle);
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            var cam = level.cam;
            if (cam.LayerScale > 0.8f)
            {
                spriteBatch.XScrollingCoeff = 1f;
                spriteBatch.YScrollingCoeff = 1f;
                // Integer division turns the camera's pixel edge into a tile index; a negative
                // edge is clamped to 0.
                int leftTile = Math.Max(cam.Left(1f) / Tile.tileWidth, 0);
                int topTile = Math.Max(cam.Top() / Tile.tileHeight, 0);
                // The loops add one more tile so a tile that is only partly on screen is still
                // drawn.
                int widthInTiles = (cam.Right() - cam.Left()) / Tile.tileWidth;
                int heightInTiles = (cam.Bottom() - cam.Top()) / Tile.tileHeight;
                // The grid is indexed [row, column], so GetLength(1) bounds columns and
                // GetLength(0) bounds rows.
                for (int i = leftTile; i < Math.Min(leftTile + widthInTiles + 1, level.collisions.GetLength(1)); i++)
                {
                    for (int j = topTile; j < Math.Min(topTile + heightInTiles + 1, level.collisions.GetLength(0)); j++)
                    {
                        Tile t = level.collisions[j, i];
                        if (t != null)
                        {
                            spriteBatch.Draw(tex,
                                new Rectangle(i * Tile.tileWidth, j * Tile.tileHeight, Tile.tileWidth, Tile.tileHeight),
                                t.colSourceRect, new Color(255, 255, 255, 128));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The tint is ignored, and the overlay looks the same as in Draw.
        /// </summary>
        public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
        {
            Draw(spriteBatch, parent);
        }
    }
}
