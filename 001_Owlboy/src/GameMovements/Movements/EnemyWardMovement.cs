/*
 * A vertical ward as a level enemy: it rides its track to stay 48 pixels above the hero, and it
 * charges and fires while the hero is inside definedRectangles[1]. bulletDamage and HurtEnemy sort
 * hits by bullet type or action string into stun, web, spin damage or instant defeat. They set the
 * hurtDelay, flashDelay, shootTimer and isWebbed fields that Update reads each frame. Defeat hands
 * the body to the particle movement, and Update explodes the sprite when the defeat countdown
 * ends.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class EnemyWardMovement : BaseWard
    {
        public EnemyWardMovement(Level level, TextureSprite self, string[] args)
            : base(level, self, args)
        {

        }

        /// <summary>
        /// Dead wards ignore bullets. Spin attacks go to Spin, while the two Alphonse bullet types
        /// are dropped without reaching the base. Any other bullet flashes a webbed ward, or stuns
        /// a free one: hurt frame, 12-frame hurtDelay, shot countdown back to 60 and bullets
        /// reflected.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (health <= 0)
                return;
            if (bullet.bulletType == BulletType.HeroSpinAttack)
            {
                Spin(bullet.self);
                base.bulletDamage(bullet, parent, damage, isProjectile);
                return;
            }
            BulletType type = bullet.GetBulletType;
            if (type != BulletType.AlphonseShotgunBlast && type != BulletType.AlphonseLighter)
            {
                if (isWebbed)
                {
                    flashDelay = 7;

                    self.SpriteRenderer.SetUseEffect(true);
                    SetShakeAmount(3, 3f);
                }
                else
                {
                    self.Animator.setAnimation(0);
                    self.SpriteRenderer.SetUseEffect(true);
                    self.Animator.active = false;
                    shootTimer = 60;
                    self.Animator.CurrentFrame = 1;
                    hurtDelay = 12;
                    flashDelay = 7;

                    bulletCollision = BulletCollisionType.Reflect;
                }
                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        /// <summary>
        /// Named actions are handled only while the ward is alive. heroRoll and twigWeb return true
        /// without calling the base; every other path, matched or not, ends in base.HurtEnemy.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action != null && health > 0)
            {
                // A fire blast launches the ward sideways, away from the hero, at 12 plus a random
                // amount. Gravity and friction are turned off so it flies straight while spinning,
                // and UpdateLaunch hurts the enemies it passes. A hurtDelay of 18 replaces
                // Defeat's 35, so it explodes sooner.
                if (action == "fireBlast")
                {
                    health = 0;
                    float hspeed = 12 + Utility.Randomize(2);
                    // A ward left of the hero gets a negative speed and flies left.
                    if (self.X < level.hero.X)
                    {
                        hspeed = -hspeed;
                    }
                    Defeat(hspeed, 0);
                    hurtDelay = 18;

                    particleMovement.gravity = 0f;
                    particleMovement.frictionX = 0f;
                    self.AddAnimator(new RotatorMovement(level, self, hspeed));
                    isLaunched = true;
                }
                // Stops the molt particle at the ward; the ward itself is not hurt here.
                if (action == "moltFlame" && otherMovement != null)
                {
                    MoltParticleMovement temp = otherMovement as MoltParticleMovement;
                    if (temp != null)
                    {
                        temp.SetSpeed(0);
                    }
                }
                // Hit by a launched ward: the ward is defeated with a vertical speed of -(3 plus a
                // random amount) and a sideways speed that is negated when the other sprite lies
                // to its left.
                if (action == "ward")
                {
                    health = 0;
                    float vspeed = -(3 + Utility.Randomize(1));
                    float hspeed = 3 + Utility.Randomize(1);
                    if (otherMovement.self.X < self.X)
                    {
                        hspeed = -hspeed;
                    }
                    Defeat(hspeed, vspeed);
                }
                if (action == "heroRoll")
                {
                    Spin(level.hero);
                    return true;
                }
                if (action == "twigWeb")
                {
                    // Webbing freezes tracking and shooting in Update; nothing in this class
                    // clears isWebbed.
                    isWebbed = true;
                    self.Animator.setAnimation("webbed");
                    flashDelay = 12;
                    AudioManager.PlaySound("EnemyWardWebbed", "gawkBigflap");
                    AudioManager.PlaySound("EnemyWardWebbed2", "hitWall1");
                    SetShakeAmount(3, 3f);

                    CreateHitSteamEffect(self.CenterX, self.CenterY, 0f, 180f, 3, 8, null, 99999, -1f);
                    level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);

                    return true;
                }
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Spin damage, ignored while hurtDelay is running. With health 1, the first landed spin
        /// defeats the ward and flings it away from other: if other is to the right, hspeed is
        /// negative. If health was above 1, the ward is stunned for 15 frames and its next shot
        /// waits twice shootTimerMax.
        /// </summary>
        private void Spin(TextureSprite other)
        {
            if (hurtDelay <= 0)
            {
                this.health--;
                if (health <= 0)
                {
                    float vspeed = -(3 + Utility.Randomize(1));
                    float hspeed = 3 + Utility.Randomize(1);
                    if (other.X > self.X)
                    {
                        hspeed = -hspeed;
                    }
                    Defeat(hspeed, vspeed);
                }
                else
                {
                    AudioManager.PlaySound("EnemyWardSpin", "sndHit");
                    shootTimer = shootTimerMax * 2;
                    self.Animator.setAnimation(0);
                    self.Animator.active = false;
                    SetShakeAmount(3, 0f);
                    hurtDelay = 15;
                    flashDelay = 7;

                    level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0f, 180f, 3, 0, null, 99999, -1f);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // follow means the camera is near the ward; heroClose means the hero is inside the
                // shooting zone.
                bool follow = level.cam.IsCloseWithinView(self.X, self.Y);
                Sprite hero = level.hero;
                bool heroClose = hero.collisionRect.Intersects(self.definedRectangles[1]);
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.SpriteRenderer.SetUseEffect(flashDelay > 0);
                }
                // Frame 2 of animation 0 is set by Defeat. With the animator stopped the frame
                // holds, and hurtDelay counts down to the explosion.
                if (self.Animator.CurrentFrame == 2 && self.Animator.CurrentAnimation == 0)
                {
                    hurtDelay--;
                    if (hurtDelay <= 0)
                    {
                        level.effects.CreateExplosionCentered(self.Pos, self.Layer, Color.GreenYellow, null, true);
                        self.destroy();
                    }
                }
                else if (!isWebbed)
                {
                    // Webbed wards skip this block, so they neither shoot nor track and their
                    // hurtDelay stays frozen. The shot countdown runs only while the hero is in
                    // the zone and the ward is not stunned; reaching zero starts the charge.
                    if (heroClose && hurtDelay <= 0 && shootTimer > 0)
                    {
                        shootTimer--;
                        if (shootTimer <= 0)
                        {
                            self.Animator.active = true;
                            self.Animator.setAnimation("charge");
                        }
                    }
                    if (follow || heroClose)
                    {
                        // Aims 48 pixels above the hero, clamped 32 pixels inside the track. For
                        // example, with Top 100, Bottom 400 and the hero at Y 100, the target is
                        // 52, which is clamped to 132, the top limit, so the upward impact effect
                        // plays.
                        self.Y = level.hero.Y - 48;
                        self.Y = Utility.Clamp(self.Y, self.definedRectangles[0].Top + 32, self.definedRectangles[0].Bottom - 32);
                        if (self.Y == self.definedRectangles[0].Top + 32 || self.Y == self.definedRectangles[0].Bottom - 32)
                        {
                            // bangedWall keeps the effect from repeating each frame at the limit;
                            // the effect needs follow, but the flag is set either way.
                            if (!bangedWall)
                            {
                                bangedWall = true;
                                if (follow)
                                {
                                    if (self.Y == self.definedRectangles[0].Top + 32)
                                        CheckCollisionEffect(1);
                                    else
                                        CheckCollisionEffect(3);
                                }
                            }
                        }
                        else
                        {
                            bangedWall = false;
                        }
                    }
                    // The end of a stun restores the normal frame.
                    if (hurtDelay > 0)
                    {
                        hurtDelay--;
                        if (hurtDelay <= 0)
                        {
                            self.Animator.CurrentFrame = 0;
                        }
                    }
                }
                // Charge leads to shoot plus one bullet, and shoot returns to the stopped idle
                // animation. shootTimer is refilled only here, so a new charge cannot start
                // mid-cycle.
                if (self.Animator.AnimationFinished)
                {
                    string text = self.Animator.AnimationPlaying;
                    if (text == "charge")
                    {
                        self.Animator.setAnimation("shoot");
                        CreateBullet(self.X - 8, self.Y);
                        shootTimer = shootTimerMax;
                    }
                    else if (text == "shoot")
                    {
                        self.Animator.setAnimation(0);
                        self.Animator.active = false;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
