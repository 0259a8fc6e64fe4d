/*
 * A pooled cannonball. Reset gives it a 180-frame lifetime and registers it as an enemy. Each
 * frame it moves by its velocity and hurts the hero on contact. An "anneWhack" hit knocks it away
 * ballistically, making it harmless, and it explodes 35 frames later. Other bullet hits only make
 * it flash white through a full-color shader toggled by UseEffect.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CannonBall : SpriteAnimator, IShootable, IResettable
    {
        public BulletCollisionType bulletCollision { get; private set; }
        public bool IgnoreAim => true;

        private int flashDelay;
        private Vector2 pos;
        private Vector2 velocity;
        private float gravity;
        private bool smacked;
        private int deathDelay;
        private LightweightAnimator anim;

        public CannonBall(Level level, TextureSprite self) : base(level, self)
        {
            // Gives each ball a unique sprite id.
            self.spriteID = "Bullet"+GameInfo.UniqueSpriteId;
            self.setOriginMiddle();
            // Centered 40x40 hitbox, matching the middle origin set just before.
            self.SetCollisionDefinition(-20, -20, 40, 40);
            bulletCollision = BulletCollisionType.Reflect;
            anim = new LightweightAnimator(level, self, 6, .1f, false, true);
            self.AddAnimator(anim);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();
        }

        public void SetVelocity(float angle, float speed)
        {
            velocity = Geometry.ToVector(speed, angle);
        }

        public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Flashes for 7 frames unless already smacked, hit by nothing, or hit by an
            // AlphonseLighter bullet.
            if (!smacked && bullet != null && bullet.GetBulletType != BulletType.AlphonseLighter)
            {
                flashDelay = 7;
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            if (!smacked)
            {
                if (action == "anneWhack")
                {
                    // The ball flies the way the whacker faces: 12 units per frame, left when the
                    // whacker is flipped.
                    if (otherMovement.self.IsFlipped)
                        velocity.X = -12;
                    else velocity.X = 12;
                    velocity.Y = -3.5f;
                    self.IsFlipped = velocity.X < 0;
                    gravity = .2f;
                    smacked = true;
                    // Replaces any remaining lifetime, so a whacked ball always explodes 35 frames
                    // later.
                    deathDelay = 35;
                    anim.Speed = .03f;
                    flashDelay = 7;
                    
                    AudioManager.PlaySound("CannonBallWhacked", "sndHit");
                    level.cam.SetWildShake(6, .5f, 3);
                    level.effects.CreateHitSteamEffect(self.X, self.Y, 0,180, 3, 8, self.Layer, 99999);
                    return true;
                }
            }
            return false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (smacked)
            {
                velocity.Y += gravity;
                velocity.X = velocity.X.EaseTowards(.03f, 0);
            }
            pos += velocity;
            self.SetPosition(pos);
            // Zero means no countdown; the ball lives until it hits the hero.
            if (deathDelay > 0)
            {
                deathDelay--;
                if (deathDelay <= 0)
                {
                    // Explosion sound and effect only play when visible, but the ball is destroyed
                    // either way.
                    if (self.IsInsideView(level))
                    {
                        AudioManager.PlaySound("CannonBallExplode", "sndExplosionSmall2");
                        level.effects.CreateSmallExplosion(self.Pos, self.Layer);
                    }
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }

            if (flashDelay > 0)
            {
                flashDelay -= 1;
                // Starting from 7, the shader stays on for six updates and turns off when the
                // counter reaches zero.
                self.UseEffect = flashDelay > 0;
            }

            // A whacked ball never damages the hero.
            if (!smacked && self.CollidesWith(level.hero))
            {
                level.heroMove.HurtPlayer(20, true, false, true, 30, self, 30);
                level.cam.SetWildShake(9, .5f, 3);
                level.effects.CreateSmallExplosion(self.Pos, self.Layer);
                self.destroy();
            };
        }

        public void SetDeathDelay(int delay)
        {
            deathDelay = delay;
        }

        public void Reset()
        {
            deathDelay = 180;
            // Position is read back from the sprite, so the ball must already be placed where it
            // should start.
            pos = self.Pos;
            smacked = false;
            gravity = 0;
            anim.Speed = .07f;
            self.UpdateOffscreen = true;
            level.AddToEnemyList(self);
        }

    }
}
