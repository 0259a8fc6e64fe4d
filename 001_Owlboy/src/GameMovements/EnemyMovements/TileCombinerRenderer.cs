using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Draws the backdrop tiles of an ITileCombiner as one image. The owner puts its sprite in the
    /// layer's RendertargetModifiedSprites, so CreateRenderTargets composes the tiles into a render
    /// target once; Draw puts that image where the tiles were, moved by as much as the sprite moved
    /// from the combiner's Origin. A non-empty render rectangle limits the image to that area. Copies
    /// (AddTargetSprite, CopyTo) share this renderer and so its image.
    /// </summary>
    public class TileCombinerRenderer : TextureSpriteRenderer
    {
        private readonly ITileCombiner combiner;
        private readonly Rectangle area;
        private readonly List<TextureSprite> targets = new List<TextureSprite>();
        private RenderTarget2D renderTarget;

        public TileCombinerRenderer(Level level, ITileCombiner combiner, Rectangle renderRect) : base(level.sprites)
        {
            this.combiner = combiner;
            area = renderRect;
            if (area == Rectangle.Empty && combiner.Tiles.Length > 0)
            {
                // Without a render rectangle the image covers all the tiles.
                int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
                foreach (var tile in combiner.Tiles)
                {
                    var box = tile.GetRealBackdropBoundingBox();
                    left = Math.Min(left, box.Left);
                    top = Math.Min(top, box.Top);
                    right = Math.Max(right, box.Right);
                    bottom = Math.Max(bottom, box.Bottom);
                }
                area = new Rectangle(left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// The sprite draws the combined image from now on, at its own position.
        /// </summary>
        public void AddTargetSprite(TextureSprite target)
        {
            target.SpriteRenderer = this;
            target.SetDestinationRectBounds(area.Width, area.Height);
            targets.Add(target);
        }

        /// <summary>
        /// Like AddTargetSprite, and moves the sprite to the combiner's origin, so the image stands
        /// where the tiles stood.
        /// </summary>
        public void CopyTo(TextureSprite target)
        {
            AddTargetSprite(target);
            target.SetPosition(combiner.Origin);
        }

        public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
        {
            base.CreateRenderTargets(sb, parent);
            if (renderTarget != null && !renderTarget.IsDisposed)
            {
                return;
            }

            renderTarget = TextureHandler.GenerateRenderTarget(area.Width, area.Height, spriteHandler.GameScreen.LoadHandle);
            if (!targets.Contains(parent as TextureSprite))
            {
                parent.SetDestinationRectBounds(area.Width, area.Height);
            }

            RenderTarget2D previous = SwitchToRenderTarget(sb, renderTarget, BlendState.NonPremultiplied);
            sb.GraphicsDevice.Clear(Color.Transparent);
            var tiles = combiner.Tiles;
            var textures = combiner.Textures;
            for (var i = 0; i < tiles.Length; i++)
            {
                var tile = tiles[i];
                var dest = new Rectangle(tile.destRect.X - area.X, tile.destRect.Y - area.Y, tile.destRect.Width, tile.destRect.Height);
                sb.DrawIgnoreScaleAndCamera(textures[i], dest, tile.sourceRect, tile.tint, tile.angle, tile.origin, tile.effects, 0f);
            }
            SwitchToRenderTarget(sb, previous);
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            DrawTinted(spriteBatch, parent, parent.DrawingColor);
        }

        /// <summary>
        /// A sprite whose destination rectangle was made smaller (melting ice) shows only that much
        /// of the image, from its top left.
        /// </summary>
        public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
        {
            if (renderTarget == null || renderTarget.IsDisposed)
            {
                return;
            }

            var size = parent.DestinationRect;
            var width = size.Width > 0 && size.Width < area.Width ? size.Width : area.Width;
            var height = size.Height > 0 && size.Height < area.Height ? size.Height : area.Height;
            var x = parent.X + area.X - (int)combiner.Origin.X;
            var y = parent.Y + area.Y - (int)combiner.Origin.Y;
            spriteBatch.Draw(renderTarget, new Rectangle(x, y, width, height), new Rectangle(0, 0, width, height), tint);
        }
    }
}
