/*
 * A rolling boulder enemy whose Update runs one step of its physics and its effects on the world.
 * Each update it breaks the first boulder block within 128 pixels, deals 1000 damage to nearby
 * enemies, damages the hero on contact, asks the Gunner to teleport away and rumbles the camera
 * and a looping sound scaled by distance to the hero. Movement combines a gravity animator with
 * collision checks. A boulder landing from a fall keeps going only inside a
 * BoulderRollingCheckerMovement zone, which sets its speed. reset() destroys it with debris when
 * it lands elsewhere or hits a wall, the hero or a fuse enemy.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;

namespace Owlboy.GameMovements.Movements
{
    public class BoulderRollingMovement : BaseEnemyMovement
    {
        /// <summary>
        /// Set only by SetVelocityInstant; while false, horizontal speed is zeroed on every update
        /// the boulder spends falling.
        /// </summary>
        protected bool moveInAir;

        /// <summary>
        /// True while airborne. A landing while this is true triggers the checker lookup, and since
        /// a new boulder has velocity 0, its first active update sets this.
        /// </summary>
        protected bool falling;

        public int damage = 20;

        /// <summary>
        /// Updates until the next camera shake while the hero is within 640 pixels; it is reloaded
        /// to 5 after each shake.
        /// </summary>
        protected int shakeDelay;

        /// <summary>
        /// When true, touching the hero destroys the boulder through reset().
        /// </summary>
        public bool destroyOnImpactWithHero = true;

        /// <summary>
        /// Counts down only while the boulder rolls in view: the first dust appears after 15 such
        /// updates, then every 10.
        /// </summary>
        protected int dustEffectCooldown = 15;

        // Current position in floating point
        protected float xPos;

        // Current horizontal speed
        protected float velocity;

        // Target horizontal speed
        protected float targetVelocity;

        // Horizontal velocity that is added to the x using the floating point xPos.
        protected float currentVelocityX;

        /// <summary>
        /// Added as an animator on this sprite, its active flag gates the hero checks and all
        /// movement. Its collision array is read as [0] right, [2] left and [3] bottom after the
        /// matching Check calls.
        /// </summary>
        protected Gravity gravity;

        /// <summary>
        /// Looping rumble, stopped when the hero is out of range, on hero contact, in reset() and
        /// in OnDestroy.
        /// </summary>
        protected GameCue boulderCue;

        /// <summary>
        /// Optional; when its sprite has more than one defined rectangle, the rumble runs only
        /// while the hero overlaps one of them.
        /// </summary>
        protected BoulderRollingSpawner boulderSpawner;

        public BoulderRollingMovement(Level level, TextureSprite self, BoulderRollingSpawner spawner = null) : base(level, self)
        {
            active = true;
            this.self = self;
            // A 40x48 collision box centred on the sprite position, also used as its only obstacle
            // rectangle.
            self.SetCollisionDefinition(-20, -24, 40, 48);
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            bulletCollision = BulletCollisionType.Nothing;
            gravity = MovementCreator.CreateGravityMovement(self, level);
            // Gravity and the boulder keep updating off screen, so a boulder that rolls out of
            // view still travels and lands.
            gravity.ActiveOffScreen = true;
            gravity.active = true;
            self.AddAnimator(gravity);
            self.UpdateOffscreen = true;
            xPos = self.X;
            boulderCue = new GameCue("earthquakeLoop");
            // Default of 2 pixels per update to the left. The step-down probe uses it, while a
            // landing from a fall takes its speed from a checker zone instead.
            targetVelocity = -2;
            currentVelocityX = 0;
            shakeDelay = 3;
            movementType = "BoulderRolling";
            boulderSpawner = spawner;
        }

        public override void Update(Sprite parent)
        {
            // Nothing runs until the level enables this enemy.
            if (active && level.CheckEnemyEnabled(self))
            {
                base.Update(parent);
                // Inflate grows each side by 16 and 32, turning the 40x48 box into 72x112 for the
                // hero and Gunner tests.
                Rectangle rollingStoneCollisionRect = self.collisionRect;
                rollingStoneCollisionRect.Inflate(16, 32);

                // Only the first boulder block whose centre is within 128 pixels is broken per
                // update. The loop stops on it even if that block is already broken and waiting
                // out its countdown.
                foreach (SpriteAnimator spriteAnimator in level.interactiveObjectList)
                {
                    Movements.BoulderBlockMovement boulderBlock;
                    if ((boulderBlock = (spriteAnimator as Movements.BoulderBlockMovement)) != null && Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(boulderBlock.self.X, boulderBlock.self.Y)) < 128f)
                    {
                        boulderBlock.Break(self);
                        break;
                    }
                }

                // Sprites near the collision rectangle whose centres lie within 64 pixels get 1000
                // damage with the "rolledOver" action; the boulder itself is skipped.
                FastClearList<Sprite> fastClearList = level.enemySearcher.GetCloseSprites(self.collisionRect);
                foreach (Sprite sprite in fastClearList)
                {
                    float distance = Geometry.PointDistance(self.Pos, sprite.Pos);
                    if (distance < 64 && sprite != self)
                    {
                        var test = sprite.TryGetAnimator<BaseEnemyMovement>();
                        if (test.HasValue)
                        {
                            test.Value.HurtEnemy(1000, "rolledOver", this);
                        }
                    }
                }

                TextureSprite heroSprite = level.hero;
                Rectangle colRect = heroSprite.collisionRect;
                bool enemyRolled = false;
                // The hero is hit only if the inflated rectangle overlaps the hero and a circle of
                // radius 56, half of 112, around the boulder touches the hero's rectangle.
                if (gravity.active)
                {
                    if (rollingStoneCollisionRect.Intersects(colRect) && Geometry.CircleCollision(
                        self.X, self.Y, rollingStoneCollisionRect.Height / 2, heroSprite.collisionRect))
                    {
                        // CrushHero and HarmHero run the same steps, and these tests only pick
                        // which one is called. While falling, CrushHero is chosen when the hero's
                        // bottom edge lies past the zone's bottom.
                        if (falling)
                        {
                            if (colRect.Bottom > rollingStoneCollisionRect.Bottom)
                                CrushHero();
                            else
                                HarmHero();
                        }
                        else
                        {
                            // While rolling, CrushHero is chosen only when the hero's top is past
                            // the zone's top and the hero extends beyond the leading side: the
                            // left edge for negative velocity, the right edge otherwise.
                            if (velocity < 0)
                            {
                                if (colRect.Top > rollingStoneCollisionRect.Top && colRect.Left < rollingStoneCollisionRect.Left)
                                    CrushHero();
                                else
                                    HarmHero();
                            }
                            else
                            {
                                if (colRect.Top > rollingStoneCollisionRect.Top && colRect.Right > rollingStoneCollisionRect.Right)
                                    CrushHero();
                                else
                                    HarmHero();
                            }
                        }
                    }

                    // Any overlap of the Gunner with the inflated zone asks it to teleport.
                    if (level.sprGunner != null && rollingStoneCollisionRect.Intersects(level.sprGunner.collisionRect))
                    {
                        level.CurrentGunnerMovement.TeleportOutOfDanger();
                    }

                }

                if (!enemyRolled && gravity.active)
                {
                    // Only the rumble below reads this value, so movement runs either way. With a
                    // spawner holding more than one rectangle, it becomes true only if the hero's
                    // rectangle overlaps one of them.
                    bool canBoulderMoveInAir = true;
                    if(boulderSpawner != null && boulderSpawner.self.definedRectangles.Count > 1) {
                        canBoulderMoveInAir = false;
                        foreach(Rectangle zone in boulderSpawner.self.definedRectangles) {
                            if(colRect.Intersects(zone))
                            {
                                canBoulderMoveInAir = true;
                            }
                        }
                    }

                    if (level.enemyMovementEnabled && canBoulderMoveInAir)
                    {
                        // Within 640 pixels, t runs from 1 at the hero to 0 at the edge. Example:
                        // at 160 pixels t=0.75, the shake is (int)2.25=2 and the volume is
                        // -96+76.5=-19.5. Beyond about 427 pixels the shake rounds down to 0.
                        float distance = Vector2.Distance(parent.Pos, heroSprite.Pos);
                        if (distance < 640f)
                        {
                            shakeDelay--;
                            float t = 1f - distance / 640f;
                            if (shakeDelay <= 0)
                            {
                                level.cam.SetWildShake((int)(t * 3), 0.5f);
                                shakeDelay = 5;
                            }
                            float volume = -96f + t * 102f;
                            if (volume > 6f)
                            {
                                volume = 6f;
                            }
                            if (!boulderCue.IsPlaying())
                            {
                                boulderCue.Play();
                            }
                            boulderCue.SetVolume(volume);
                        }
                        else if (boulderCue.IsPlaying())
                        {
                            boulderCue.Stop();
                        }
                    }
                    else if (boulderCue.IsPlaying())
                    {
                        boulderCue.Stop();
                    }

                    // A boulder that is not falling and has no speed is treated as falling. This
                    // sends a new boulder through the landing checks below on its first contact
                    // with ground.
                    if(!falling && velocity == 0)
                    {
                        falling = true;
                    }

                    // collision[3] holds the ground result of this CheckBottom.
                    level.col.CheckBottom(parent, gravity);
                    if (gravity.collision[3])
                    {
                        if (falling)
                        {
                            // When landing from a fall inside any checker zone, the boulder rolls
                            // at that zone's speed times 1.5, so a speed of 2 gives 3. The last
                            // overlapping zone wins, and with no zone the boulder is destroyed.
                            bool canContinueRolling = true;
                            foreach (BoulderRollingCheckerMovement boulderRollingChecker in level.boulderRollingCheckerList)
                            {
                                if (self.collisionRect.Intersects(boulderRollingChecker.self.definedRectangles[0]))
                                {
                                    canContinueRolling = false;
                                    targetVelocity = boulderRollingChecker.rollingSpeed * 1.5f;
                                }
                            }

                            if (canContinueRolling)
                            {
                                reset();
                            }
                            else
                            {
                                velocity = targetVelocity;
                                currentVelocityX = 0;
                                falling = false;
                                CreateBoulderLandEffect(self.X, self.Y);
                            }
                        }

                    }
                    else
                    {
                        // If ground is lost while rolling, the boulder probes up to 4 pixels down
                        // one at a time so it follows steps and slopes. On ground it resumes
                        // targetVelocity; otherwise Y is restored and it falls.
                        if (!falling)
                        {
                            falling = true;
                            int originalY = parent.Y;
                            for (int i = 0; i < 4; i++)
                            {
                                parent.Y++;
                                level.col.CheckBottom(parent, gravity);
                                if (gravity.collision[3])
                                {
                                    falling = false;
                                    velocity = targetVelocity;
                                    break;
                                }
                            }
                            if (falling)
                            {
                                parent.Y = originalY;
                            }
                        }
                        else
                        {
                            // Falling adds 2 pixels of downward movement per update here.
                            parent.Y += 2;

                            if (!moveInAir)
                            {
                                velocity = 0;
                                currentVelocityX = 0;
                            }
                        }
                    }

                    // currentVelocityX moves 0.1 per update toward velocity, so going from 0 to -3
                    // takes about 30 updates.
                    if (currentVelocityX < velocity)
                    {
                        currentVelocityX += 0.1f;
                    }
                    if (currentVelocityX > velocity)
                    {
                        currentVelocityX -= 0.1f;
                    }
                    // If blocked on the leading side, the boulder is destroyed. Otherwise it turns
                    // by currentVelocityX degrees per update and leaves dust while in view.
                    if (velocity > 0)
                    {
                        level.col.CheckRight(self, gravity);
                        if (gravity.collision[0])
                        {
                            velocity = 0;
                            currentVelocityX = 0;
                            reset();
                        }
                        else
                        {
                            self.angle += MathHelper.ToRadians(currentVelocityX);

                            if(level.cam.IsInCurrentView(self.X, self.Y)) {
                                dustEffectCooldown--;
                                if(dustEffectCooldown <= 0) {
                                    dustEffectCooldown = 10;

                                    TextureSprite dust = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprCenterDust01Dark_52x36_strip8", self.X, self.Y, 0.06f, level.spriteLayer, 0f, false, 0f, true, false);
                                    dust.SetRandomScale(0.5f, 1.5f);
                                    dust.zOrder = 10000;
                                }
                            }
                        }
                    }
                    if (velocity < 0)
                    {
                        level.col.CheckLeft(self, gravity);
                        if (gravity.collision[2])
                        {
                            velocity = 0;
                            currentVelocityX = 0;
                            reset();
                        }
                        else
                        {
                            self.angle += MathHelper.ToRadians(currentVelocityX);

                            if(level.cam.IsInCurrentView(self.X, self.Y)) {
                                dustEffectCooldown--;
                                if(dustEffectCooldown <= 0) {
                                    dustEffectCooldown = 10;
                                    // Left-rolling dust is placed 48 pixels lower, anchored at its
                                    // bottom, with a smaller maximum scale than right-rolling
                                    // dust.
                                    TextureSprite dust = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprCenterDust01Dark_52x36_strip8", self.X, self.Y + 48, 0.06f, level.spriteLayer, 0f, false, 0f, true, false);
                                    dust.SetRandomScale(0.5f, 1.0f);
                                    dust.zOrder = 10000;
                                    dust.setOriginBottom();
                                }
                            }
                        }
                    }

                    // Only the first enemy whose rectangle overlaps the boulder is examined. A
                    // fuse enemy is exploded and the boulder destroyed, while a steambomb destroys
                    // the boulder alone.
                    if (level.cam.IsCloseWithinView(parent.X, parent.Y))
                    {
                        foreach (Sprite spriteObject in level.enemyList.Values)
                        {
                            if (spriteObject.collisionRect.Intersects(parent.collisionRect))
                            {
                                foreach (SpriteAnimator animatorComp in spriteObject.SpriteAnimators)
                                {
                                    EnemyFuseMovement enemyFuseMovement;
                                    if ((enemyFuseMovement = (animatorComp as EnemyFuseMovement)) != null)
                                    {
                                        enemyFuseMovement.Explode(spriteObject as TextureSprite);
                                        this.reset();
                                        break;
                                    }
                                    SteambombExplosionMovement steambombExplosionMovement;
                                    if ((steambombExplosionMovement = (animatorComp as SteambombExplosionMovement)) != null)
                                    {
                                        this.reset();
                                        break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Accumulating in the float xPos keeps fractional speeds: at -0.3 per update X
                    // moves 3 pixels every 10 updates. Any change to self.X made elsewhere is
                    // overwritten here, since X is always taken from xPos.
                    xPos += currentVelocityX;
                    self.X = (int)xPos;
                }
            }
        }

        /// <summary>
        /// Changes only the target; the speed in use follows when velocity is next loaded from it,
        /// as in the step-down probe.
        /// </summary>
        public void SetVelocity(int vel)
        {
            targetVelocity = vel;
        }

        /// <summary>
        /// Sets every speed at once so the boulder moves immediately, keeps its horizontal speed
        /// while airborne and gets a gravity force of -4.
        /// </summary>
        public void SetVelocityInstant(int vel)
        {
            moveInAir = true;
            targetVelocity = vel;
            currentVelocityX = vel;
            velocity = vel;
            gravity.force = -4f;
        }

        /// <summary>
        /// Deals 35 damage through the hero's movement with the boulder as source, stops the rumble
        /// and, if destroyOnImpactWithHero is set, destroys the boulder.
        /// </summary>
        public void HarmHero()
        {
            level.heroMove.HurtPlayer(35, true, false, true, 30, self);
            boulderCue.Stop();
            if (destroyOnImpactWithHero)
                reset();
        }

        /// <summary>
        /// Runs the same steps as HarmHero.
        /// </summary>
        public void CrushHero()
        {
            level.heroMove.HurtPlayer(35, true, false, true, 30, self);
            boulderCue.Stop();
            if (destroyOnImpactWithHero)
                reset();
        }

        /// <summary>
        /// Always destroys the boulder, and always plays the smash sound by distance from the
        /// camera. Shake, explosion, light and three fragments appear only when the boulder is
        /// close to view.
        /// </summary>
        public void reset()
        {
            AudioManager.PlaySoundAtDist("boulderRollingLand2", "sndRockSmash2", level.cam.Pos, self.Pos, 1000f, 400f);
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                level.cam.SetWildShake(6, 0.3f);
                TextureSprite steambombExplosion = new TextureSprite(_spriteHandler, "steambomb-explode", 130, 114);
                steambombExplosion.setOriginMiddle();
                steambombExplosion.SpriteRenderer.loadTexture();
                DarknessControlMovement darknessControl = level.darknessControl;
                // A fading light is added only when the darkness target alpha is above zero.
                if (darknessControl.targetAlpha > 0f)
                {
                    TextureSprite lightSprite = TextureSprite.CreateSprite(level, "Misc\\Lights\\light_150", 150, 150, self.Pos, self.Layer);
                    lightSprite.setOriginMiddle();
                    lightSprite.Visible = false;
                    FadeLight fadeLight = new FadeLight(level, lightSprite, true, 0f, 5f);
                    fadeLight.SetFadeTimer(15);
                    fadeLight.SetRadius(75f);
                    lightSprite.AddAnimator(fadeLight);
                    lightSprite.UpdateOffscreen = true;
                }
                TextureSpriteAnimator spriteAnimator = new TextureSpriteAnimator(_spriteHandler, 2);
                spriteAnimator.active = true;
                spriteAnimator.setAnimationDetails(0, 9, 0, 0, 0.06f, -1, "");
                spriteAnimator.setAnimationDetails(1, 9, 0, 0, 0.06f, -1, "");
                steambombExplosion.AddAnimator(spriteAnimator);
                steambombExplosion.zOrder = int.MaxValue;
                FadeOutAndDestroy fadeOut = new FadeOutAndDestroy(_spriteHandler, 0.025f, steambombExplosion);
                steambombExplosion.AddAnimator(fadeOut);
                level.spriteLayer.AddSprite(steambombExplosion);
                steambombExplosion.X = self.X;
                steambombExplosion.Y = self.Y;

                TextureSprite particle2 = new TextureSprite(_spriteHandler, "boulderfragment01_48x69", 49, 69);
                particle2.SpriteRenderer.loadTexture();
                particle2.setOriginMiddle();
                particle2.zOrder = int.MaxValue - 1;
                FadeOutAndDestroy particleAnimator2 = new FadeOutAndDestroy(_spriteHandler, 0.025f, particle2);
                particle2.AddAnimator(particleAnimator2);
                level.spriteLayer.AddSprite(particle2);
                // The three fragments fan out: the one on the left moves left, and the two on the
                // right move right, all starting upward.
                particle2.X = self.X - 40;
                particle2.Y = self.Y;
                ParticleMovement move2 = new ParticleMovement(_spriteHandler, particle2);
                move2.hspeed = (float)(-1.0 - 1.0 * GameInfo.random.NextDouble());
                move2.vspeed = -1f;
                move2.rotateSpeed = (float)(-1.0 - 1.0 * GameInfo.random.NextDouble());
                particle2.AddAnimator(move2);

                TextureSprite particle3 = new TextureSprite(_spriteHandler, "boulderfragment02_53x50", 53, 50);
                particle3.SpriteRenderer.loadTexture();
                particle3.setOriginMiddle();
                particle3.zOrder = int.MaxValue - 1;
                FadeOutAndDestroy particleAnimator3 = new FadeOutAndDestroy(_spriteHandler, 0.025f, particle3);
                particle3.AddAnimator(particleAnimator3);
                level.spriteLayer.AddSprite(particle3);
                particle3.X = self.X + 10;
                particle3.Y = self.Y - 20;
                ParticleMovement move3 = new ParticleMovement(_spriteHandler, particle3);
                move3.hspeed = (float)(1.0 + 1.0 * GameInfo.random.NextDouble());
                move3.vspeed = -1.5f;
                move3.rotateSpeed = (float)(1.0 + 1.0 * GameInfo.random.NextDouble());
                particle3.AddAnimator(move3);

                TextureSprite particle4 = new TextureSprite(_spriteHandler, "boulderfragment03_58x45", 58, 45);
                particle4.SpriteRenderer.loadTexture();
                particle4.setOriginMiddle();
                particle4.zOrder = int.MaxValue - 1;
                FadeOutAndDestroy particleAnimator4 = new FadeOutAndDestroy(_spriteHandler, 0.025f, particle4);
                particle4.AddAnimator(particleAnimator4);
                level.spriteLayer.AddSprite(particle4);
                particle4.X = self.X + 10;
                particle4.Y = self.Y + 20;
                ParticleMovement move4 = new ParticleMovement(_spriteHandler, particle4);
                move4.hspeed = (float)(1.0 + 1.0 * GameInfo.random.NextDouble());
                move4.vspeed = -1.0f;
                move4.rotateSpeed = (float)(1.0 + 2.0 * GameInfo.random.NextDouble());
                particle4.AddAnimator(move4);
            }
            if (boulderCue.IsPlaying())
            {
                boulderCue.Stop();
            }
            self.destroy();
        }

        /// <summary>
        /// Stops the rumble on any destruction, including ones that do not go through reset().
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            if (boulderCue.IsPlaying())
            {
                boulderCue.Stop();
            }
        }

        /// <summary>
        /// Always plays the sound by distance. When close to view, it adds a strength-3 shake and
        /// 15 dust effects 16 pixels below y.
        /// </summary>
        public void CreateBoulderLandEffect(int x, int y)
        {
            AudioManager.PlaySoundAtDist("boulderRollingLand2", "sndRockSmash2", level.cam.Pos, self.Pos, 1000f, 400f);
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                level.cam.SetWildShake(3, 0.5f);
                for (int i = 0; i < 15; i++)
                {
                    level.effects.CreateDustEffect(x, y + 16, 32, level.spriteLayer);
                }
            }
        }

        /// <summary>
        /// Draws a visual crash like reset() at a given point but leaves the boulder alive. Its ten
        /// fragments fly the way the boulder rolls, leftward for negative velocity.
        /// </summary>
        public void createBoulderCrashEffect(int x, int y)
        {
            if (level.cam.IsCloseWithinView(self.X, self.Y))
            {
                level.cam.SetWildShake(6, 0.3f);
                TextureSprite explosion = new TextureSprite(_spriteHandler, "steambomb-explode", 130, 114);
                explosion.setOriginMiddle();
                explosion.SpriteRenderer.loadTexture();
                explosion.Y -= 16;
                TextureSpriteAnimator animator = new TextureSpriteAnimator(_spriteHandler, 2);
                animator.active = true;
                animator.setAnimationDetails(0, 9, 0, 0, 0.06f, -1, "");
                animator.setAnimationDetails(1, 9, 0, 0, 0.06f, -1, "");
                explosion.AddAnimator(animator);
                explosion.zOrder = int.MaxValue;
                FadeOutAndDestroy fadeOut = new FadeOutAndDestroy(_spriteHandler, 0.025f, explosion);
                explosion.AddAnimator(fadeOut);
                level.spriteLayer.AddSprite(explosion);
                explosion.X = x;
                explosion.Y = y;

                for (int i = 0; i < 10; i++)
                {
                    TextureSprite particle = new TextureSprite(_spriteHandler, "levels\\dungeon2\\particleBoulder01", 14, 21);
                    particle.SpriteRenderer.loadTexture();
                    particle.setOriginMiddle();
                    particle.zOrder = int.MaxValue - 1;
                    particle.angle = MathHelper.ToRadians(GameInfo.random.Next(360));
                    FadeOutAndDestroy anim = new FadeOutAndDestroy(_spriteHandler, 0.025f, particle);
                    particle.AddAnimator(anim);
                    level.spriteLayer.AddSprite(particle);
                    particle.X = x - 25 + GameInfo.random.Next(50);
                    particle.Y = y - 25 + GameInfo.random.Next(50);
                    ParticleMovement move = new ParticleMovement(_spriteHandler, particle);

                    if (velocity < 0)
                    {
                        move.hspeed = -(float)(2 + 3 * GameInfo.random.NextDouble());
                        move.rotateSpeed = -(float)(1 + 1 * GameInfo.random.NextDouble());
                    }
                    else
                    {
                        move.hspeed = (float)(2 + 3 * GameInfo.random.NextDouble());
                        move.rotateSpeed = (float)(1 + 1 * GameInfo.random.NextDouble());
                    }

                    move.vspeed = -2 - (float)(1 * GameInfo.random.NextDouble());
                    move.gravity = 0.1f;
                    particle.AddAnimator(move);
                }
                // Skipped while the landing sound is already playing.
                if (! AudioManager.isSoundPlaying("sndBoulderLand")) {
                    AudioManager.PlaySound("boulderRollingCrash", "sndRockSmash2");
                }
            }
        }
    }
}
