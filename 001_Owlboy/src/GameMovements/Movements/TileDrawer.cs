/*
 * Animator that replaces its sprite's renderer with a TileRenderer over the level's collision grid
 * and keeps the sprite updating off screen. The renderer loads one collision texture when it is
 * built. Draw sets the camera's LayerScale to 5, then derives the first visible tile column and
 * the number of tiles per screen width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using System;

namespace Owlboy.GameMovements.Movements
{
    public class TileDrawer : SpriteAnimator
    {
        public TileDrawer(Level level,Sprite self) : base(level)
        {
            self.SpriteRenderer = new TileRenderer(level.sprites,level.collisions);
            self.UpdateOffscreen = true;
        }
    }
    public class TileRenderer : SpriteRenderer
    {
        private Texture2D colTexture;
        private Tile[,] collisions;
        public TileRenderer(SpriteHandler spriteHandler,Tile[,] collisions) : base()
        {
            this.collisions = collisions;
            colTexture = TextureHandler.GetTexture("ColLevel1",spriteHandler.GameScreen.LoadHandle);
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            base.Draw(spriteBatch, parent);
            var _cam = spriteBatch.Camera;
            _cam.LayerScale = 5f;
            int _xMod = Tile.tileWidth;
            int _yMod = Tile.tileHeight;
            int screenWidth = _cam.getRealScreenWidth();
            int screenHeight = _cam.getRealScreenHeight();
            // The first visible column is the camera's left edge divided by the tile width, e.g.
            // 100 with 16-pixel tiles gives 6; negative results clamp to 0.
            int hori_off = Math.Max(_cam.Left() / _xMod, 0);
            int horiTileSize = screenWidth / _xMod;
        }

    }
}
