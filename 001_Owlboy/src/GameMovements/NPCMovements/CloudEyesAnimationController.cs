/*
 * Steps a cloud-eyes animator through its animations and keeps the sprite drawn on top. When an
 * animation finishes and its index is below 2, the next one starts; after 2 it goes back to
 * animation 1 at frame 1. For example, starting at 0 the order is 0, 1, 2, 1, 2, so animation 0
 * plays only once.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class CloudEyesAnimationController : AnimationController
    {
        private readonly TextureSpriteAnimator anims;
        public CloudEyesAnimationController(SpriteHandler sprites, TextureSpriteAnimator anims) : base(sprites)
        {
            this.anims = anims;
            this.active = true;
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (this.active)
            {
                //loop through animations until the last one
                if (this.anims.AnimationFinished)
                {
                    if (this.anims.CurrentAnimation < 2)
                    {
                        this.anims.setAnimation(this.anims.CurrentAnimation + 1, false, 0);
                    }
                    else
                    {
                        this.anims.setAnimation(1, false, 0);
                        this.anims.CurrentFrame = 1;
                    }
                }
                // Set every active frame, so the sprite keeps the highest z-order even if other
                // code lowers it.
                parent.zOrder = int.MaxValue;
            }
        }
    }
}
