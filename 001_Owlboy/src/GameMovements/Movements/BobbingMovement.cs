/*
 * Moves a sprite's drawing offset up and down in a loop. currentFrame grows by 0.1 per update, so
 * each offset step lasts about 10 frames.
 */
using System;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    //Bobbing animation on top of sprite (pickups)
    public class BobbingMovement : SpriteAnimator
    {
        public float currentFrame;

        public BobbingMovement(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                currentFrame += 0.1f;
                int index = (int)Math.Floor(currentFrame);
                // Offsets run 1, 2, 2, 1, 0, -1, -2, -2, -1, 0 over roughly 100 frames; for
                // example, currentFrame 2.5 gives index 2 and an offset of 2.
                switch (index)
                {
                    case 0:
                        self.offsetY = 1;
                        break;
                    case 1:
                    case 2:
                        self.offsetY = 2;
                        break;
                    case 3:
                        self.offsetY = 1;
                        break;
                    case 4:
                        self.offsetY = 0;
                        break;
                    case 5:
                        self.offsetY = -1;
                        break;
                    case 6:
                    case 7:
                        self.offsetY = -2;
                        break;
                    case 8:
                        self.offsetY = -1;
                        break;
                    case 9:
                        self.offsetY = 0;
                        break;
                    case 10:
                        //reset
                        self.offsetY = 1;
                        // Index 10 shows the same offset as index 0 and restarts the count just
                        // above zero.
                        currentFrame = 0.1f;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
