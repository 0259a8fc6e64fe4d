/*
 * Lowers its sprite's alpha by a fixed amount each update, after an optional delay. At zero it
 * either destroys the sprite or, when told not to, only marks itself Destroyed and stops. The
 * alpha is tracked in currentStep and written to the sprite each step, so outside changes to Alpha
 * are overwritten on the next fading update. Reset restores the start alpha and the delay so the
 * same fade can run again.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FadeOutAndDestroy : SpriteAnimator, IResettable
    {
        public bool Destroyed;
        private bool _dontActuallyDestroy;
        private float alphaPerStep;
        private float currentStep;
        private int m_delaySteps;
        private int origDelaySteps;
        private float firstStep;
        private float origAlpha;
        private Sprite self;

        /// <summary>
        /// Setting the delay also records it as the value Reset returns to; Update counts down only
        /// the working copy.
        /// </summary>
        public int delaySteps
        {
            get { return m_delaySteps; }
            set
            {
                m_delaySteps = value;
                origDelaySteps = value;
            }
        }

        /// <summary>
        /// Unlike the level-based constructor, this one leaves the delay at 0. It does set
        /// UpdateOffscreen on the target.
        /// </summary>
        public FadeOutAndDestroy(SpriteHandler spriteHandler, float alphaPerStep, Sprite sprTarget) : base(
            spriteHandler)
        {
            active = true;
            this.alphaPerStep = alphaPerStep;
            currentStep = sprTarget.Alpha;
            firstStep = currentStep;
            _dontActuallyDestroy = false;
            sprTarget.UpdateOffscreen = true;
            origAlpha = sprTarget.Alpha;
            self = sprTarget;
        }

        public FadeOutAndDestroy(Level level, TextureSprite self, float alphaPerStep = 0.02f, int delaySteps = 0,
            bool dontActuallyDestroy = false) : base(level, self)
        {
            active = true;
            _dontActuallyDestroy = dontActuallyDestroy;
            this.alphaPerStep = alphaPerStep;
            currentStep = self.Alpha;
            firstStep = currentStep;
            self.UpdateOffscreen = true;
            this.delaySteps = delaySteps;
            origDelaySteps = delaySteps;
            origAlpha = self.Alpha;
            this.self = self;
        }

        /// <summary>
        /// This overload leaves UpdateOffscreen untouched and the delay at 0.
        /// </summary>
        public FadeOutAndDestroy(SpriteHandler spriteHandler, float alphaPerStep, Sprite target,
            bool dontActuallyDestroy) : base(spriteHandler)
        {
            active = true;
            this.alphaPerStep = alphaPerStep;
            currentStep = target.Alpha;
            firstStep = currentStep;
            _dontActuallyDestroy = dontActuallyDestroy;
            origAlpha = target.Alpha;
            self = target;
        }

        /// <summary>
        /// Restores the rate to 0.02, not to the constructor's value, so a caller using another
        /// rate must call SetFadePerStep again after Reset. The sprite's alpha is put back at once.
        /// </summary>
        public void Reset()
        {
            alphaPerStep = 0.02f;
            currentStep = firstStep;
            Destroyed = false;
            active = true;
            delaySteps = origDelaySteps;
            self.Alpha = origAlpha;
        }

        public void SetFadePerStep(float newAlphaPerStep)
        {
            alphaPerStep = newAlphaPerStep;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Each delayed update returns early, so a delay of 3 starts fading on the fourth
                // update.
                if (m_delaySteps > 0)
                {
                    m_delaySteps--;
                    return;
                }

                // With alpha 1 and the default 0.02, the sprite reaches zero after about 50 fading
                // updates. A large step can leave alpha below zero on the last one, for example 1
                // with 0.3 ends at -0.2.
                currentStep -= alphaPerStep;

                parent.Alpha = currentStep;

                if (currentStep <= 0.0f)
                {
                    // With dontActuallyDestroy set, the sprite stays at zero alpha and the
                    // animator goes inactive, so Update does nothing until Reset.
                    if (_dontActuallyDestroy)
                    {
                        Destroyed = true;
                        active = false;
                    }
                    else
                    {
                        parent.destroy();
                    }
                }
            }
        }
    }
}
