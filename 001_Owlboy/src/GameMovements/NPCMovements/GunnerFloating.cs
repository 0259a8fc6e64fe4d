/*
 * Replaces a gunner's Gravity with a simple drift. Each update the sprite spins at a fixed rate,
 * and its velocity gains 0.05 downward and is then damped by 0.99. SetVelocity must be called
 * before the first active Update, because it is the only place the position is seeded from the
 * sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class GunnerFloating : SpriteAnimator
    {
        private readonly Vector2 oldOrigin;
        private readonly float rotateSpeed;

        protected Vector2 velocity;

        private Vector2 pos;
        public GunnerFloating(Level level, TextureSprite self, Vector2 newOrigin, float rotateSpeed) : base(level, self)
        {
            Gravity gravity = self.MustGetAnimator<Gravity>();
            gravity.active = false;
            this.oldOrigin = self.origin;
            self.SetOrigin(newOrigin);
            // Shifts the sprite by the origin change so it stays in place on screen, e.g. origin
            // moving from (20,30) to (47,72) moves X by 27 and Y by 42.
            self.X += (int)self.origin.X - (int)this.oldOrigin.X;
            self.Y += (int)self.origin.Y - (int)this.oldOrigin.Y;

            this.rotateSpeed = rotateSpeed;
        }

        public void SetVelocity(float speed, Rad angle)
        {
            this.velocity = Geometry.ToVector(speed, angle);
            this.pos = self.Pos;
        }

        public override void Update(Sprite parent)
        {
            if (this.active == false)
            {
                return;
            }

            this.self.angle += this.rotateSpeed;


            this.velocity.Y += 0.05f;
            // Starting from (0, -6), the first update gives vy = (-6 + 0.05) × 0.99 = -5.8905.
            this.velocity *= 0.99f;
            this.pos += this.velocity;
            this.self.SetPosition(this.pos);
        }

        /// <summary>
        /// Restores the saved origin without undoing the position shift the constructor applied.
        /// </summary>
        public void ResetOrigin()
        {
            this.self.SetOrigin(this.oldOrigin);
        }
    }
}
