/*
 * Two unrelated events. LoadingScreenCharactersEvent raises the player's LoadingScreenCharacters
 * count to at least a given value and finishes at once. SurprisedNpcEvent attaches an active
 * StretchTweenEffect to a sprite, then either finishes at once or waits in update until the effect
 * is no longer active.
 */
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses {
    public class LoadingScreenCharactersEvent : GameEvent {
        private int numCharas;

        public override event EventFinishedHandler onFinish;

        public LoadingScreenCharactersEvent(EventQueue thisQueue, int numCharas) : base(thisQueue) {
            this.numCharas = numCharas;
        }

        public override void createEvent() {
            // The count is only raised: with 3 stored, an argument of 2 leaves 3 and an argument
            // of 5 stores 5.
            if (level.CurrentPlayerInfo.LoadingScreenCharacters < numCharas)
                level.CurrentPlayerInfo.LoadingScreenCharacters = numCharas;

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }

    /// <summary>
    /// The npc gets surprised and plays a stretch effect
    /// </summary>
    public class SurprisedNpcEvent : GameEvent {
        private Owlboy.GameMovements.EnemyMovements.StretchTweenEffect effect;
        private readonly string spriteName;
        private readonly bool wait;

        public override event EventFinishedHandler onFinish;

        public SurprisedNpcEvent(EventQueue thisQueue, string spriteName, bool wait) : base(thisQueue) {
            this.spriteName = spriteName;
            this.wait = wait;
        }

        public override void createEvent() {
            base.createEvent();

            var sprite = thisQueue.GetSprite(spriteName);
            // The cast requires the named sprite to be a TextureSprite.
            effect = new GameMovements.EnemyMovements.StretchTweenEffect(thisQueue.level, (TextureSprite)sprite);
            effect.active = true;
            sprite.AddAnimator(effect);

            if (!wait) {
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {
            base.update(gameTime);

            // effect is assigned in createEvent, so this check relies on createEvent having run
            // first.
            if (wait && !effect.active) {
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }
    }
}
