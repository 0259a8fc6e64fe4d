/*
 * Moves a sprite down and resets its gravity, then finishes at once. For each Gravity animator,
 * the sprite moves 2 down, MaxHeight is set to the new Y plus Tile.tileHeight minus 6, force
 * becomes 1, and the level collision fixes its bottom.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    public class JumpDownEvent : GameEvent {

        private string spriteName;

        public override event EventFinishedHandler onFinish;

        public JumpDownEvent(EventQueue thisQueue, string spriteName) : base(thisQueue) {
            this.spriteName = spriteName;
        }

        public override void createEvent() {
            base.createEvent();

            Sprite target = thisQueue.GetSprite(spriteName);
            foreach (SpriteAnimator animator in target.SpriteAnimators) {
                Gravity grav = animator as Gravity;
                if (grav != null) {
                    // This runs once per Gravity animator. From Y 100, one animator gives Y 102
                    // and MaxHeight 102 + Tile.tileHeight - 6; a sprite with two of them moves 4.
                    target.Y += 2;
                    grav.MaxHeight = target.Y + Tile.tileHeight - 6;
                    grav.force = 1;
                    level.col.FixBottom(target, grav, null);
                }
            }

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
