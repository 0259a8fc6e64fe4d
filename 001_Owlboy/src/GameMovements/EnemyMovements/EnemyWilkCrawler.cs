/*
 * Drives a small crawling enemy that wanders inside the first of its defined rectangles, taking
 * 48-pixel hops aimed back toward its spawn point or, when the hero is inside that rectangle,
 * toward the hero. bulletDamage and Update share a set of frame counters: hits start a flash and a
 * short freeze, and a lethal hit turns the shader red and starts a 60-frame countdown that Update
 * ends with an explosion and destroy. Movement goes through the pos field, which Update writes to
 * the sprite at the end of every active frame.
 */
using GamedevUtility;
using Owlboy.Shaders;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyWilkCrawler : BaseEnemyMovement
    {
        /// <summary>
        /// Frames left of the hit flash; the renderer effect stays on while this is above zero.
        /// </summary>
        private int flashDelay;

        private int deathTimer;

        /// <summary>
        /// Frames to wait after reaching a target before picking the next one.
        /// </summary>
        private int searchCooldown;

        /// <summary>
        /// Frames the crawler stays still after a non-lethal hit.
        /// </summary>
        private int hurtDelay;

        private Vector2 pos;

        /// <summary>
        /// Spawn point that the wandering hops are aimed back toward.
        /// </summary>
        private Vector2 origPos;

        /// <summary>
        /// Current hop destination; Vector2.Zero means no target is set.
        /// </summary>
        private Vector2 targetPos;

        private Vector2 velocity;

        public EnemyWilkCrawler(Level level, TextureSprite self) : base(level, self)
        {
            // Four health points: a single 4-damage hit kills, while 1-damage hits take four.
            health = 4;
            bulletCollision = BulletCollisionType.Destroy;
            enemyDamage = 20;
            itemName = "GREEN_ISH";
            dropChance = 25;
            origPos = new Vector2(self.X, self.Y);
            pos = origPos;
            self.SetCollisionDefinition(-16, -16, 32, 32);
            self.setOriginMiddle();
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler);
            self.SpriteRenderer.shader.LoadEffect();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            // Hits with no damage, or on an already dead crawler, set collision to Nothing instead
            // of Destroy before the base class handles the bullet.
            if (damage > 0 && health > 0)
            {
                bulletCollision = BulletCollisionType.Destroy;
                health -= damage;
                // Flashes on every damaging hit; on a lethal one the shader has just been turned
                // red.
                flashDelay = 7;
                if (health <= 0)
                {
                    Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyWilkCrawlerDeath", "sndEnemyDeath");
                    SetShakeAmount(6f, 0f, true);
                    CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1f);
                    CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 360f, 5);
                    FullColorShader fullColorShader = self.SpriteRenderer.shader as FullColorShader;
                    fullColorShader.SetColor(Color.Red);
                    // enemyDamage drops to 0 for the length of the death countdown.
                    enemyDamage = 0;
                    deathTimer = 60;
                }
                else
                {
                    Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyWilkCrawlerHit", "sndHit");
                    SetShakeAmount(3f, 0f, true);
                    CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180f, 2);
                    hurtDelay = 30;
                }
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override void Update(Sprite parent)
        {
            // Base update runs first; inactive crawlers skip all counters and movement.
            base.Update(parent);
            if (!active)
            {
                return;
            }

            if (deathTimer > 0)
            {
                deathTimer--;
                if (deathTimer <= 0)
                {
                    Owlboy.ScreenManagement.AudioManager.PlaySound("EnemyWilkCrawlerSmallExplosion", "sndExplosionSmall2");
                    level.effects.CreateExplosionEffect(self.X, self.Y, level.spriteLayer);
                    self.destroy();
                }
            }
            if (flashDelay > 0)
            {
                flashDelay--;
                // flashDelay 7 becomes 6 on the first frame, so the effect shows for six frames
                // and turns off when it reaches 0.
                parent.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }
            if (hurtDelay > 0)
            {
                hurtDelay--;
            }
            if (searchCooldown > 0)
            {
                searchCooldown--;
            }
            TextureSprite hero = level.hero;
            if (targetPos == Vector2.Zero)
            {
                if (searchCooldown <= 0)
                {
                    float aimAngle = Geometry.PointDirection(self.X, self.Y, origPos.X, origPos.Y);
                    // Heading is the direction to origPos plus 22.5 degrees minus Randomize(45),
                    // so hops wander around the homeward line.
                    float angle = aimAngle + Utility.ToRadians(22.5f - Utility.Randomize(45f));
                    // If the hero's collision box overlaps the roaming rectangle, the hero's
                    // center replaces the spawn point as the aim.
                    if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                    {
                        aimAngle = Geometry.PointDirection(self.X, self.Y, hero.CenterX, hero.CenterY);
                        angle = aimAngle + Utility.ToRadians(22.5f - Utility.Randomize(45f));
                    }
                    targetPos = new Vector2(self.X, self.Y);
                    Geometry.MoveInDirection(ref targetPos, 48f, angle);
                    self.angle = angle;
                    // Clamped to the roaming rectangle so the target always lies inside it, which
                    // can make a hop shorter than 48 pixels.
                    targetPos.X = Utility.Clamp(targetPos.X, self.definedRectangles[0].Left, self.definedRectangles[0].Right);
                    targetPos.Y = Utility.Clamp(targetPos.Y, self.definedRectangles[0].Top, self.definedRectangles[0].Bottom);
                }
            }
            else if (hurtDelay <= 0 && deathTimer <= 0)
            {
                // Runs only when not hurt or dying; pos moves 2 pixels per frame toward the
                // target, so a full 48-pixel hop takes about 22 frames.
                float moveAngle = Geometry.PointDirection(self.X, self.Y, targetPos.X, targetPos.Y);
                int pixelsPerFrame = 2;
                Geometry.MoveInDirection(ref pos, pixelsPerFrame, moveAngle);
                // Distance is measured from the sprite's position, which equals pos from the last
                // frame; within 4 pixels the target clears and a wait of 25 plus Randomize(10)
                // frames begins.
                if (Geometry.PointDistance(self.X, self.Y, targetPos.X, targetPos.Y) < 4f)
                {
                    targetPos = Vector2.Zero;
                    searchCooldown = 25 + Utility.Randomize(10);
                }
            }

            self.SetPosition(pos);
        }
    }
}
