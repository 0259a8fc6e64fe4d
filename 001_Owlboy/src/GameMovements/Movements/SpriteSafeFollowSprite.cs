/*
 * Keeps a marker sprite next to a target sprite, inside the camera view, and pointing at the
 * target. Once the start delay has passed, each update copies the target's X and keeps it 24
 * pixels in from the screen's left and right edges. It then places the marker below or above the
 * target, clamps Y 24 pixels in from the top and bottom, and turns the marker toward the target's
 * collision center.
 */
#region

using System;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class SpriteSafeFollowSprite : SpriteAnimator
    {
        private CameraMovement camera;
        private bool isUnderSprite;
        private int margins = 24;
        private Sprite targetSprite;

        public SpriteSafeFollowSprite(SpriteHandler spriteHandler, Sprite target, CameraMovement cam) :
            base(spriteHandler)
        {
            targetSprite = target;
            camera = cam;
            active = true;
        }

        public bool IsUnderSprite => isUnderSprite;

        public override void Update(Sprite parent)
        {
            var textureSprite = parent as TextureSprite;
            if (textureSprite != null && active)
            {
                // Nothing happens until DelaySeconds have passed since StartSeconds on the
                // handler's clock.
                double delta = _spriteHandler.CurrentElapsedTime - StartSeconds;
                if (delta >= DelaySeconds)
                {
                    textureSprite.X = targetSprite.X;
                    // The screen edges are camera.x plus or minus half the real screen width; the
                    // right-edge test also adds half the marker's width.
                    if (textureSprite.X - margins < camera.x - camera.getRealScreenWidth() / 2)
                        textureSprite.X = (int) camera.x - camera.getRealScreenWidth() / 2 + margins;
                    else if (textureSprite.X + textureSprite.DestinationRect.Width / 2 + margins >
                             camera.x + camera.getRealScreenWidth() / 2)
                        textureSprite.X = (int) camera.x + camera.getRealScreenWidth() / 2 -
                                          textureSprite.DestinationRect.Width / 2 - margins;

                    // && binds tighter than ||. The marker goes under the target when the target's
                    // Y is above camera.y, or when the target's collision top is above camera.y
                    // and the marker is taller than a twelfth of the screen height.
                    isUnderSprite = targetSprite.Y < camera.y ||
                                    targetSprite.collisionRect.Y < camera.y &&
                                    textureSprite.DestinationRect.Height > camera.getRealScreenHeight() / 12;
                    if (isUnderSprite)
                        textureSprite.Y = targetSprite.Y + 4;
                    else
                        textureSprite.Y = targetSprite.Y - targetSprite.DestinationRect.Height;

                    if (textureSprite.Y - margins <
                        (int) camera.y - camera.getRealScreenHeight() / 2)
                        textureSprite.Y = (int) camera.y - camera.getRealScreenHeight() / 2 + margins;
                    else if (textureSprite.Y + margins > (int) camera.y + camera.getRealScreenHeight() / 2)
                        textureSprite.Y = (int) camera.y + camera.getRealScreenHeight() / 2 - margins;

                    float dx = textureSprite.X -
                               (targetSprite.collisionRect.X + targetSprite.collisionRect.Width / 2);
                    float dy = textureSprite.Y -
                               (targetSprite.collisionRect.Y + targetSprite.collisionRect.Height / 2);

                    // Negating the offset gives the direction from the marker to the target's
                    // collision center; for example, a marker 10 pixels to the right gets an angle
                    // of pi.
                    textureSprite.angle = (float) Math.Atan2(-dy, -dx);
                }
            }
        }
    }
}
