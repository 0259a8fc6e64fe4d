/*
 * Shakes a sprite after Hit. A damped spring drives an offset along the sprite's angle, the X part
 * becomes the draw offset, and the vertical offset jitters randomly while that shake exceeds one
 * pixel.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public class GuardianHeadShaker : SpriteAnimator {
        float offsetX;
        float velX;

        public GuardianHeadShaker(Level level, TextureSprite self) : base(level, self) {}

        public void Hit() {
            velX = 12;
            offsetX = 0;
        }

        /// <summary>
        /// Trace after Hit: velX goes 12 to 10.8 and offset to 10.8; a pull of 5.4 then gives velX
        /// 4.86 and offset 15.66; a pull of 7.83 gives -2.67 and 12.99, so the offset swings back
        /// and decays.
        /// </summary>
        public override void Update(Sprite parent) {
            if (offsetX < 0) {
                var offsetOver2 = offsetX.Abs() / 2;
                velX += offsetOver2;
            }
            else if (offsetX > 0) {
                var offsetOver2 = offsetX.Abs() / 2;
                velX -= offsetOver2;
            }
            velX *= 0.9f;
            offsetX += velX;
            var offset = Geometry.ToVector(offsetX, self.angle);
            self.offsetX = Utility.Round(offset.X);
            if (self.offsetX.Abs() > 1) {
                self.offsetY = 6 - 12.Randomize();
            }
        }
    }
}
