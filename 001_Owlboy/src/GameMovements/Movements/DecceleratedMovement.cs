/*
 * Moves a centered sprite along an angle with speed dropping each frame, and deactivates itself
 * once speed reaches zero; SetVelocity restarts it from the sprite's current position.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class DecceleratedMovement : SpriteAnimator, IResettable
    {
        Vector2 pos;
        private float angle;
        private float deaccel;
        private float speed;
        private float origSpeed;
        private float origDeaccel;
        private bool randomizeOnReset;

        public DecceleratedMovement(Level level, TextureSprite self, float speed, float angle, float deaccel)
            : base(level, self)
        {
            self.setOriginMiddle();
            active = true;
            pos = new Vector2(self.X, self.Y);
            this.angle = angle;
            this.speed = speed;
            this.deaccel = deaccel;
            this.origSpeed = speed;
            this.origDeaccel = deaccel;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                // Moves before slowing, so speed 3 with deaccel 1 moves 3, 2 and 1 pixels, six in
                // total, and deactivates on the third frame.
                Geometry.MoveInDirection(ref pos, speed, angle);
                self.SetPosition(pos);
                speed -= deaccel;
                if (speed <= 0)
                {
                    speed = 0;
                    active = false;
                }
            }
        }

        /// <summary>
        /// Restarts the motion from the sprite's current position and makes these values the new
        /// originals.
        /// </summary>
        public void SetVelocity(float spd, float ang, float decel)
        {
            active = true;
            pos = self.Pos;
            speed = spd;
            angle = ang;
            deaccel = decel;
            origSpeed = speed;
            origDeaccel = deaccel;
        }

        /// <summary>
        /// Resyncs the stored position; the rest runs only when randomizeOnReset is set, and it
        /// picks a random direction.
        /// </summary>
        public void Reset()
        {
            pos = self.Pos;
            if (randomizeOnReset)
            {
                speed = origDeaccel;
                deaccel = origDeaccel;
                angle = Geometry.Rad(Utility.Randomize(360));
            }
        }
    }
}
