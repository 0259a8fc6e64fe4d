/*
 * Decides when a speech bubble closes and raises onFinish at most once, guarded by finished. Each
 * Update acts only on a SpeechBubbleSprite parent while active, and only after DelaySeconds have
 * passed since StartSeconds. With a positive speechTimer, the bubble counts down once its text is
 * fully printed and then destroys itself. Otherwise it waits for the continue input, Close, or an
 * expired skipDialogueCooldown, and it may reveal the rest of the text early. A noStop bubble
 * raises onFinish on its first update instead of when it closes, and RemoveControl suppresses the
 * callback on close.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameEvents;
using Owlboy.GameEvents.EventClasses;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SpeechBubbleDestroyer : SpriteAnimator
    {
        public Option<EventQueue> thisQueue;
        private readonly TextureSpriteAnimator heroAnims;
        private readonly bool noStop;
        private readonly Sprite target;
        private int speechTimer;
        private bool closeNow;
        private bool removedControl;
        private bool canSkipNow;
        private bool finished;
        public bool noSkip;
        private int noStopDelay = 1;

        public event EventFinishedHandler onFinish;

        public SpeechBubbleDestroyer(SpriteHandler spriteHandler, Sprite hero) : base(spriteHandler)
        {
            active = true;
            // Keeps the first TextureSpriteAnimator found on the hero; the loop ends as soon as
            // one is found.
            for (var i = 0; i < hero.SpriteAnimators.Count && heroAnims == null; i++)
                heroAnims = hero.SpriteAnimators[i] as TextureSpriteAnimator;
        }

        public SpeechBubbleDestroyer(SpriteHandler spriteHandler, Sprite hero, int speechTime) : base(spriteHandler)
        {
            active = true;
            for (var i = 0; i < hero.SpriteAnimators.Count && heroAnims == null; i++)
                heroAnims = hero.SpriteAnimators[i] as TextureSpriteAnimator;
            speechTimer = speechTime;
        }

        public SpeechBubbleDestroyer(SpriteHandler spriteHandler, Sprite hero, int speechTime, bool noStop) : base(spriteHandler)
        {
            active = true;
            for (var i = 0; i < hero.SpriteAnimators.Count && heroAnims == null; i++)
                heroAnims = hero.SpriteAnimators[i] as TextureSpriteAnimator;
            speechTimer = speechTime;
            this.noStop = noStop;
        }

        /// <summary>
        /// Chains to the noStop constructor, so the hero animator lookup and the timer setup run
        /// before target is stored.
        /// </summary>
        public SpeechBubbleDestroyer(SpriteHandler spriteHandler, Sprite hero, int speechTime, bool noStop, Sprite target)
            : this(spriteHandler, hero, speechTime, noStop)
        {
            this.target = target;
        }


        public void Close()
        {
            closeNow = true;
        }

        public void RemoveControl()
        {
            removedControl = true;
        }

        public override void Update(Sprite parent)
        {
            var sbs = parent as SpeechBubbleSprite;

            if (sbs != null && active)
            {
                // noStopDelay drops to 0 here, so this early callback happens at most once.
                if (noStop && noStopDelay == 1 && onFinish != null && !finished)
                {
                    onFinish(this, new EventFinishedArgs());
                    finished = true;
                    noStopDelay = 0;
                }

                var state = Input.State;

                // canSkipNow turns true on the first frame where none of the listed inputs is
                // active, and stays true after that. This way an input already held or being
                // released when the bubble appears does not skip it.
                if (!canSkipNow) //Early skips
                {
                    if (Input.mouseControl)
                    {
                        canSkipNow = !(state.LeftMouseReleased) && !(state.KeyReleased(Keys.Space));
                    }
                    else
                    {
                        canSkipNow = !(state.LT) && !(state.A);
                    }
                }

                var timeDiff = _spriteHandler.CurrentElapsedTime - StartSeconds;
                if (timeDiff >= DelaySeconds)
                {
                    if (speechTimer > 0 && !closeNow)
                    {
                        // The timer only counts down once displayText has caught up with
                        // storedText; with speechTimer 120, the bubble closes 120 updates after
                        // printing ends.
                        if (sbs.storedText.Equals(sbs.displayText))
                        {
                            speechTimer--;
                            if (speechTimer <= 0)
                            {
                                // noStop bubbles already raised onFinish on their first update, so
                                // here they are only destroyed.
                                if (!noStop)
                                {
                                    if (onFinish != null && !removedControl && !finished)
                                    {
                                        onFinish?.Invoke(this, new EventFinishedArgs());
                                        finished = true;
                                    }
                                }

                                parent.destroy();
                            }
                        }
                    }
                    else
                    {
                        var stateContinue = state.ContinueSpeechBubble;
                        var canCloseBubble = closeNow || stateContinue;
                        // This reads as closeNow || (full text && (close input || cooldown
                        // expired)). Close works even mid-print, while the continue input only
                        // closes a fully printed bubble.
                        if (closeNow || sbs.storedText.Equals(sbs.displayText) &&
                            (canCloseBubble || level.skipDialogueCooldown <= 0))
                        {
                            if (onFinish != null && !removedControl && !finished)
                            {
                                onFinish(this, new EventFinishedArgs());
                                finished = true;
                            }

                            parent.destroy();
                        }

                        else if (!noSkip && canSkipNow)
                        {
                            // This reads as (not fully printed & continue pressed) || cooldown
                            // expired, so once the cooldown is at or below zero the full text is
                            // shown.
                            if (!sbs.storedText.Equals(sbs.displayText) & stateContinue || level.skipDialogueCooldown <= 0)
                            {
                                sbs.displayText = sbs.storedText;
                            }
                        }
                    }

                    // The bubble also closes when the speaking target has moved off the map.
                    if (target != null)
                    {
                        // This reads as X < -50, or Y < -50 while TalkOffMap is false; TalkOffMap
                        // only exempts the Y test.
                        if (target.X < -50 || target.Y < -50 && !target.TalkOffMap)
                        {
                            if (onFinish != null && !removedControl && !finished)
                            {
                                onFinish(this, new EventFinishedArgs());
                                finished = true;
                            }

                            parent.destroy();
                        }
                    }
                }
            }
        }
    }
}
