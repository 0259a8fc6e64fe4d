/*
 * Makes a gawk chase the hero while the hero is inside the gawk's first defined rectangle, and
 * return to that rectangle's centre otherwise; Update sets the target again after the base
 * movement runs.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class VentGawk : EnemyGawkMovement {
        public VentGawk(Level level, TextureSprite self) : base(level, self) {
            insideRect = self.definedRectangles[0];
            restingPosition = insideRect.Center;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (hero.CollidesWith(insideRect)) {
                Target = hero.Position;
            }
            else {
                Target = restingPosition;
            }
        }

        private Rectangle insideRect;
        private Point restingPosition;
    }
}
