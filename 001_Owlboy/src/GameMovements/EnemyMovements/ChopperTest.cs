/*
 * Steers a chopper toward a target point using acceleration on each axis. The first target is 200
 * units left of its start. After 300 frames, and then every 180 frames, the target becomes a point
 * 64 units above the hero. Speed is softly capped, the sprite tilts with its horizontal speed, and
 * the first animation slows as horizontal speed grows.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChopperTest : SpriteAnimator
    {
        Vector2 pos;
        Vector2 targetPos;
        Vector2 velocity;

        bool goRight;

        float angle;
        float angleSpeed;

        int flyDelay;

        public ChopperTest(Level level, TextureSprite self) : base(level, self)
        {
            flyDelay = 300;
            Vector2 originalOffset = self.origin;
            // Moving the sprite by the origin change cancels it, so the image stays where it was
            // placed.
            self.SetOrigin(73, 0);
            Vector2 diff = self.origin - originalOffset;
            self.X += (int) diff.X;
            self.Y += (int) diff.Y;

            pos = self.Pos;
            targetPos = new Vector2(pos.X - 200.0f, pos.Y);

            self.CreateAnimations(level, 2, true, null);

            self.DefineAnimation(8, -1, 0, .06f);
            self.DefineAnimation(3, -1, 0, .06f);
        }

        public override void Update(Sprite parent)
        {
            if (flyDelay > 0)
            {
                flyDelay--;
                if (flyDelay <= 0)
                {
                    // Reloading the counter keeps it above zero, so the hero is sampled again
                    // every 180 frames.
                    flyDelay = 180;
                    targetPos = new Vector2(level.hero.X, level.hero.Y - 64);
                }
            }

            var acceleration = 0.025f;
            var maxSpeed = 2.0f;

            float dist = Geometry.PointDistance(pos, targetPos);
            if (dist > 250.0f)
            {
                acceleration = 0.05f;
                maxSpeed = 2.0f;
            }

            // At horizontal speed 2 the rate is 0.075 - 0.05 = 0.025. From speed 3 upward it
            // clamps to 0.
            float animationSpeed = 0.075f - Utility.Abs(velocity.X) * 0.025f;
            if (animationSpeed < 0)
                animationSpeed = 0;
            self.Animator.setAnimationSpeed(0, animationSpeed);

            if (targetPos.X < self.X)
                velocity.X = velocity.X - acceleration;
            else
                velocity.X = velocity.X + acceleration;

            if (targetPos.Y < self.Y)
                velocity.Y = velocity.Y - acceleration;
            else
                velocity.Y = velocity.Y + acceleration;

            self.angle = Geometry.Rad( velocity.X * 6);

            // Above the cap, subtracting the acceleration cancels that frame's push instead of
            // pulling the speed back. For example, 1.99 + 0.025 = 2.015 drops back to 1.99.
            if (velocity.X > maxSpeed)
                velocity.X = velocity.X - acceleration;
            if (velocity.X < -maxSpeed)
                velocity.X = velocity.X + acceleration;

            if (velocity.Y > maxSpeed)
                velocity.Y = velocity.Y - acceleration;
            if (velocity.Y < -maxSpeed)
                velocity.Y = velocity.Y + acceleration;

            pos = pos + velocity;
            self.SetPosition(pos);

            base.Update(parent);
        }
    }
}
