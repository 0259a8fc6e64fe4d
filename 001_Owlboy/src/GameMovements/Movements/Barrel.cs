/*
 * A destructible barrel that the hero can pick up, carry and throw, and that breaks into debris
 * after enough hits. The constructor adds two animators to the sprite: a gravity movement, and a
 * ShootablePickup that uses the same gravity object. The barrel passes itself to that pickup, so a
 * thrown barrel that collides calls back into Destroy. Bullet hits lower its health, play hit
 * feedback and knock it out of the hero's hands. Update hurts the hero when a falling barrel lands
 * on them and plays a landing effect once it settles. DestroyEffect tints the sprite, stops it
 * being an obstacle and scatters debris whose texture set depends on the barrel's texture.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;


namespace Owlboy.GameMovements.Movements
{
    public class Barrel : ShootableObject
    {
        /// <summary>
        /// Shared with pickupMove, which drives falling and throwing through the same object.
        /// </summary>
        private Gravity grav;
        private PickUpItem pickupMove;

        #region Constructor

        public Barrel(Level level, TextureSprite self)
            : base(level, self)
        {
            base.health = 3;
            int width = self.DestinationRect.Width;
            int height = self.DestinationRect.Height;
            // The hit box is 8 px narrower than the sprite on each side and runs from 8 px above
            // the sprite to 2 px above its bottom edge.
            self.SetCollisionDefinition(8, -8, width - 16, height + 6);
            Microsoft.Xna.Framework.Rectangle collisionRect = new Microsoft.Xna.Framework.Rectangle(0, 0, width, height);
            // The solid obstacle rectangle is the sprite shrunk by 4 px on every side, so a 36x36
            // sprite gives a 28x28 rectangle at (4,4).
            collisionRect.Inflate(-4, -4);
            self.ObstacleCollisionList = new Microsoft.Xna.Framework.Rectangle[1] { collisionRect };

            this.grav = MovementCreator.CreateGravityMovement(self, level);

            self.AddAnimator(this.grav);

            base.InvulnerableToPunch = false;
            base.knockBackAmount = 0.0f;
            base.enemyDamage = 0;

            // The barrel passes itself in so that a collision after a throw can call Destroy.
            this.pickupMove = new ShootablePickup(level, self, this.grav, this, 0, -32, 14);

            self.AddAnimator(this.pickupMove);
        }

        #endregion

        #region Override Methods

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (base.health <= 0)
                return;

            // Zero or negative damage is ignored, except for the hero's spin attack, which counts
            // as exactly one point below.
            if (damage <= 0 && bullet.bulletType != BulletType.HeroSpinAttack)
                return;

            // Any bullet that carries fire damage leaves the barrel untouched.
            if (bullet.fireDamage > 0)
                return;

            // Marks the bullet to be destroyed on impact.
            base.bulletCollision = BulletCollisionType.Destroy;
            int damageCalc = damage;
            if (bullet.bulletType == BulletType.HeroSpinAttack)
                damageCalc = 1;

            // Example: health 3 hit for 2 drops to 1 and plays HitEffect; a second such hit drops
            // it to -1 and Destroy runs.
            base.health -= damageCalc;
            base.flashDelay = 7;

            // Add damage logic
            if (base.health <= 0)
                Destroy(bullet.self);
            else
                this.HitEffect(bullet.self);

            // drop object if being picked up
            if (this.pickupMove.IsHeroPickedUp)
                this.pickupMove.Drop(0, false);

            // The base call gets the original damage value, not the spin attack's adjusted value
            // of one.
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// Called from bulletDamage with the hitting bullet's sprite, and from
        /// ShootablePickup.CollisionEffect with null. The sprite is removed only after the item
        /// drop and both effects have run.
        /// </summary>
        public void Destroy(TextureSprite sprBullet)
        {
            this.DropItem(self);
            this.DestroyEffect();
            this.LastHitEffect(sprBullet);
            self.destroy();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Hurts the hero only while the barrel falls on its own: gravity is active, the
                // player did not throw it, it is not resting on ground, and it overlaps the hero.
                if (grav.active && this.pickupMove.PlayerThrown == false && !grav.CheckBottom(self) && level.hero.collisionRect.Intersects(self.collisionRect))
                {
                    level.heroMove.HurtPlayer(15, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit");
                }

                // ObstacleEnabled is false after a pickup and LandEffect sets it true again, so
                // this fires once per landing and not on every frame on the ground.
                if (!self.ObstacleEnabled && !this.pickupMove.IsHeroPickedUp && grav.CheckBottom(self))
                {
                    this.LandEffect();
                }
            }

            base.Update(parent);
        }

        #endregion

        private void LandEffect()
        {
            self.ObstacleEnabled = true;
            SetShakeAmount(0f, 2f, true);
            flashDelay = 7;
            HitEffect(self);
            AudioManager.PlaySound("BarrelLand", "sndCrack");
            // Clears any rotation the barrel picked up while it was carried or thrown.
            self.angle = 0f;
        }

        protected override void HitEffect(TextureSprite other)
        {
            SetShakeAmount(3f, 0f, true);
            // Steam leaves the centre in a random direction.
            CreateHitSteamEffect(self.CenterX, self.CenterY, Geometry.Rad(Utility.Randomize(360f)),
                180f, 2, 8, null, 99999, -1f);

            AudioManager.PlaySound("BarrelHit", "sndHit");
            base.HitEffect(other);
        }

        protected override void LastHitEffect(TextureSprite other)
        {
            // The final hit gives the same feedback as any other hit.
            this.HitEffect(other);
        }

        /// <summary>
        /// Builds a debris entry: a texture path under destructables\debris plus the frame width
        /// and height.
        /// </summary>
        static Tuple<string, int, int> Tex(string tex, int width, int height)
        {
            return new Tuple<string, int, int>("destructables\\debris\\" + tex, width, height);
        }

        protected override void DestroyEffect()
        {
            var shader = self.SpriteRenderer.shader as FullColorShader;
            shader.SetColor(Color.Red);

            // remove from game
            bulletCollision = BulletCollisionType.Nothing;
            self.ObstacleEnabled = false;
            level.RemoveFromObstacleList(self);

            level.effects.CreateSmallExplosion(Utility.AsVector2(self.Center), self.Layer);
            AudioManager.PlaySound("BarrelDestroy", "sndCrack");
            AudioManager.PlaySound("BarrelDestroy", "sndExplosionSmall2");
            this.CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 5, self.Width - 10, null);

            string content = self.TexRenderer.textureName[0].ToLowerInvariant();
            // The two named drum textures get green debris; every other texture gets wood.
            bool green = (content == @"destructables\spr_drum1_36x36" || content == @"destructables\spr_drum3_26x21");
            Tuple<string, int, int>[] debrisTypes;
            if (green)
                debrisTypes = new[] { Tex("green_13x10", 13, 10), Tex("green_20x13", 20, 13) };
            else
                debrisTypes = new[] { Tex("wood_11x14", 11, 14), Tex("wood_19x22", 19, 22) };

            var center = Utility.AsVector2(self.Center);
            int area = self.Width * self.Height;
            // One piece per 100 square pixels, rounded down: 36x36 gives 1296 / 100 = 12 pieces,
            // and 26x21 gives 546 / 100 = 5.
            int number = area / 100;
            for (var i = 0; i < number; i++)
            {
                // The launch angle is 225 degrees plus a random offset of up to 90.
                float direction = Geometry.Rad(225 + Utility.Randomize(90));
                // Pieces start on a circle around the centre whose radius is half the width minus
                // 5, for example 13 px for a 36 px barrel.
                var position = Geometry.ToVector(self.Width / 2 - 5,
                    Utility.Randomize(MathHelper.TwoPi));

                var pos = Utility.AsPoint(center + position);
                int which = Utility.Randomize(debrisTypes.Length);
                string tex = debrisTypes[which].Item1;
                int width = debrisTypes[which].Item2;
                int height = debrisTypes[which].Item3;

                var spr = TextureSprite.CreateSprite(level, tex, width, height,
                    pos.X, pos.Y, self.Layer);

                spr.SetCollisionDefinition(-3, -3, 6, 6);
                var spd = Geometry.ToVector(1f + Utility.Randomize(3f), direction);
                var movement = new ParticleMovement(level, spr, true, spd.X, spd.Y,
                    Utility.Randomize(0.5f), 0.12f);

                movement.bounceFromGround = true;

                movement.grav.active = true;

                movement.grav.ObstacleList = null;
                // This is a chained assignment, so PullDelay and MaxPull both become 0.16.
                movement.grav.PullDelay =
                movement.grav.MaxPull = 0.16f;
                // Gravity starts from the particle's launch vertical speed.
                movement.grav.force = movement.vspeed;
                movement.grav.FloatingPointPrecision = true;

                movement.grav.Bounce = true;
                // Detectors are rebuilt once the collision box and gravity settings are final.
                movement.grav.RecalculateDetectors(spr);

                movement.rotateSpeed = -10 + Utility.Randomize(20f);

                movement.frictionX = 0.01f;

                spr.AddAnimator(movement);
                // Each piece also fades out and is destroyed, alongside its particle movement.
                spr.AddAnimator(new FadeOutAndDestroy(level, spr, 0.02f, 60));
            }

            base.DestroyEffect();
        }
    }
}
