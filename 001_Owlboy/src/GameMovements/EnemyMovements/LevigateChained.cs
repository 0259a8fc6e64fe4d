/*
 * Runs one link of a bloom chain. While alive and not webbed, it copies its position from the
 * manager's PosList at its own index, and any hit starts the whole chain chasing. Bullet damage
 * totalling 4 kills it. A twig web or swish instead knocks it out of the chain and sends it
 * tumbling down until it leaves the view. In each case the link asks the manager to drop it, and
 * Update waits for flashDelay to reach zero before exploding a dead link.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class LevigateChained : BaseEnemyMovement
    {
        /// <summary>
        /// This is the index into manager.PosList. The manager passes 16 per link, so this link
        /// trails the head by posIndex updates.
        /// </summary>
        int posIndex;
        LevigateChainManager manager;
        /// <summary>
        /// Set once by a twig attack; from then on the link falls freely instead of following the
        /// chain.
        /// </summary>
        bool isWebbed;
        Vector2 velocity;
        Vector2 pos;
        public LevigateChained(Level level, TextureSprite self, LevigateChainManager manager, int posIndex) : base(level, self)
        {
            this.posIndex = posIndex;
            this.manager = manager;

            self.CreateAnimations(level, 5, true);
            self.DefineAnimation(8, "fly", -1, 0, 0.12f, -1);
            self.DefineAnimation(1, "death", -1, 0, 0.12f, -1);
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "appear");
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "death");
            self.DefineAnimation(1, "webbed", -1, 0, 0.12f, -1);

            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();

            // A white flash shader that turns red when the link dies.
            flashEffect = new Shaders.FullColorShader(_spriteHandler, Color.White);
            flashEffect.LoadEffect();
            health = 4;
            enemyDamage = 35;
            KnockOutHero = true;

            pos = self.Pos;
        }
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Only positive damage to a living link counts. Example: a hit of 3 on health 4 leaves
            // 1 and a flash, and the next hit of 1 or more kills. Every counted hit calls
            // StartChase, which does nothing if the chase is already running.
            if (damage > 0 && health > 0)
            {
                health -= damage;
                manager.StartChase();
                if (health > 0)
                {
                    flashDelay = 7;
                    SetShakeAmount(3f, 0f, true);
                    AudioManager.PlaySound("LevigateChainedHit", "sndHit");
                    CreateHitSteamEffect(self.X, self.Y, 0, 180, 3, 8);
                }
                else
                {
                    enemyDamage = 0;
                    flashDelay = 12;
                    SetShakeAmount(6f, 0f, true);
                    AudioManager.PlaySound("LevigateChainedDeath", "sndEnemyDeath");
                    CreateWhiteCircleEffect(self.CenterX, self.CenterY, 0.5f);
                    bulletCollision = BulletCollisionType.Nothing;
                    // Animation index 1, named death in the constructor.
                    self.Animator.setAnimation(1);
                    flashEffect?.SetColor(Color.Red);
                    // After removal the manager no longer tracks this link and destroys itself if
                    // this was the last one.
                    manager.RemoveLevigate(this);
                }
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override bool HurtEnemy(int damage, string action, Owlboy.ScreenManagement.Animators.SpriteAnimator otherMovement)
        {
            if (action == "twigWeb" || action == "twigSwish")
            {
                // Only the first web hit counts; later ones fall through to the base handling.
                if (!isWebbed)
                {
                    manager.StartChase();
                    self.Animator.setAnimation("webbed");
                    flashDelay = 12;
                    enemyDamage = 0;
                    AudioManager.PlaySound("LeviagteChainedWebbed", "gawkBigflap");
                    AudioManager.PlaySound("LeviagteChainedWebbed2", "hitWall1");
                    SetShakeAmount(3f, 3f, true);
                    CreateHitSteamEffect(self.X, self.Y, 0, 180, 3, 8);
                    level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);
                    // The link is knocked loose sideways at 1 plus a random amount, in a random
                    // direction, and upward at 2 plus a random amount.
                    velocity.X = 1 + Utility.Randomize(1f);
                    if (Utility.Randomize(100) < 50) { velocity.X = -velocity.X; }
                    velocity.Y = -2 - Utility.Randomize(1f);
                    isWebbed = true;
                    // Leaving the chain stops the manager tracking this link; returning true
                    // reports the hit as handled.
                    manager.RemoveLevigate(this);
                    return true;
                }
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            UpdateFlashEffect();
            if (!active) { return; }
            if (isWebbed)
            {
                // velocity.Y gains 0.3 per update up to 12, and the sprite spins 3° per unit of
                // horizontal speed.
                velocity.Y = velocity.Y.StepTowards(0.3f, 12);
                pos += velocity;
                self.angle += Geometry.Rad(velocity.X * 3);
                self.SetPosition(pos);
                // The link is destroyed once it is 64 px below the bottom of the camera view.
                if (pos.Y > level.cam.ViewRect.Bottom + 64)
                {
                    self.destroy();
                }
                // A webbed link can still take bullet damage; once dead, it explodes when the
                // flash ends.
                if (health <= 0)
                {
                    if (flashDelay <= 0)
                    {
                        AudioManager.PlaySound("LevigateChainedDeath", "deathExplosionSmall");
                        level.effects.CreateSmallColorfulExplosion(self.Center.AsVector2(), level.spriteLayer);
                        self.destroy();
                    }
                }
            }
            else
            {
                if (health > 0)
                {
                    Vector2[] posList = manager.PosList;
                    // The link has no steering of its own; it follows the recorded head path.
                    pos = posList[posIndex];
                    Vector2 oldPos = self.Pos;
                    self.SetPosition(pos);
                    float speed = Geometry.PointDistance(oldPos, pos);
                    // Faster movement plays the flap slower: 0.2 when still, 0.1 at 3.5 px per
                    // update and 0 at 7 px.
                    float animSpeed = 0.2f - (speed / 35);
                    self.Animator.setAnimationSpeed(0, animSpeed);
                    self.angle = 0;
                }
                else
                {
                    // A shot-down link stays where it died until flashDelay reaches zero, then
                    // explodes.
                    if (flashDelay <= 0)
                    {
                        AudioManager.PlaySound("LevigateChainedExplode", "deathExplosionSmall");
                        level.effects.CreateSmallColorfulExplosion(self.Center.AsVector2(), level.spriteLayer);
                        self.destroy();
                    }
                }
            }
        }
    }
}
