/*
 * Shrinks a sprite by ZoomSpeed each tick after an optional delay. When done, it either destroys
 * the sprite or hides it and stops, leaving Reset able to replay the effect.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class OldZoomOutAndDestroy : SpriteAnimator, IResettable
    {
        public float origScale;

        /// <summary>
        /// Null until zooming begins; the first zooming tick reads the parent's current scale.
        /// </summary>
        float? currentScale;
        float origAlpha;
        int m_zoomOutDelay;
        int origZoomOutDelay;

        public OldZoomOutAndDestroy(Level level, TextureSprite self, float zoomSpeed)
            : base(level, self)
        {
            ZoomSpeed = zoomSpeed;
            origAlpha = self.Alpha;
            origScale = self.GetScale();
        }

        /// <summary>
        /// The setter also records the value that Reset restores.
        /// </summary>
        public int ZoomOutDelay {
            get {
                return this.m_zoomOutDelay;
            }
            set {
                this.m_zoomOutDelay = value;
                origZoomOutDelay = value;
            }
        }
        public float ZoomSpeed { get; set; }
        public bool ResetAndInvisibleWhenDone { get; set; }
        public bool RemoveWhenDone { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if ( !active ) {
                return;
            };

            if (ZoomOutDelay <= 0) {
                if (!currentScale.HasValue) {
                    currentScale = parent.GetScale();
                }

                currentScale -= ZoomSpeed;
                parent.SetScale(currentScale.Value);

                // Ends once the scale is at or below one step, not at zero: from 1 with ZoomSpeed
                // 0.3 the scale goes 0.7, 0.4, 0.1 and stops on the third step.
                if (currentScale <= ZoomSpeed) {
                    if ( !ResetAndInvisibleWhenDone ) {
                        parent.destroy();

                        if (RemoveWhenDone) {
                            parent.SpriteAnimators.Remove(this);
                        }
                    } else {
                        // The hidden sprite gets scale 1 back and the animator goes inactive, so
                        // nothing runs until Reset.
                        parent.Alpha = 0f;
                        parent.SetScale(1f);
                        currentScale = null;
                        active = false;
                    }
                }
            }else{
                // This decrement uses the backing field, so origZoomOutDelay is kept.
                m_zoomOutDelay--;
            }
        }

        /// <summary>
        /// Restores the construction-time scale, alpha and delay, then reactivates. currentScale is
        /// preset, so zooming continues from origScale.
        /// </summary>
        public void Reset()
        {
            self.SetScale(origScale);
            currentScale = self.GetScale();
            self.Alpha = origAlpha;
            active = true;
            ZoomOutDelay = origZoomOutDelay;
        }
    }
}
