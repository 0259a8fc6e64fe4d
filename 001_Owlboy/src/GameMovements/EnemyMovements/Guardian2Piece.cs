/*
 * Updates a guardian piece enemy that bullets pass through with no collision effect, forwards
 * damage to the base handling, shakes on request and tints itself with the reflect color while
 * flashingDelay counts down, white otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Guardian2Piece : BaseEnemyMovement
    {
        public Guardian2Piece(Level level, TextureSprite self) : base(level, self)
        {
            bulletCollision = BulletCollisionType.Nothing;
        }
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        /// <summary>
        /// Shakes by 4 in both directions through the base helper.
        /// </summary>
        public void Shake()
        {
            SetShakeAmount(4, 4, true);
        }

        int flashingDelay;
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(active)
            {
                // Counts down one per active frame; each frame it is above 0 the tint is
                // ReflectColor.
                if(flashingDelay > 0)
                {
                    parent.Tint = DefinedColors.ReflectColor;
                    flashingDelay--;
                }
                else
                {
                    parent.Tint = Color.White;
                }
            }
        }
    }
}
