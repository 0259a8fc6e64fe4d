/*
 * Casts a drop shadow under a sprite onto whatever floor lies below its bottom detector, from
 * tiles and obstacle sprites. NewUpdateShadow gathers nearby obstacle rectangles into a shared
 * static list, probes downward at three x positions with ProbeForYCollision, walks the shadow
 * edges left and right along the surface, narrows it with height and hands a thin rectangle to
 * ShadowRenderer. IsCollision classifies a single pixel as None, Nearby or Precise, first from the
 * tile map and then from the gathered rectangles.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class Shadow : SpriteAnimator
    {
        /// <summary>
        /// Read by IsCollision as a y limit: a platform sprite rectangle only counts when its top Y
        /// is at least maxHeight, so with the default 0 platforms at negative Y are ignored.
        /// </summary>
        protected int maxHeight;
        public Rectangle detectorRight;
        public Rectangle detectorLeft;
        public Rectangle detectorBottom;
        public Rectangle detectorTop;
        public ShadowRenderer ShadowRender;
        public Tile[,] collisionMap;
        public SortedList<string, Sprite> ObstacleList;
        public bool DisableShadow = false;
        public int ShadowOffsetY = 0;
        public bool forceShadow = false;

        public Shadow(SpriteHandler spriteHandler) : base(spriteHandler)
        {
            // If level is null here, ShadowRender stays null and Update draws nothing.
            if (level != null)
            {
                collisionMap = level.collisions;
                ShadowRender = level.shadowRender;
                ObstacleList = level.obstacleList;
            }
        }

        public Shadow(Level level, TextureSprite self) : base(level, self)
        {
            collisionMap = level.collisions;
            ShadowRender = level.shadowRender;

            // Detectors are 2-pixel strips on the collision box edges: for a definition (-8, -20,
            // 16, 20), bottom is (-8, 0, 16, 2), top (-8, -20, 16, 2), right (9, -19, 2, 20) and
            // left (-9, -19, 2, 20). Only detectorBottom is read in this class.
            detectorBottom = new Rectangle(
                self.collisionDefinition.X,
                self.collisionDefinition.Y + self.collisionDefinition.Height,
                self.collisionDefinition.Width,
                2);

            detectorTop = new Rectangle(
                self.collisionDefinition.X,
                self.collisionDefinition.Y,
                self.collisionDefinition.Width,
                2);


            detectorRight = new Rectangle(
                self.collisionDefinition.X + self.collisionDefinition.Width + 1,
                self.collisionDefinition.Y + 1,
                2,
                self.collisionDefinition.Height);


            detectorLeft = new Rectangle(
                self.collisionDefinition.X - 1,
                self.collisionDefinition.Y + 1,
                2,
                self.collisionDefinition.Height);

            ObstacleList = level.obstacleList;
        }


        /// <summary>
        /// Static, so every Shadow shares one list: NewUpdateShadow clears and refills it and
        /// IsCollision reads it, so one call must finish before another instance starts.
        /// </summary>
        static readonly FastClearList<CollisionInfo> collisionInfos = new FastClearList<CollisionInfo>();

        static readonly int[] xProbes = new int[3];

        public int MaxHeight
        {
            get { return maxHeight; }
            set { maxHeight = value; }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // forceShadow keeps the shadow while inactive; the sprite must also be fully opaque
            // and visible, and a renderer must be set.
            if (active || forceShadow)
            {
                if (ShadowRender != null && parent.Alpha >= 1 && parent.Visible && DisableShadow == false)
                    NewUpdateShadow(parent);
            }
        }

        protected void NewUpdateShadow(Sprite parent)
        {
            var maxTileSearchDistance = 100;

            var bottomDetector = detectorBottom.WithOffset(self.Pos);
            // The sprite search reaches the camera bottom or 100 pixels, whichever is larger,
            // though the floor probes below stop near 100.
            var searchRectHeight = Utility.Max(level.cam.Bottom() - bottomDetector.Top, maxTileSearchDistance);
            var searchRect = bottomDetector.WithHeight(searchRectHeight);

            var collidableSprites = level.col.GetCollidableSprites(searchRect);

            collisionInfos.Clear();

            for (int i = 0; i < collidableSprites.Count; i++)
            {
                Sprite sprite = collidableSprites[i];
                // Disabled or inactive obstacle sprites cast nothing; each obstacle rectangle is
                // moved to world space and keeps the sprite's precise position for sub-pixel
                // offsets.
                if (!sprite.ObstacleEnabled || !sprite.Active)
                    continue;

                foreach (var rect in sprite.ObstacleCollisionList)
                {
                    collisionInfos.Add(new CollisionInfo(rect.WithOffset(sprite.Pos), sprite.PrecisePos, sprite.IsPlatform));
                }
            }

            xProbes[0] = bottomDetector.Left;
            xProbes[1] = bottomDetector.Center.X;
            xProbes[2] = bottomDetector.Right;

            int lowestY = int.MaxValue;
            float collisionYOffset = float.MaxValue;

            for (int i = 0; i < xProbes.Length; i++)
            {
                var xProbe = xProbes[i];
                var startY = bottomDetector.Top;
                var maxY = bottomDetector.Top + maxTileSearchDistance;

                var floorY = ProbeForYCollision(xProbe, startY, maxY);
                if (floorY.HasValue == false)
                    continue;

                float floorYValue = floorY.Value;

                // A probe's floor is taken when it is above the current value; an equal value is
                // taken only by the last, right-hand probe. lowestY holds the chosen probe's x,
                // not a y.
                bool floorYValueEqual = i == xProbes.Length - 1 && floorYValue == collisionYOffset;

                if (floorYValue < collisionYOffset || floorYValueEqual)
                {
                    lowestY = xProbe;
                    collisionYOffset = Utility.Max(collisionYOffset, floorYValue);
                }
            }

            // collisionYOffset still at or above int.MaxValue means nothing was taken, and no
            // shadow is drawn.
            if (collisionYOffset >= int.MaxValue)
                return;

            var shadowLeft = lowestY;
            var shadowRight = lowestY;
            var yOffset = collisionYOffset;

            // Walk outward a pixel at a time: if the pixel at yOffset is not solid, try one pixel
            // lower; if that also fails, undo the step and stop. yOffset is not reset, so the
            // right walk starts from the depth the left walk reached.
            while (shadowLeft > bottomDetector.Left)
            {
                shadowLeft--;
                var probe = IsCollision(shadowLeft, (int)yOffset, true);
                if (!PreciseCollision(probe.ColType))
                {
                    yOffset++;
                    var next = IsCollision(shadowLeft, (int)yOffset, true);
                    if (!PreciseCollision(next.ColType))
                    {
                        shadowLeft++;
                        break;
                    }
                }
            }

            while (shadowRight < bottomDetector.Right)
            {
                shadowRight++;
                var probe = IsCollision(shadowRight, (int)yOffset, true);
                if (!PreciseCollision(probe.ColType))
                {
                    yOffset++;
                    var next = IsCollision(shadowRight, (int)yOffset, true);
                    if (!PreciseCollision(next.ColType))
                    {
                        shadowRight--;
                        break;
                    }
                }
            }

            var yDistance = collisionYOffset - bottomDetector.Top;
            // The shadow narrows with height: width 16 at 50 pixels down trims 8 * 0.5 = 4 per
            // side, and at 100 pixels it trims 8, so if both walks reached the detector edges
            // nothing is drawn.
            var side = (int)Math.Ceiling(bottomDetector.Width / 2f);
            var sideDenom = maxTileSearchDistance;
            var sideDis = yDistance / sideDenom;
            var sideOffsetX = (int)(side * sideDis);


            shadowLeft += sideOffsetX;
            shadowRight -= sideOffsetX;

            if (shadowRight > shadowLeft)
            {
                // A 2-pixel-tall strip whose top is 3 pixels above the floor, moved by
                // ShadowOffsetY.
                var shadowRect = new RectangleF(
                    shadowLeft,
                    collisionYOffset - 3 + ShadowOffsetY,
                    shadowRight - shadowLeft,
                    2);

                ShadowRender.AddShadow(shadowRect);
            }
        }

        private Option<float> ProbeForYCollision(int x, int startY, int maxY)
        {
            int floorY = int.MaxValue;
            bool found = false;
            float yOffset = 0f;
            bool gotOut = false;

            // Scans down in 16-pixel bands, coarse-testing the band start and the next band; a
            // Nearby hit in either starts a per-pixel precise scan of this band, and the first
            // Precise pixel ends both loops. A band with no Precise pixel is passed over.
            for (int y = startY; y < maxY && !gotOut; y += 16)
            {
                var colProbe = IsCollision(x, y);
                var colProbeNext = IsCollision(x, y + 16);

                if (NearbyCollision(colProbe.ColType) || NearbyCollision(colProbeNext.ColType))
                {
                    floorY = y;
                    for (; floorY < y + 16 && !found; floorY++)
                    {
                        colProbe = IsCollision(x, floorY, true);
                        if (colProbe.ColType == ColType.Precise)
                        {
                            gotOut = true;
                            found = true;
                            yOffset = colProbe.yOffset;
                        }
                    }
                }
            }

            // The inner for loop increments floorY once more after the hit sets found, so this
            // brings it back to the hit row: a hit at 121 leaves floorY 122, returned as 121 plus
            // the sub-pixel yOffset.
            floorY--;

            return (found) ? floorY + yOffset : default(Option<float>);
        }

        private bool PreciseCollision(ColType colType)
        {
            return colType == ColType.Precise;
        }

        private bool NearbyCollision(ColType colType)
        {
            return colType == ColType.Nearby;
        }

        struct CollisionInfo
        {
            public readonly bool isPlatform;
            /// <summary>
            /// Holds the full precise position, but only the fractional part of its Y is read.
            /// </summary>
            public Vector2 subPixelOffset;
            public Rectangle colRect;

            public CollisionInfo(Rectangle colRect, Vector2 precisePos, bool isPlatform)
            {
                this.colRect = colRect;
                this.isPlatform = isPlatform;
                this.subPixelOffset = precisePos;
            }
        }

        enum ColType
        {
            /// <summary>
            /// None means no hit; Nearby means something collidable is here but this pixel does not
            /// count as floor, or the test was coarse; Precise means the pixel itself is floor.
            /// </summary>
            None,
            Nearby,
            Precise,
        }

        struct ColResult
        {
            public ColType ColType;
            public float yOffset;
            public ColResult(ColType colType, float yOffset = 0f)
            {
                this.ColType = colType;
                this.yOffset = yOffset;
            }
        }

        private ColResult IsCollision(int x, int y, bool precise = false)
        {
            Tile tile = level.col.GetTileAt(x, y);
            // Only floor tiles are judged here; other tiles, and floor tiles that are neither
            // obstacle nor platform, fall through to the sprite rectangles.
            if (tile != null && tile.isFloor)
            {
                // Coarse mode never returns Precise from a tile: any floor tile is Nearby.
                if (!precise)
                {
                    return new ColResult(ColType.Nearby);
                }

                if (tile.colType == CollisionType.Obstacle)
                {
                    if (tile.collisionMap == null)
                        return new ColResult(ColType.Precise);

                    // Local pixel coordinates inside the tile divide by 16 and multiply back by
                    // Tile.tileHeight for both axes, and the map is indexed row first as [localY,
                    // localX].
                    int xOffset = x / 16;
                    int localX = x - (xOffset * Tile.tileHeight);

                    int yOffset = y / 16;
                    int localY = y - (yOffset * Tile.tileHeight);

                    if (tile.collisionMap[localY, localX])
                    {
                        return new ColResult(ColType.Precise);
                    }
                    return new ColResult(ColType.Nearby);
                }

                if (tile.colType == CollisionType.Platform)
                {
                    int yOffset = y / 16;
                    int localY = y - yOffset * Tile.tileHeight;

                    if (tile.collisionMap != null)
                    {
                        int xOffset = x / 16;
                        int localX = x - (xOffset * Tile.tileHeight);

                        // A platform pixel is Precise when it is solid on the tile's first row, or
                        // solid with the pixel above it also solid; a platform tile without a map
                        // is solid only on row 0, and anything else on it is Nearby.
                        bool plusYPlusX = (localY == 0 && tile.collisionMap[localY, localX]);
                        bool minusYPlusX = (localY > 0 && tile.collisionMap[localY, localX] == true && tile.collisionMap[localY - 1, localX] == true);

                        if (plusYPlusX || minusYPlusX)
                            return new ColResult(ColType.Precise);
                    }
                    else if (localY == 0)
                    {
                        return new ColResult(ColType.Precise);
                    }

                    return new ColResult(ColType.Nearby);
                }
            }


            for (int i = 0; i < collisionInfos.Count; i++)
            {
                CollisionInfo collision = collisionInfos[i];
                if (collision.colRect.Contains(x, y))
                {
                    if (collision.isPlatform)
                    {
                        // Platform rectangles failing the maxHeight test are skipped and the
                        // search moves to the next rectangle; a platform is Precise only on its
                        // top row, and the rest of it is Nearby.
                        if (maxHeight <= collision.colRect.Y)
                        {
                            // The fraction of the sprite's precise Y lets the floor sit between
                            // pixels; C# % keeps the sign of the dividend, so a Y of -3.25 gives
                            // -0.25.
                            float subPixelOffsetYModulo = collision.subPixelOffset.Y % 1;
                            if (y == collision.colRect.Top)
                            {
                                if (!precise)
                                {
                                    return new ColResult(ColType.Nearby, subPixelOffsetYModulo);
                                }

                                return new ColResult(ColType.Precise, subPixelOffsetYModulo);
                            }

                            return new ColResult(ColType.Nearby, subPixelOffsetYModulo);
                        }                        
                    }
                    else
                    {
                        float subPixelOffsetYModulo = collision.subPixelOffset.Y % 1;
                        if (!precise)
                        {
                            return new ColResult(ColType.Nearby, subPixelOffsetYModulo);
                        }

                        return new ColResult(ColType.Precise, subPixelOffsetYModulo);
                    }
                }
            }

            return new ColResult(ColType.None);
        }
    }
}
