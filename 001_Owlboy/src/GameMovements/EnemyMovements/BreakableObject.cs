/*
 * Turns a sprite into a two-hit destructible object that shakes, puffs steam and plays sounds when
 * struck, and destroys itself when its health reaches zero. Damage arrives either from bullets
 * through bulletDamage or from direct calls to Hit. Both set one countdown, _flashDelay, which
 * Update lowers by one per active step while switching the renderer effect on or off. Bullet
 * damage is ignored completely until that countdown is back at zero, so shots landing inside the
 * seven-step window after a hit do nothing.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class BreakableObject : BaseEnemyMovement
    {
        /// <summary>
        /// Steps left of the hit flash. Each hit sets it to 7 and Update counts it down; any
        /// nonzero value makes bulletDamage ignore the bullet.
        /// </summary>
        private int _flashDelay;
        /// <summary>
        /// Optional extra sounds played on impact and on destruction. An empty name skips them,
        /// which is what the two-argument constructor leaves.
        /// </summary>
        private string soundImpact = "";
        private string soundDestroy = "";

        public BreakableObject(Level level, TextureSprite self) : base( level.sprites, self)
        {
            movementType = "BreakableObject";
            // Two points of health. With damage 1, the first hit leaves 1 and plays the impact
            // sound; a second hit at least seven steps later brings it to 0 and destroys the
            // object.
            health = 2;

            bulletCollision = BulletCollisionType.Destroy;

            var renderer = self.SpriteRenderer as TextureSpriteRenderer;
            // Update toggles the renderer effect with SetUseEffect while a hit flash counts down.
            renderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
        }

        public BreakableObject(Level level, TextureSprite self, string soundImpact, string soundDestroy) : base( level.sprites, self)
        {
            movementType = "BreakableObject";
            health = 2;

            bulletCollision = BulletCollisionType.Destroy;

            var renderer = self.SpriteRenderer as TextureSpriteRenderer;
            renderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            this.soundImpact = soundImpact;
            this.soundDestroy = soundDestroy;
        }

        private bool vulnerableToAlphonse = true;
        private bool vulnurableToGeddy = true;
        private bool vulnurableToOtusPunch = true;

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // The whole hit is skipped while the flash countdown runs, including the base
            // handling. The countdown only falls in Update while active, so an inactive object
            // stays immune after being hit.
            if (_flashDelay == 0)
            {
                if (health > 0)
                {
                    _flashDelay = 7;
                    health -= damage;
                    base.SetShakeAmount(3, 3, true);
                    CreateHitSteamEffect(x: self.CenterX, y: self.CenterY, angle: 0f, angleOffset: 180f,
                                         amount: 3, posOffset: 8, layer: self.Layer, zOrder: 99999, animSpeed: -1f);
                    AudioManager.PlaySound("BreakableHit", "sndHit");
                    // Here destruction goes through the parent passed in, while Hit destroys self.
                    if (health <= 0)
                    {
                        if (soundDestroy != "")
                        {
                            AudioManager.PlaySound("breakableObjectDestroy", soundDestroy);
                        }
                        parent.destroy();
                    }
                    else
                    {
                        if (soundImpact != "")
                        {
                            AudioManager.PlaySound("breakableObjectImpact", soundImpact);
                        }
                    }
                }
                // Base bullet handling runs whenever no flash is pending, even if health was
                // already zero.
                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        /// <summary>
        /// Same damage steps as bulletDamage but without the flash-countdown check, so direct hits
        /// land even during the flash.
        /// </summary>
        public void Hit(int damage)
        {
            if (health > 0)
            {
                _flashDelay = 7;
                health -= damage;
                base.SetShakeAmount(3, 3, true);
                CreateHitSteamEffect(x: self.CenterX, y: self.CenterY, angle: 0f, angleOffset: 180f,
                                         amount: 3, posOffset: 8, layer: self.Layer, zOrder: 99999, animSpeed: -1f);
                AudioManager.PlaySound("BreakableHit", "sndHit");
                if (health <= 0)
                {
                    if (soundDestroy != "")
                    {
                        AudioManager.PlaySound("breakableObjectDestroy", soundDestroy);
                    }
                    self.destroy();
                }
                else
                {
                    if (soundImpact != "")
                    {
                        AudioManager.PlaySound("breakableObjectImpact", soundImpact);
                    }
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (_flashDelay > 0)
                {
                    _flashDelay--;
                    // The effect stays on while the countdown is above zero. After a hit sets 7,
                    // the effect is on for six Update steps and is switched off on the seventh,
                    // when the count reaches 0.
                    parent.SpriteRenderer.SetUseEffect(_flashDelay > 0);
                }
                // Shake requested through SetShakeAmount is applied here on each active step.
                UpdateShake(parent);
            }
        }
    }
}
