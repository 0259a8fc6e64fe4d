/*
 * Turret enemy with 300 health and contact damage whose bullet handler is empty, so bullets never
 * hurt it. Its update only returns finished animation 5 to animation 0.
 */
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    public class PirateTurretMovement : BaseEnemyMovement
    {
        public TextureSpriteAnimator animations;

        public PirateTurretMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims) : base(spriteHandler)
        {
            active = true;
            animations = anims;
            health = 300;
            enemyDamage = 20;
            heroCollisionSoundEffect = "strike2";
            AlwaysPush = false;
            InvulnerableToPunch = true;
        }

        /// <summary>
        /// Empty on purpose of the rules here: no health loss and no base handling, so no bullet
        /// changes this enemy.
        /// </summary>
        public override void bulletDamage(GameMovements.BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
        }

        public override void Update(Sprite parent)
        {
            TextureSprite textureSprite = parent as TextureSprite;
            // Animation 5 plays once and then falls back to the resting animation 0.
            if (textureSprite != null && active && animations.CurrentAnimation == 5 && animations.AnimationFinished)
            {
                animations.setAnimation(0, force: false);
            }
        }
    }
}
