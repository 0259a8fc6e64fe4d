/*
 * Draws one lava chase layer, tinted light grey, on top of the sliding and rising logic in
 * LavaChaseFillerBase. It leaves the draw-offset step at zero, so the base never advances
 * drawOffsetFactor, and the two copies it draws stay fixed relative to the sprite.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Renderers;

    public class LavaChaseFillerBack : LavaChaseFillerBase
    {
        public LavaChaseFillerBack(Level level, TextureSprite self, LavaFillerMovement lavaFiller, bool isFlipped) : base(level, self, lavaFiller, isFlipped)
        {
            this.self.CreateAnimations(level, 2, true);
            this.self.DefineAnimation(4, 0, 0, 0.1f, 1);
            this.self.DefineAnimation(4, 0, 0, 0.1f, 0);
            this.self.SpriteRenderer = new GenericRenderer(this.self, this.DrawLava);

            this.self.Animator.setAnimation(1, true, 0);

            if (isFlipped)
            {
                this.drawOffsetFactor = 0.5f;
                this.self.Animator.setAnimation(0, true, 0);
            }

            // Slides in from 1200 pixels away; at 0.0025 per update, the base's offset factor
            // reaches zero after about 400 updates.
            this.SetPosOffset(1200, 0.0025f);
        }

        protected override void DrawLava(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            this.self.Tint = new Color(220, 220, 220);

            if (this.self.IsFlipped)
            {
                render.DrawSprite(spriteBatch, parent, 0, 0);
                render.DrawSprite(spriteBatch, parent, 372, 125);
            }
            else
            {
                render.DrawSprite(spriteBatch, parent, 0, 0);
                render.DrawSprite(spriteBatch, parent, -372, 125);
            }
        }
    }
}
