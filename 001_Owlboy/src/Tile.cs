/*
 * BackdropTile holds draw data for a decorative tile and computes its bounding box under rotation
 * and horizontal flip. Tile describes one 16×16 cell of a collision image: loadTexture shares
 * textures through TileCache by image name and, for fineDetection tiles, gets a per-pixel solid
 * map through TileManipulation. TileManipulation builds that map from pixel alpha and caches it by
 * cell position, so later tiles at the same cell reuse the same array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Owlboy.GameMovements.Movements;

namespace Owlboy
{
    public struct BackdropTile
    {
        public Rectangle sourceRect;
        public Rectangle destRect;
        public GameMovements.ScreenManagement.DrawInfo drawInfo;
        public Texture2D texture;
        public SpriteEffects effects;
        public float angle;
        public Vector2 origin;
        public Color tint;
        public int shaderNum;
        public bool visible;
        public bool repeatX;
        public bool repeatY;

        /// <summary>
        /// With an angle, the local rectangle is rotated around origin and moved to destRect's
        /// position before its bounding box is taken. For a flipped tile the origin is mirrored
        /// first, for example width 32 and origin.X 4 give 28. The box is then moved left by the
        /// width, which happens even when the angle is 0.
        /// </summary>
        public Rectangle GetRealBackdropBoundingBox()
        {
            // A flipped tile mirrors a local copy of origin, so the stored origin stays as it is
            // and every call gives the same box.
            Vector2 origin = this.origin;
            if (effects == SpriteEffects.FlipHorizontally)
            {
                origin = new Vector2(destRect.Width - origin.X, origin.Y);
            }

            Rectangle backdropBoundingBox = destRect;
            if (angle != 0)
            {
                Matrix translateToOrigin = Matrix.CreateTranslation(new Vector3(-origin, 0f));
                Matrix rotation = Matrix.CreateRotationZ(angle);
                Matrix translateFromOrigin = Matrix.CreateTranslation(new Vector3(origin, 0f));
                Matrix translateToDestination = Matrix.CreateTranslation(
                    new Vector3(new Vector2(destRect.X, destRect.Y), 0f));

                Matrix transform = translateToOrigin * rotation * translateFromOrigin * translateToDestination;

                backdropBoundingBox = Collisions.CalculateBoundingRectangle(new Rectangle(0, 0, destRect.Width, destRect.Height), transform);
            }

            if (effects == SpriteEffects.FlipHorizontally)
            {
                backdropBoundingBox.X -= destRect.Width;
            }

            return backdropBoundingBox;
        }
    }

    public class Tile
    {
        /// <summary>
        /// Shared by every Tile and keyed by image name, so each collision image is loaded once.
        /// </summary>
        public static Dictionary<string, Texture2D> TileCache = new Dictionary<string, Texture2D>();
        private string colImageString;
        private Texture2D collisionImage;
        public Rectangle colSourceRect;
        public CollisionType colType;
        public bool fineDetection;
        public bool slope;
        public bool isFloor;
        public bool isThorn;
        /// <summary>
        /// Indexed [y, x], true where the pixel is solid; stays null until loadTexture runs for a
        /// fineDetection tile.
        /// </summary>
        public bool[,] collisionMap;

        public static readonly int tileWidth = 16;
        public static readonly int tileHeight = 16;
        public static readonly int tileImageWidth = 64;
        public static readonly int tileImageHeight = 64;

        public Tile(string colImage, int row, int col, CollisionType ctype, bool fDetection, bool isSlope)
        {
            colImageString = colImage;
            // row and col pick the cell, so row 2, col 3 gives the rectangle (48, 32, 16, 16).
            colSourceRect = new Rectangle(col * tileWidth, row * tileHeight, tileWidth, tileHeight);
            colType = ctype;
            fineDetection = fDetection;
            collisionMap = null;
            slope = isSlope;
        }

        public Texture2D CollisionTexture
        {
            get { return collisionImage; }
        }

        /// <summary>
        /// Must run before CollisionTexture is used or FillCollision is called, since both rely on
        /// collisionImage being set.
        /// </summary>
        public void loadTexture()
        {
            if(!TileCache.ContainsKey(colImageString))
            {
                collisionImage = TextureHandler.LoadSharedTexture(colImageString);
                TileCache.Add(colImageString, collisionImage);
            }
            else
            {
                collisionImage = TileCache[colImageString];
            }

            // The map is built only once; calling again leaves an existing map as it is.
            if (fineDetection && collisionMap == null)
            {
                collisionMap = new bool[tileHeight, tileWidth];
                TileManipulation.FillCollision(this);
            }
        }
    }

    public class TileManipulation
    {
        /// <summary>
        /// Indexed [cellX, cellY], covering cells 0 to 15 on each axis; 0 means nothing is cached,
        /// and any other value is the list index plus one.
        /// </summary>
        private static int[,] collisionMapLocations = new int[16,16];
        private static List<bool[,]> cachedCollisionMaps = new List<bool[,]>();

        public static bool[,] GetCachedCollisionMap(int x, int y)
        {
            // Pixel coordinates become cell coordinates, for example x 48 and y 32 give cell (3,
            // 2).
            int tileX = x / Tile.tileWidth;
            int tileY = y / Tile.tileHeight;

            if(collisionMapLocations[tileX, tileY] != 0)
                return cachedCollisionMaps[collisionMapLocations[tileX, tileY] - 1];

            return null;
        }

        public static void SaveCollisionMapToCache(int x, int y, bool[,] collisionMap)
        {
            int tileX = x / Tile.tileWidth;
            int tileY = y / Tile.tileHeight;

            cachedCollisionMaps.Add(collisionMap);
            int index = cachedCollisionMaps.Count - 1;
            collisionMapLocations[tileX, tileY] = index + 1;
        }

        /// <summary>
        /// Each pixel is read with its own GetData call: alpha 0 is open and anything else is
        /// solid. The cache key is the cell position only, not the image name.
        /// </summary>
        public static void FillCollision(Tile tile)
        {
            var cachedCollisionMap = GetCachedCollisionMap(tile.colSourceRect.X, tile.colSourceRect.Y);

            if(cachedCollisionMap == null)
            {
                for (int i = 0; i < Tile.tileHeight; i++)
                {
                    for (int j = 0; j < Tile.tileWidth; j++)
                    {
                        Rectangle boundingBox = new Rectangle(tile.colSourceRect.X + j, tile.colSourceRect.Y + i, 1, 1);
                        Color[] colors = { new Color(255, 255, 255, 255) };
                        tile.CollisionTexture.GetData(0, boundingBox, colors, 0, 1);
                        if (colors[0].A == 0)
                        {
                            tile.collisionMap[i, j] = false;
                        }
                        else
                        {
                             tile.collisionMap[i, j] = true;
                        }
                    }
                }

                SaveCollisionMapToCache(tile.colSourceRect.X, tile.colSourceRect.Y, tile.collisionMap);
            }
            else
            {
                // The array allocated in loadTexture is replaced by the shared cached one, so
                // changing one tile's map changes it for every tile at that cell.
                tile.collisionMap = cachedCollisionMap;
            }

        }
    }
}
