/*
 * Gives a pirate's parachute sprite its own enemy movement so bullets can hit it. The first bullet
 * that overlaps the parachute calls Pop, which makes the linked pirate fall at once and plays the
 * popped animation.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class InvasionParachute : BaseEnemyMovement
    {
        public bool Popped = false;

        private InvasionPirate pirate;

        public InvasionParachute(Level level, TextureSprite self, InvasionPirate pirate) : base(level, self)
        {
            self.SetCollisionDefinition(60, 5, 80, 40);
            this.pirate = pirate;
            level.AddToNpcList(self);
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile);

            // Popped stops a second pop; later hits still get the base damage handling.
            if (!Popped)
            {
                if (self.CollidesWith(bullet.self))
                {
                    Pop();
                }
            }
        }

        public void Pop()
        {
            pirate.FallInstantly();
            self.Animator.PlayAnimation(2);
            Popped = true;
        }
    }
}
