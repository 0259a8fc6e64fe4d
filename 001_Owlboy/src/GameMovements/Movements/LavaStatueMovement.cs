/*
 * Turns the sprite into the lava statue: it loads the 241x359 statue sheets and defines seven
 * animations in the same order as the listed strips, and it keeps the sprite updating while
 * offscreen.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class LavaStatueMovement : SpriteAnimator {

        public LavaStatueMovement(Level level, TextureSprite self) : base(level, self) {
            self.SetNewTexture("Levels\\Dungeon2\\LavaStatue\\", 241, 359,
                "spr_LavaStatue_241x359",
                "sprEyesOpenSlightly_strip4",
                "sprEyesOpen_strip2",
                "sprEyesOpenLoop_strip7",
                "sprPourPart1_strip8",
                "sprPourPart2_strip8",
                "sprPourLoop_strip6"
                );
            self.LoadTexture();
            self.CreateAnimations(level, 7);

            // The first argument of each definition is the frame count of the matching strip
            // above, e.g. 4 for sprEyesOpenSlightly_strip4 and 7 for sprEyesOpenLoop_strip7.
            self.DefineAnimation(1, -1, 0, 0.12f);
            self.DefineAnimation(4, 3, 2, 0.12f, 2);
            self.DefineAnimation(2, 0, 0, 0.12f, 3);
            self.DefineAnimation(7, -1, 0, 0.1f);
            self.DefineAnimation(8, 0, 0, 0.12f, 5);
            self.DefineAnimation(8, 0, 0, 0.10f, 6);
            self.DefineAnimation(6, -1, 0, 0.12f);

            self.UpdateOffscreen = true;

        }
    }
}
