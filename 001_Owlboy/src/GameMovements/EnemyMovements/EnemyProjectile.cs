/*
 * Moves a straight-flying enemy projectile. Each frame it adds a fixed velocity to a float
 * position and writes the truncated result to the sprite. It destroys the sprite on touching level
 * collision or the hero, hurting the hero for the stored damage on contact. A Gravity movement is
 * created only to run the level collision checks and hold their flags; it is left inactive and not
 * added as an animator.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyProjectile : SpriteAnimator, IResettable
    {
        Vector2 velocity;
        Vector2 pos;
        Gravity gravity;
        int _dmg;

        public EnemyProjectile(SpriteHandler spriteHandler, TextureSprite self, int x, int y, float angle, float speed, int dmg) : base(spriteHandler, self)
        {
            self.angle = angle;
            self.X = x;
            self.Y = y;
            // angle is in radians; for example, angle 0 with speed 4 gives velocity (4, 0).
            velocity = new Vector2((float)(speed * Math.Cos(angle)), (float)(speed * Math.Sin(angle)));
            pos = new Vector2(x, y);
            gravity = MovementCreator.CreateGravityMovement(spriteHandler, self, level.collisions, level.obstacleList);
            gravity.active = false;
            _dmg = dmg;

        }

        /// <summary>
        /// Overrides the constructor's start point and angle-derived velocity;
        /// EnemyAggressiveShuffleBat calls it each time it relaunches a pooled spike.
        /// </summary>
        public void SetPosAndVelocity(Vector2 pos, Vector2 velocity)
        {
            this.pos = pos;
            this.velocity = velocity;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The float position keeps sub-pixel motion that the integer sprite coordinates would
            // lose.
            pos += velocity;
            parent.X = (int)pos.X;
            parent.Y = (int)pos.Y;

            if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
            {
                level.CurrentGunnerMovement.TeleportOutOfDanger();
            }

            level.col.CheckTop(parent, gravity, null);
            level.col.CheckLeft(parent, gravity, null);
            level.col.CheckBottom(parent, gravity);
            level.col.CheckRight(parent, gravity, null);
            // A hit on any of the four sides destroys the projectile.
            if (gravity.collision[Gravity.DOWN] || gravity.collision[Gravity.LEFT] || gravity.collision[Gravity.UP] || gravity.collision[Gravity.RIGHT])
            {
                self.destroy();
            }

            // A hero hit passes the stored damage to HurtPlayer and removes the projectile.
            if (parent.collisionRect.Intersects(level.hero.collisionRect))
            {
                level.heroMove.HurtPlayer(_dmg, true, false, true, 30, null, 30, 0, 0, 0, false, "sndHit");
                parent.destroy();
            }
        }

        /// <summary>
        /// Resynchronises the float position with wherever the sprite currently is, so the next
        /// Update continues from there.
        /// </summary>
        public void Reset()
        {
            pos = self.Pos;
        }
    }
}
