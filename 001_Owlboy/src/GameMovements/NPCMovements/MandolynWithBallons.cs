/*
 * Moves the balloon-carrying Mandolyn sprite vertically toward a target Y while its "flying"
 * animation plays; the other two named animations cover taking out the balloons and landing.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MandolynWithBallons : SpriteAnimator
    {
        bool destinationReached;
        float velocityY;
        MandolynVellieStart mandolynMove;

        float posY;
        float targetY;

        public MandolynWithBallons(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 3, true, null);
            self.DefineAnimation(19, 0, 0, 0.12f, 1, "wieldBallons", null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "flying", null);
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "ballonLand", null);
            posY = self.Y;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (self.Animator.AnimationPlaying == "flying")
                {
                    // Velocity changes by 0.1 per frame toward the target and is clamped to -1..2,
                    // so she rises at most 1 pixel and sinks at most 2 per frame. With no damping
                    // she overshoots and swings around targetY; from posY 300 toward 200, speed
                    // reaches -1 after 10 frames.
                    if (targetY < posY)
                    {
                        velocityY -= 0.1f;
                    }
                    else
                    {
                        velocityY += 0.1f;
                    }
                    velocityY = Utility.Clamp(velocityY, -1, 2);
                    posY += velocityY;
                    self.Y = Utility.Floor(posY);
                }
            }
            base.Update(parent);
        }

        public void SetTargetY(int y)
        {
            // Resyncs the accumulator to the sprite's current Y, which WieldBallons has just set,
            // so motion starts from there.
            posY = self.Y;
            targetY = y;
        }
    }
}
