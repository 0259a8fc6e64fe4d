/*
 * Drives a small flying enemy that hovers around a target point: 32 units above an assigned gawk
 * mother, or 48 above the hero, plus a random offset re-rolled every 30 updates. It waits in its
 * first animation, starts the drop animation when an optional drop delay expires, and only moves
 * while the fly animation (2) plays. Any accepted hit kills it at once: it flashes, turns red,
 * stops dealing damage and is taken off the enemy list. After 60 updates it explodes, drops an
 * item and is destroyed.
 */
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyPeekMovement : BaseEnemyMovement
    {
        private EnemyGawkMovement gawkMotherMovement;
        private Vector2 pos;
        private Vector2 targetPos;
        private Vector2 velocity;
        private Owlboy.ScreenManagement.Animators.TextureSpriteAnimator anims;
        public float maxVelocity;
        private int flashDelay;
        private int deathTimer;
        private int hurtDelay;
        private int dropDelay;
        private int offsetDelay;
        private float targetOffsetL;
        private float targetOffsetA;
        private bool canBeHurt = true;

        /// <summary>
        /// hp only sets the starting health; Hurt sets health to 0 whatever it was.
        /// </summary>
        public EnemyPeekMovement(Level level, TextureSprite self, int hp = 1) : base(level, self)
        {
            Color targetColor = Color.White;
            self.SetNewTexture("Enemies\\Peek\\", 27, 20,
                                new string[]{   "spr_Peek_27x20_strip2",
                                                "sprDrop_strip9",
                                                "sprFly_strip7",
                                                "sprHurt"});

            self.SetCollisionDefinition(new Rectangle(-10, -10, 20, 20));
            self.setOriginMiddle();
            // A solid-color shader is attached now but switched on only while flashDelay counts
            // down, drawing the sprite in the shader's single color.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", targetColor);
            self.SpriteRenderer.shader.LoadEffect();
            this.offsetDelay = 30;
            // The hover offset is a random angle with a length of 16 plus up to 16 around the
            // target.
            this.targetOffsetA = Geometry.Rad(Utility.Randomize(360));
            this.targetOffsetL = 16f + Utility.Randomize(16f);
            // Four animations follow the order of the four strips above. Index 1 is the drop, 2
            // the fly and 3 the hurt frame, as used in Update and Hurt.
            this.anims = new Owlboy.ScreenManagement.Animators.TextureSpriteAnimator(_spriteHandler, 4);
            this.anims.setAnimationDetails(0, 2, -1, 0, 0.1f, -1, "", 0, null);
            this.anims.setAnimationDetails(1, 9, 0, 0, 0.12f, 2, "", 0, null);
            this.anims.setAnimationDetails(2, 7, -1, 0, 0.12f, -1, "", 0, null);
            this.anims.setAnimationDetails(3, 1, 0, 0, 0.12f, -1, "", 0, null);
            this.anims.setAnimation(0);
            this.anims.active = true;
            self.AddAnimator(this.anims);
            this.pos = new Vector2(self.X, self.Y);
            this.dropChance = 20;
            // Top speed per axis is 2 plus up to 1, so peeks in a group drift apart.
            this.maxVelocity = 2f + Utility.Randomize(1f);
            this.health = hp;
            this.enemyDamage = 10;
            AudioManager.PreloadSounds("sndHit", "deathExplosionSmall");
        }
        public void SetGawkMother(EnemyGawkMovement gawkMotherMovement)
        {
            this.gawkMotherMovement = gawkMotherMovement;
        }

        public void SetCanBeHurt(bool canBeHurt)
        {
            this.canBeHurt = canBeHurt;
        }

        public void SetDropDelay(int dropDelay)
        {
            this.dropDelay = dropDelay;
        }
        public void SetVelocity(Vector2 velocity)
        {
            this.velocity = velocity;
        }
        /// <summary>
        /// Waterfall and twigWeb hits kill the peek and report true. Explode also kills it but
        /// reports false, and every other action is ignored.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, Owlboy.ScreenManagement.Animators.SpriteAnimator otherMovement)
        {
            if (action == "waterfall")
            {
                this.Hurt(90f, null);
                return true;
            }
            if (action == "twigWeb")
            {
                // For twigWeb, otherMovement must be a TwigWebBullet or the cast throws. Its angle
                // sets the direction of the particle burst.
                TwigWebBullet twigWeb = (TwigWebBullet)otherMovement;
                this.Hurt((float)twigWeb.Angle, null);
                return true;
            }
            if (action == "explode")
            {
                this.Hurt(0f, null);
            }
            return false;
        }
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // The base handler always runs first. The peek then dies unless the bullet is an
            // AlphonseLighter one, SetCanBeHurt(false) was called, or it is already dead.
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
            bool isFriendly = bullet.bulletType == BulletType.AlphonseLighter;
            if (this.health > 0 && this.canBeHurt && !isFriendly)
            {
                this.Hurt(bullet.Angle, bullet.pixelColorList);
            }
        }
        private void Hurt(float angle, List<Color> pixelColorList = null)
        {
            if (this.gawkMotherMovement != null)
            {
                // Being hit tells the gawk mother that the hero has been spotted.
                this.gawkMotherMovement.heroSpotted = true;
            }
            this.bulletCollision = BulletCollisionType.Destroy;
            this.health = 0;
            this.flashDelay = 7;
            this.hurtDelay = 12;
            this.anims.setAnimation(3, false, 0);
            this.velocity.Y = 0f;
            // Pixel particles are thrown opposite the hit angle (angle plus 180 degrees).
            CreatePixelParticle(this.self.CenterX, this.self.CenterY, angle + Utility.ToRadians(180), 35f, 8, 8, pixelColorList);
            if (this.health <= 0)
            {
                // Leaving the enemy list at once keeps it out of further hits while the 60-update
                // death timer runs. Damage is zeroed and bullet collision is set to Nothing for
                // the same period.
                level.RemoveFromEnemyList(self);
                this.SetShakeAmount(6f, 0f, true);
                AudioManager.PlaySound("EnemyPeekDeath", "sndEnemyDeath");
                CreateWhiteCircleEffect(self.CenterX, self.CenterY);
                FullColorShader sh = (FullColorShader)this.self.SpriteRenderer.shader;
                sh.SetColor(Color.Red);
                this.enemyDamage = 0;
                this.deathTimer = 60;
                this.bulletCollision = BulletCollisionType.Nothing;
            }
            else
            {
                this.SetShakeAmount(3f, 0f, true);
                AudioManager.PlaySound("EnemyPeekHit", "sndHit");
                CreateHitSteamEffect(this.self.CenterX, this.self.CenterY, angle, 180f, 2, 8);
            }
        }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The hover offset is re-rolled every 30 updates, and this runs even while inactive.
            if (this.offsetDelay > 0)
            {
                this.offsetDelay--;
                if (this.offsetDelay <= 0)
                {
                    this.offsetDelay = 30;
                    this.targetOffsetA = Geometry.Rad(Utility.Randomize(360));
                    this.targetOffsetL = 16f + Utility.Randomize(16f);
                }
            }
            if (this.active && level.CheckEnemyEnabled(parent))
            {
                // Entering frame 2 of the fly animation is the wing beat. It brings a shake, a
                // slightly random speed for the next cycle, and one of two sounds at 50/50.
                if (this.anims.CurrentAnimation == 2 && this.anims.ChangedFrameTo(2))
                {
                    this.SetShakeAmount(3f, 3f, true);
                    this.anims.setAnimationSpeed(2, 0.1f + Utility.Randomize(0.02f));
                    if (Utility.Randomize(100) < 50)
                    {
                        AudioManager.PlaySound("PeekFlap1", "peek1");
                    }
                    else
                    {
                        AudioManager.PlaySound("PeekFlap2", "peek2");
                    }
                }
                if (this.flashDelay > 0)
                {
                    this.flashDelay--;
                    // The flash shader stays on for the 7 updates set in Hurt and turns off once
                    // the counter reaches 0.
                    this.self.SpriteRenderer.SetUseEffect(this.flashDelay > 0);
                }
                if (this.deathTimer > 0)
                {
                    this.deathTimer--;
                    if (this.deathTimer <= 0)
                    {
                        AudioManager.PlaySoundPitched("EnemyPeekDeathExplosion", "deathExplosionSmall", 1f, 0f, true);
                        this.DropItem(this.self);
                        level.effects.CreateSmallColorfulExplosion(this.self.Center.AsVector2(), level.spriteLayer);
                        this.self.destroy();
                    }
                }
                if (this.hurtDelay > 0)
                {
                    this.hurtDelay--;
                    // After the 12-update hurt pause, flight resumes only if health is still
                    // positive.
                    if (this.hurtDelay <= 0 && this.health > 0)
                    {
                        this.anims.setAnimation(2);
                    }
                }
                // The drop delay counts down only while neither flying nor hurt; a delay of 0
                // never starts the drop.
                if (this.anims.CurrentAnimation != 2 && this.anims.CurrentAnimation != 3 && this.dropDelay > 0)
                {
                    this.dropDelay--;
                    if (this.dropDelay <= 0)
                    {
                        this.anims.setAnimation(1);
                    }
                }
                if (this.gawkMotherMovement != null)
                {
                    this.targetPos = new Vector2(this.gawkMotherMovement.self.X, (float)this.gawkMotherMovement.self.Y - 32) + Geometry.ToVector(this.targetOffsetL, this.targetOffsetA);
                    // The mother is dropped once its sprite is marked for deletion. This update
                    // still uses its position; later ones chase the hero.
                    if (this.gawkMotherMovement.self.ShouldDelete())
                    {
                        this.gawkMotherMovement = null;
                    }
                }
                else
                {
                    TextureSprite targetSprite = level.hero;
                    this.targetPos = new Vector2(targetSprite.X, targetSprite.Y - 48f) + Geometry.ToVector(this.targetOffsetL, this.targetOffsetA);
                }

                if (this.anims.CurrentAnimation == 2)
                {
                    // Each axis gains 0.1 plus up to 0.05 toward the target per update, then is
                    // clamped to maxVelocity. For example, from rest with the target to the right,
                    // X speed reaches 2 after about 14 to 20 updates.
                    if (this.pos.X < this.targetPos.X)
                    {
                        this.velocity.X += 0.1f + Utility.Randomize(0.05f);
                    }
                    if (this.pos.X > this.targetPos.X)
                    {
                        this.velocity.X -= 0.1f + Utility.Randomize(0.05f);
                    }
                    if (this.pos.Y < this.targetPos.Y)
                    {
                        this.velocity.Y += 0.1f + Utility.Randomize(0.05f);
                    }
                    if (this.pos.Y > this.targetPos.Y)
                    {
                        this.velocity.Y -= 0.1f + Utility.Randomize(0.05f);
                    }
                    // Facing follows the sign of the X velocity, flipped horizontally when moving
                    // right.
                    if (this.velocity.X > 0f)
                    {
                        this.self.flipped = SpriteEffects.FlipHorizontally;
                    }
                    else
                    {
                        this.self.flipped = SpriteEffects.None;
                    }
                    this.velocity.X = Utility.Clamp(this.velocity.X, -this.maxVelocity, this.maxVelocity);
                    this.velocity.Y = Utility.Clamp(this.velocity.Y, -this.maxVelocity, this.maxVelocity);
                    this.pos += this.velocity;
                    this.self.SetPosition(this.pos);
                }
            }
        }
    }
}
