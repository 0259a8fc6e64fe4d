/*
 * Sets up a cutscene flame sprite. It loads one texture strip, defines its animations, then plays
 * animation 0 from a random frame, so flames created at the same moment need not all show the same
 * frame.
 */
using Owlboy;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

using GamedevUtility;

namespace Owlboy.GameMovements.NPCMovements {
    public class RelicFlameFlashback : SpriteAnimator {
        public RelicFlameFlashback(Level level, TextureSprite self) : base(level, self) {
            self.AddTextures(level, "Levels\\Cutscene", "relicFlame2_194x194_strip1");
            self.CreateAnimations(level, 2);
            self.DefineAnimation((int)Animations.MID, 0, 0, 0.09f, 1);
            self.DefineAnimation((int)Animations.DEFAULT, 0, 0, 0.09f);

            self.Animator.PlayAnimation(0);
            self.Animator.CurrentFrame = Utility.Randomize(10);
        }

        enum Animations {
            MID = 10,
            DEFAULT = 1
        }
    }
}
