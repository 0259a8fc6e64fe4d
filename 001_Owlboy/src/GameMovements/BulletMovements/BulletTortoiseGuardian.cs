/*
 * Flies an enemy projectile in a straight line at a fixed velocity and destroys it with an impact
 * effect when it meets a wall or touches the hero. An inactive gravity movement attached in the
 * constructor supplies the wall probes, which run only after the collision delay has counted down.
 * Hero spins and rolls reach it through HurtEnemy, which destroys it with a different effect.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.BulletMovements
{
    public class BulletTortoiseGuardian : SpriteAnimator, IShootable
    {
        /// <summary>
        /// Gravity movement created inactive, so it never pulls the bullet; Update uses it only for
        /// its wall probes.
        /// </summary>
        Gravity grav;

        Microsoft.Xna.Framework.Vector2 velocity;
        /// <summary>
        /// Float position advanced by velocity each frame and copied to the sprite; it starts at
        /// the sprite's spawn position.
        /// </summary>
        Microsoft.Xna.Framework.Vector2 pos;

        /// <summary>
        /// Frames left before wall probes start; Update counts it down by one per frame and probes
        /// only once it is zero or below.
        /// </summary>
        int collisionCheckDelay;

        public bool IgnoreAim
        {
            get
            {
                return true;
            }
        }

        public BulletTortoiseGuardian(Level level, TextureSprite self, Microsoft.Xna.Framework.Vector2 velocity, int collisionDelay) : base(level, self)
        {
            this.collisionCheckDelay = collisionDelay;

            this.pos = self.Pos;

            self.UpdateOffscreen = true;
            self.spriteID = "GuardianBullet" + GameInfo.UniqueSpriteId;

            this.level.AddToEnemyList(self);

            this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
            this.grav.active = false;
            this.grav.AddTo(self);

            this.velocity = velocity;
            self.angle = Geometry.GetAngle(velocity);

            this.bulletCollision = BulletCollisionType.Nothing;

        }

        public override void Update(Sprite parent)
        {
            this.pos += this.velocity;
            this.self.SetPosition(this.pos);

            if (this.collisionCheckDelay > 0) 
            {
                this.collisionCheckDelay--;
            }
            else
            {
                bool hasCollided = false;

                // Per axis, only the side the bullet moves toward is probed, chosen by the sign of
                // the floored velocity component; when that component floors to zero, the axis is
                // not probed.
                if (Utility.Floor(this.velocity.X) > 0)
                {
                    hasCollided |= this.grav.CheckRight();
                }
                else if (Utility.Floor(this.velocity.X) < 0)
                {
                    hasCollided |= this.grav.CheckLeft();
                }
                if (Utility.Floor(this.velocity.Y) > 0)
                {
                    hasCollided |= this.grav.CheckBottom();
                }
                else if (Utility.Floor(this.velocity.Y) < 0)
                {
                    hasCollided |= this.grav.CheckTop();
                }

                if (hasCollided)
                {
                    this.CreateCollisionEffect();
                    this.self.destroy();
                }
            }

            // Hero contact is checked regardless of the delay; it hurts the player and destroys
            // the bullet, unless the hero's attack animation is active.
            if (this.self.CollidesWith(this.level.hero) && !this.level.heroMove.attackAnimationActive)
            {
                this.level.heroMove.HurtPlayer(15, true, false, true, 30, this.self);
                this.CreateCollisionEffect();
                this.self.destroy();
            }

            base.Update(parent);
        }

        public BulletCollisionType bulletCollision { get; set; }
        public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            
        }

        /// <summary>
        /// Returns true and destroys the bullet with a sound, a flair effect and a camera shake
        /// only for the heroSpin and heroRoll actions; any other action, null included, leaves it
        /// alive and returns false.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            if (action == "heroSpin" || action == "heroRoll")
            {
                AudioManager.PlaySound("AegisBulletSpun", "turn1");

                this.level.effects.CreateFlairEffect(this.self.X, this.self.Y, this.self.Layer);

                this.level.cam.SetWildShake(3, 0.25f, 3);

                this.self.destroy();
                return true;
            }

            return false;
        }

        private void CreateCollisionEffect()
        {
            AudioManager.PlaySoundPitched("bulletImpact", "crush2", 0.25f + Utility.Randomize(0.2f), -8, true);

            var collisionEffect = TextureSprite.CreateSprite(this.level, "Bullets\\fireBoltExplode_27x38_strip9", 27, 38, this.self.X, this.self.Y, this.self.Layer, true);
            collisionEffect.AddAnimator(new LightweightAnimator(this.level, collisionEffect,  9, 0.06f, true, true));
            collisionEffect.setOriginMiddle();
            collisionEffect.angle = this.self.angle;
        }
    }
}
