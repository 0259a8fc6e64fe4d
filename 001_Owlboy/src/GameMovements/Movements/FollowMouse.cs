/*
 * Pins its parent sprite to the adjusted mouse position each frame while active, which the
 * constructor switches on, truncating the coordinates to whole pixels before the base update runs.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class FollowMouse : SpriteAnimator
    {
        public FollowMouse(SpriteHandler sprites) : base(sprites)
        {
            active = true;
        }

        public override void Update(Sprite parent)

            {
            if (active)
            {
                parent.X = (int)(Input.adjustedMousePos.X);
                parent.Y = (int)(Input.adjustedMousePos.Y);
            }
            base.Update(parent);
        }
    }
}
