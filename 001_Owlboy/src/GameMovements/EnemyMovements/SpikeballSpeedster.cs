/*
 * An enemy spikeball that moves along one axis in bursts through MoveBackAndForth, reflects
 * bullets and damages the hero on contact. Each time its animation reaches frame 2 it gets a
 * full-speed burst that decays. A wall hit shakes it, raises dust and drops its speed to 0.3. Twig
 * web attacks freeze it for a while with no contact damage. A projectile carrying
 * WeightBigMovement kills it, and a 45-tick delay then leads to an explosion and turns this
 * animator off.
 */
using System;

using Microsoft.Xna.Framework;

using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeballSpeedster : BaseEnemyMovement, IAnimationController
    {
        readonly TextureSpriteAnimator animations;

        /// <summary>
        /// Ticks until the first animation restarts. It refills to 45 each time, or is set from
        /// animationCooldownMax after a wall hit.
        /// </summary>
        int animationCooldown = 60;
        /// <summary>
        /// At -1, wall hits leave animationCooldown as it is; SetHitWallCooldown sets a positive
        /// value.
        /// </summary>
        int animationCooldownMax = -1;

        int hp;
        int hitCooldown;
        Vector2 velocity;
        Vector2 pos;
        Point origPos;

        NormalExplosionCreator explosions;

        bool isWebbed = false;

        public MoveBackAndForth move;

        /// <summary>
        /// Ticks left before breaking out of a web; breakFreeBlinkDelay counts ticks until the next
        /// warning blink.
        /// </summary>
        int breakFreeFromWebsDelay = 0;
        int breakFreeBlinkDelay = 0;

        /// <summary>
        /// Counts down after Kill. Reaching zero explodes the ball and deactivates this animator.
        /// </summary>
        int deathDelay;

        public SpikeballSpeedster(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            origPos = new Point(self.X, self.Y);
            animations = AnimationCreator.CreateSpikeballAnims(level.sprites, self);
            self.setOriginMiddle();
            self.SetCollisionDefinition(-20, -20, 40, 40);

            // At least two arguments are required: a direction word and an integer speed.
            if (args.Length < 2)
            { throw new ArgumentException("Define a direction(DOWN,UP,LEFT,RIGHT) and a speed as movementArgs in mapEditor"); }
            // The gravity is created switched off and ignoring platforms; it is only handed to
            // MoveBackAndForth.
            Gravity gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            gravity.active = false;
            gravity.IgnorePlatforms = true;
            self.AddAnimators(gravity);
            // RIGHT or DOWN moves in the positive direction, and RIGHT or LEFT makes the motion
            // horizontal. Any other word, including UP, gives vertical motion in the negative
            // direction.
            move = new MoveBackAndForth(
                _spriteHandler,
                self,
                speed: args[1].AsInt(),
                moveRightOrDown: args[0].ToUpperInvariant() == "RIGHT" || args[0].ToUpperInvariant() == "DOWN",
                gravity: gravity,
                isHorizontal: (args[0].ToUpperInvariant() == "RIGHT" || args[0].ToUpperInvariant() == "LEFT")
            );
            self.AddAnimator(move);
            active = true;
            // Defaults: 25 contact damage, 6 hp and a drop chance of 30. Punches do nothing, and
            // bullets are reflected.
            enemyDamage = 25;
            heroCollisionSoundEffect = "strike2";
            hp = 6;
            explosions = level.explosionType1;
            dropChance = 30;
            itemName = "BLUE_ISH";
            InvulnerableToPunch = true;
            bulletCollision = BulletCollisionType.Reflect;
            KnockOutHero = true;

            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f, 0.1f);
            // Shortens the reflect flash by 5 ticks from the shader's starting value.
            reflectShader.Ticks = reflectShader.Ticks.Value - 5;

            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.Shader.LoadEffect();
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // A projectile carrying WeightBigMovement kills the ball outright and skips the base
            // damage handling.
            if (isProjectile)
            {
                var movement = bullet.self.GetAnimator<WeightBigMovement>();
                if (movement != null)
                {
                    Kill();
                    return;
                }
            }

            // While the ball is alive, a bullet with negative explosiveDamage is reflected with a
            // 12-tick tint and a ricochet sound. Once hp is 0, bullets collide with nothing.
            if (hp > 0 && bullet.explosiveDamage < 0)
            {
                bulletCollision = BulletCollisionType.Reflect;
                tintTimer = 12;
                self.Tint = DefinedColors.ReflectColor;
                AudioManager.PlaySound("SpikeballSpeedsterRicochet", "ricochet");
            }
            else if (hp <= 0)
            {
                bulletCollision = BulletCollisionType.Nothing;
            }

            // Any bullet without fire damage restarts the reflect flash.
            if (bullet.fireDamage <= 0)
            {
                reflectDelay = reflectShader.Ticks.Value;
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// This applies to later wall hits; values of 0 or less are ignored by the wall-hit code.
        /// </summary>
        public void SetHitWallCooldown(int m)
        {
            animationCooldownMax = m;
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Only a web or swish while the ball is free is handled here. Another one while it is
            // webbed goes to the base HurtEnemy.
            if ((action == "twigWeb" || action == "twigSwish") && !isWebbed)
            {
                if (move != null)
                    move.active = false;
                // The web lasts 120 ticks, and movement stops until the ball breaks free.
                breakFreeFromWebsDelay = 120;
                animations.setAnimation("webbed", false, 0);
                flashDelay = 12;
                // Webbing sets enemyDamage to 0 until the ball breaks free.
                enemyDamage = 0;

                AudioManager.PlaySound("SpikeballSpeedsterWebbed", "gawkBigflap");
                AudioManager.PlaySound("SpikeballSpeedsterWebbed2", "hitWall1");

                SetShakeAmount(3f, 3f);
                CreateHitSteamEffect(self.X, self.Y, 0, 180, 3, 8, null, 99999, -1f);
                level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);

                isWebbed = true;

                // Returns true without calling the base HurtEnemy.
                return true;
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            TextureSprite sprite = parent as TextureSprite;
            if (sprite != null && active)
            {
                // The sprite's effect is used only while hitCooldown is above zero.
                sprite.SpriteRenderer.SetUseEffect(hitCooldown > 0);

                if (isWebbed && hp > 0)
                {
                    // Blinks start at once and repeat every 20 ticks, then every 10 once fewer
                    // than 60 ticks remain. With 120 ticks, the ball breaks free on the 121st
                    // Update, when the delay drops below zero.
                    breakFreeFromWebsDelay--;
                    breakFreeBlinkDelay--;
                    if (breakFreeBlinkDelay < 0)
                    {
                        flashDelay = 7;
                        if (breakFreeFromWebsDelay < 60)
                        {
                            breakFreeBlinkDelay = 10;
                        }
                        else
                        {
                            breakFreeBlinkDelay = 20;
                        }
                    }
                    if (breakFreeFromWebsDelay < 0)
                    {
                        // Contact damage returns to 25. Movement comes back on the next Update,
                        // where move.active is set again while hp is above zero.
                        isWebbed = false;
                        enemyDamage = 25;
                        animations.PlayAnimation(0);
                        level.effects.CreateHitSteamEffect(self.X, self.Y, 0, 180, 5, 10, self.Layer, 99999);
                        AudioManager.PlaySound("SpikeballBreakWeb", "break");
                    }
                    UpdateFlashEffect();
                    // While webbed and alive, Update returns early, so movement and wall hits
                    // pause.
                    return;
                }

                if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                {
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                }

                // The animation restarts first after 60 ticks, then every 45.
                if (animationCooldown > 0)
                {
                    animationCooldown--;
                    if (animationCooldown <= 0)
                    {
                        animations.setAnimation(0);
                        animationCooldown = 45;
                    }
                }

                if (move != null)
                {
                    if (hp > 0)
                    {
                        // Entering frame 2 gives a full-speed burst, which then loses 0.025 per
                        // tick. It falls from 1 to 0 in 40 ticks, or from a wall hit's 0.3 in
                        // about 12.
                        int newFrame = animations.CurrentFrame;
                        if (newFrame != animations.LastFrame)
                        {
                            if (newFrame == 2)
                            {
                                move.SpeedFactor = 1f;
                            }
                        }
                        if (move.SpeedFactor > 0f)
                        {
                            move.SpeedFactor -= 0.025f;

                            if (move.SpeedFactor <= 0f)
                            {
                                move.SpeedFactor = 0f;
                            }
                        }
                        move.active = true;
                    }
                    else
                    {
                        move.active = false;
                    }

                    // A wall hit is handled only while neither shake axis is positive. The shake
                    // set below, which happens only on screen, therefore blocks repeat handling
                    // while it lasts.
                    if (move.HitWall && shakeX <= 0 && shakeY <= 0)
                    {
                        if (self.IsInsideView(level))
                        {
                            var dust = level.effects.CreateLandingDust(self.X, self.Y);
                            if (dust != null)
                            {
                                dust.setOriginMiddle();
                                if (move.IsHorizontal)
                                {
                                    SetShakeAmount(0, 3f);
                                    // Horizontal travel shakes on Y and turns the dust 90 or 270
                                    // degrees by the sign of CurrentSpeed. Vertical travel shakes
                                    // on X and turns it 180 or 0 degrees.
                                    dust.angle = move.CurrentSpeed > 0 ? Utility.ToRadians(90) : Utility.ToRadians(270);
                                }
                                else
                                {
                                    SetShakeAmount(3f, 0);
                                    dust.angle = move.CurrentSpeed > 0 ? Utility.ToRadians(180) : Utility.ToRadians(0);
                                }
                                AudioManager.PlaySoundPitched("SpikeballCrash", "stepMetalsurface", Utility.Rand(0.25f));
                            }
                        }
                        animations.setAnimation(0, true, 6);
                        // Speed drops to 0.3 after the bounce, and a positive animationCooldownMax
                        // replaces the animation cooldown.
                        move.SpeedFactor = 0.3f;
                        if (animationCooldownMax > 0)
                        {
                            animationCooldown = animationCooldownMax;
                        }
                    }
                }

                if (hitCooldown > 0)
                {
                    hitCooldown--;
                }
                else
                {
                    // The death countdown runs only while hitCooldown is zero. At zero it explodes
                    // at the collision box's centre and turns this animator off, which ends this
                    // branch.
                    if (hp <= 0 && deathDelay > 0)
                    {
                        deathDelay--;
                        if (deathDelay <= 0)
                        {
                            level.effects.CreateExplosionCentered(Utility.AsVector2(parent.collisionRect.Center), level.spriteLayer, Color.White, self);
                            active = false;
                        }
                    }
                }
            }

            UpdateFlashEffect();
        }

        /// <summary>
        /// Puts the ball into a dying state: hp 0, no contact damage, a red flash, a camera shake
        /// and a frozen animation. The explosion follows deathDelay ticks later in Update.
        /// </summary>
        void Kill()
        {
            bulletCollision = BulletCollisionType.Destroy;
            level.cam.SetWildShake(6, 0.25f, 3);
            SetShakeAmount(6f, 0f);
            AudioManager.PlaySound("SpikeballKill", "sndEnemyDeath");
            flashEffect?.SetColor(Color.Red);
            flashDelay = 12;
            CreateWhiteCircleEffect(self.X, self.Y, 1f);

            CreateHitSteamEffect(self.X, self.Y, 0, 180, 5, 8, null, 99999);
            enemyDamage = 0;

            deathDelay = 45;
            hp = 0;
            animations.setAnimation(0, true, 3);
            animations.active = false;
        }

        /// <summary>
        /// Builds top and bottom shell pieces that are pushed with gravity forces of -5 and -3 and
        /// fade out with an argument of 0.02.
        /// </summary>
        void CreateShellParticles()
        {
            TextureSprite shellTop = new TextureSprite(_spriteHandler, "Levels\\Enemies\\spikeballShellTop_42x45", 42, 45);
            shellTop.SpriteRenderer.loadTexture();
            shellTop.X = self.X;
            shellTop.Y = self.Y - 20;
            Gravity ballGravity = MovementCreator.CreateGravityMovement(shellTop, level);
            ballGravity.force = -5f;
            shellTop.AddAnimator(ballGravity);
            shellTop.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.02f, shellTop));

            TextureSprite shellBottom = new TextureSprite(_spriteHandler, "Levels\\Enemies\\spikeballShellBottom_42x45", 42, 45);
            shellBottom.SpriteRenderer.loadTexture();
            shellBottom.X = self.X;
            shellBottom.Y = self.Y;
            Gravity shellGravity = MovementCreator.CreateGravityMovement(shellBottom, level);
            shellGravity.force = -3f;
            shellBottom.AddAnimator(shellGravity);
            shellBottom.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.02f, shellBottom));
        }

        public void RestoreAnimation()
        {
            //do nothing, need this specific method for implementing IAnimationController 
        }

        public void PlayWalkingAnimation()
        {
            //do nothing, need this specific method for implementing IAnimationController 
        }
    }
}
