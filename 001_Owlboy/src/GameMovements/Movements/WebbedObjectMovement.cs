/*
 * Wraps an obstacle in web and passes every qualifying hit to a shared
 * WebbedObjectManagerMovement. That manager must be set through SetWebbedObjectManager before any
 * damage arrives. The actions breakablerock, TortoiseShield and fireBlast count as hits, and so do
 * thrown pick-up items and bullets with explosive damage. Any other bullet, including a null one,
 * is reflected, and the manager is told to react. flashDelay is a frame countdown set from
 * outside, and the solid white shader stays on while it runs.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class WebbedObjectMovement : BaseEnemyMovement
    {
        private WebbedObjectManagerMovement webbedObjectManager;

        public int flashDelay;

        private string eventOnDestroy;
        public string EventOnDestroy { get => eventOnDestroy;
            set {
                eventOnDestroy = value;
                LevelCreator.AddEvent(level, value);
            } }

        public WebbedObjectMovement(Level level, TextureSprite self) : base(level, self)
        {
            // A single solid white shader is loaded here, and Update switches it on and off rather
            // than swapping shaders.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();
            // The unchanged rectangle becomes the solid obstacle, and the hit area then grows by 8
            // on each side. A 32 by 32 box therefore blocks movement over 32 by 32 but takes hits
            // over 48 by 48.
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            self.collisionDefinition.Inflate(8, 8);
            self.SetCollisionDefinition(self.collisionDefinition);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // The web itself takes no damage here; only the manager is notified. Returning true
            // reports that the action was handled.
            if (action == "breakablerock" || action == "TortoiseShield" || action == "fireBlast")
            {
                webbedObjectManager.Hit();
                return true;
            }
            return false;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (bullet != null)
            {
                // A projectile counts only if it carries a PickUpItem thrown by the player or an
                // enemy. Other projectiles keep whatever bulletCollision value was already set.
                if (isProjectile)
                {
                    var pickup = bullet.self.GetAnimator<PickUpItem>();
                    if (pickup != null && (pickup.PlayerThrown || pickup.EnemyThrown))
                    {
                        webbedObjectManager.Hit();
                        bulletCollision = BulletCollisionType.Destroy;
                    }
                }
                else if (bullet.explosiveDamage > 0)
                {
                    webbedObjectManager.Hit();
                    bulletCollision = BulletCollisionType.Destroy;
                }
                else
                {
                    bulletCollision = BulletCollisionType.Reflect;
                    webbedObjectManager.ReflectBullet();
                }
            }
            else
            {
                // A null bullet is treated like a plain shot and reflected.
                bulletCollision = BulletCollisionType.Reflect;
                webbedObjectManager.ReflectBullet();
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override void Update(Sprite parent)
        {
            // The counter drops by one per frame and keeps the shader on while it is above zero.
            // With flashDelay at 10, the white shows for 9 frames and switches off on the frame
            // the counter reaches 0.
            if (active && flashDelay > 0)
            {
                flashDelay--;
                self.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }
            base.Update(parent);
        }

        public void SetWebbedObjectManager(WebbedObjectManagerMovement webbedObjectManager)
        {
            this.webbedObjectManager = webbedObjectManager;
        }
    }
}
