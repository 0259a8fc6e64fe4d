/*
 * Marks a stationary cover point with a fixed radius of 50 and, once content loads, registers
 * itself with every ApeCoverManager in the level's interactors.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class ApeCover : SpriteAnimator {
        public ApeCover(Level level, TextureSprite self, Arguments args) : base(level, self) {
            Radius = 50f;
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            var coverManagers = level.Interactors.Equals<ApeCoverManager>();
            foreach (var covermanager in coverManagers) {
                covermanager.AddCover(this);
            }
        }

        /// <summary>
        /// Does nothing each frame and does not call the base Update.
        /// </summary>
        public override void Update(Sprite parent) {
        }

        public float Radius { get; }
        public Vector2 Position => self.Pos;
    }
}
