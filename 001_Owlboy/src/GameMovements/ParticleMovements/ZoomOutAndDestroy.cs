/*
 * Waits a number of ticks, then steps the sprite's scale toward 0 by zoomSpeed per tick and
 * destroys the sprite once the scale is 0 or below. Reset rewinds both the wait and the scale.
 */
using GamedevUtility;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class ZoomOutAndDestroy : SpriteAnimator, IResettable
    {
        public float zoomSpeed;

        float scale;
        float m_origScale;

        int currentTicksRemaining;
        int m_delayTicks;

        public ZoomOutAndDestroy(Level level, TextureSprite self, float zoomSpeed = .02f, int delayTicks = 60)
            : base(level, self)
        {
            // The origScale setter also sets the working scale, so the shrink starts from the
            // sprite's scale at construction.
            origScale = self.GetScale();

            // Negative arguments are made positive, so the step and the delay are given as
            // magnitudes.
            this.zoomSpeed = Utility.Abs(zoomSpeed);
            this.delayTicks = Utility.Abs(delayTicks);
            currentTicksRemaining = delayTicks;
        }

        public float origScale { get { return m_origScale; }
            set {
                m_origScale = value;
                scale = value;
            }
        }

        public int delayTicks { get { return m_delayTicks; }
            set {
                m_delayTicks = value;
                currentTicksRemaining = value;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The counter keeps falling below zero; only whether it is at or below zero matters.
            currentTicksRemaining--;

            if (currentTicksRemaining <= 0) {

                scale = Utility.StepTowards(scale, +zoomSpeed, 0);

                self.SetScale(scale);

                if (scale <= 0f) {
                    self.destroy();
                }
            }
        }

        /// <summary>
        /// Leaves active untouched and rewinds only the countdown and the scale.
        /// </summary>
        public void Reset() {
            currentTicksRemaining = delayTicks;
            scale = origScale;
            self.SetScale(origScale);
        }
    }
}
