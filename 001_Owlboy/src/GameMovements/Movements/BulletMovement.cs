/*
 * Moves a sprite in a straight line at a set angle and speed, ramping up to that speed. It ends
 * the flight on hitting an enemy that destroys bullets, a spore plant, the hero, a solid tile, or
 * after the bullet has travelled its life span. Each Update resyncs to the sprite's position if
 * something else moved it, steps along the angle, then runs the enemy, NPC, hero, tile and life
 * checks in that order. An ending either sets Destroyed, so the owner can recycle the sprite and
 * call Reset, or, when DoActualDestroy is set, calls destroy on the sprite. In the Destroyed case
 * an impact effect sprite can be spawned once per flight.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Extremely simple movement pattern. Updates co-ordinates based on initialized values.
    /// </summary>
    public class BulletMovement : SpriteAnimator
    {
        /// <summary>
        /// The sprites this bullet damages. When it is null, the enemy checks are skipped.
        /// </summary>
        SortedList<String, Sprite> enemyList;
        /// <summary>
        /// The distance left before expiry. It counts down by the current speed on each update, not
        /// by time.
        /// </summary>
        double lifeCounter;
        /// <summary>
        /// The starting value for lifeCounter. A negative value means the bullet never expires.
        /// </summary>
        double lifeSpan;
        int powerValue;
        float speedValue;
        float movementAngle;
        /// <summary>
        /// The sub-pixel position. The sprite itself only holds whole pixels.
        /// </summary>
        double x;
        double y;
        bool doDestroy;
        public bool HurtHero;
        public Sprite Hero;
        /// <summary>
        /// Set when the bullet hits the hero, and acted on at the start of the following Update.
        /// </summary>
        bool destroyNextUpdate;
        Tile[,] collisionMap;
        public bool IgnoreEnemyReflection;
        public bool Destroyed;
        /// <summary>
        /// When false, each ending only sets Destroyed and leaves the sprite in place for reuse.
        /// When true, each ending calls destroy on the sprite.
        /// </summary>
        public bool DoActualDestroy;
        float acceleration;
        /// <summary>
        /// The speed used this update. It climbs from zero back up to speedValue after each Reset.
        /// </summary>
        float realSpeedValue;
        public bool pirateTurretBullet;
        public String bulletEffectName = "sprMechanicBulletEffect_41x40_strip18";
        public int bulletEffectWidth= 41;
        public int bulletEffectHeight=40;
        public int bulletEffectFrames = 18;

        public bool willCreateEffect;
        bool createdEffect;
        /// <summary>
        /// Stops a reflected bullet from being turned again while it still overlaps the hero.
        /// </summary>
        public bool reflected;

        /// <summary>
        /// Initializes a new instance of the <see cref="BulletMovement" /> class.
        /// </summary>
        /// <param name="spriteHandler">The sprite handler.</param>
        /// <param name="enemList">The enemy list.</param>
        /// <param name="lifeSpan">The life span.</param>
        /// <param name="damage">The damage.</param>
        /// <param name="speed">The speed.</param>
        /// <param name="angle">The angle.</param>
        /// <param name="bullet">The bullet.</param>
        /// <param name="collisionMap">The collision map.</param>
        public BulletMovement(SpriteHandler spriteHandler, SortedList<String, Sprite> enemList, int lifeSpan, int damage, float speed, float angle, Sprite bullet, Tile[,] collisionMap)
            : base(spriteHandler)
        {
            enemyList = enemList;
            lifeCounter = lifeSpan;
            this.lifeSpan = lifeSpan;
            // A negative life span such as -1 turns off expiry.
            if (lifeSpan < 0)
            {
                doDestroy = false;
            }
            else
            {
                doDestroy = true;
            }
            // An acceleration of 1 adds the whole speed on the first update, so by default the
            // bullet starts at full speed.
            acceleration = 1f;
            realSpeedValue = 0;
            IgnoreEnemyReflection = false;
            powerValue = damage;
            speedValue = speed;
            movementAngle = angle;
            active = true;
            // Starts from the sprite's position at construction. Update resyncs if the sprite's
            // position later differs.
            x = bullet.X;
            y = bullet.Y;
            this.collisionMap = collisionMap;
        }

        /// <summary>
        /// Sets the acceleration.
        /// </summary>
        /// <value>
        /// The acceleration.
        /// </value>
        public float Acceleration
        {
            // The share of speedValue added to the current speed on each update. With 0.25 and a
            // speed of 8, the speed goes 2, 4, 6, 8 over four updates.
            set
            {
                acceleration = value;
            }
        }

        /// <summary>
        /// Sets the life span.
        /// </summary>
        /// <value>
        /// The life span.
        /// </value>
        public float LifeSpan
        {
            set
            {
                // Changes only the starting value. lifeCounter picks up the new value at the next
                // Reset, not immediately.
                lifeSpan = value;
                if (lifeSpan < 0)
                {
                    doDestroy = false;
                }
                else
                {
                    doDestroy = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the angle.
        /// </summary>
        /// <value>
        /// The angle.
        /// </value>
        public float Angle
        {
            get
            {
                // In radians, because Update passes it to Math.Cos and Math.Sin.
                return movementAngle;
            }
            set
            {
                movementAngle = value;
            }
        }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        public float Speed
        {
            get
            {
                return speedValue;
            }
            set
            {
                speedValue = value;
            }
        }

        /// <summary>
        /// Prepares a recycled bullet for another flight: the speed ramps up from zero again, the
        /// life count refills, and the effect may spawn again. Position, angle and the reflected
        /// flag are not changed here.
        /// </summary>
        public void Reset(TextureSprite bullet)
        {
            realSpeedValue = 0;
            destroyNextUpdate = false;
            lifeCounter = lifeSpan;
            Destroyed = false;
            createdEffect = false;
            bullet.Visible = true;
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Only TextureSprite parents are moved.
            TextureSprite p = parent as TextureSprite;
            if (p != null && active)
            {
                // destroyNextUpdate is cleared only by Reset, so in the Destroyed mode this sets
                // Destroyed again on every later update, and the rest of Update still runs.
                if (destroyNextUpdate)
                {
                    if (!DoActualDestroy)
                    {
                        Destroyed = true;
                    }
                    else
                    {
                        parent.destroy();
                    }
                }
                // Movement and all collision checks wait until DelaySeconds have passed since
                // StartSeconds. The effect check at the end does not wait.
                double elapsed = _spriteHandler.CurrentElapsedTime - StartSeconds;
                if (elapsed >= DelaySeconds)
                {

                    if (realSpeedValue < speedValue)
                    {
                        realSpeedValue += (acceleration * speedValue);

                        // Clamps any overshoot. With acceleration 0.4 and a speed of 5, the speed
                        // goes 2, 4, then 6, which is clamped to 5.
                        if (realSpeedValue > speedValue)
                            realSpeedValue = speedValue;
                    }

                    // A mismatch means something else moved the sprite. The fraction is then
                    // dropped and movement continues from the sprite's own position.
                    if (p.X != (int)x || p.Y != (int)y)
                    {
                        x = p.X;
                        y = p.Y;
                    }

                    // For example, a speed of 4 at angle 0 adds 4 to x and nothing to y.
                    x = x + realSpeedValue * Math.Cos(movementAngle);
                    y = y + realSpeedValue * Math.Sin(movementAngle);
                    // The fraction stays in x and y, so a bullet slower than one pixel per update
                    // still advances over several updates. Because the sprite gets the truncated
                    // values, the resync check above does not fire on its own.
                    p.X = (int)x;
                    p.Y = (int)y;
                    // Destroyed is checked only before the scan, so one update can damage several
                    // overlapping enemies.
                    if (enemyList != null && !Destroyed)
                    {
                        foreach (Sprite enemySprite in enemyList.Values)
                        {
                            if ((enemySprite.Visible) &&
                                (parent.collisionRect.Intersects(enemySprite.collisionRect)))
                            {
                                foreach (SpriteAnimator animator in enemySprite.SpriteAnimators)
                                {
                                    BaseEnemyMovement myMov = animator as BaseEnemyMovement;
                                    if (myMov != null)
                                    {
                                        // The damage is this bullet's own power plus the hero's
                                        // current attack, and every BaseEnemyMovement on the
                                        // overlapping enemy receives it.
                                        myMov.bulletDamage(parent, enemySprite, powerValue + MainGameFrame.heroMovement.currentAttack, IgnoreEnemyReflection);
                                        // Only enemies whose collision type is Destroy stop the
                                        // bullet. Other enemies take the hit and let the bullet
                                        // pass.
                                        if (myMov.bulletCollision == BulletCollisionType.Destroy)
                                        {
                                            foreach (SpriteAnimator bulletAnimator in p.SpriteAnimators)
                                            {
                                                BulletAnimation bulletAnimation = bulletAnimator as BulletAnimation;
                                                if (bulletAnimation != null)
                                                {
                                                    bulletAnimation.DestroyAnimation(p);
                                                    bulletAnimation.PlayImpactSound();
                                                }
                                            }
                                            if (!DoActualDestroy)
                                            {
                                                Destroyed = true;
                                            }
                                            else
                                            {
                                                parent.destroy();
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Among NPCs, only spore plants and dud spore plants react. They are disabled,
                    // and the bullet ends with its impact animation and sound.
                    if (MainGameFrame.npcList != null && !Destroyed)
                    {
                        foreach (Sprite enemySprite in MainGameFrame.npcList.Values)
                        {
                            if ((enemySprite.Visible) &&
                                (parent.collisionRect.Intersects(enemySprite.collisionRect)))
                            {
                                foreach (SpriteAnimator animator in enemySprite.SpriteAnimators)
                                {
                                    bool IsAGreaterPlant = false;
                                    SporePlantMovement splant = animator as SporePlantMovement;
                                    if (splant != null)
                                    {
                                        splant.Disable();
                                        IsAGreaterPlant = true;
                                    }
                                    else
                                    {
                                        SporePlantDudMovement sduds = animator as SporePlantDudMovement;
                                        if (sduds != null)
                                        {
                                            sduds.Disable();
                                            IsAGreaterPlant = true;
                                        }
                                    }
                                    if (IsAGreaterPlant)
                                    {
                                        foreach (SpriteAnimator bulletAnimator in p.SpriteAnimators)
                                        {
                                            BulletAnimation bulletAnimation = bulletAnimator as BulletAnimation;
                                            if (bulletAnimation != null)
                                            {
                                                bulletAnimation.DestroyAnimation(p);
                                                bulletAnimation.PlayImpactSound();
                                            }
                                        }
                                        if (!DoActualDestroy)
                                        {
                                            Destroyed = true;
                                        }
                                        else
                                        {
                                            parent.destroy();
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Hero must be set whenever HurtHero is true. This code only ends or turns the
                    // bullet and applies no damage to the hero.
                    if (HurtHero)
                    {
                        if (Hero.collisionRect.Intersects(parent.collisionRect))
                        {
                            if (MainGameFrame.heroMovement.reflectProjectiles)
                            {
                                if(!reflected)
                                {
                                    // The first term is zero, so this adds a quarter turn. An
                                    // angle of 0 becomes about 1.571 radians.
                                    Angle += 0f / 360f * 2 * (float)Math.PI + MathHelper.PiOver2;
                                    reflected = true;
                                    p.angle = Angle;
                                    AudioManager.playSound("ricochet");
                                }
                            }
                            else
                            {
                                // The ending takes effect at the start of the next Update, and the
                                // bullet still moves during that update.
                                destroyNextUpdate = true;
                            }
                            
                        }
                    }
                    if (collisionMap != null)
                    {
                        // Tests the sprite's position after this update's step. Here the impact
                        // animation plays without a sound.
                        if (CollisionHandler.isObstacle(p.X, p.Y, collisionMap))
                        {
                            foreach (SpriteAnimator bulletAnimator in p.SpriteAnimators)
                            {
                                BulletAnimation bulletAnimation = bulletAnimator as BulletAnimation;
                                if (bulletAnimation != null)
                                {
                                    bulletAnimation.DestroyAnimation(p);
                                }
                            }
                            if (!DoActualDestroy)
                            {
                                Destroyed = true;
                            }
                            else
                            {
                                parent.destroy();
                            }
                        }
                    }
                    if (doDestroy)
                    {
                        // Life is spent by distance. At a steady speed of 5, a life span of 300
                        // reaches 0 after 60 updates and ends the bullet on the 61st, because the
                        // test is strictly below zero.
                        lifeCounter -= realSpeedValue;
                        if (lifeCounter < 0)
                        {
                            if (!DoActualDestroy)
                            {
                                Destroyed = true;
                            }
                            else
                            {
                                parent.destroy();
                            }
                        }
                    }
                }
                // This class sets Destroyed only when DoActualDestroy is false, so its own endings
                // spawn the effect only in that mode. createdEffect limits the effect to once
                // until Reset.
                if (willCreateEffect && Destroyed && !createdEffect)
                {
                    reflected = false;
                    createdEffect = true;
                    createBulletParticles(p);
                }
            }

        }

        /// <summary>
        /// Creates the bullet effect particle.
        /// </summary>
        /// <param name="p">The bullet.</param>
        public void createBulletParticles(TextureSprite p)
        {
            // Makes a new sprite on each call and loads its texture before adding it to the layer.
            TextureSprite ts = new TextureSprite(bulletEffectName, bulletEffectWidth, bulletEffectHeight);
            // The steam bomb explosion is centred and also fades out. Every other effect is
            // anchored at its bottom.
            if (bulletEffectName == "steambomb-explode")
            {
                ts.setOriginMiddle();
                ts.SpriteAnimators.Add(new FadeOutAndDestroy(_spriteHandler, 0.05f, ts));
                
            }
            else
            {
            ts.setOriginBottom();
            }
            ts.SpriteRenderer.loadTexture();
            TextureSpriteAnimator myAnimator = new TextureSpriteAnimator(_spriteHandler, 1);
            myAnimator.active = true;
            // Plays bulletEffectFrames frames from frame 0 at speed 0.06. DestroyAfterAnimation,
            // added below, removes the sprite when the animation finishes.
            myAnimator.setAnimationDetails(0, bulletEffectFrames, 0, 0, 0.06f);
            ts.SpriteAnimators.Add(myAnimator);
            ts.zOrder = int.MaxValue;
            ts.SpriteAnimators.Add(new DestroyAfterAnimation(_spriteHandler,myAnimator));

            //add an angle from it;
            ts.angle = p.angle - MathHelper.ToRadians(90);
            // The effect goes onto the global sprite layer at the bullet's position. Its angle is
            // a quarter turn back from the bullet's angle.
            MainGameFrame.spriteLayer.AddSprite(ts);
            ts.X = p.X;
            ts.Y = p.Y;

            // Hides the bullet while the effect plays. Reset makes it visible again.
            p.Visible = false;

        }

    }
}
