/*
 * Fills in beneath a lava chase front sprite with a texture created at 1 by 1 and stretched to 372
 * by 600, drawn as three diagonal copies. Its rates, slide distance and draw spacing match
 * LavaChaseFillerFront. LavaFillerMovement creates it at the same X and 298 pixels lower, so the
 * two move together.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Renderers;

    public class LavaFillerStretch : LavaChaseFillerBase
    {
        public LavaFillerStretch(Level level, TextureSprite self, LavaFillerMovement lavaFiller, bool isFlipped) : base(level, self, lavaFiller, isFlipped)
        {
            this.lavaFiller = lavaFiller;

            this.self.SetDestinationRectWidth(372);
            this.self.SetDestinationRectHeight(600);

            this.self.SpriteRenderer = new GenericRenderer(this.self, this.DrawLava);

            this.drawOffsetFactorPerStep = 0.002f;
            this.drawOffsetFactorPerStepMax = 0.03f;
            // pos is read again after the destination rectangle has been resized.
            this.pos = this.self.Pos;

            if (isFlipped)
            {
                this.drawOffsetFactor = 0.5f;
            }

            this.SetPosOffset(800, 0.005f);
        }

        protected override void DrawLava(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            // Uses the same 372 by 125 spacing and phase steps as LavaChaseFillerFront, so the
            // stretch copies scroll in step with the front copies.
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
