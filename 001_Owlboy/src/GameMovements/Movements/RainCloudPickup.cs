/*
 * Implements a carryable rain cloud. It falls slowly under damped gravity and can be knocked about
 * by a hero melee or by hits routed through its PickupCloudEnemy. It can be carried and thrown
 * along an eased arc, and it rains either while carried with the rain input held or while the hero
 * or a gunner stands on it. Each Update runs the base pickup logic, then movement and resizing,
 * then rain. UpdateRainSprite scans down for the first solid tile to size a scrolling water
 * column, CheckRainOverlap fills containers and extinguishes the hero, and CheckMolts douses molts
 * and hurts enemies. Suckers, destroyers, waterfalls, molts it touches, hard contacts while
 * moving, or being carried during a certain hero animation end it through DestroyCloud.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class RainCloudPickup : PickUpItem {

        /// <summary>
        /// Position copy, written only by the constructor and SetPos; all other movement goes
        /// through self.
        /// </summary>
        public Vector2 pos;
        /// <summary>
        /// Height that ResizeCloud moves the sprite toward by one pixel per tick: 54 when dry and
        /// 44 while raining.
        /// </summary>
        int targetTextureHeight;
        /// <summary>
        /// Drawn rain length in pixels. It grows toward maxRainHeight while raining and is reset to
        /// 0 by HideRain.
        /// </summary>
        int currentRainHeight;
        /// <summary>
        /// Distance from the cloud centre down to where rain stops. It is rebuilt on each raining
        /// tick and may be changed by containers in CheckRainOverlap.
        /// </summary>
        int maxRainHeight;
        /// <summary>
        /// Delay before a container gets more water: 5 ticks after a CloudWaterMovement fill and 2
        /// after a ContainerWaterMovement fill.
        /// </summary>
        int fillWatertimer;
        int checkCollisionTimer;

        protected ShakerMovement shaker;
        /// <summary>
        /// One-pixel-wide column under the rain, built in CheckRainOverlap and read by CheckMolts
        /// for dousing and enemy hits.
        /// </summary>
        private Rectangle overlapRectangle;
        private GameCue sound;

        TextureSprite sprRain;
        TextureSprite sprSplash;

        /// <summary>
        /// Container areas that the downward rain scan passes through instead of stopping on their
        /// tiles.
        /// </summary>
        List<Rectangle> ignoreCollisionList;
        List<CloudWaterMovement> cloudWaterList;
        List<ContainerWaterMovement> containerWaterList;
        List<MoltWaterCheker> moltList;
        List<CloudSucker> suckerList;
        List<WaterfallRepeatable> waterfallList;
        List<MoltParticleMovement> moltFlameList;
        List<CloudPickupDestroyer> destroyerList;

        PickupCloudEnemy enemyMove;
        int flashDelay;
        bool isHeroInsideRain;

        Pool<ReuseSprite> waterDrops;
        Pool<ReuseSprite> cloudParticles;
        /// <summary>
        /// Throw arc: the cloud eases from origThrowPos to targetThrowPos while throwFactor rises
        /// from 0 to 1. A value of 1 means no throw is in progress.
        /// </summary>
        Vector2 origThrowPos;
        Vector2 targetThrowPos;
        float throwFactor;

        public RainCloudPickup(Level level, TextureSprite self) : base(level, self) {
            ResizeCollisions = true;
            AimingType = AimType.Straight;
            MaxAimLength = 256f;
            self.setOriginMiddle();
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = new Rectangle(-40, -7, 80, 32);
            // The resting cloud is a platform obstacle. Carrying and throwing turn the obstacle
            // off, and settling turns it back on.
            self.IsPlatform = true;
            self.zOrder = -2147483618;
            self.SetCollisionDefinition(-45, -15, 90, 50);
            grav.RecalculateDetectors(self);
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(6, -1, 0, 0.15f);
            // The starting target equals the texture's own height, so ResizeCloud does nothing
            // until rain starts or stops.
            targetTextureHeight = self.DestinationRect.Height;
            GetGravity();
            CreateRainSprite();
            CreateSplashSprite();

            CarryOffsetX = 0;
            CarryOffsetY = -11;
            yOffsetOnPickup = 0;
            AddedHeightOnPickup = 16;
            AdjustAngleOnGrab = false;
            friction = 0.1f;
            SpeedMax = 3f;
            IsThrowable = true;

            pos = self.Pos;
            // The cloud registers both as a pickup and as an enemy. The zero-damage enemy side is
            // how bullets reach SetMovement.
            level.AddToPickupList(self);
            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);
            enemyMove = new PickupCloudEnemy(level, self, this);
            self.AddAnimator(enemyMove);
            level.AddToEnemyList(self);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            self.Shader.LoadEffect();

            // Cloud particles come from a level-shared pool of 75, while water drops get a private
            // pool of 50.
            cloudParticles = level.sharedPools.Get("cloudParticles",75,  level.effects.PremakeCloudParticle);
            waterDrops = new Pool<ReuseSprite>(50, level.effects.PremakeWaterdrop);

            // Starting at 1 keeps MoveCloud from running a throw arc before the first Drop.
            throwFactor = 1f;
            sound = new GameCue("rain");
        }

        public override void LoadAdditionalContent() {
            // Gathers the level's interactive animators. Update iterates these lists, so this has
            // to run before the first Update.
            suckerList = level.GetInteractiveAnimators<CloudSucker>();
            moltList = level.GetInteractiveAnimators<MoltWaterCheker>();
            cloudWaterList = level.GetInteractiveAnimators<CloudWaterMovement>();
            waterfallList = level.GetInteractiveAnimators<WaterfallRepeatable>();
            moltFlameList = level.GetInteractiveAnimators<MoltParticleMovement>();
            containerWaterList = level.GetInteractiveAnimators<ContainerWaterMovement>();
            destroyerList = level.GetInteractiveAnimators<CloudPickupDestroyer>();

            ignoreCollisionList = new List<Rectangle>();
            foreach (ContainerWaterMovement container in containerWaterList) {
                ignoreCollisionList.Add(container.IgnoreCollisionRect);
            }
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// After a successful pickup the cloud stops being an obstacle, so it does not block the
        /// hero carrying it.
        /// </summary>
        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null) {
            bool pickedUp = base.PickUpByHero(origCollisions, origIsCarrying);
            if (!pickedUp) return false;
            self.ObstacleEnabled = false;
            return true;
        }

        public override void Update(Sprite parent) {
            // Base pickup logic runs first, so the carry state is current before the cloud moves.
            base.Update(parent);
            if (active) {
                CheckForHeroAttack();
                if (flashDelay > 0) {
                    flashDelay--;
                    self.UseEffect = flashDelay > 0;
                }

                MoveCloud();
                ResizeCloud();

                // Movement may have destroyed the cloud this tick; rain handling is skipped then.
                if (!self.ShouldDelete()) {

                    //Is it raining?
                    bool isRaining = false;
                    // A cloud at rest rains when something stands on it. A carried cloud rains
                    // while the rain button is held (X with mouse control, the right trigger
                    // otherwise), unless hero input is disabled.
                    if (!IsPickedUp) {
                        isRaining = CheckForOverlappingObject();
                    }else if (!(bool)level.heroMove.InputDisabled) {
                        Input input = Input.State;
                        if (Input.mouseControl) {
                            isRaining = input.X;
                        } else {
                            isRaining = input.RT;
                        }
                    }

                    // CheckMolts runs before ShowRain, so it tests the overlap column built on the
                    // previous raining tick.
                    CheckMolts(isRaining);

                    //If so, can we make it rain?
                    if (isRaining) {
                        ShowRain();
                    }
                    else {
                        HideRain();
                    }
                }
                //**************************************************************
                //****************** SUCK, MOLTS AND WATER *******************
                //**************************************************************

                //Suck pickup into sucker
                if (WebAnchor == null) {
                    // These checks apply only when no web anchor holds the cloud. Each tests the
                    // other sprite's first defined rectangle.
                    foreach (CloudSucker sucker in suckerList) {
                        if (!sucker.IsBlocked && self.collisionRect.Intersects(sucker.self.definedRectangles[0])) {
                            sucker.CreateCloudSuckEffect(self);
                            DestroyCloud();
                        }
                    }
                    foreach (CloudPickupDestroyer destroyer in destroyerList) {
                        if (self.collisionRect.Intersects(destroyer.self.definedRectangles[0])) {
                            DestroyCloud();
                        }
                    }
                    foreach (WaterfallRepeatable waterfall in waterfallList) {
                        if (self.collisionRect.Intersects(waterfall.self.definedRectangles[0])) {
                            // Unlike suckers and destroyers, waterfalls also leave a 30-particle
                            // poof.
                            CreatePoofEffect(30);
                            DestroyCloud();
                        }
                    }
                }

                //Check collision with molt particles
                foreach (MoltParticleMovement molt in moltFlameList) {
                    // Each live molt flame touching the cloud leaves one slow cloud particle (.5
                    // plus a random amount, random direction) and evaporates. The cloud itself
                    // survives.
                    if (molt.self.collisionRect.Intersects(self.collisionRect) && !molt.Destroyed) {
                        Vector2 pos = molt.self.CenterPos;
                        Option<ReuseSprite> cloudParticleOption = cloudParticles.PlaceParticle(pos, self.Layer);
                        if (cloudParticleOption.HasValue) {
                            ReuseSprite cloudParticle = cloudParticleOption.Value;
                            CloudParticle particle = cloudParticle.MustGetAnimator<CloudParticle>();
                            float angleSpeed = .5f + Utility.Randomize(.5f);
                            float angle = Geometry.Rad(Utility.Randomize(360));
                            Vector2 speed = Geometry.ToVector(angleSpeed, angle);
                            particle.SetFriction(.02f, .02f);
                            particle.SetVelocity(speed, .01f);
                        }
                        molt.Evaporate();
                    }
                }
            }
        }

        public override bool SpecialAction() {
            return false;
        }

        private void CheckMolts(bool isRaining) {
            //Check collision between raining and molts
            foreach (MoltWaterCheker molt in moltList) {
                if (!molt.self.ShouldDelete()) {
                    Rectangle moltRect = molt.self.collisionRect;
                    if (isRaining) {
                        if (moltRect.Intersects(overlapRectangle)) {
                            // Dousing of .019 per raining tick adds up to 1 after 53 ticks.
                            molt.AddDouse(0.019f);
                        }
                    }
                    //Collision between a cloud and molt with water effect
                    if (self.collisionRect.Intersects(moltRect) && molt.GetDouseFactor() < 1f) {
                        molt.AddDouse(1f);
                        CreatePoofEffect(15);
                        DestroyCloud();
                    }
                }
            }

            //Check collision between rain and enemies
            if (isRaining) {
                // Enemies near the rain column that overlap it take 10 "waterfall" damage per
                // tick. The cloud is skipped because it is registered as an enemy too.
                FastClearList<Sprite> foundSprites = level.enemySearcher.GetCloseSprites(overlapRectangle);
                foreach (Sprite s in foundSprites) {
                    if (s != self && s.CollidesWith(overlapRectangle)) {
                        Option<BaseEnemyMovement> movementOption = s.TryGetAnimator<BaseEnemyMovement>();
                        if (movementOption.HasValue) {
                            bool enemyDamaged = movementOption.Value.HurtEnemy(10, "waterfall", this);
                            if (enemyDamaged) {
                                // Each successful hit sprays one particle from the enemy's
                                // rectangle. It moves like a CreatePoofEffect particle, but with
                                // its horizontal speed halved first.
                                Option<ReuseSprite> cloudParticleOption = cloudParticles.PlaceParticle(s.collisionRect, self.Layer);
                                if (cloudParticleOption.HasValue) {
                                    ReuseSprite cloudParticle = cloudParticleOption.Value;
                                    CloudParticle cloudAnimator = cloudParticle.MustGetAnimator<CloudParticle>();
                                    float angleSpeed = 8f + Utility.Randomize(8f);
                                    float angle = Geometry.Rad(Utility.Randomize(360f));
                                    Vector2 speed = Geometry.ToVector(angleSpeed, angle);
                                    speed.X *= .5f;
                                    cloudAnimator.Move(speed);
                                    cloudAnimator.SetFriction(.02f, .02f);
                                    Vector2 driftVelocity = new Vector2(speed.X / 8f, 0f);
                                    cloudAnimator.SetVelocity(driftVelocity, .01f);
                                    cloudParticle.angle = angle;
                                    cloudParticle.zOrder = self.zOrder + 1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns up to number particles at the cloud centre, fewer if the shared pool runs out.
        /// Each is moved at 8 plus a random amount in a random direction. It is then given a
        /// sideways drift of one eighth of its horizontal speed under .02 friction; for example, a
        /// horizontal speed of 10 drifts at 1.25.
        /// </summary>
        public void CreatePoofEffect(int number) {
            for (int i = 0; i < number; i++) {
                Option<ReuseSprite> cloudParticleOption = cloudParticles.PlaceParticle(self.Center, self.Layer);
                if (cloudParticleOption.HasValue) {
                    ReuseSprite cloudParticle = cloudParticleOption.Value;
                    CloudParticle particle = cloudParticle.MustGetAnimator<CloudParticle>();
                    float angleSpeed = 8f + Utility.Randomize(8f);
                    float angle = Geometry.Rad(Utility.Randomize(360f));
                    Vector2 speed = Geometry.ToVector(angleSpeed, angle);
                    particle.Move(speed);
                    particle.SetFriction(.02f, .02f);
                    Vector2 driftVelocity = new Vector2(speed.X / 8f, 0f);
                    particle.SetVelocity(driftVelocity, .01f);
                    cloudParticle.angle = angle;
                    cloudParticle.zOrder = self.zOrder + 1;
                }
            }
        }

        private void CheckForHeroAttack() {
            PlatformMovement heroMove = level.heroMove;
            if (heroMove.self.collisionRect.Intersects(self.collisionRect)) {
                // The hero knocks the cloud only while overlapping it and either flying or with a
                // bottom more than 7 pixels below the cloud's top. It also has to be in the melee
                // animation while the cloud is at rest. The push is speed 5 along the
                // hero-to-cloud direction.
                if (heroMove.IsFlying || heroMove.self.collisionRect.Bottom > self.collisionRect.Top + 7) {
                    if (heroMove.animator.AnimationPlaying == "melee" && currentVelocity == Vector2.Zero) {
                        PlayerThrown = true;
                        float direction = heroMove.self.PointDirection(self);
                        SetMovement(5f, direction);
                    }
                }
            }
        }

        /// <summary>
        /// Shared push used by hero melee and by PickupCloudEnemy hits. Marking the cloud as
        /// player-thrown lets MoveCloud settle it once its velocity reaches zero.
        /// </summary>
        public void SetMovement(float speed, float angle) {
            PlayerThrown = true;
            shaker.SetShakeAmount(0, 2, true);
            flashDelay = 7;
            AudioManager.PlaySound("PickupRainCloudGiveSpeed", "sndHit");
            SetVelocity(speed, angle);
            CreatePoofEffect(10);
        }

        /// <summary>
        /// Creates the water drops sprite that will move horizontally
        /// </summary>
        private void CreateRainSprite() {
            _spriteHandler.AddCustomTexture("Misc\\rainCloudWater_32x64");
            // The rain sprite is linked to the cloud and hidden until ShowRain. Its repeating
            // texture lets UpdateRainSprite scroll the source rectangle to animate the falling
            // water.
            sprRain = TextureSprite.CreateSprite(level, "Misc\\rainCloudWater_32x64", 32, 64, self.X, self.CenterY, self.Layer, true);
            sprRain.TexRenderer.Repeat = true;
            sprRain.origin = new Vector2(16f, 8f);
            sprRain.Alpha = 0.7f;
            sprRain.Visible = false;
            sprRain.zOrder = int.MinValue;
            self.addLinkedSprite(sprRain);
        }

        private void CreateSplashSprite() {
            _spriteHandler.AddCustomTexture("raincloud-splash");
            // UpdateRainSprite picks splash animation 1 (one frame) while the rain is shorter than
            // its full length and animation 0 (three frames) otherwise. The splash draws 20 below
            // the cloud's zOrder.
            sprSplash = TextureSprite.CreateSprite(level, "raincloud-splash", 84, 37, self.X, self.Y, self.Layer, true);
            sprSplash.setOriginBottom();
            sprSplash.CreateAnimations(level, 2, true);
            sprSplash.DefineAnimation(3, -1, 0, 0.15f);
            sprSplash.DefineAnimation(1, -1, 0, 0.15f);
            sprSplash.Visible = false;
            sprSplash.zOrder = self.zOrder - 20;
        }

        private void GetGravity() {
            grav.ConvergeToZero = true;
            grav.ActiveOffScreen = false;
            // Pull and pull delay are both capped at .05, platforms are ignored and gravity pauses
            // off screen, so the cloud sinks slowly.
            grav.MaxPull = grav.PullDelay = .05f;
            grav.RecalculateDetectors(self);
            grav.IgnorePlatforms = true;
        }

        /// <summary>
        /// Keeps the pos field and the sprite's position in step.
        /// </summary>
        public void SetPos(Vector2 newPos) {
            pos = newPos;
            self.SetPosition(pos);
        }

        /// <summary>
        /// Checks that a certain pixel position is not being ignored
        /// </summary>
        private bool IsPixelIgnored(int x, int y) {
            foreach (Rectangle rect in ignoreCollisionList) {
                // Edges count as inside, so a pixel on a rectangle's right or bottom edge is
                // ignored too. With no containers, nothing is ignored.
                if (x >= rect.Left && x <= rect.Right && y >= rect.Top && y <= rect.Bottom) return true;
            }
            return false;
        }

        /// <summary>
        /// Looks at the list of enemies and heroes to check which one of them is overlapping the rectangle of the pickup cloud
        /// </summary>
        /// <returns>True if some of the sprites is colliding with the cloud, false otherwise</returns>
        private bool CheckForOverlappingObject() {
            List<Sprite> overlapping = new List<Sprite>();
            // The hero counts only while not carrying the cloud; every gunner always counts.
            if (!heroPickedUp) overlapping.Add(level.hero);
            overlapping.AddRange(level.gunnerList);
            foreach(Sprite sprite in overlapping) {
                // A sprite counts when it overlaps the cloud, its bottom is above the cloud's
                // bottom, and its active Gravity has its fourth collision flag set.
                bool isOverlapping = sprite.collisionRect.Intersects(self.collisionRect) && sprite.collisionRect.Bottom < self.collisionRect.Bottom;
                if (isOverlapping) {
                    Gravity gravity = sprite.GetAnimator<Gravity>();
                    if (gravity != null && gravity.active && gravity.collision[3]) {
                        return true;
                    }
                }
            }
            return false;
        }

        private void ResizeCloud() {
            // Height changes by one pixel per tick, so going from 54 to 44 takes 10 ticks.
            if (targetTextureHeight > self.DestinationRect.Height) {
                self.AddDestinationRectHeight(1);
            }else if (targetTextureHeight < self.DestinationRect.Height) {
                self.AddDestinationRectHeight(-1);
            }
        }

        /// <summary>
        /// Checks if the rain sprite collides with any object.
        /// </summary>
        private void CheckRainOverlap() {
            // The column starts at the rain sprite's top and is 20 pixels longer than the drawn
            // rain, so things below are reached slightly before the rain visibly touches them.
            overlapRectangle = new Rectangle(sprRain.X, sprRain.Y, 1, currentRainHeight + 20);

            //Check overlapping with water containers
            foreach (CloudWaterMovement listedContainer in cloudWaterList) {
                if (listedContainer.collisionRect.Intersects(overlapRectangle)) {
                    // diff is the container's distance below the cloud centre. A nearer container
                    // shortens the rain, and only the container that set the limit gets water, one
                    // unit every 5 ticks.
                    int diff = listedContainer.self.Y - self.CenterY;
                    if (diff < maxRainHeight) {
                        maxRainHeight = diff;
                    }
                    if (fillWatertimer <= 0) {
                        if (maxRainHeight == diff) {
                            listedContainer.height++;
                            fillWatertimer = 5;
                        }
                    }
                }
            }
            foreach (ContainerWaterMovement container in containerWaterList) {
                if (container.CollisionRect.Intersects(overlapRectangle)) {
                    // Here the water surface (Y minus Height) is measured. When it is nearer than
                    // the limit, the limit becomes 16 pixels past it, and that container rises by
                    // 1 every 2 ticks while it holds the limit.
                    int diff = container.self.Y - container.Height - self.CenterY;
                    if (diff < maxRainHeight) {
                        maxRainHeight = diff + 16;
                    }
                    if(fillWatertimer == 0) {
                        if(maxRainHeight == diff + 16) {
                            container.Height++;
                            fillWatertimer = 2;
                        }
                    }
                }
            }

            //Hero get extinguished
            if (hero.collisionRect.Intersects(overlapRectangle)) {
                // The flag makes the hero extinguish once per entry into the rain, not on every
                // tick.
                if (!isHeroInsideRain) {
                    isHeroInsideRain = true;
                    HeroIgniteMovement ignite = hero.GetAnimator<HeroIgniteMovement>();
                    if (ignite != null) {
                        ignite.Extinguish();
                    }
                }
            }else if (isHeroInsideRain) {
                isHeroInsideRain = false;
            }
            // The timer only counts down while it rains, because this method is reached only
            // through ShowRain.
            if (fillWatertimer > 0) {
                fillWatertimer--;
            }
        }

        public override void Drop(float angle, bool correctPlayerTop, float throwStrength = 1, bool ignoreHero = false) {
            // Strength and ignoreHero are always passed as 1 and false. Velocity is then zeroed,
            // and a target is set along aimAngle at the aim distance clamped to MaxAimLength
            // (256); a mouse 300 pixels away still lands 256 away. With mouse aiming the distance
            // is measured from the cloud. With analog aiming it is measured from the hero, and it
            // stays 0 unless the right stick is pushed past .5.
            base.Drop(angle, correctPlayerTop, 1, false);
            bool isMouse = Input.mouseControl;
            if (isMouse) {
                //Mouse aiming
                SetVelocity(0, 0);
                origThrowPos = self.Pos;
                float distance = self.CenterPos.PointDistance(Input.adjustedMousePos);
                distance = Utility.Clamp(distance, 0, MaxAimLength);
                targetThrowPos = self.CenterPos + Geometry.ToVector(distance, aimAngle);
                throwFactor = 0f;
            } else {
                //Analog aiming
                SetVelocity(0, 0);
                origThrowPos = self.Pos;
                float distance = 0;
                if (Input.mouseControl) {
                    distance = level.hero.CenterPos.PointDistance(Input.adjustedMousePos);
                }else{
                    Input input = Input.State;
                    if (input.RightThumbstick.Length() > 0.5f) {
                        distance = level.hero.CenterPos.PointDistance(Input.adjustedMousePos);
                    }
                }

                distance = Utility.Clamp(distance, 0, MaxAimLength);
                targetThrowPos = self.CenterPos + Geometry.ToVector(distance, aimAngle);
                throwFactor = 0f;
            }
            // The obstacle stays off during the arc; MoveCloud turns it back on when the arc ends.
            self.ObstacleEnabled = false;
        }

        /// <summary>
        /// Makes the rainsprite not visible.
        /// </summary>
        private void HideRain() {
            // Only rain that was showing bursts into drops: 10 around the top of the column and 25
            // further down, kept at least 32 pixels above its bottom. The sound then stops.
            if (sprRain.Visible) {
                for (int i = 0; i < 10; i++) {
                    int x = sprRain.X - 16 + Utility.Randomize(32);
                    int y = sprRain.Y + Utility.Randomize(32);
                    waterDrops.PlaceParticle(x, y, sprRain.Layer);
                }
                for (int i = 0; i < 25; i++) {
                    int x = sprRain.X - 16 + Utility.Randomize(32);
                    int y = sprRain.Y + 32 + Utility.Randomize(96);
                    y = Utility.Clamp(y, 0, sprRain.DestinationRect.Bottom - 32);
                    waterDrops.PlaceParticle(x, y, sprRain.Layer);
                }
                if (sound != null) {
                    sound.Stop();
                }
            }
            // A target of 54 makes ResizeCloud grow the cloud back by one pixel per tick.
            targetTextureHeight = 54;
            sprRain.Visible = false;
            sprSplash.Visible = false;
            currentRainHeight = 0;
        }

        private void ShowRain() {
            //Sound calculation
            if(sound != null) {
                if (!sound.IsPlaying()) {
                    sound.Play();
                }
                // Volume follows the distance d to the camera. The ratio 1 - d/600, clamped to
                // 0..1, maps linearly onto -64..-32, so d = 300 gives .5 and -48, and d of 600 or
                // more gives -64.
                float distanceToCam = Geometry.PointDistance(self.X, self.Y, level.cam.x, level.cam.y);
                float distanceRatio = 1f - distanceToCam / 600;
                distanceRatio = Utility.Clamp(distanceRatio, 0f, 1f);
                float soundValue = Tween.ByFunction(-64f, -32f, distanceRatio, Tween.LinearTween);
                sound.SetVolume(soundValue);
            }

            targetTextureHeight = 44;
            UpdateRainSprite();
        }

        private void UpdateRainSprite() {
            sprRain.Visible = true;
            // Scans down from the cloud centre in 16-pixel steps, up to 1024, for the first
            // obstacle or platform pixel outside the ignored rectangles. It then backs up one
            // pixel at a time to just above the tile. For example, solid ground from 40 pixels
            // down is found at step 48 and backed to 39. If nothing is found, the limit stays at
            // 1024.
            maxRainHeight = 0;

            const int PIXEL_INCREASE = 16;
            const int MAX_RAIN_HEIGHT = 16 * 64;

            while (maxRainHeight < MAX_RAIN_HEIGHT) {
                maxRainHeight += PIXEL_INCREASE;
                int pixelRainX = self.X;
                int pixelRainY = self.CenterY + maxRainHeight;
                if (level.col.IsObstacleOrPlatformTile(pixelRainX, pixelRainY, grav, 0)) {
                    if (!IsPixelIgnored(pixelRainX, pixelRainY)) {
                        while (level.col.IsObstacleOrPlatformTile(pixelRainX, self.CenterY + maxRainHeight, grav, 0)) {
                            maxRainHeight--;
                        }
                        break;
                    }
                }
            }
            
            // Rain grows by at most 6 pixels per tick, and the +2 after clamping pushes it past
            // the limit once it is within 2, so the else branch snaps it to maxRainHeight. With a
            // limit of 39, ticks give 8, 16, 24, 32, then 40, which snaps to 39.
            currentRainHeight = Utility.StepTowards(currentRainHeight, 6, maxRainHeight);
            currentRainHeight = Utility.Clamp(currentRainHeight, 0, maxRainHeight) + 2;

            CheckRainOverlap();

            if (currentRainHeight < maxRainHeight) {//Impacting something
                sprSplash.Animator.setAnimation(1);
                sprSplash.Y += 8;
                sprSplash.offsetY = sprSplash.Height / 2;
            }else {
                sprSplash.Animator.setAnimation(0);
                currentRainHeight = maxRainHeight;
                sprSplash.offsetY = 0;
            }

            sprRain.X = self.X;
            sprRain.Y = self.CenterY;
            // The drawn column is 6 pixels taller than its source. The source Y moves up 2 per
            // tick and wraps at -64, the texture height, so the water scroll loops every 32 ticks.
            sprRain.SetDestinationRectHeight(currentRainHeight + 6);
            sprRain.TexRenderer.SetSourceRectHeight(currentRainHeight);
            sprRain.TexRenderer.AddSourceRectY(-2);
            if(sprRain.TexRenderer.SourceRect.Y <= -64) {
                sprRain.TexRenderer.SetSourceRectY(0);
            }
            sprSplash.Visible = true;
            sprSplash.X = self.X - 2;
            sprSplash.Y = sprRain.DestinationRect.Bottom - 6;
        }

        private void MoveCloud() {
            // While carried, the cloud is not an obstacle and the tooltips show squish and throw.
            // Otherwise an active throw arc advances .03 per tick with an ease-out, taking 34
            // ticks, and restores the obstacle at its end.
            if (IsHeroPickedUp) {
                self.ObstacleEnabled = false;
                level.guiUpdater.SetSpecialActionTooltip("squish");
                level.guiUpdater.SetSecondaryTooltip("throw");
            }else if (throwFactor < 1f) {
                self.ObstacleEnabled = false;
                throwFactor = Utility.StepTowards(throwFactor, .03f, 1f);
                self.SetPosition(Tween.ByFunction(origThrowPos, targetThrowPos, throwFactor, Tween.EaseOutSine));
                if (throwFactor >= 1f) {
                    ExitedHeroRectAfterThrow = true;
                    self.ObstacleEnabled = true;
                }
            }

            if(PlayerThrown || EnemyThrown) {
                // A pushed or thrown cloud counts as settled, no longer picked up, and solid again
                // once its velocity is zero.
                if(currentVelocity == Vector2.Zero) {
                    PlayerThrown = false;
                    EnemyThrown = false;
                    IsPickedUp = false;
                    self.ObstacleEnabled = true;
                    ExitedHeroRectAfterThrow = true;
                }
            }

            CheckCollisions();
        }

        private void CheckCollisions() {
            if (checkCollisionTimer <= 0) {
                PlatformMovement heroMove = level.heroMove;
                // Gravity.CheckAll reporting contact destroys the cloud only while a throw arc or
                // a push is still underway. Being carried while the hero plays animation 19 also
                // destroys it.
                bool isDoingDeathBounce = Gravity.CheckAll(self) && (throwFactor < 1f || currentVelocity != Vector2.Zero);
                bool carriedWhileDive = IsHeroPickedUp && heroMove.animator.CurrentAnimation == 19;
                if (isDoingDeathBounce || carriedWhileDive) {
                    CreatePoofEffect(30);
                    DestroyCloud();
                }
            }
            else {
                checkCollisionTimer--;
            }
        }

        private void DestroyCloud() {
            // The hero's carry is released first. Nulling the sound makes later ShowRain and
            // HideRain calls skip it. The rain and splash sprites are destroyed along with the
            // cloud.
            AudioManager.PlaySound("RaincloudPickupDestroyCloud", "break");
            if (IsHeroPickedUp) {
                level.heroMove.RemoveCarriedItem();
            }
            if(sound != null) {
                sound.Stop();
                sound = null;
            }
            self.destroy();
            sprRain.destroy();
            sprSplash.destroy();
        }

    }

}
