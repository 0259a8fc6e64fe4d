/*
 * Moves a projectile in a straight line by recomputing its position from a fixed origin each tick.
 * The position is the origin plus Speed and Angle, rotated by a quarter turn, times the tick
 * count. Recomputing from the origin avoids the rounding drift that adding a truncated step each
 * frame would build up. While HurtsPlayer is set, it damages the hero whenever the hero's
 * rectangle falls within HurtDistance of the bullet's center. Deactivating it makes the next
 * Update destroy the sprite.
 */
using GamedevUtility;

using Microsoft.Xna.Framework;

using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class NextGenBulletMovement : SpriteAnimator
    {
        /// <summary>
        /// Spawn point, taken after the origin is centered. Every later position is measured from
        /// it.
        /// </summary>
        private Point origPos;
        /// <summary>
        /// Frames since the bullet started moving. It is 0 on the first Update, so the bullet is
        /// drawn at its origin first.
        /// </summary>
        private int ticks;

        public NextGenBulletMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            origPos = new Point(self.X, self.Y);
            active = true;

            HurtsPlayer = true;
        }

        public float Speed { get; set; }

        public float Angle { get; set; }

        public int HurtDistance { get; set; }

        public int Damage { get; set; }

        public bool HurtsPlayer { get; set; }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // The X term is subtracted and the Y term added, both using Angle minus a quarter
                // turn. Every position lies on the line through origPos, the offset scaling with
                // the tick count.
                self.X = origPos.X - (int)(Geometry.LengthDirX(Speed, Angle - MathHelper.PiOver2) * ticks);
                self.Y = origPos.Y + (int)(Geometry.LengthDirY(Speed, Angle - MathHelper.PiOver2) * ticks);

                if (HurtsPlayer && Geometry.CircleCollision(self.CenterX, self.CenterY, HurtDistance, level.hero.collisionRect))
                {
                    // The hero is only hurt while its flashingDelay is 0, so a bullet that stays
                    // in range does not re-damage the hero every frame.
                    if (level.heroMove.flashingDelay == 0)
                        level.heroMove.HurtPlayer(Damage, true, false, true, 30, null);
                }

                ticks++;
            }
            else
            {
                self.destroy();
            }
        }
    }
}
