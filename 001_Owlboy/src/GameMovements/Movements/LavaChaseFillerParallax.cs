/*
 * Draws a dark-tinted lava chase layer as two fixed copies of the sprite, the second offset 125
 * down and 372 to the right when flipped or to the left when not. The layer moves only by the base
 * class's slide-in and rise.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Renderers;

    public class LavaChaseFillerParallax : LavaChaseFillerBase
    {
        public LavaChaseFillerParallax(Level level, TextureSprite self, LavaFillerMovement lavaFiller, bool isFlipped) : base(level, self, lavaFiller, isFlipped)
        {
            this.self.CreateAnimations(level, 2, true);
            this.self.DefineAnimation(4, 0, 0, 0.12f, 1);
            this.self.DefineAnimation(4, 0, 0, 0.12f, 0);
            this.self.SpriteRenderer = new GenericRenderer(this.self, this.DrawLava);

            if (isFlipped)
            {
                this.drawOffsetFactor = 0.5f;
                this.self.Animator.setAnimation(1, true, 1);
            }

            // Slides in from the farthest distance, 1400 pixels, at 0.00225 per update, taking
            // about 445 updates.
            this.SetPosOffset(1400, 0.00225f);
        }

        protected override void DrawLava(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
            // A grey tint of 120 darkens the texture; it is set again on every draw.
            this.self.Tint = new Color(120, 120, 120);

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
