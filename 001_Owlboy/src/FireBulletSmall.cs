/*
 * Moves a small fire bullet along its angle, speeding up each frame. It is destroyed on an
 * obstacle, when it leaves view, or when it touches the hero. A hero in an attack animation blocks
 * it; otherwise it hurts the hero and sets fire damage.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy
{
    public class FireBulletSmall : SpriteAnimator
    {
        /// <summary>
        /// Position is kept as a float vector so small per-frame steps add up instead of being lost
        /// to integer sprite coordinates.
        /// </summary>
        private Vector2 pos;

        private float speed;

        private ShakerMovement shakeMove;

        public FireBulletSmall(Level level, TextureSprite self, float startSpeed) : base(level, self)
        {
            pos = self.Pos;
            speed = startSpeed;
            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);
        }

        public override void Update(Sprite parent)
        {
            // Speed grows 0.05 per frame: a bullet starting at 1 moves 2 px per frame after 20
            // frames.
            speed += 0.05f;
            pos += Geometry.ToVector(speed, self.angle);
            self.SetPosition(pos);
            if (level.col.HasObstacle(self.X, self.Y) || !self.IsInsideView(level))
            {
                PoffDestroy();
            }
            if (self.collisionRect.Intersects(level.hero.collisionRect))
            {
                if (level.heroMove.IsInAttackAnimation())
                {
                    level.cam.SetWildShake(6, 0.5f, 3);
                    PoffDestroy();
                }
                else
                {
                    // 25 damage with the hurt animation and screen; fire damage is added only if
                    // the hero has an ignite animator.
                    level.heroMove.HurtPlayer(25, setHurtAnimation: true, ignoreHurtDelay: false, activateHurtScreen: true, 30, self, 30, 1, 0, 0, dontKill: false, "sndHit");
                    Option<HeroIgniteMovement> option = level.hero.TryGetAnimator<HeroIgniteMovement>();
                    if (option.HasValue)
                    {
                        option.Value.SetFireDamage(1);
                    }
                    PoffDestroy();
                }
            }
            base.Update(parent);
        }

        public void PoffDestroy()
        {
            level.effects.CreateFlairEffect(self.X, self.Y, self.Layer);
            AudioManager.PlaySound("alphonseBattlePoffDestroy", "crush");
            self.destroy();
        }
    }
}
