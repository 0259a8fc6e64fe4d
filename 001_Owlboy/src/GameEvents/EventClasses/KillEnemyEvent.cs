/*
 * Sets health to 0 on every BaseEnemyMovement animator of a named sprite and finishes at once. A
 * null sprite is skipped and the event still finishes; it does not wait for the enemy to react to
 * zero health.
 */
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameEvents.EventClasses {
    public class KillEnemyEvent : GameEvent {

        private string spriteName;
        public override event EventFinishedHandler onFinish;

        public KillEnemyEvent(EventQueue thisQueue, string spriteName) : base(thisQueue) {
            this.spriteName = spriteName;
        }

        public override void createEvent() {
            base.createEvent();
            Owlboy.Sprite target = thisQueue.GetSprite(spriteName);

            if (target != null) {
                foreach (Owlboy.ScreenManagement.Animators.SpriteAnimator animator in target.SpriteAnimators) {
                    BaseEnemyMovement enemy = animator as BaseEnemyMovement;
                    if (enemy != null) {
                        enemy.health = 0;
                    }
                }
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
