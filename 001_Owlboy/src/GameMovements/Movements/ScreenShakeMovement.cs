/*
 * Shakes the camera vertically with a fading strength and then destroys its own sprite. Every
 * fifth update the camera's vertical offset flips sign at the current amount, and amount drops by
 * fadeAmount on every update. Once it reaches zero the offset is cleared and the parent is
 * destroyed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ScreenShakeMovement : SpriteAnimator
    {
        public ScreenShakeMovement(SpriteHandler sprites, float amount) : base(sprites.level)
        {
            this.amount = amount;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            this.shakeDelay--;
            if (this.shakeDelay <= 0)
            {
                this.level.heroMove.camera.offsetY = (this.shakeOffset * this.amount);
                this.shakeOffset *= -1;
                this.shakeDelay = 5;
            }
            // With amount 3 and fadeAmount 0.5: the first update sets the offset to +3, the sixth
            // sets it to -0.5, and then amount reaches 0 and the shake ends.
            this.amount -= this.fadeAmount;
            if (this.amount <= 0f)
            {
                this.level.cam.offsetY = 0f;
                parent.destroy();
            }
        }

        private int shakeDelay;

        private float amount;

        private int shakeOffset = 1;

        public float fadeAmount = 0.5f;
    }
}
