/*
 * A hidden spawner sprite keeps one glowing fruit at its spot and regrows it after the fruit is
 * used up. BushFruitSpawner counts regrowTimer down on each update. When the timer reaches zero it
 * creates a fading-in fruit sprite driven by a BushFruit movement. Once that fruit's sprite is
 * marked for deletion it starts a 120-update countdown. BushFruit is the carried fruit itself: it
 * carries a pulsing light, switches to a landing animation after being dropped, can be knocked
 * loose by bullets, and bounces off enemies while player-thrown. CircleEffect is a separate
 * grow-and-fade sprite effect, and BushFruitRegrower is a second regrow loop that watches one
 * given fruit on a 900-update timer.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class BushFruitSpawner : SpriteAnimator
    {
        /// <summary>
        /// The fruit currently on this bush, or null while the regrow countdown runs.
        /// GetCurrentFruit and the deletion checks in Update both read it.
        /// </summary>
        private BushFruit currentFruit;

        /// <summary>
        /// Updates left until the next fruit spawns; zero or less means a fruit exists. Starting at
        /// 1 makes the first fruit appear on the very first update.
        /// </summary>
        private int regrowTimer = 1;

        public BushFruitSpawner(Level level, TextureSprite self) : base(level, self)
        {
            regrowTimer = 1;
            // Set while a countdown is pending so the hidden spawner keeps updating off screen.
            // Update clears it once a fruit exists and sets it again when a new countdown starts.
            self.UpdateOffscreen = true;
            // Only the spawned fruit is drawn; the spawner sprite itself stays invisible.
            self.Visible = false;
        }

        /// <summary>
        /// Level arguments are accepted but not read.
        /// </summary>
        public BushFruitSpawner(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
        }

        /// <summary>
        /// Returns the fruit's sprite, or the hero's sprite when no fruit is present, so callers
        /// get a sprite in both cases.
        /// </summary>
        public TextureSprite GetCurrentFruit()
        {
            if(currentFruit != null){
                return currentFruit.self;
            }
            else
            {
                return level.hero;
            }
        }

        public override void Update(Sprite parent)
        {
            // Countdown step: with regrowTimer at 1 this decrements to 0 and spawns immediately.
            // With 120 it spawns on the 120th update after the fruit was removed.
            if (regrowTimer > 0) {
                regrowTimer--;
                if(regrowTimer <= 0) {
                    SpawnFruit();
                    self.UpdateOffscreen = false;
                }
            }

            if (currentFruit != null) {
                // Once the fruit's sprite is marked for deletion (eaten or destroyed), this starts
                // a 2-second regrow. It also drops the reference so the next spawn can set a new
                // one.
                if (regrowTimer <= 0 && currentFruit.self.ShouldDelete()) {
                    regrowTimer = 2 * 60; //2 seconds
                    currentFruit = null;
                    self.UpdateOffscreen = true;
                }

                if(regrowTimer > 90 && currentFruit != null && currentFruit.self.ShouldDelete()) {
                    regrowTimer = 90;
                    currentFruit = null;
                    self.UpdateOffscreen = true;
                }
            }

            base.Update(parent);
        }

        void SpawnFruit()
        {
            // The new fruit uses the glowfruit strip and sits at the spawner's position and layer.
            // Its ID is suffixed with GameInfo.UniqueSpriteId.
            TextureSprite fruit = TextureSprite.CreateSprite(level, "pickups\\glowfruit\\spr_glowfruit_31x32_strip8", 31, 32, self.Pos, self.Layer);
            fruit.setOriginMiddle();
            fruit.spriteID = "BushFruitSpawned" + GameInfo.UniqueSpriteId;

            currentFruit = new BushFruit(level, fruit);
            currentFruit.AddTo(fruit);

            // Starts fully transparent; the attached FadeIn then raises alpha with a 0.05 step.
            fruit.Alpha = 0f;
            fruit.AddAnimator(new FadeIn(level, fruit, 0.05f));
        }

    }

    /// <summary>
    /// Carryable, throwable glow fruit. It takes shots through IShootable and sits in the enemy
    /// list, so player attacks and bullets reach it.
    /// </summary>
    public class BushFruit : Consumable, IShootable
    {
        public string FlyFinalTarget;
        public TextureSprite checkTorch;
        bool hasBeenPickedUp;

        TextureSprite sprLight;
        FollowPulseLight lightMove;

        /// <summary>
        /// Updates left in the white hit flash started by bulletDamage. UseEffect turns the
        /// FullColorShader on while this is above zero.
        /// </summary>
        int flashDelay;

        public bool IgnoreAim {
            get {
                return false;
            }
        }

        /// <summary>
        /// args[0] becomes FlyFinalTarget. An optional args[1] is looked up in level.npcList and
        /// kept as checkTorch; the as-cast leaves null if that entry is not a TextureSprite.
        /// </summary>
        public BushFruit(Level level, TextureSprite self, string[] args) : base(level, self)
		{
			Init();

			FlyFinalTarget = args[0];

			if(args.Length > 1) {
                checkTorch =  level.npcList[args[1]] as TextureSprite;
			}
		}

		public BushFruit(Level level, TextureSprite self) : base(level, self)
		{
			Init();
		}


		/// <summary>
		/// Creating this fruit directly as a level movement is refused. Loading content throws an
		/// ArgumentException that names the sprite and points to BushFruitSpawner.
		/// </summary>
		public override void LoadAdditionalContent()
		{
            throw new System.ArgumentException("Should not be called. Change movement to BushFruitSpawner on " + self.spriteID);
		}

		void Init()
		{
            self.AddTextures(level, "Pickups\\GlowFruit\\", new string[] { "land_strip11" });

            ResizeCollisions = true;
            AddLight = true;

            // Gravity stays off so the fruit hangs in the bush. Update turns it on once the fruit
            // is picked up, and bulletDamage turns it on when the fruit is shot.
            grav.active = false;
            grav.MaxPull = 0.4f;
            grav.PullDelay = 0.4f;
            self.SetCollisionDefinition(-8, -8, 16, 24);
            grav.RecalculateDetectors(self, 0);
            grav.ShadowRender = level.shadowRender;
            IsThrowable = true;
            SpeedMax = 8f;

            // Animation 0 is the 8-frame loop used while hanging or carried, and animation 1 is
            // the 11-frame landing strip added above. Update switches between them.
            self.CreateAnimations(level, 2, true, null);
            self.DefineAnimation(8, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(11, -1, 3, 0.12f, -1, "");

            // A 150x150 light sprite follows the fruit and pulses toward a radius of 75, changing
            // by 2 per step. It is also registered through AddLeaveAnimator.
            sprLight = new TextureSprite(_spriteHandler, "Misc\\Lights\\light_150", 150, 150);
            sprLight.LoadTexture();
            sprLight.setOriginMiddle();
            lightMove = new FollowPulseLight(level, sprLight, self, true, 75f);
            lightMove.SetRadiusPerStep(2f);
            lightMove.SetTargetRadius(75f);
            self.AddAnimator(lightMove);
            AddLeaveAnimator(lightMove);

            HpToRecover = 25;
            HpToAdd = 0;

            level.AddToPickupList(self);
            level.AddToEnemyList(self); //So it can be checked for attacks.

            //Shader
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
		}

		public override void Update(Sprite parent)
		{
            if (active) {
                // Trace: with flashDelay at 7, the next six updates bring it down through 6..1
                // with the effect on. The seventh update reaches 0 and turns the effect off.
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.UseEffect = flashDelay > 0;
                }
                if (IsHeroPickedUp) {
                    level.guiUpdater.SetSpecialActionTooltip("consume");
                    level.guiUpdater.SetSecondaryTooltip("throw");
                }
                // While carried, the fruit uses the hanging loop and gravity is enabled. Once it
                // has been dropped and is no longer in flight, it switches to the landing
                // animation.
                if (isPickedUp) {
                    hasBeenPickedUp = true;
                    grav.active = true;
                    self.Animator.setAnimation(0);
                }
                else if (hasBeenPickedUp && !EnemyThrown && !PlayerThrown) {
                    self.Animator.setAnimation(1);
                }
                else
                {
                    self.Animator.setAnimation(0);
                }


                // While player-thrown, each enemy whose sprite overlaps the fruit is offered a
                // "glowfruit" hit. If the enemy accepts, the fruit rebounds at 315 degrees, or at
                // 225 when it is to the enemy's right. The speed is 0.5 plus
                // Utility.Randomize(0.25). Several overlapping enemies can each relaunch it in one
                // update.
                if (PlayerThrown) {
                    FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                    foreach (Sprite sprite in closeSprites) {
                        if(sprite.CollidesWith(self)) {
                            Option<BaseEnemyMovement> baseMove = sprite.TryGetAnimator<BaseEnemyMovement>();
                            if (baseMove.HasValue)
                            {
                                bool hurtEnemy = baseMove.Value.HurtEnemy(0, "glowfruit", this);

                                if (hurtEnemy)
                                {
                                    float dir = Geometry.Rad(315);
                                    if (self.X > sprite.X)
                                    {
                                        dir = Geometry.Rad(225);
                                    }
                                    float speed = 0.5f + Utility.Randomize(0.25f);

                                    Launch(dir, speed);
                                }
                            }
                        }
                    }
                }
            }
			base.Update(parent);
		}

        public BulletCollisionType bulletCollision { get; private set; }

        /// <summary>
        /// A bullet destroys itself and knocks the fruit loose: the fruit is lifted one pixel and
        /// launched at 225 degrees with speed 0.5, or at 315 when the bullet is right of the hero.
        /// It is then marked player-thrown so Update's enemy-hit loop runs, and it flashes for 7
        /// updates. A null bullet passes through untouched.
        /// </summary>
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if(bullet != null){
                int dir = 270;
                float speed = 0.25f;
                
                    speed = 0.5f;
                    dir = 225;
                    if (bullet.self.X > level.hero.X)
                    {
                        dir = 315;
                    }
                

                bulletCollision = BulletCollisionType.Destroy;
                self.Y--;
                Launch(Geometry.Rad(dir), speed);

                AudioManager.PlaySound("bushFruitHit", "sndHit");
                PlayerThrown = true;
                self.Animator.setAnimation(0);
                self.Animator.active = true;
                flashDelay = 7;

                // The first hit moves the fruit from its bush layer to the hero's layer.
                if (!hasBeenPickedUp) {
                    hasBeenPickedUp = true;
                    self.Layer = level.heroMove.self.Layer;
                }
               
                grav.active = true;
            }else{
                bulletCollision = BulletCollisionType.Nothing;
            }
        }

        /// <summary>
        /// Attacks routed through the enemy list never damage the fruit; this always returns false.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
    }
    /// <summary>
    /// Sprite effect that grows to 0.75 scale with an ease-in-out sine curve and fades once half
    /// grown. With the default step of 0.15, fading starts on the fourth update (factor 0.6). Alpha
    /// then falls 0.03 per update, so the sprite is destroyed roughly 34 updates later. Reset
    /// rewinds the effect so it can play again.
    /// </summary>
    public class CircleEffect : SpriteAnimator, IResettable
    {
        private float factor;

        private float factorPerStep;

        public CircleEffect(Level level, TextureSprite self) : base(level, self)
        {
            factorPerStep = 0.15f;

            self.setOriginMiddle();
        }

        public override void Update(Sprite parent)
        {
            if (factor < 1f)
            {
                factor = factor + factorPerStep;
                float factorForReal = Tween.ByFunction(0f, 1f, factor, Tween.EaseInOutSine);
                self.SetScale(factorForReal * 0.75f);
            }
            if (factor >= 0.5f)
            {
                self.Alpha -= 0.03f;
                if (self.Alpha <= 0f)
                {
                    self.destroy();
                }
            }
            base.Update(parent);
        }

        /// <summary>
        /// Sets how far the growth factor advances per update. Larger values shorten the growth and
        /// bring the fade sooner.
        /// </summary>
        public void SetFactorPerStep (float f)
        {
            factorPerStep = f;
        }

        public void Reset()
        {
            factor = 0f;
            self.Alpha = 1f;
        }
    }

    /// <summary>
    /// Watches one given BushFruit. Once that fruit's sprite is marked for deletion, it counts down
    /// 900 updates, grows a fresh fruit at this sprite's position, and then watches the new one.
    /// </summary>
    public class BushFruitRegrower : SpriteAnimator
    {
        BushFruit bushFruit;
        bool isPicked;

        int regrowTimer;

        public BushFruitRegrower(Level level, TextureSprite self, BushFruit bushFruit) : base(level, self)
        {
            this.bushFruit = bushFruit;

            //BUSH REGENERATION
            regrowTimer = 900; // 15 seconds
        }

        public override void Update(Sprite parent)
        {
            // With a null fruit nothing happens, so the regrower never starts a countdown on its
            // own.
            if(bushFruit != null) {
                if (bushFruit.self.ShouldDelete()) {
                    regrowTimer--;
                    if (regrowTimer <= 0) {
                        regrowTimer = 900; // 15 seconds

                        //SpawnFruit:
                        TextureSprite fruit = TextureSprite.CreateSprite(level, "pickups\\glowfruit\\spr_glowfruit_31x32_strip8", 31, 32, self.Pos, self.Layer);
                        fruit.setOriginMiddle();
                        fruit.spriteID = "BushFruitRegrown" + GameInfo.UniqueSpriteId;

                        bushFruit = new BushFruit(level, fruit);
                        fruit.AddAnimator(bushFruit);

                        fruit.Alpha = 0f;
                        fruit.AddAnimator(new FadeIn(level, fruit, 0.05f));
                        self.UpdateOffscreen = false;
                    }
                }
                else if(bushFruit.IsHeroPickedUp || bushFruit.thrown || bushFruit.PlayerThrown || bushFruit.grav.active) {
                    self.UpdateOffscreen = true;
                }
            }
            
            base.Update(parent);
        }
    }
}
