/*
 * Drives a steambomb enemy that is also a pickup: a walking shell that hides from the nearby hero,
 * becomes a fuse bomb once picked up, and explodes. Update shares state with its PickUpItem,
 * Gravity and externally supplied animator. It handles knockback sliding, throw spin, enemy
 * contact while thrown, hiding and walking before the first pickup, and a steam countdown after
 * it. Any of those paths can end in Explode. Explode places a blast from a one-sprite explosion
 * pool and lowers the Creator's child count. A non-particle bomb's sprite is then destroyed; a
 * particle bomb is kept and marked Destroyed, with Reset restoring its pickup and gravity
 * settings.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.ItemMovements
{
    public class SteambombMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Set only on the particle path of Explode, where the sprite is kept instead of destroyed.
        /// </summary>
        public bool Destroyed;
        public Rectangle?      ignoreCollisions   = null;
        /// <summary>
        /// One pooled SteambombExplosionMovement per bomb; Explode draws its blast sprite from
        /// here.
        /// </summary>
        readonly Pool<ReuseSprite> explosions;
        readonly AnimatedParticleController      fumes;
        readonly TextureSpriteAnimator           anims;
        readonly PickUpItem                      pickup;
        readonly Gravity                         gravity;
        SpriteList                               explosionLayer;
        /// <summary>
        /// Counts frames once the bomb is armed: a fume puff every 10 frames, and the final
        /// countdown at 470.
        /// </summary>
        int                                      steamTimer;
        int                                      stepTimer;
        /// <summary>
        /// Frames to stay in the shell before shaking out; set to 30 while the hero is near and 180
        /// after a non-lethal hit.
        /// </summary>
        int                                      appearTimer;
        bool                                     hasBeenPickedUp;
        bool                                     isParticle;
        bool                                     direction;
        /// <summary>
        /// Latches true on the first frame in flight and stays true until the bomb is held again,
        /// so a later collision still explodes it.
        /// </summary>
        bool                                     thrown;
        /// <summary>
        /// Fractional x position for knockback, so sub-pixel speeds add up before being truncated
        /// into self.X.
        /// </summary>
        float                                    posX;
        float                                    velocityX;
        /// <summary>
        /// Tracks ground contact across frames so landing effects and the health refill fire only
        /// on touchdown.
        /// </summary>
        bool                                     landed;

        public          bool PermanentlyShelled;

        public SteambombMovement(Level              level,
                                 PickUpItem         pickup,
                                 Gravity            gravity,
                                 TextureSpriteAnimator          anims,
                                 AnimatedParticleController         fumes,
                                 Sprite             parent,
                                 bool               isParticle,
                                 Rectangle?         ignoreCollisions)
            : this(level.sprites, pickup, gravity, anims, fumes, parent, isParticle)
            =>this.ignoreCollisions = ignoreCollisions;

        public SteambombMovement(SpriteHandler      sprites,
                                 PickUpItem         pickup,
                                 Gravity            gravity,
                                 TextureSpriteAnimator          anims,
                                 AnimatedParticleController         fumes,
                                 Sprite             parent,
                                 bool               isParticle)
            : base(sprites, parent as TextureSprite)
        {
            self.AddTextures(level, "Enemies\\Steambomb\\", new[] { "step1_strip5", "step2_strip5", "shellShake_strip4", "exitShell_strip4" });

            this.isParticle = isParticle;
            this.pickup     = pickup;
            this.gravity    = gravity;
            this.anims      = anims;
            this.fumes      = fumes;

            gravity.willAffectSwitches = false;

            // A pool of one: a second Explode while the first blast is still in use may find no
            // free sprite.
            explosions = Pool.Populate<SteambombExplosionMovement>(level, 1, "Effects\\explosionCloud_104x128_strip18", 104, 128);

            pickup.CarryOffsetY = -20;

            active         = true;
            hasBeenPickedUp = false;
            direction      = true;
            thrown         = false;
            steamTimer     = 0;
            knockBackAmount = 0.5f;

            self.UpdateOffscreen = true;
            flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.Shader = flashEffect;

            enemyDamage    = 0;
            health         = 3;
            landed         = false;

            _spriteHandler.AddCustomTexture("steambomb-steam");

            // Blasts go on the bomb's own layer by default, except in the level file "dungeon1",
            // which uses its "above" layer.
            explosionLayer = self.Layer;

            if (level.fileName == "dungeon1")
                explosionLayer = level.layerDictionary["above"];

        }

        public SteambombCreatorMovement Creator { get; set; }

        /// <summary>
        /// Restores the pickup, gravity, timer, animation and health values that Explode and play
        /// change, so a pooled bomb can be reused.
        /// </summary>
        public void Reset()
        {
            pickup.CanBePickedUp = true;
            pickup.ResetThrow();
            pickup.Bounced         = false;
            pickup.SpeedMax        = 9;
            pickup.active          = true;
            gravity.MaxPull        = 0.2f;
            gravity.PullDelay      = gravity.MaxPull;
            pickup.HeroDamage      = 0;
            gravity.force          = 0;
            gravity.IgnoreCollisions = false;
            gravity.MaxFallSpeed   = 9;
            appearTimer = 60;
            anims.setAnimation(1);
            health = 3;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (health > 0)
            {
                if (bullet != null)
                {

                    // The hero's spin attack ends the bomb at once: health drops straight to 0 and
                    // it is launched, with no shell-hide step.
                    if (bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        self.Y --;

                        float launchAngle = Geometry.Rad(325);

                        if (level.hero.X > self.X)
                        {
                            launchAngle = Geometry.Rad(215);
                        }

                        pickup.Launch(launchAngle, 1);
                        level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer, 99999);
                        SetShakeAmount(3, 0, true);
                        AudioManager.PlaySound("SteambombSpun", "hitWall1");
                        AudioManager.PlaySoundPitched("SteambombSpun2", "spot2", 0.7f + Utility.Randomize(0.2f), 4f, true);
                        anims.setAnimation(1, false, 0);
                        flashDelay = 3;
                        health = 0;
                    }
                    else
                    {
                        // Any other bullet sends it into the shell for 180 frames and costs one
                        // health.
                        appearTimer = 180;
                        anims.setAnimation(1, false, 0);
                        AudioManager.PlaySound("SteambombHideInShell", "squawk2");
                        health--;

                        // Third hit from 3 health: 3 to 2 and 2 to 1 knock it back, 1 to 0
                        // launches it.
                        if (health <= 0)
                        {
                            self.Y --;
                            float launchAngle = Geometry.Rad(325);

                            if (level.hero.X > self.X)
                            {
                                launchAngle = Geometry.Rad(215);
                            }

                            pickup.Launch(launchAngle, 1.25f);
                            flashDelay = 7;
                            AudioManager.PlaySoundPitched("SteambombDeath", "spot2", 0.7f + Utility.Randomize(0.2f), 4f, true);
                            AudioManager.PlaySound("SteambombDeath2", "hitWall1");
                            velocityX = 0;
                        }
                        else
                        {
                            AudioManager.PlaySound("SteambombHit", "sndHit");
                            flashDelay = 3;
                            posX = self.X;
                            // Knockback lifts the bomb and slides it 3 px per frame, the sign
                            // opposite to the hero's side; clearing landed lets the next touchdown
                            // refill health to 3, so only hits taken before it lands again add up.
                            gravity.force = -2.5f;

                            if (level.hero.X > self.X)
                            {
                                velocityX = -3;
                            }
                            else
                            {
                                velocityX = 3;
                            }

                            landed = false;
                        }

                        level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer, 99999);
                        SetShakeAmount(3, 0, true);
                    }
                }

                // Runs for every hit while health was above 0 on entry, including calls with a
                // null bullet.
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            UpdateFlashEffect();

            if (!active)
            {
                return;
            }

            // Knockback slows by 0.1 per frame; from 3 it lasts about 30 frames and covers about
            // 43 px unless ground or a wall stops it first.
            if (Utility.Abs(velocityX) > 0)
            {
                velocityX = velocityX.StepTowards(0.1f, 0);
                posX += velocityX;
                self.X = (int)posX;
                // Hitting a wall while sliding from knockback blows the bomb up.
                if (gravity.CheckLeft(self) || gravity.CheckRight(self))
                {
                    velocityX = 0;
                    Explode();
                }

                if (gravity.CheckBottom(self))
                {
                    velocityX = 0;
                }
            }

            bool explode = false;

            // While held, thrown is cleared so the in-flight branch starts fresh on the next
            // throw.
            if (pickup.IsPickedUp)
            {
                if (Input.mouseControl)
                {
                    level.guiUpdater.SetTooltipRight("throw", "mouseRight");
                }
                else
                {
                    level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick");
                    level.guiUpdater.SetTooltipRight("throw", "RT");
                    level.guiUpdater.SetTooltipLeft("drop", "LT");
                }

                thrown = false;
            }

            // Horizontal collisions are ignored only while the bomb's position is inside the given
            // rectangle, and are turned back on as soon as it leaves.
            if (ignoreCollisions.HasValue)
            {
                if (ignoreCollisions.Value.Contains(self.X, self.Y))
                {
                    gravity.IgnoreHorizontalCollisions = true;
                }
                else
                {
                    gravity.IgnoreHorizontalCollisions = false;
                }
            }
            else
            {
                gravity.IgnoreHorizontalCollisions = false;
            }


            // In flight: tile collisions are off here, so the explosion test below decides on
            // contact.
            if (thrown || ((pickup.EnemyThrown || pickup.PlayerThrown) && !pickup.IsPickedUp))
            {
                gravity.IgnoreCollisions = true;

                if (AudioManager.isSoundPlaying("sndFuseTimer"))
                {
                    AudioManager.stopSound("sndFuseTimer");
                }

                // Spins 0.2 rad per frame, wrapped into 0 to 2π so the settle-down code below sees
                // a bounded angle.
                parent.angle = (parent.angle + 0.2f) % MathHelper.TwoPi;
                thrown = true;

                // Another visible enemy that is not the thrower sets off the blast; enemies whose
                // BaseEnemyMovement has health at or below 0 are skipped, even if they are also
                // IShootable.
                foreach (var enemy in level.enemyList.Values)
                {
                    if (enemy != self &&
                        enemy != pickup.sprThrower &&
                        enemy.Visible && parent.collisionRect.Intersects(enemy.collisionRect))
                    {
                        if (enemy.TryGetAnimator<BaseEnemyMovement>() is Option<BaseEnemyMovement> found && found.HasValue)
                        {
                            if (found.Value.health <= 0) continue;

                            explode = true;

                            break;
                        }
                        if (enemy.TryGetAnimator<IShootable>().HasValue)
                        {
                            explode = true;

                            break;
                        }
                    }
                }
            }
            else if (pickup.IsPickedUp)
            {
                // The first pickup arms the bomb for good: hasBeenPickedUp is never cleared here,
                // so the steam countdown keeps running after it is dropped.
                if (!hasBeenPickedUp)
                {
                    hasBeenPickedUp = true;
                    anims.setAnimation(1, false, 0);
                    steamTimer = 0;
                }
            }
            else
            {
                // At rest, the spin unwinds by 0.6 rad per frame the short way, forward past 2π or
                // back to 0, then snaps to exactly 0.
                if (parent.angle != 0)
                {
                    if (parent.angle > MathHelper.Pi)
                    {
                        parent.angle += 0.6f;

                        if (parent.angle >= MathHelper.TwoPi)
                        {
                            parent.angle = 0;
                        }
                    }
                    else
                    {
                        parent.angle -= 0.6f;

                        if (parent.angle < 0)
                        {
                            parent.angle = 0;
                        }
                    }
                }
            }

            // Shell behaviour applies only before the first pickup, and never to a permanently
            // shelled bomb.
            if (!hasBeenPickedUp)
            {
                if (!PermanentlyShelled)
                {
                    var heroPosition = new Vector2(level.hero.X, level.hero.Y);
                    var sbPosition = new Vector2(parent.X, parent.Y);

                    //Check if mortar is against the ground.
                    level.col.CheckBottom(parent, gravity);
                    if (gravity.collision[3])
                    {
                        //Hide in the shell while the hero is close.
                        if (Vector2.Distance(heroPosition, sbPosition) < 128)
                        {
                            if (anims.CurrentAnimation != 3 && anims.CurrentAnimation != 1)
                            {
                                anims.setAnimation(3, false, 0);
                                AudioManager.PlaySound("SteambombHideInShell", "squawk2");
                            }

                            // Refreshed every frame the hero is within 128 px, so the shell opens
                            // only 30 frames after the hero has left.
                            appearTimer = 30;
                        }
                        else if (anims.CurrentAnimation == 4 || anims.CurrentAnimation == 5)
                        {
                            // Walking alternates animations 4 and 5; steamTimer and Bounced are
                            // cleared each step.
                            CalculateStep(anims.CurrentAnimation);
                            steamTimer = 0;
                            pickup.Bounced = false;
                        }
                        else if (appearTimer > 0)
                        {
                            // When the wait ends, "shake" starts; its finish leads to "exitShell",
                            // then "step1".
                            appearTimer--;
                            if (appearTimer <= 0)
                            {
                                anims.setAnimation("shake", false, 0);
                            }
                        }
                        else
                        {
                            // Animation 6 slows by 0.002 per frame down to 0.03; its speed is set
                            // back to 0.3 each time "shake" finishes.
                            if (anims.CurrentAnimation == 6)
                            {
                                float speed = anims.GetAnimationSpeed(6);

                                if (speed > 0.03f)
                                {
                                    speed -= 0.002f;

                                    anims.setAnimationSpeed(6, speed);
                                }
                            }

                            if (anims.AnimationFinished)
                            {
                                switch (anims.AnimationPlaying)
                                {
                                    case "shake":
                                        anims.setAnimationSpeed(6, 0.3f);
                                        anims.setAnimation("exitShell", false, 0);
                                        AudioManager.PlaySound("SteambombExitShell", "flap");
                                        break;

                                    case "exitShell":
                                        anims.setAnimation("step1", false, 0);
                                        AudioManager.PlaySoundPitched("SteambombStep", "step6",Utility.Rand(0.25f), 0.00f, true);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (pickup.IsPickedUp && !AudioManager.isSoundPlaying("sndFuseTimer"))
                {
                    AudioManager.PlaySound("SteambombFuseTimer", "sndFuseTimer");
                }

                // Steam and the countdown run only on animation 1; from 0, the timer sound and
                // animation 2 start at frame 470, after 47 fume puffs.
                if (anims.CurrentAnimation == 1)
                {
                    steamTimer++;
                    if (steamTimer % 10 == 0)
                    {
                        fumes.CreateNewParticle(parent.X, parent.Y, parent.angle);
                    }

                    if (steamTimer == 470)
                    {
                        AudioManager.PlaySound("SteambombBombTimer", "sndBombTimer", -12);
                        anims.setAnimation(2, false, 0);
                    }
                }
            }

            // The top check runs one pixel higher and the position is put back at once, so contact
            // directly above also counts.
            parent.Y--;
            bool collisionCheck = level.col.CheckTop(self, gravity);
            parent.Y++;
            collisionCheck = collisionCheck || gravity.CheckAll(parent);

            // && binds tighter than ||: explode on enemy contact, on a finished animation 2, or on
            // any collision while thrown.
            if (explode || (anims.CurrentAnimation == 2 &&
                 anims.AnimationFinished || (thrown && collisionCheck)))
            {
                Explode();
            }
            // Landing dust is placed 28 px below the sprite's position.
            if (gravity.CheckBottom(self))
            {
                if (!landed)
                {
                    landed = true;
                    health = 3;
                    level.effects.CreateLandingDust(self.X, self.Y + 28, self.Layer);
                    AudioManager.PlaySound("SteambombLand", "sndOtusLand");
                }
            }
            else
            {
                landed = false;
            }

            // Bounced is cleared each frame, so it never carries over into the next update.
            if (pickup.Bounced)
            {
                pickup.Bounced = false;
            }
        }

        /// <summary>
        /// Moves the bomb 1 px at a time, up to 3 per frame, while a walk frame plays; when the
        /// animation ends it waits 5 frames and then switches between animations 4 and 5.
        /// </summary>
        void CalculateStep(int animNum)
        {
            int steps = 0;

            if (anims.AnimationFinished)
            {
                // Trace: the first finished frame sets 5, and the next five count 4 down to 0,
                // where the other step animation starts.
                if (stepTimer <= 0)
                {
                    stepTimer = 5;
                }
                else
                {
                    stepTimer--;

                    if (stepTimer <= 0)
                    {
                        anims.setAnimation(anims.CurrentAnimation == 4 ? 5 : 4);

                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySoundPitched("SteambombStep", "step6",Utility.Rand(0.25f), 0.00f, true);
                        }
                    }
                }
            }
            else
            {
                steps = DetermineSteps(animNum);
            }

            if (!direction)
                steps *= -1;

            // Steps move toward 0 by 1 each pass, so 3 gives three 1-px tries; a blocked try
            // reverses direction and ends the loop.
            while (steps != 0)
            {
                if (!TryWalk(steps, self))
                {
                    direction = !direction;

                    steps = 0;
                }

                steps = Utility.StepTowards(steps, 1, 0);
            }

        }

        /// <summary>
        /// 3 px per frame on every frame except the animation's last, where the bomb pauses.
        /// </summary>
        int DetermineSteps(int animNum)
        {
            if (anims.CurrentFrame != anims.LastFrame)
                return 3;
            return 0;
        }

        public void Explode()
        {
            if (AudioManager.isSoundPlaying("sndFuseTimer"))
            {
                AudioManager.stopSound("sndFuseTimer");
            }

            if (AudioManager.isSoundPlaying("sndBombTimer"))
            {
                AudioManager.stopSound("sndBombTimer");
            }

            // Frees the creator's single slot so it can spawn the next bomb.
            if (Creator != null)
                Creator.children--;

            pickup.DropNow(false);
            pickup.CanBePickedUp = false;

            level.cam.SetWildShake(12, 0.3f, 3);  

            // If the pool yields no sprite, no blast animation or blast damage happens, but the
            // small explosions below still appear.
            if (explosionLayer != null)
            {
                var explosionSprite = explosions.PlaceParticle(self.Pos, (NonNull<SpriteList>)explosionLayer);
                if (explosionSprite is Option<ReuseSprite> exploding && exploding.HasValue)
                {
                    exploding.Value.MustGetAnimator<SteambombExplosionMovement>().Explode();
                }
            }
            else
            {
                var explosionSprite = explosions.PlaceParticle(self.Pos, (NonNull<SpriteList>)level.spriteLayer);

                if (explosionSprite is Option<ReuseSprite> exploding && exploding.HasValue)
                {
                    exploding.Value.MustGetAnimator<SteambombExplosionMovement>().Explode();
                }
            }

            // Ten small puffs in a ring at least 32 px from the centre, each at a random angle and
            // a random extra distance.
            for (int i = 0; i < 10; i++)
            {
                Vector2 spawnPos = self.Pos + Geometry.ToVector(32f
                                                                 + Utility.Randomize(16f),
                                    Geometry.Rad(Utility.Randomize(360f)));

                level.effects.CreateSmallExplosion(spawnPos, (NonNull<SpriteList>)self.Layer);
            }

            // A particle bomb keeps its sprite: animation 0, disabled pickup and reset walk and
            // fuse state leave it idle until Reset is called.
            if (!isParticle)
            {
                self.destroy();
            }
            else
            {
                Destroyed = true;
                anims.setAnimation(0, false, 0);
                hasBeenPickedUp  = false;
                direction       = true;
                thrown          = false;
                steamTimer      = 0;
                pickup.Bounced  = false;
                pickup.active   = false;
            }
        }
        /// <summary>
        /// Walks 1 px only if there is no wall on that side and the tile under the leading edge, at
        /// the gravity detector's bottom, is solid or a platform, so the bomb turns around at walls
        /// and drop-offs.
        /// </summary>
        bool TryWalk(int steps, Sprite parent)
        {
            Rectangle colBox = self.collisionDefinition;
            int bottom       = (parent.Y + (gravity.detectorBottom.Bottom));
            int halfWidth    = colBox.Width / 2;

            if (steps > 0)
            {
                bool hitWall = level.col.CheckRight(self, gravity);
                bool ledge   = level.col.IsObstacleOrPlatformTile(parent.X + halfWidth, bottom, gravity);

                if (!hitWall && ledge)
                {
                    parent.flipped = SpriteEffects.None;
                    parent.X++;
                    return true;
                }
            }
            else
            {
                bool hitWall = level.col.CheckLeft(self, gravity);
                bool ledge   = level.col.IsObstacleOrPlatformTile(parent.X - halfWidth, bottom, gravity);

                if (!hitWall && ledge)
                {
                    parent.flipped = SpriteEffects.FlipHorizontally;
                    parent.X--;
                    return true;
                }
            }

            return false;
        }
    }
}
