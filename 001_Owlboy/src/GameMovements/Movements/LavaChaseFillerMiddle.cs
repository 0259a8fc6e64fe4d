/*
 * Draws one lava chase layer as three diagonal copies spaced 295 by 147, scrolled by the base
 * class's drawOffsetFactor. Here that step starts at 0.0025 per update and grows to 0.04.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Renderers;

    public class LavaChaseFillerMiddle : LavaChaseFillerBase
    {
        public LavaChaseFillerMiddle(Level level, TextureSprite self, LavaFillerMovement lavaFiller, bool isFlipped) : base(level, self, lavaFiller, isFlipped)
        {
            this.self.CreateAnimations(level, 3, true);
            this.self.DefineAnimation(2, 0, 0, 0.08f, 1);
            this.self.DefineAnimation(2, 0, 0, 0.08f, 2);
            this.self.DefineAnimation(1, 0, 0, 0.08f, 0);
            this.self.SpriteRenderer = new GenericRenderer(this.self, this.DrawLava);

            this.drawOffsetFactorPerStep = 0.0025f;
            this.drawOffsetFactorPerStepMax = 0.04f;

            if (isFlipped)
            {
                this.drawOffsetFactor = 0.5f;
                // Flipped copies start half a cycle ahead and switch to animation 1.
                this.self.Animator.setAnimation(1, true, 1);
            }

            // Slides in from 600 pixels, the shortest distance of the chase layers; the offset
            // factor reaches zero after about 134 updates (1 / 0.0075).
            this.SetPosOffset(600, 0.0075f);
        }

        protected override void DrawLava(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            // At phase 1 the middle copy reaches (295, 147), the start of the next copy, so the
            // pattern repeats across the wrap. Example: phase 0.25 unflipped gives offsetX -73 and
            // offsetY 36 after truncation.
            var offsetY = (int)(this.drawOffsetFactor * 147);
            if (this.self.IsFlipped)
            {
                var offsetX = (int)(this.drawOffsetFactor * 295);
                render.DrawSprite(spriteBatch, parent, offsetX - 295, offsetY - 147);
                render.DrawSprite(spriteBatch, parent, offsetX, offsetY);
                render.DrawSprite(spriteBatch, parent, offsetX + 295, offsetY + 147);
            }
            else
            {
                var offsetX = (int)(this.drawOffsetFactor * -295);
                render.DrawSprite(spriteBatch, parent, offsetX + 295, offsetY - 147);
                render.DrawSprite(spriteBatch, parent, offsetX, offsetY);
                render.DrawSprite(spriteBatch, parent, offsetX - 295, offsetY + 147);
            }
        }
    }
}
