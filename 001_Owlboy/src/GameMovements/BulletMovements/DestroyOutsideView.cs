/*
 * Destroys its sprite once it leaves the camera view, checked every frame. With a positive
 * leverageRadius, the view rectangle grows by that many pixels on every side and the sprite
 * survives while its collision rectangle still overlaps it; otherwise the sprite's own
 * IsInsideView test decides.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.BulletMovements
{
    public class DestroyOutsideView : SpriteAnimator
    {
        private int leverageRadius = 0;

        public DestroyOutsideView(Level level, TextureSprite self, int leverageRadius = 0) : base(level, self)
        {
            this.leverageRadius = leverageRadius;
        }

        public override void Update(Sprite parent)
        {
            if (leverageRadius > 0)
            {
                Rectangle viewRect = level.cam.ViewRect;
                viewRect.Inflate(leverageRadius, leverageRadius);
                if (!viewRect.Intersects(self.collisionRect)) self.destroy();
            }
            else if(!self.IsInsideView(level))
            {
                self.destroy();
            }

            base.Update(parent);
        }
    }
}
