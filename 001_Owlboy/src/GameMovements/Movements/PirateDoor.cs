/*
 * Animated sprite tied to a level door by id. It defines six animations, including open and
 * unlock, and links itself to the door found in level.doorListCheck. OpenDoor, from IDoor, plays
 * the open animation.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class PirateDoor : SpriteAnimator, IDoor {
        private string doorId;
        private Sprite door;

        public PirateDoor(Level level, TextureSprite self, Arguments args) : base(level, self) {
            self.CreateAnimations(level, 6);
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.DefineAnimation(8, 0, 0, 0.08f, -1, "open");
            self.DefineAnimation(8, 0, 0, 0.12f);
            self.DefineAnimation(9, 0, 0, 0.1f);
            self.DefineAnimation(4, 0, 0, 0.1f);

            self.DefineAnimation(17, 0, 0, 0.12f, -1, "unlock");

            // args[0] is the door id; the lookup in the level's door list happens later, in
            // LoadAdditionalContent.
            doorId = args[0];
        }

        public override void LoadAdditionalContent() {
            door = level.doorListCheck[doorId];
            door.addLinkedSprite(self);
            base.LoadAdditionalContent();
        }

        public void OpenDoor() {
            self.Animator.setAnimation("open", false);
        }
    }
}
