/*
 * Draws a stamina bar just above and to the left of the hero, built from slices of the "GUI"
 * texture sheet, when the stamina-bar option is on. Draw closes the caller's sprite batch and
 * reopens it with non-premultiplied blending. It then draws a three-piece frame and a fill whose
 * width follows the hero's dodge speed factor, and reopens the batch again at the end. The bar's
 * alpha snaps to opaque while the factor is below 1 and the hero is not carrying, and fades on
 * every other draw. DrawTinted ignores its tint and defers to Draw.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.ScreenManagement.Renderers
{
    public class StaminaBarRender : TextureSpriteRenderer
    {
        Level level;
        TextureSprite sprGUI;

        /// <summary>
        /// Fade level kept across draws; it is reset to 1 or lowered by each Draw call.
        /// </summary>
        float alpha;

        public StaminaBarRender(Level level, TextureSprite self) : base(level.sprites)
        {
            this.level = level;

            // The hosting sprite is given zero alpha but kept visible and updating offscreen, with
            // the lowest possible zOrder.
            this.alpha = 0;
            self.Alpha = 0;
            self.Visible = true;
            self.UpdateOffscreen = true;
            self.zOrder = Int32.MinValue;
            // Source sheet for every slice drawn below; its texture is loaded here so Draw can
            // read TexRenderer._texture[0] directly.
            sprGUI = new TextureSprite(level.sprites, "GUI", 76, 194);
            sprGUI.LoadTexture();
        }

        public override void Draw(ScaledSpriteBatch sb, Sprite parent)
        {
            if(!GameInfo.Options.ShowStaminaBar)
            {
                return;
            }

            sb.End();
            sb.Begin(
                ScaledSpriteBatch.SpriteSortMode, 
                BlendState.NonPremultiplied, 
                SamplerState.PointClamp, 
                DepthStencilState.Default, 
                RasterizerState.CullNone, 
                null
                );

            var tex = sprGUI.TexRenderer._texture[0];

            // The bar's top-left corner sits 20 px left of and 15 px above the hero's position.
            int x = level.hero.X - 20;
            int y = level.hero.Y - 15;
            var dodgeFactor = level.heroMove.DodgeSpeedFactor;

            // Each draw at full stamina or while carrying lowers alpha by 0.035, so from 1 it
            // takes about 29 draws to reach zero.
            if (dodgeFactor >= 1.0f || level.heroMove.isCarrying)
            {
                this.alpha -= 0.035f;
            }
            else
            {
                this.alpha = 1.0f;
            }

            Color tint = new Color(1f, 1f, 1f, this.alpha);

            const int barWidth = 38;
            // Fill width is 36 times the factor, truncated: a factor of 0.5 gives 18 px, and 1.0
            // gives 36 px, filling the 38 px frame inside a 1 px border on each side.
            int barSize = (int)(36 * dodgeFactor);

            // The frame is a 3 px left cap, a 1 px source column stretched to barWidth - 6 = 32
            // px, and a 3 px right cap, totalling 38 px.
            sb.Draw(
                tex,
                new Rectangle(x, y, 3, 6),
                new Rectangle(12,12,3,6),
                tint
                );
            sb.Draw(
                tex,
                new Rectangle(x + 3, y, barWidth-6, 6),
                new Rectangle(15, 12, 1, 6),
                tint
                );
            sb.Draw(
                tex,
                new Rectangle(x + barWidth - 3, y, 3, 6),
                new Rectangle(16, 12, 3, 6),
                tint
                );

            // The updater's offset shifts which source columns the fill and its end cap are
            // sampled from.
            int offset = Utility.Floor(level.guiUpdater.StaminaBarOffset);
            int texPosX = x + 1;
            int texPosY = y + 1;
            sb.Draw(
                tex,
                new Rectangle(texPosX, texPosY, barSize, 4),
                new Rectangle(19+offset, 13, 1, 4),
                tint
                );
            // The 2 px end cap is drawn over the last 2 px of the fill by stretching a single
            // source column.
            sb.Draw(
                tex,
                new Rectangle(texPosX + barSize - 2, texPosY, 2, 4),
                new Rectangle(22+offset, 13, 1, 4),
                tint
                );

            // Reopens the batch so the caller can keep drawing after this renderer returns.
            sb.End();
            sb.Begin(
                ScaledSpriteBatch.SpriteSortMode, 
                BlendState.NonPremultiplied, 
                SamplerState.PointClamp,
                DepthStencilState.Default,
                RasterizerState.CullNone
                );
        }

        /// <summary>
        /// The given tint is not used; the bar always uses its own alpha.
        /// </summary>
        public override void DrawTinted(
            ScaledSpriteBatch spriteBatch,
            Sprite parent,
            Color tint
            )
        {
            this.Draw(spriteBatch, parent);
        }
    }
}
