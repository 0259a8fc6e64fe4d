/*
 * Shared motion for the lava chase layers that follow a LavaFillerMovement. Each Update recomputes
 * X from the sprite's starting X plus the camera's travel since construction, scaled by the
 * layer's horizontal scroll coefficient. It adds a slide-in offset that eases away over time, and
 * accumulates Y from the filler's vertical speed scaled by the layer's vertical coefficient. It
 * also advances a wrapping drawOffsetFactor that subclasses read in their DrawLava callbacks to
 * scroll tiled copies. Subclasses call SetPosOffset in their constructors, after this constructor
 * has set IsFlipped.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.Renderers;

    public class LavaChaseFillerBase : SpriteAnimator
    {
        protected LavaFillerMovement lavaFiller;

        /// <summary>
        /// Phase in [0, 1] used by subclass drawing; its per-update step grows by 0.000025 until it
        /// reaches drawOffsetFactorPerStepMax. With both left at zero, the phase never moves.
        /// </summary>
        protected float drawOffsetFactor;
        protected float drawOffsetFactorPerStep;
        protected float drawOffsetFactorPerStepMax;
        protected float posOffsetFactor = 1;
        protected float posOffsetFactorPerStep = 0.001f;
        protected float posOffsetLength;
        protected Vector2 origPos;
        protected Vector2 pos;

        protected float origCamX;

        public LavaChaseFillerBase(Level level, TextureSprite self, LavaFillerMovement lavaFiller, bool isFlipped) : base(level, self)
        {
            this.lavaFiller = lavaFiller;

            this.pos = this.self.Pos;
            this.origPos = this.pos;

            this.self.IsFlipped = isFlipped;

            this.self.UpdateOffscreen = true;

            this.origCamX = level.cam.x;
        }

        public void SetPosOffset(float offsetLength, float offsetFactorPerStep)
        {
            this.posOffsetLength = offsetLength;
            this.posOffsetFactorPerStep = offsetFactorPerStep;

            if (this.self.IsFlipped)
            {
                // Flipped copies slide in from the opposite side.
                this.posOffsetLength = -this.posOffsetLength;
            }
        }

        override public void Update(Sprite parent)
        {
            var camScrollFactor = (level.cam.x - this.origCamX) * this.self.Layer.scrollingCoeff.X;
            var origPosScroll = this.origPos.X + camScrollFactor;

            if (this.posOffsetFactor > 0)
            {
                this.posOffsetFactor = Utility.StepTowards(this.posOffsetFactor, this.posOffsetFactorPerStep, 0.0f);
                this.pos.X = origPosScroll + Tween.ByFunction(0.0f, this.posOffsetLength, this.posOffsetFactor, Tween.EaseInSine);
            }
            else
            {
                this.pos.X = origPosScroll;
            }

            // Y is accumulated rather than recomputed, so each layer keeps the height it has built
            // up from the filler's speed.
            this.pos.Y += this.lavaFiller.GetSpeedY() * this.self.Layer.scrollingCoeff.Y;

            this.self.SetPosition(this.pos);

            if (this.drawOffsetFactorPerStep < this.drawOffsetFactorPerStepMax)
            {
                this.drawOffsetFactorPerStep += 0.000025f;
            }

            this.drawOffsetFactor += this.drawOffsetFactorPerStep;
            // Wrap example: 0.99 plus a step of 0.03 gives 1.02, which becomes 0.02.
            if (this.drawOffsetFactor > 1)
            {
                this.drawOffsetFactor -= 1;
            }

            base.Update(parent);
        }

        protected virtual void DrawLava(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {

        }
    }
}
