/*
 * Animates a speech bubble in and out around its printer and destroyer, which the constructor
 * fetches from the bubble, so both must already be attached. It starts in Showing with the printer
 * held off. Over about ten updates it fades and slides the bubble in while scaling the renderer
 * up. It then switches to Printing, which turns the printer and destroyer on and leaves them to
 * run. Removing scales the renderer back down and then destroys the bubble.
 */
using GamedevUtility;
using Owlboy.GameEvents;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.Movements
{
    public class SpeechBubbleTweener : SpriteAnimator
    {
        public SpeechBubblePrinter printer;
        public SpeechBubbleDestroyer destroyer;
        private readonly SpeechBubbleSprite self;
        private float ratio;
        private bool destroyedHere;
        private State m_state;

        public SpeechBubbleTweener(Level level, SpeechBubbleSprite self) : base(level)
        {
            this.self = self;
            printer = self.MustGetAnimator<SpeechBubblePrinter>();
            destroyer = self.MustGetAnimator<SpeechBubbleDestroyer>();
            CurrentState = State.Showing;
        }

        /// <summary>
        /// Setting a state switches the other animators and resets ratio, so state changes must go
        /// through this property; Printing keeps ratio as it is.
        /// </summary>
        private State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Showing:
                        printer.active = false;
                        ratio = 0;
                        break;
                    case State.Printing:
                        printer.active = true;
                        destroyer.active = true;
                        break;
                    case State.Removing:
                        ratio = 0;
                        break;
                }
            }
        }

        private enum State
        {
            Showing,
            Printing,
            Removing
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            var sbr = (SpeechBubbleRenderer) parent.SpriteRenderer;
            switch (CurrentState)
            {
                case State.Showing:
                    // Float steps can carry ratio slightly past 1; the scale tween clamps it with
                    // Utility.Min.
                    ratio += .1f;
                    if (ratio >= 1)
                    {
                        // Printing leaves ratio alone, so the tweens below still run on this frame
                        // and land on their end values.
                        CurrentState = State.Printing;
                    }

                    parent.Alpha = Tween.ByFunction(0f, 1f, ratio, Tween.EaseOutSine);
                    parent.offsetY = (int) Tween.ByFunction(20f, 0f, ratio, Tween.EaseOutSine);
                    sbr.scale = Tween.ByFunction(0, 1f, Utility.Min(ratio, 1), Tween.EaseOutSine);
                    break;
                case State.Printing:
                    break;
                case State.Removing:
                    ratio += .1f;
                    if (ratio >= 1)
                    {
                        destroyedHere = true;
                        self.destroy();
                    }

                    sbr.scale = Tween.ByFunction(1, 0f, Utility.Min(ratio, 1), Tween.EaseOutSine);
                    break;
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
        }
    }
}
