/*
 * Slides a cloud sprite right at a fixed speed once its delay has passed. It wraps the cloud back
 * to the room's left edge after it has moved fully past the right edge.
 */
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    class CloudMovement : SpriteAnimator
    {
        double speed;
        double x;
        Room currentRoom;
        int width;

        public CloudMovement(SpriteHandler spriteHandler, double spd, Room room, int startX, int spriteWidth)
            : base(spriteHandler)
        {
            speed = spd;
            currentRoom = room;
            x = startX;
            width = spriteWidth;
            active = true;
        }

        public override void Update(Sprite parent)
        {
            TextureSprite tsprite = parent as TextureSprite;
            if (tsprite != null && active)
            {
                double hereSeconds = _spriteHandler.CurrentElapsedTime - StartSeconds;
                if (hereSeconds >= DelaySeconds)
                {
                    x += speed;
                    // The wrap test uses the sprite's left edge, taking x as its centre; with
                    // width 100 and maxX 1000, x passing 1050 resets it to minX - 50, just out of
                    // view.
                    if (x - width/2 > currentRoom.maxX)
                    {
                        x = currentRoom.minX - width/2;
                    }
                    parent.X = (int)x;
                }
            }
        }
    }
}
