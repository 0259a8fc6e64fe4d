/*
 * Starts a fade on a named sprite by attaching an animator to it, and finishes in the same call,
 * so the queue does not wait for the fade to end. Fading in uses FadeInSprite; fading out uses
 * FadeOutAndDestroy, which receives destroyAfterFade.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameEvents.EventClasses {
    public class FadeSprite : GameEvent {
        private string spriteName;
        private bool fadeIn;
        private float fadeAmount;
        private bool destroyAfterFade;

        public override event EventFinishedHandler onFinish;

        /// <summary>
        /// The four-argument form sets destroyAfterFade to true.
        /// </summary>
        public FadeSprite(EventQueue thisQueue, string spriteName, bool fadeIn, float fadeAmount) : base(thisQueue) {
            this.spriteName = spriteName;
            this.fadeIn = fadeIn;
            this.fadeAmount = fadeAmount;
            destroyAfterFade = true;
        }

        public FadeSprite(EventQueue thisQueue, string spriteName, bool fadeIn, float fadeAmount, bool destroyAfterFade) : base(thisQueue) {
            this.spriteName = spriteName;
            this.fadeIn = fadeIn;
            this.fadeAmount = fadeAmount;
            this.destroyAfterFade = destroyAfterFade;
        }

        public override void createEvent() {
            base.createEvent();

            SpriteHandler sprites = thisQueue.GetSpriteHandler();
            Sprite spr = thisQueue.GetSprite(this.spriteName);

            // destroyAfterFade reaches only the fade-out animator; a fade in ignores it.
            if (fadeIn == true) {
                FadeInSprite fadein = new FadeInSprite(sprites, fadeAmount, spr);
                spr.AddAnimator(fadein);
            } else {
                FadeOutAndDestroy fadeout = new FadeOutAndDestroy(sprites, fadeAmount, spr, this.destroyAfterFade);
                spr.AddAnimator(fadeout);
            }

            onFinish(this, new EventFinishedArgs());

            destroy();
        }
    }
}
