/*
 * Layer list that draws its backdrop tiles shifted by OffsetX and OffsetY. GetCameraViewRect moves
 * the view rect the opposite way, so the bounds manager selects tiles in their unshifted
 * coordinates. DrawAllTiles then adds the offset to each destination rect as it draws. Example:
 * with OffsetX 50 and a view rect starting at X 200, tiles are looked up from X 150, and a tile at
 * X 150 is drawn at X 200.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy
{
    public class ShiftableSpriteList : SpriteList
    {
        public ShiftableSpriteList(SpriteHandler spriteHandler) : base(spriteHandler) { }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public ShiftableSpriteList(SpriteHandler spriteHandler, float scrollX, float scrollY) : base(spriteHandler, scrollX, scrollY) { }

        protected override void DrawAllTiles(ScaledSpriteBatch spriteBatch, Rectangle cameraInsideRect, Texture2D[] backdropTextures)
        {
            if(tiles != null && BoundsManager != null) {

                BoundsManager.Update(cameraInsideRect, scrollingCoeff);
                FastClearList<DrawInfo> tilesOnScreen = BoundsManager.GetTilesOnScreen();
                foreach(DrawInfo info in tilesOnScreen)
                {
                    int tileIndex = info.TileIndex;
                    BackdropTile tile = tiles[tileIndex];
                    bool oversized = info.Oversized;

                    // Only oversized entries get a second visibility test against the view rect;
                    // other entries from the bounds manager are drawn as listed.
                    if(oversized == false || spriteBatch.IsTileVisible(ref tile, cameraInsideRect))
                    {
                        if(tile.visible == true)
                        {
                            Rectangle origSourceRect = tile.sourceRect;

                            // Repeating tiles need a wrapping sampler, so the batch is restarted
                            // with PointWrap. After the draw it is restarted again with
                            // BeginDefault.
                            if(tile.repeatX == true || tile.repeatY == true)
                            {
                                spriteBatch.End();
                                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);
                            }

                            Rectangle destRect = tile.destRect;
                            Rectangle newRect = new Rectangle(destRect.X + OffsetX, destRect.Y + OffsetY, destRect.Width, destRect.Height);

                            if(LayerTint == null) 
                                spriteBatch.Draw(tile.texture, newRect, origSourceRect, tile.tint, tile.angle, tile.origin, tile.effects, 0);
                            else
                            {
                                // Each channel is the tile tint times the layer tint over 255, in
                                // integers; for example, 200 and 128 give 100.
                                Color newColor = new Color(tile.tint.R * LayerTint.Value.R / 255, tile.tint.G * LayerTint.Value.G / 255, tile.tint.B * LayerTint.Value.B / 255, tile.tint.A * LayerTint.Value.A / 255);

                                spriteBatch.Draw(tile.texture, newRect, origSourceRect, newColor, tile.angle, tile.origin, tile.effects, 0);
                            }

                            if(tile.repeatX == true || tile.repeatY == true)
                            {
                                spriteBatch.End();
                                spriteBatch.BeginDefault();
                            }
                        }
                    }
                }
            }
        }

        protected override Rectangle GetCameraViewRect(CameraMovement camera)
        {
            // The base call has already stored the unshifted rect on the camera; only the returned
            // copy is shifted.
            Rectangle cameraRect = base.GetCameraViewRect(camera);

            cameraRect.X -= OffsetX;
            cameraRect.Y -= OffsetY;

            return cameraRect;
        }
    }
}
