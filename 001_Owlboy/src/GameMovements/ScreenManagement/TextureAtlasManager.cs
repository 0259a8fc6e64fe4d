/*
 * Packs small texture frames into 2048×2048 atlas pages, grouped by name, and later either bakes
 * those pages to PNG files or loads or draws them at run time. AddFrame routes a frame to its
 * named AtlasGroup, which asks each TextureAtlasBuilder in turn to place it row by row and opens a
 * new builder, i.e. a new page, when none has room. The DrawInfo returned at that moment is a
 * shared object whose texture is null and whose area is empty until Render or Load fills them in
 * place, so callers see a usable texture only after the atlases are rendered or loaded.
 * GetDrawInfo resolves a FrameID through group, page and frame indices.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Owlboy.GameMovements.ScreenManagement
{
    public class TextureAtlasManager
    {
        /// <summary>
        /// Size of each page's render target and the limit the packer fills; a page's final texture
        /// is cropped to the area its frames use.
        /// </summary>
        public const int Width = 2048;
        public const int Height = 2048;

        /// <summary>
        /// Maps a group name to its index in atlasGroups, which is the value FrameID.groupIndex
        /// refers to.
        /// </summary>
        private readonly Dictionary<string, int> groups;
        private readonly List<AtlasGroup> atlasGroups;
        private readonly SpriteHandler spriteHandler;
        private readonly List<(TextureSprite sprite, DrawInfo draws)> spritesToAtlas;
        private bool rendered;

        public TextureAtlasManager(SpriteHandler spriteHandler)
        {
            this.spriteHandler = spriteHandler;
            groups = new Dictionary<string, int>();
            atlasGroups = new List<AtlasGroup>();
            spritesToAtlas = new List<(TextureSprite sprite, DrawInfo draws)>();
        }

        public void Atlas(string group, TextureSprite sprite)
        {
        }

        public DrawInfo AddFrame(string groupName, Frame frame)
        {
            // Frames whose texture exceeds 500 pixels on either side skip the atlas and draw
            // straight from their own texture, using the frame's source rectangle.
            if (frame.texture.Height > 500 || frame.texture.Width > 500)
            {
                return new DrawInfo(
                    frame.texture,
                    frame.sourceRect
                );
            }

            // A new name gets the next index, atlasGroups.Count, so group indices follow the order
            // in which names first appear.
            var indexOption = Option.GetMaybe(groups, groupName);
            int index;
            AtlasGroup group;

            if (!indexOption.HasValue)
            {
                index = atlasGroups.Count;
                groups[groupName] = index;
                group = new AtlasGroup(spriteHandler, groupName);
                atlasGroups.Add(group);
            }
            else
            {
                index = indexOption.Value;
                group = atlasGroups[index];
            }

            return group.AddFrame(frame);
        }

        public DrawInfo GetDrawInfo(FrameID frame)
        {
            // groupIndex picks the group, which then uses atlasIndex and frameIndex; an index out
            // of range throws from the list.
            var group = atlasGroups[frame.groupIndex];
            return group.GetDrawInfo(frame);
        }

        public void GenerateAndSaveAtlases(ScaledSpriteBatch sb, string basePath)
        {
            if (atlasGroups.Count <= 0) return;
            // The sprite batch is begun once around all groups, and one full-size render target is
            // shared by every page of every group.
            sb.BeginDefault();
            GraphicsDevice graphicsDevice = sb.GraphicsDevice;
            using (var renderTarget = new RenderTarget2D(graphicsDevice, Width, Height))
            {
                foreach (var group in atlasGroups)
                {
                    group.GenerateAndSaveAtlasGroup(sb, renderTarget, basePath);
                }
            }

            sb.End();
        }

        /// <summary>
        /// Copy buffer sized for a full page, so any cropped page area (at most Width × Height
        /// colours) fits; being static, it is reused by every builder.
        /// </summary>
        private static readonly Color[] textureColorArray = new Color[Width * Height];

        public void RenderAtlases(ScaledSpriteBatch sb)
        {
            // rendered makes this run once; without it a second call would load or draw every page
            // again and append it to each group's atlases a second time.
            if (rendered) return;
            if (atlasGroups.Count > 0)
            {
                var device = GameInfo.ScreenManager.GraphicsDevice;

                using (var renderTarget = new RenderTarget2D(device, Width, Height))
                {
                    foreach (var group in atlasGroups)
                    {
                        group.RenderAtlases(sb, renderTarget);
                    }
                }
            }

            rendered = true;
        }

        public void Dispose()
        {
            foreach (var atlas in atlasGroups)
            {
                atlas.Dispose();
            }
        }

        private class AtlasGroup
        {
            /// <summary>
            /// atlasBuilders and atlases run in step: the page at position i of atlases comes from
            /// builder i, and GetDrawInfo indexes atlases by FrameID.atlasIndex.
            /// </summary>
            private readonly List<TextureAtlasBuilder> atlasBuilders;
            private readonly List<TextureAtlas> atlases;
            private readonly SpriteHandler spriteHandler;
            private string name;

            public AtlasGroup(SpriteHandler spriteHandler, string name)
            {
                this.name = name;
                this.spriteHandler = spriteHandler;
                atlasBuilders = new List<TextureAtlasBuilder>();
                atlases = new List<TextureAtlas>();
            }

            public DrawInfo AddFrame(Frame frame)
            {
                // Earlier pages are tried first, so a frame goes to the first page with room, or
                // gets back the DrawInfo it already has on a page that holds it.
                foreach (var atlasBuilder in atlasBuilders)
                {
                    var maybeDrawInfo = atlasBuilder.TryAddFrame(frame);
                    if (!maybeDrawInfo.HasValue) continue;
                    var drawInfo = maybeDrawInfo.Value;
                    return drawInfo;
                }

                // No page had room, so a fresh empty page is opened; if even that refuses the
                // frame, it is larger than a page and an exception is thrown.
                var newAtlasBuilder = new TextureAtlasBuilder(spriteHandler);
                atlasBuilders.Add(newAtlasBuilder);
                var res = newAtlasBuilder.TryAddFrame(frame);
                if (!res.HasValue)
                {
                    throw new ArgumentException("The texture was too large to add to an atlas.");
                }

                return res.Value;
            }

            public void GenerateAndSaveAtlasGroup(
                ScaledSpriteBatch sb,
                RenderTarget2D renderTarget,
                string basePath
            )
            {
                // index counts pages within this group and goes into the file name; for example,
                // page 2 of group "g" in level "L" is saved as L-g-2.png.
                var index = 0;
                foreach (var atlasBuilder in atlasBuilders)
                {
                    var textureAtlas = atlasBuilder.Render(sb, renderTarget, index, name);
                    var outputPath = atlasBuilder.GetPath(name, index, basePath);

                    using (FileStream outputStream = File.OpenWrite(outputPath))
                    {
                        textureAtlas.texture.SaveAsPng(
                            outputStream,
                            textureAtlas.texture.Width,
                            textureAtlas.texture.Height
                        );
                    }

                    atlases.Add(textureAtlas);
                    index++;
                }
            }

            public void RenderAtlases(ScaledSpriteBatch sb, RenderTarget2D renderTarget)
            {
                var index = 0;
                foreach (var atlasBuilder in atlasBuilders)
                {
                    // A baked image found by Load takes precedence; only when Load returns null is
                    // the page drawn now from the source textures.
                    var textureAtlas = atlasBuilder.Load(name, index);
                    if (textureAtlas == null)
                    {
                        textureAtlas = atlasBuilder.Render(sb, renderTarget, index, name);
                    }

                    atlases.Add(textureAtlas);
                    index++;
                }
            }

            public DrawInfo GetDrawInfo(FrameID frameID)
            {
                if (atlases == null)
                {
                    throw new ArgumentException(
                        "Need to render the atlases before trying to get draw info."
                    );
                }

                var atlas = atlases[frameID.atlasIndex];
                return atlas.GetFrame(frameID);
            }

            public void Dispose()
            {
                foreach (var atlas in atlases)
                {
                    atlas.Dispose();
                }
            }
        }

        private class TextureAtlasBuilder
        {
            private readonly List<AtlasPositionInfo> atlasPositionInfos;
            /// <summary>
            /// Keyed by the Frame value (texture plus source rectangle), so adding the same region
            /// to this page again hands back the same DrawInfo object instead of placing it twice.
            /// </summary>
            private readonly Dictionary<Frame, AtlasPositionInfo> alreadyInAtlas;
            private readonly SpriteHandler spriteHandler;

            /// <summary>
            /// Packing cursor: usedX is where the next frame starts in the current row, usedY is
            /// that row's top, and nextY is the lowest bottom (plus gap) of any frame placed so
            /// far, where the next row will start.
            /// </summary>
            private int usedX;
            private int usedY;
            private int nextY;

            public TextureAtlasBuilder(SpriteHandler spriteHandler)
            {
                this.spriteHandler = spriteHandler;
                atlasPositionInfos = new List<AtlasPositionInfo>();
                alreadyInAtlas = new Dictionary<Frame, AtlasPositionInfo>();
            }

            public Option<DrawInfo> TryAddFrame(Frame frame)
            {
                if (alreadyInAtlas.TryGetValue(frame, out var atlasPositionInfo))
                {
                    return atlasPositionInfo.drawInfo;
                }

                // Each frame takes its size plus a one-pixel gap and fits only if that is strictly
                // less than the free space; with usedX 2000, a 60-pixel-wide frame needs 61 but
                // has 48, so it goes to a new row.
                var availableHorizontal = Width - usedX;
                var sourceRect = frame.sourceRect;
                var fitsHorizontal = availableHorizontal > sourceRect.Width + 1;

                var availableVertical = Height - nextY;
                // The vertical test measures from nextY, not usedY, so a frame joins the current
                // row only if it would also fit as the start of the next one.
                var fitsVertical = availableVertical > sourceRect.Height + 1;

                if (fitsHorizontal && fitsVertical)
                {
                    var texture = frame.texture;
                    var positionInAtlas = new Point(usedX, usedY);
                    var newAtlasPositionInfo = new AtlasPositionInfo(
                        texture,
                        sourceRect,
                        positionInAtlas
                    );
                    usedX += sourceRect.Width + 1;
                    // nextY grows to cover the tallest frame in the current row.
                    nextY = Math.Max(usedY + sourceRect.Height + 1, nextY);
                    atlasPositionInfos.Add(newAtlasPositionInfo);
                    alreadyInAtlas[frame] = newAtlasPositionInfo;
                    return newAtlasPositionInfo.drawInfo;
                }

                // New row: with nextY 100, a 60×40 frame is placed at (0, 100), usedX becomes 61
                // and nextY 141.
                if (fitsVertical)
                {
                    var texture = frame.texture;
                    usedX = 0;
                    usedY = nextY;
                    nextY = usedY + sourceRect.Height + 1;
                    var positionInAtlas = new Point(usedX, usedY);
                    var newAtlasPositionInfo = new AtlasPositionInfo(
                        texture,
                        sourceRect,
                        positionInAtlas
                    );
                    usedX += sourceRect.Width + 1;
                    atlasPositionInfos.Add(newAtlasPositionInfo);
                    alreadyInAtlas[frame] = newAtlasPositionInfo;
                    return newAtlasPositionInfo.drawInfo;
                }

                // The page is full; the default Option has no value, which AtlasGroup.AddFrame
                // checks with HasValue before trying the next builder.
                return default;
            }

            public string GetAssetPath(string name, int index)
            {
                // One static builder is shared by all instances and cleared first, so each call
                // yields <levelName>-<name>-<index> under BakedAtlases with no extension; Load
                // passes this to TextureHandler and GetPath adds .png.
                fileName.Clear();
                fileName.Append(GameInfo.levelName);
                fileName.Append("-");
                fileName.Append(name);
                fileName.Append("-");
                fileName.Append(index);
                return Path.Combine("BakedAtlases", fileName.ToString());
            }

            public string GetPath(string name, int index, string basePath)
            {
                return Path.Combine(basePath, "Data", "Textures", GetAssetPath(name, index) + ".png");
            }

            private static StringBuilder fileName = new StringBuilder();

            public TextureAtlas Load(string name, int index)
            {
                // Areas come from this builder's own packing, so the baked image lines up only if
                // it was made from the same frames added in the same order.
                var assetPath = GetAssetPath(name, index);
                Texture2D texture;
                try
                {
                    texture = TextureHandler.GetTexture(assetPath, spriteHandler.LoadHandle);
                }
                catch (IOException)
                {
                    // No baked image for this page: null lets RenderAtlases draw it at run time.
                    return null;
                }

                var width = 0;
                var height = 0;

                var drawInfos = new List<DrawInfo>();

                foreach (var positionInfo in atlasPositionInfos)
                {
                    var position = positionInfo.positionInAtlas;
                    var rect = positionInfo.sourceRectangle;
                    var area = new Rectangle(position.X, position.Y, rect.Width, rect.Height);
                    width = Utility.Min(width, area.Right);
                    height = Utility.Min(height, area.Bottom);

                    // Updating the shared DrawInfo in place makes the object handed out earlier by
                    // TryAddFrame point at the loaded page.
                    var drawInfo = positionInfo.drawInfo;
                    drawInfo.texture = texture;
                    drawInfo.area = area;
                    drawInfos.Add(drawInfo);
                }

                return new TextureAtlas(texture, drawInfos);
            }

            public TextureAtlas Render(
                ScaledSpriteBatch spriteBatch,
                RenderTarget2D renderTarget,
                int index,
                string name
            )
            {
                var device = spriteBatch.GraphicsDevice;

                // Frames are drawn onto the shared full-size target, cleared to transparent so the
                // previous page's pixels don't show through.
                var oldRenderTarget = spriteBatch.SwitchToRenderTarget(renderTarget);

                device.Clear(Color.Transparent);

                // First pass finds the used extent, the largest right and bottom edge of any
                // placed frame; frames ending at x 300 and y 120 give a 300×120 texture.
                var width = 0;
                var height = 0;

                foreach (var positionInfo in atlasPositionInfos)
                {
                    var position = positionInfo.positionInAtlas;
                    var rect = positionInfo.sourceRectangle;
                    var area = new Rectangle(position.X, position.Y, rect.Width, rect.Height);
                    width = Math.Max(width, area.Right);
                    height = Math.Max(height, area.Bottom);
                }

                var texture = TextureHandler.GenerateTexture(width, height, spriteHandler.LoadHandle);
                var drawInfos = new List<DrawInfo>();
                foreach (var positionInfo in atlasPositionInfos)
                {
                    var position = positionInfo.positionInAtlas;
                    var rect = positionInfo.sourceRectangle;
                    var newArea = new Rectangle(position.X, position.Y, rect.Width, rect.Height);

                    spriteBatch.DrawIgnoreScaleAndCamera(
                        positionInfo.sourceTexture,
                        newArea,
                        rect,
                        Color.White
                    );

                    // As in Load, the DrawInfo handed out earlier now names the new texture and
                    // the frame's area on it.
                    var drawInfo = positionInfo.drawInfo;
                    drawInfo.texture = texture;
                    drawInfo.area = newArea;
                    drawInfos.Add(drawInfo);
                }

                // Restores the previous target; this call returns the target active until now, the
                // page just drawn, which is read back below.
                var pageTarget = spriteBatch.SwitchToRenderTarget(oldRenderTarget);
                var usedArea = new Rectangle(0, 0, width, height);

                var numColors = usedArea.Width * usedArea.Height;

                // Only the top-left width × height block is copied, 36000 colours in the 300×120
                // case, from the render target through the static buffer into the cropped texture.
                pageTarget.GetData(0, usedArea, textureColorArray, 0, numColors);
                texture.SetData(0, usedArea, textureColorArray, 0, numColors);

                return new TextureAtlas(texture, drawInfos);
            }

            private struct AtlasPositionInfo
            {
                /// <summary>
                /// Created with a null texture and Rectangle.Empty and handed out by TryAddFrame;
                /// Render or Load fills it in later. Because DrawInfo is a class, copies of this
                /// struct share the same object.
                /// </summary>
                public readonly DrawInfo drawInfo;

                public readonly Texture2D sourceTexture;
                public readonly Rectangle sourceRectangle;
                public readonly Point positionInAtlas;

                public AtlasPositionInfo(
                    Texture2D sourceTexture,
                    Rectangle sourceRectangle,
                    Point positionInAtlas
                )
                {
                    this.sourceTexture = sourceTexture;
                    this.sourceRectangle = sourceRectangle;
                    this.positionInAtlas = positionInAtlas;
                    drawInfo = new DrawInfo(null, Rectangle.Empty);
                }
            }
        }
    }

    public struct FrameID
    {
        /// <summary>
        /// groupIndex indexes the manager's groups, atlasIndex a page within that group, and
        /// frameIndex the page's DrawInfo list, which follows the order frames were placed on the
        /// page.
        /// </summary>
        public int groupIndex;
        public int atlasIndex;
        public int frameIndex;

        public FrameID(int groupIndex, int atlasIndex, int frameIndex)
        {
            this.groupIndex = groupIndex;
            this.atlasIndex = atlasIndex;
            this.frameIndex = frameIndex;
        }
    }

    public class TextureAtlas
    {
        private readonly List<DrawInfo> drawInfos;
        public Texture2D texture;

        public TextureAtlas(Texture2D texture, List<DrawInfo> drawInfos)
        {
            this.texture = texture;
            this.drawInfos = drawInfos;
        }

        public DrawInfo GetFrame(FrameID id)
        {
            return drawInfos[id.frameIndex];
        }

        public void Dispose()
        {
            texture.Dispose();
            texture = null;
        }
    }

    public struct Frame
    {
        public Texture2D texture;
        public Rectangle sourceRect;

        public Frame(Texture2D texture, Rectangle sourceRect)
        {
            this.texture = texture;
            this.sourceRect = sourceRect;
        }
    }

    /// <summary>
    /// Where to draw a frame from: a texture and the rectangle inside it; for atlased frames both
    /// are set later, when the page is rendered or loaded.
    /// </summary>
    public class DrawInfo
    {
        public Texture2D texture;
        public Rectangle area;

        public DrawInfo() { }

        public DrawInfo(Texture2D texture, Rectangle area)
        {
            this.texture = texture;
            this.area = area;
        }
    }
}
