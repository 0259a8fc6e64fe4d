/*
 * Moves a sprite along a fixed angle with a speed that grows each frame up to a cap, keeping its
 * own float position and writing it back to the sprite on every update.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class AcceleratedMovement : SpriteAnimator, IResettable
    {
        public float angle;
        public float accel;
        public float maxSpeed;
        public float speed;

        Vector2 pos;
        public AcceleratedMovement(Level level, TextureSprite self, float speed, float angle, float accel = 0.1f, float maxSpeed = 4)
            : base(level, self)
        {
            active = true;
            pos = new Vector2(self.X, self.Y);
            this.angle = angle;
            this.speed = speed;
            this.accel = accel;
            this.maxSpeed = maxSpeed;
        }

        /// <summary>
        /// Only resyncs the stored position with the sprite; speed keeps its current value.
        /// </summary>
        public void Reset()
        {
            pos = self.Pos;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Speed rises before the move and is capped at maxSpeed; with the default 0.1 and
                // 4, a start at 0 reaches the cap after 40 frames.
                speed += accel;
                if (speed > maxSpeed)
                    speed = maxSpeed;
                Geometry.MoveInDirection(ref pos, speed, angle);
                self.SetPosition(pos);
            }
        }
    }
}
