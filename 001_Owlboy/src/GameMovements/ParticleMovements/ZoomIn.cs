/*
 * Grows a sprite's scale by Step each tick, starting from the constructor's scale, until it
 * reaches MaxScale, then stops. Reset restarts the growth from that starting scale.
 */
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class ZoomIn : SpriteAnimator, IResettable
    {
        float scale = 1;
        float origScale = 0;

        public ZoomIn(Level level, TextureSprite self, float scale)
            : base(level, self)
        {
            self.SetScale(scale);
            this.scale = scale;
            MaxScale = 1.0f;
            origScale = scale;
        }

        public float InitialScale { get; set; }
        /// <summary>
        /// Defaults to 0, so no growth happens until a caller sets it.
        /// </summary>
        public float Step { get; set; }
        public float MaxScale { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) {
                return;
            }
            scale += Step;
            parent.SetScale(scale);

            // The last step may pass MaxScale and is kept as is: from 0.5 with Step 0.25 the scale
            // goes 0.75, then 1.0, and stops.
            if (scale >= MaxScale) {
                parent.SetScale(scale);
                active = false;
            }
        }

        public void Reset()
        {
            // A sprite without an id gets a new unique one before it is reused.
            if (self.spriteID == null) {
                self.spriteID = GameInfo.UniqueSpriteId;
            }
            self.SetScale(origScale);
            scale = origScale;
            active = true;
        }
    }
}
