/*
 * Draws one lava chase layer as three copies of the sprite along a diagonal, scrolled by the base
 * class's drawOffsetFactor. Here the step starts at 0.002 per update and grows to 0.03.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Renderers;

    public class LavaChaseFillerFront : LavaChaseFillerBase
    {
        public LavaChaseFillerFront(Level level, TextureSprite self, LavaFillerMovement lavaFiller, bool isFlipped) : base(level, self, lavaFiller, isFlipped)
        {
            this.self.CreateAnimations(level, 2, true);
            this.self.DefineAnimation(4, 0, 0, 0.08f, 1);
            this.self.DefineAnimation(4, 0, 0, 0.08f, 0);
            this.self.SpriteRenderer = new GenericRenderer(this.self, this.DrawLava);

            this.drawOffsetFactorPerStep = 0.002f;
            this.drawOffsetFactorPerStepMax = 0.03f;

            // Flipped copies start half a cycle ahead and on animation frame 2, so the left and
            // right copies do not move in step.
            if (isFlipped)
            {
                this.drawOffsetFactor = 0.5f;
                this.self.Animator.CurrentFrame = 2;
            }

            this.SetPosOffset(800, 0.005f);
        }

        protected override void DrawLava(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            // Copies are spaced 372 by 125, so at phase 1 the middle copy lands where the next one
            // started and the pattern repeats across the wrap. Example, flipped at phase 0.5:
            // offsetX 186, offsetY 62, copies at (-186, -63), (186, 62) and (558, 187). Unflipped
            // mirrors X, so the flow runs the other way.
            var offsetY = (int)(this.drawOffsetFactor * 125);
            if (this.self.IsFlipped)
            {
                var offsetX = (int)(this.drawOffsetFactor * 372);
                render.DrawSprite(spriteBatch, parent, offsetX - 372, offsetY - 125);
                render.DrawSprite(spriteBatch, parent, offsetX, offsetY);
                render.DrawSprite(spriteBatch, parent, offsetX + 372, offsetY + 125);
            }
            else
            {
                var offsetX = (int)(this.drawOffsetFactor * -372);
                render.DrawSprite(spriteBatch, parent, offsetX + 372, offsetY - 125);
                render.DrawSprite(spriteBatch, parent, offsetX, offsetY);
                render.DrawSprite(spriteBatch, parent, offsetX - 372, offsetY + 125);
            }
        }
    }
}
