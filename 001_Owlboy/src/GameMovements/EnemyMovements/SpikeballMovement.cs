/*
 * Drives a spikeball enemy that alternates between two animations, surging forward when animation
 * 1 reaches frame 2 and then slowing as speedFactor decays. Movement comes either from the public
 * MoveBackAndForth, set from outside, or from a ScriptedMovement built from script arguments;
 * speedFactor scales both. Most hits only tint the ball and reflect the bullet. Explosive or
 * hammer bullets, weighted projectiles and explode actions call Kill, which starts a 45-update
 * countdown to a centred explosion. Twig web hits freeze it for about 120 updates before it breaks
 * free.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeballMovement : BaseEnemyMovement, IAnimationController
    {
        public MoveBackAndForth move;
        /// <summary>
        /// A 0..1 multiplier on movement and script rotation. It jumps to 1 on each snap, loses
        /// 0.025 per CalcSpeedFactor call, and is set to 0.3 after a wall hit and to 0 when webbed.
        /// </summary>
        protected float speedFactor;
        protected ScriptedMovement script;
        Point origPos;
        TextureSpriteAnimator anims;
        NormalExplosionCreator explosions;
        /// <summary>
        /// Script rotation speed captured on the first script tick; later ticks scale it by
        /// speedFactor.
        /// </summary>
        float origRotationSpeed;
        /// <summary>
        /// Updates left between Kill and the final explosion.
        /// </summary>
        int deathDelay;
        int hitCooldown;

        string[] scriptArgs;

        /// <summary>
        /// Updates until the next swap between animations 0 and 1; the first swap comes after 60.
        /// </summary>
        int animationCooldown = 60;
        bool isWebbed;
        /// <summary>
        /// Updates left in the web; the spikeball breaks free once this goes below 0.
        /// </summary>
        int breakFreeFromWebsDelay;
        /// <summary>
        /// Updates until the next warning flash while webbed.
        /// </summary>
        int breakFreeBlinkDelay;

        Vector2 velocity;
        Vector2 pos;

        public SpikeballMovement(Level level, TextureSprite self) : base(level, self)
        {
            Init();
        }

        public SpikeballMovement(Level level, TextureSprite self, string[] scriptArgs) : this(level, self)
        {
            this.scriptArgs = scriptArgs;
            // The script gets a fresh Gravity on the level collisions, and this instance as its
            // last argument.
            script = new ScriptedMovement(_spriteHandler, self, new Gravity(_spriteHandler, level.collisions), scriptArgs, this);
            script.Directional = false;
        }

        void Init()
        {
            // Shared setup for both constructors. It gives 4 health and 25 contact damage that
            // also knocks out the hero and Geddy, immunity to punches, bullet reflection by
            // default, dropChance 30 and a reflect shader plus a white flash shader.
            anims = AnimationCreator.CreateSpikeballAnims(level.sprites, self);

            origPos = new Point(self.X, self.Y);
            enemyDamage = 25;
            heroCollisionSoundEffect = "strike2";
            health = 4;
            InvulnerableToPunch = true;

            bulletCollision = BulletCollisionType.Reflect;

            self.setOriginMiddle();
            // Collision box is 40 by 30, starting at (-20,-20) from the middle origin.
            self.SetCollisionDefinition(-20, -20, 40, 30);

            dropChance = 30;
            itemName = "BLUE_ISH";
            KnockOutHero = true;

            reflectShader = new ReflectShader(_spriteHandler, self, 0.02f);
            // The reflect shader runs 5 ticks shorter than its starting value; reflectDelay is
            // later set to this tick count.
            reflectShader.Ticks = reflectShader.Ticks.Value - 5;

            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            flashEffect.LoadEffect();

            explosions = level.explosionType1;
            KnockOutGeddy = true;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {

            // The reaction is chosen here before base.bulletDamage runs; once health is 0, the
            // collision type becomes Nothing.
            if (health > 0)
            {
                //Bomb bullet damage
                if(bullet.explosiveDamage > 0 || bullet.bulletType == BulletType.GeddyHammer)
                {
                    // Explosive bullets or Geddy's hammer kill outright, whatever health is left.
                    Kill();
                }
                else if (isProjectile && bullet.bulletType != BulletType.AlphonseShotgunBlast)
                {
                    //Check if it has the weight big movement
                    //If so, it acts on this sprite, not the bullet.
                    //This brings about consistent behavior for boomerang bullets from other bosses
                    WeightBigMovement wbm = bullet.self.GetAnimator<WeightBigMovement>();
                    
                    // A projectile without that animator gets no special handling and goes
                    // straight to base.bulletDamage.
                    if(wbm != null)
                    {
                        Kill();
                    }
                    
                 }
                else
                {
                    //For all other bullet types, reflect the bullet
                    tintTimer = 7;
                    // Everything else, meaning non-projectiles and the shotgun blast, tints the
                    // ball with the reflect colour for 7 updates and keeps it reflecting; only
                    // Geddy's bullets add the ricochet sound.
                    bulletCollision = BulletCollisionType.Reflect;
                    reflectDelay = reflectShader.Ticks.Value;
                    self.Tint = DefinedColors.ReflectColor;

                    if(bullet.bulletType == BulletType.GeddyBullet)
                    {
                        AudioManager.PlaySound("SpikeballRicochet", "ricochet");
                    }
                }
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }


            // Called on every path, after any Kill, so the base handling sees the collision type
            // chosen above.
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // Fruit hits are bounced with the reflect tint and return true without reaching
            // base.HurtEnemy, so they deal no damage here.
            if(action.StartsWith("fruit"))
            {
                //Fruits can hit the ball but they should bounce back
                tintTimer = 7;
                bulletCollision = BulletCollisionType.Reflect;
                reflectDelay = reflectShader.Ticks.Value;
                self.Tint = DefinedColors.ReflectColor;
                AudioManager.PlaySound("SpikeballRicochet", "ricochet");
                return true;
            }
            else if (action == "explode")
            {
                Kill();
                return true;
            }
            else if(action == "twigWeb" || action == "twigSwish")
            {
                // A web hit while already webbed falls through to base.HurtEnemy. A new web makes
                // the ball harmless, plays the webbed animation and zeroes speedFactor, which
                // stops any MoveBackAndForth.
                if (!isWebbed)
                {
                    isWebbed = true;
                    breakFreeFromWebsDelay = 120;
                    anims.setAnimation("webbed", false, 0);
                    flashDelay = 12;
                    enemyDamage = 0;

                    AudioManager.PlaySound("SpikeballWebbed", "gawkBigflap");
                    AudioManager.PlaySound("SpikeballWebbed2", "hitWall1");

                    SetShakeAmount(3f,3f);

                    CreateHitSteamEffect(self.X, self.Y, 0, 180, 3);

                    level.effects.CreateHitLines(self.CenterX, self.CenterY, 3);

                    speedFactor = 0;
                    if(move != null)
                    {
                        move.SpeedFactor = speedFactor;
                    }

                    return true;
                }
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        void Kill()
        {
            // Stops acting as an obstacle, makes bullets get destroyed, flashes red and zeroes
            // contact damage and health. The explosion follows only after the 45 updates of
            // deathDelay counted in Update.
            self.ObstacleEnabled = false;

            bulletCollision = BulletCollisionType.Destroy;
            level.cam.SetWildShake(6, 0.25f, 3);
            
            SetShakeAmount(6f, 0);
            
            AudioManager.PlaySound("SpikeballKill", "sndEnemyDeath");

            if (flashEffect != null)
            {
                flashEffect.SetColor(Color.Red);
            }
            flashDelay = 12;
            CreateWhiteCircleEffect(self.X, self.Y, 1f);
            CreateHitSteamEffect(self.X, self.Y, 0, 180, 5);
            enemyDamage = 0;
            
            deathDelay = 45;
            health = 0;
            anims.setAnimation(0, true, 3);
            // The animation is set and then the animator is deactivated, so the dead ball stops
            // animating.
            anims.active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // Webbed and alive: only the web timers run, and animation swaps, movement and
                // script are skipped.
                if (isWebbed && health > 0)
                {
                    breakFreeFromWebsDelay--;
                    breakFreeBlinkDelay--;
                   
                    // breakFreeBlinkDelay starts at 0, so the first webbed update flashes. After
                    // that, flashes come every 21 updates, and every 11 once fewer than 60 updates
                    // of web remain.
                    if (breakFreeBlinkDelay < 0)
                    {
                        flashDelay = 7;
                        if (breakFreeFromWebsDelay < 60)
                        {
                            breakFreeBlinkDelay = 10; //Blink fast at the end of web
                        }
                        else
                        {
                            breakFreeBlinkDelay = 20;
                        }
                    }
                    // Trace: set to 120 on webbing, the count goes below 0 on the 121st update,
                    // which restores 25 damage and animation 0.
                    if (breakFreeFromWebsDelay < 0)
                    {
                        self.Alpha = 1f;
                        enemyDamage = 25;
                        isWebbed = false;
                        anims.PlayAnimation(0);
                        level.effects.CreateHitSteamEffect(self.X, self.Y, 0, 180, 5, 10, self.Layer, 99999, -1);
                        AudioManager.PlaySound("SpikeballBreakWeb", "break");
                    }

                }
                else
                {
                    if (health > 0)
                    {
                        //Animate the enemy sprite
                        if (animationCooldown > 0)
                        {
                            // When the count expires, animation 0 switches to 1 for 60 updates,
                            // and animation 1 switches back to 0 for 45.
                            animationCooldown--;
                            if (animationCooldown <= 0)
                            {
                                if (anims.CurrentAnimation == 0)
                                {
                                    animationCooldown = 60;
                                    anims.setAnimation(1, true, 0);
                                }
                                else
                                {
                                    animationCooldown = 45;
                                    anims.setAnimation(0, true, 0);
                                }
                            }
                        }

                        // Closing sound and shake come when animation 1 enters frame 2, the same
                        // moment CalcSpeedFactor restores full speed. Both sound cues play only
                        // inside the view.
                        if (anims.CurrentAnimation == 1 && anims.ChangedFrameTo(2))
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySound("SpikeBallClose", "spikeballClose");
                                SetShakeAmount(0, 3);
                            }
                        }
                        if (anims.CurrentAnimation == 0 && anims.ChangedFrameTo(1))
                        {
                            if (self.IsInsideView(level))
                            {
                                AudioManager.PlaySoundPitched("SpikeBallMouth", "spot2", 0.1f + Utility.Randomize(0.1f));
                                AudioManager.PlaySound("SpikeBallOpen", "spikeballOpen");
                                SetShakeAmount(0, 3);
                            }
                        }
                    }

                    if (move != null)
                    {
                        //Movement of the spike ball
                        if (health > 0)
                        {
                            // Recomputed on every living update so the speed keeps decaying
                            // between snaps; a dead ball's mover is switched off.
                            CalcSpeedFactor();
                            move.SpeedFactor = speedFactor;
                            move.active = true;
                        }
                        else
                        {
                            move.active = false;
                        }

                        // A wall impact gives dust, a shake, a slowdown to 0.3 speed and a jump to
                        // animation frame 3. The shake check keeps this from repeating while the
                        // last impact's shake is still running.
                        if (move.HitWall && shakeX <= 0 && shakeY <= 0 && self.IsInsideView(level))
                        {
                            ReuseSprite sprite = level.effects.CreateLandingDust(self.X, self.Y);

                            if (sprite != null)
                            {
                                sprite.setOriginMiddle();
                                // Dust is rotated to match the impact: horizontal movers get 90
                                // degrees for positive speed and 270 for negative, vertical movers
                                // 180 and 0.
                                if (move.IsHorizontal)
                                {
                                    SetShakeAmount(0, 3);
                                    if (move.CurrentSpeed > 0)
                                    {
                                        sprite.angle = Utility.ToRadians(90);
                                    }
                                    else
                                    {
                                        sprite.angle = Utility.ToRadians(270);
                                    }
                                }
                                else
                                {
                                    SetShakeAmount(3, 0);
                                    if (move.CurrentSpeed > 0)
                                    {
                                        sprite.angle = Utility.ToRadians(180);
                                    }
                                    else
                                    {
                                        sprite.angle = Utility.ToRadians(0);
                                    }
                                }
                            }

                            speedFactor = 0.3f;
                            move.SpeedFactor = speedFactor;

                            anims.CurrentFrame = 3;
                            AudioManager.PlaySoundPitched("SpikeballCrash", "stepMetalsurface", Utility.Rand(0.25f));
                        }
                    }
                    // The script handling is the same in both branches, but the death countdown
                    // runs only when hitCooldown is 0.
                    if(hitCooldown > 0)
                    {
                        hitCooldown--;
                        //Work with script
                        if (health > 0 && script != null)
                        {
                            // A RotationSpeed of 0 is treated as not yet captured, so the first
                            // tick stores it unscaled. For example, with 4 captured and
                            // speedFactor 0.5, a later tick uses 2.
                            if (origRotationSpeed == 0)
                            {
                                origRotationSpeed = script.RotationSpeed;
                            }
                            else
                            {
                                CalcSpeedFactor();
                                script.RotationSpeed = origRotationSpeed * speedFactor;
                            }
                            script.Tick();
                        }
                    }
                    else
                    {
                        if(health <= 0)
                        {
                            // Counts down from Kill's 45; at 0, an explosion is centred on the
                            // collision rectangle and the animator deactivates, so later updates
                            // skip this whole body.
                            if (deathDelay >0)
                            {
                                deathDelay--;
                                if(deathDelay <= 0)
                                {
                                    level.effects.CreateExplosionCentered(parent.collisionRect.Center.AsVector2(), level.spriteLayer, 
                                        Color.White, self);
                                    active = false;
                                }
                            }
                        }
                        else 
                        {
                            if (script != null)
                            {
                                if (origRotationSpeed == 0)
                                {
                                    origRotationSpeed = script.RotationSpeed;
                                }
                                else
                                {
                                    CalcSpeedFactor();
                                    script.RotationSpeed = origRotationSpeed * speedFactor;
                                }
                                script.Tick();
                            }
                        }
                    }
                }

                // The flash effect is updated on every active update, including the webbed and
                // dying ones.
                UpdateFlashEffect();
            }
        }

        /// <summary>
        /// Trace: entering frame 2 of animation 1 sets the factor to 1, and the decay in the same
        /// call leaves 0.975. After about 40 calls without another snap, it is clamped to 0.
        /// </summary>
        void CalcSpeedFactor()
        {
            if (anims.CurrentAnimation == 1)
            {
                int currentAnimFrame = anims.CurrentFrame;
                if (currentAnimFrame != anims.LastFrame && currentAnimFrame == 2)
                {
                    speedFactor = 1;
                }
            }
            if (speedFactor > 0)
            {
                speedFactor -= 0.025f;
                if (speedFactor <= 0)
                {
                    speedFactor = 0;
                }
            }
        }

        /// <summary>
        /// Both IAnimationController members are left empty; animation here is driven from Update.
        /// </summary>
        public void RestoreAnimation()
        {
        }

        public void PlayWalkingAnimation()
        {
        }
    }
}
