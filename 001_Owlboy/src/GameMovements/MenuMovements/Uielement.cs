/*
 * A base for menu elements drawn from the pause-menu bubble texture. The constructor installs a
 * generated renderer of the given size on the sprite and sizes the sprite to match. DrawTabPart
 * draws a piece of that texture ignoring scale and camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public abstract class UIElement : MenuSpriteAnimator
    {
        /// <summary>
        /// Tile size constants for subclasses that lay out the bubble texture.
        /// </summary>
        protected const int tileWidth = 6;
        protected const int tileHeight = 13;
        protected readonly Texture2D speechBubbleTexture;
        protected readonly GeneratedSpriteRenderer renderer;

        protected UIElement(MenuScreen screen, TextureSprite self, int width, int height) : base(screen, self)
        {
            speechBubbleTexture = TextureHandler.GetTexture("TitleScreen\\_Config\\pauseMenuBubble", CurrentLoadHandle);
            renderer = new GeneratedSpriteRenderer(_spriteHandler, self, width, height);
            self.SpriteRenderer = renderer;
            self.Width = width;
            self.Height = height;
            self.SetDestinationRectBounds(width, height);
            self.Visible = true;
        }

        protected void DrawTabPart(ScaledSpriteBatch spriteBatch, Rectangle dest, Rectangle src, bool flip = false,
            bool flipY = false)
        {
            // A horizontal flip takes priority: if both flags are set, only the horizontal flip is
            // applied.
            var effects = flip ? SpriteEffects.FlipHorizontally : flipY ? SpriteEffects.FlipVertically : SpriteEffects.None;
            spriteBatch.DrawIgnoreScaleAndCamera(speechBubbleTexture, dest, src, Color.White, 0f, Vector2.Zero, effects, 0f);
        }
    }
}
