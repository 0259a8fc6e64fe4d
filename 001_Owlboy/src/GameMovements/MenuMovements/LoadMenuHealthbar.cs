/*
 * Draws a save's health bar in the load menu through the GUI health-bar renderer, scaled to a
 * chosen width. SetSave builds the HealthBar and Update keeps it at the sprite's position. Draw
 * renders only after SetSave has run and while the sprite is visible.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.MenuMovements
{
    public class LoadMenuHealthbar : Label
    {
        private readonly float targetWidth;
        private readonly Texture2D texture;

        private HealthBar healthBar;

        public LoadMenuHealthbar(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
        {
            self.SpriteRenderer = new GenericRenderer(self, Draw);
            texture = TextureHandler.GetTexture("GUI", CurrentLoadHandle);
            // With no "width" argument the width is 208, which draws the bar at a scale of 2.6.
            targetWidth = args.GetMaybe<float>("width").OrElse(208f);

        }

        /// <summary>
        /// Replaces any earlier bar, so re-reading a slot shows the new save's health.
        /// </summary>
        public void SetSave(SaveGameStructure save)
        {
            healthBar = new HealthBar(save);
            healthBar.Hide = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (healthBar != null)
            {
                healthBar.DrawPosition = self.Position;
                healthBar.Update();
            }
        }

        private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer renderer)
        {
            if (parent.Visible && healthBar != null)
            {
                var hbarLength = 160;
                const int healthMax = 1;
                const bool fillEmptyWithBlackBar = false;
                const bool flip = true;
                // The load slots pass width 195, giving 195 / 160 / 0.5 = 2.4375.
                var scale = targetWidth / hbarLength / 0.5f;
                GuiRenderer.DrawHealthBar(texture, sb, healthBar, healthMax, fillEmptyWithBlackBar, flip, scale);
            }
        }
    }
}
