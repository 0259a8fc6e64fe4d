/*
 * Sets up the pirate boat lid's animations; the animator adds no behaviour of its own.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements {
    public class PirateLid : SpriteAnimator {
        public PirateLid(Level level, TextureSprite self)
            : base(level, self) {
            // Loads four strips from the lid folder. The frame counts defined below match the
            // strip suffixes: six each for shake, exit and enter, and four for open, all at speed
            // 0.12, plus a one-frame idle.
            self.AddTextures(level, "Levels\\Dungeon1\\PirateBoatLid\\", new string[4]
            {
                "shake_strip6",
                "exit_strip6",
                "enter_strip6",
                "open_strip4"
            });
            self.CreateAnimations(level, 5, true, null);
            self.DefineAnimation(1, "idle", 0, 0, 0.12f);
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "shake");
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "exit");
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "enter");
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "open");
        }
    }
}
