/*
 * Gathers a fixed set of backdrop tiles from one level layer into a single sprite and draws them
 * relative to that sprite's position. LoadAdditionalContent looks up each named backdrop, copies
 * its texture, rectangles and transform into a TileInfo, and may also register an atlas frame for
 * it. It then shifts all tiles so the group's top-left corner is at (0,0), sizes the owning sprite
 * to the group's bounding box and sorts the tiles by their index in the layer. The Draw method
 * hooked in by the first constructor and the nested renderer given to sprites from GetSprite both
 * read the same tiles array, so LoadAdditionalContent has to run before either of them draws.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ScreenManagement;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Rectangle = Microsoft.Xna.Framework.Rectangle;


namespace Owlboy.GameMovements.EnemyMovements {
    public class BigSetPiece : SetPiece {
        /// <summary>
        /// One entry per backdrop. After LoadAdditionalContent each destRect is relative to the
        /// group's top-left corner, and the entries are in zOrder order. The field stays null until
        /// that method runs.
        /// </summary>
        private TileInfo[] tiles;
        private readonly Color tint = Color.White;

        /// <summary>
        /// Routes drawing of self through this class's own Draw method, in place of the renderer
        /// the base class would install.
        /// </summary>
        public BigSetPiece(Level level, TextureSprite self, Arguments args) : base(level, self, args) {
            self.SpriteRenderer = new GenericRenderer(self, Draw);
            combiner = null; // Abandon your combiner
        }

        /// <summary>
        /// Unlike the other constructor, this one leaves self's renderer and the inherited combiner
        /// as they are. It only records the tint, which GetSprite later copies onto each sprite it
        /// creates.
        /// </summary>
        public BigSetPiece(Level level, TextureSprite self, Arguments args, Color tint) : base(level, self, args) {
            this.tint = tint;
            self.Tint = tint;
        }

        /// <summary>
        /// Does not call the base method, so no BackgroundTileCombiner is built here. The tiles
        /// array filled below is the only drawing data.
        /// </summary>
        public override void LoadAdditionalContent() {
            var origin = Vector2.Zero;
            if (self.definedRectangles != null) {
                origin = self.definedRectangles[0].ToVector2();
            }

            var spriteList = level.layerDictionary[layerName];
            // The bounds start at the extreme int values so the first tile sets them. For example,
            // tiles at (100,50,20,20) and (110,60,30,10) give a minimum of (100,50) and a maximum
            // of (140,70).
            var minX = int.MaxValue;
            var minY = int.MaxValue;
            var maxX = int.MinValue;
            var maxY = int.MinValue;

            var numBackdrops = backdrops.Length;

            tiles = new TileInfo[numBackdrops];

            for (var tileIndex = 0; tileIndex < tiles.Length; tileIndex++) {
                var backdropIndex = backdrops[tileIndex];
                // The key is the layer name, a dash and the backdrop string. The stored int it
                // maps to indexes the layer's tile list and is also kept as the tile's zOrder.
                var backdropString = layerName + "-" + backdropIndex;
                var backdrop = level.storedBackdrops[backdropString];
                var tile = spriteList.tiles[backdrop];

                // Store the texture information, in case it was atlas'd.
                var texture = tile.texture;

                var area = tile.destRect;
                minX = minX.Min(area.X);
                minY = minY.Min(area.Y);
                maxX = maxX.Max(area.Right);
                maxY = maxY.Max(area.Bottom);

                var tileInfo = new TileInfo {
                    texture = texture,
                    destRect = tile.destRect,
                    srcRect = tile.sourceRect,
                    angle = tile.angle,
                    flip = tile.effects,
                    origin = tile.origin,
                    zOrder = backdrop
                };

                // Patch for Drawing
                if (GraphicsInfo.PreferAtlasing) {
                    // The atlas frame is added to the "all" atlas. When present, Draw uses the
                    // frame's texture and area in place of the tile's own texture and source
                    // rectangle.
                    var drawInfo = level.sprites.AtlasManager.AddFrame("all", new Frame(texture, tile.sourceRect));
                    tileInfo.drawInfo = drawInfo;
                }

                tiles[tileIndex] = tileInfo;
            }

            // TileInfo is a struct, so each entry is copied, offset and written back. Changing the
            // copy alone would leave the array as it was.
            for (var tileIndex = 0; tileIndex < tiles.Length; tileIndex++) {
                var tileInfo = tiles[tileIndex];
                // Continuing the example, the tile at (110,60) moves to (10,10) and the one at
                // (100,50) moves to (0,0).
                tileInfo.destRect = tileInfo.destRect.WithOffset(-minX, -minY);
                tiles[tileIndex] = tileInfo;
            }

            // The example group gives 140-100 = 40 by 70-50 = 20.
            self.Width = maxX - minX;
            self.Height = maxY - minY;
            self.SetDestinationRectBounds(self.Width, self.Height);
            // Sorts ascending by zOrder, so the draw loops visit tiles in the layer's own tile
            // order rather than in the order the backdrops were listed.
            tiles.TimSort((a, b) => a.CompareTo(b));
        }

        /// <summary>
        /// Each call makes a new sprite that shares this instance's tiles through
        /// BigSetPieceRenderer. It takes its size from self, so self must already be sized by
        /// LoadAdditionalContent.
        /// </summary>
        public override TextureSprite GetSprite() {
            var bigSetPieceSprite = new TextureSprite(_spriteHandler);
            bigSetPieceSprite.UpdateOffscreen = true;
            bigSetPieceSprite.Visible = true;
            bigSetPieceSprite.Tint = tint;

            bigSetPieceSprite.SpriteRenderer = new BigSetPieceRenderer(_spriteHandler, this);
            bigSetPieceSprite.AlterableStrings["layer"] = layerName;
            bigSetPieceSprite.Width = self.Width;
            bigSetPieceSprite.Height = self.Height;
            bigSetPieceSprite.SetDestinationRectBounds(self.Width, self.Height);

            return bigSetPieceSprite;
        }

        /// <summary>
        /// Picks plain or atlas drawing from the first tile alone. This works because one
        /// LoadAdditionalContent call either gives every tile a drawInfo or gives none of them one.
        /// </summary>
        private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render) {
            // When we have an empty array, we don't want
            // to do any drawing, we're not going to be drawing
            // anything. So just check if we have anything to draw,
            // if the array isn't empty.
            if (tiles.Length != 0 && tiles[0].drawInfo == null) {
                for (var i = 0; i < tiles.Length; i++) {
                    var tileInfo = tiles[i];
                    var destRect = tileInfo.destRect;
                    // Tile rectangles are stored relative to the group, so the parent's position
                    // is added to place them in the world.
                    var drawArea = new Rectangle(destRect.X + parent.X, destRect.Y + parent.Y, destRect.Width,
                        destRect.Height);
                    // Visibility is tested on a copy of the area enlarged by its own width and
                    // height. A tile is skipped only when it is well outside the layer-adjusted
                    // view.
                    var inflatedDrawArea = drawArea.WithInflate(drawArea.Width, drawArea.Height);

                    if (spriteBatch.IsSpriteVisible(inflatedDrawArea, ref spriteBatch.Camera.LayerAdjustedViewRect)) {
                        spriteBatch.Draw(tileInfo.texture, drawArea, tileInfo.srcRect, parent.DrawingColor,
                            tileInfo.angle, tileInfo.origin, tileInfo.flip, 0.0f);
                    }
                }
            } else if (tiles.Length != 0 && tiles[0].drawInfo != null) {
                for (var i = 0; i < tiles.Length; i++) {
                    var tileInfo = tiles[i];
                    var frame = tileInfo.drawInfo;
                    var destRect = tileInfo.destRect;
                    var drawArea = new Rectangle(destRect.X + parent.X, destRect.Y + parent.Y, destRect.Width,
                        destRect.Height);
                    var inflatedDrawArea = drawArea.WithInflate(drawArea.Width, drawArea.Height);

                    if (spriteBatch.IsSpriteVisible(inflatedDrawArea, ref spriteBatch.Camera.LayerAdjustedViewRect)) {
                        // Only the texture and source area come from the atlas frame. Angle,
                        // origin and flip still come from the tile.
                        spriteBatch.Draw(frame.texture, drawArea, frame.area, parent.DrawingColor,
                            tileInfo.angle, tileInfo.origin, tileInfo.flip, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Carries one tile's drawing data. It is ordered by zOrder so the whole array can be
        /// sorted.
        /// </summary>
        private struct TileInfo : IComparable<TileInfo> {
            public Texture2D texture;
            public Rectangle destRect;
            public Rectangle srcRect;
            public float angle;
            public SpriteEffects flip;
            public Vector2 origin;
            public int zOrder;
            public DrawInfo drawInfo;

            public int CompareTo(TileInfo other) {
                return zOrder.CompareTo(other.zOrder);
            }
        }

        /// <summary>
        /// Draws the same tiles as BigSetPiece.Draw for sprites returned by GetSprite. It reads
        /// setPiece.tiles on every draw, so it sees the array as LoadAdditionalContent last built
        /// it.
        /// </summary>
        private class BigSetPieceRenderer : TextureSpriteRenderer {
            private readonly BigSetPiece setPiece;

            public BigSetPieceRenderer(SpriteHandler spriteHandler, BigSetPiece setPiece) : base(spriteHandler) {
                this.setPiece = setPiece;
            }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent) {
                var tiles = setPiece.tiles;

                if (tiles.Length != 0 && tiles[0].drawInfo == null) {
                    for (var i = 0; i < tiles.Length; i++) {
                        var tileInfo = tiles[i];
                        var destRect = tileInfo.destRect;
                        var drawArea = new Rectangle(destRect.X + parent.X, destRect.Y + parent.Y, destRect.Width,
                            destRect.Height);
                        var inflatedDrawArea = drawArea.WithInflate(drawArea.Width, drawArea.Height);

                        if (spriteBatch.IsSpriteVisible(inflatedDrawArea, ref spriteBatch.Camera.LayerAdjustedViewRect)) {
                            spriteBatch.Draw(tileInfo.texture, drawArea, tileInfo.srcRect, parent.DrawingColor,
                                tileInfo.angle, tileInfo.origin, tileInfo.flip, 0.0f);
                        }
                    }
                } else if (tiles.Length != 0 && tiles[0].drawInfo != null) {
                    for (var i = 0; i < tiles.Length; i++) {
                        var tileInfo = tiles[i];
                        var frame = tileInfo.drawInfo;
                        var destRect = tileInfo.destRect;
                        var drawArea = new Rectangle(destRect.X + parent.X, destRect.Y + parent.Y, destRect.Width,
                            destRect.Height);
                        var inflatedDrawArea = drawArea.WithInflate(drawArea.Width, drawArea.Height);

                        if (spriteBatch.IsSpriteVisible(inflatedDrawArea, ref spriteBatch.Camera.LayerAdjustedViewRect)) {
                            spriteBatch.Draw(frame.texture, drawArea, frame.area, parent.DrawingColor,
                                tileInfo.angle, tileInfo.origin, tileInfo.flip, 0.0f);
                        }
                    }
                }
            }
        }
    }
}
