/*
 * Turns a fruit or vegetable sprite into an edible, throwable pickup that can also be struck, shot
 * or spun. The constructor and Init set up the per-texture collision box, gravity, a shaker and a
 * flash shader. Each Update keeps the idle animation in line with the backdrop animation setting
 * and shows carry tooltips. While the fruit is thrown, Update also applies it to nearby enemies,
 * the Mechanic NPC and gunners. Hero attacks, bullets and spins each move the fruit to the hero's
 * layer on the first hit and start the same short flash. The health values come from Consumable
 * and can be overridden by the first argument.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements {
    public class Fruit : Consumable, IShootable {
        /// <summary>
        /// Copied from the backdrop animation setting at creation. Update compares it with the live
        /// setting, so changing the option later switches the fruit's animation on or off.
        /// </summary>
        private bool isAnimating = GraphicsInfo.AnimateBackdrops;
        public bool CanBeShot;
        /// <summary>
        /// Set on the first pickup or hit. From then on the fruit lives on the hero's layer and
        /// uses animation 1 while it is not in flight.
        /// </summary>
        private bool hasBeenPickedUp;
        /// <summary>
        /// Read through GetThrowDamage; 3 by default and 6 for the prickly fruit texture.
        /// </summary>
        private int throwDamage = 3;
        private ShakerMovement shakeMove;
        /// <summary>
        /// Updates left in the current flash; Update lowers it and derives UseEffect from it.
        /// </summary>
        private int flashDelay;
        /// <summary>
        /// Flame bars handed to an Alphonse gunner when a thrown fruit touches it; the gunner loop
        /// does nothing while this is zero.
        /// </summary>
        private int flameBarsToAdd;

        public bool IgnoreAim {
            get {
                return false;
            }
        }

        public Fruit(Level level, TextureSprite self, string[] args) : base(level, self) {
            // Init runs first because it moves the origin to the middle and shifts Y to match, and
            // the collision boxes set below are relative to that origin.
            Init();

            SpeedMax = 11;

            // Two animations: 0 is a 10-frame loop started at a random frame, and 1 is a 4-frame
            // animation used once the fruit has been picked up and is not in flight.
            self.CreateAnimations(level, 2);
            self.DefineAnimation(10, -1, 0, 0.12f + Utility.Randomize(0.02f), -1, "");
            self.DefineAnimation(4, 0, 0, 0.08f, -1, "");
            self.Animator.setAnimation(0, true, Utility.Randomize(10));

            // With backdrop animation off, the fruit is frozen on frame 0 and hidden until the
            // setting is turned back on.
            if (!isAnimating) {
                self.Animator.active = false;
                self.Animator.CurrentFrame = 0;
                self.Visible = false;
            }

            if (Utility.IsNull(self.spriteID)) {
                self.spriteID = "fruit" + GameInfo.UniqueSpriteId;
            }

            HpToRecover = 25;
            HpToAdd = 15;
            // Every box starts 8 pixels left of and above the origin and is 16 wide. Only the
            // height varies by texture: for example 29 for the white veggie, and 24 for any
            // texture not listed.
            switch (self.Texture) {
                case "pickups\\fruit\\spr_veggiewhite_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 29);
                    break;
                case "pickups\\fruit\\spr_veggiecarrot_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 29);
                    break;
                case "pickups\\fruit\\spr_veggiepurple_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 26);
                    break;
                case "pickups\\fruit\\spr_veggiegreen_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 24);
                    break;
                case "pickups\\fruit\\spr_fruityellow_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 27);
                    break;
                case "pickups\\fruit\\spr_fruitprickly_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 25);
                    throwDamage = 6;
                    break;
                case "pickups\\fruit\\spr_fruitnut_29x34":
                    self.SetCollisionDefinition(-8, -8, 16, 27);
                    break;
                case "pickups\\fruit\\spr_fruitblue_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 24);
                    break;
                case "pickups\\fruit\\spr_fruitice_33x39":
                    self.SetCollisionDefinition(-8, -8, 16, 27);
                    break;
                default:
                    self.SetCollisionDefinition(-8, -8, 16, 24);
                    break;
            }
            // Ground detectors depend on the collision box, so they are recalculated after the
            // texture-specific box replaces the one from Init.
            grav.RecalculateDetectors(self, 0);

            // A first argument replaces the 25 HP recovery; HpToAdd stays at 15.
            if (args != null && args.Length > 0) { HpToRecover = Parse.AsInt(args[0]); }

            level.AddToPickupList(self);
            level.AddToEnemyList(self);
        }

        /// <summary>
        /// Only this constructor sets CanBeShot, so fruit built with arguments ignores bullets.
        /// </summary>
        public Fruit(Level level, TextureSprite self) : this(level, self, null) { CanBeShot = true; }

        public int GetThrowDamage() {
            return throwDamage;
        }


        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
        }

        public void Flash() {
            flashDelay = 7;
        }

        public void Shake(int sX, int sY) {
            shakeMove.SetShakeAmount(sX, sY, true);
        }

        private void Init() {
            ResizeCollisions = true;
            // The old origin is kept so Y can be shifted by the difference, which leaves the
            // sprite where it was drawn. For example, if the origin Y moves from 0 to 19, Y grows
            // by 19.
            float prevOriginY = self.origin.Y;
            // Gravity stays off until the fruit is picked up or hit by a bullet; both paths turn
            // it back on.
            grav.active = false;
            self.setOriginMiddle();
            self.SetCollisionDefinition(-8, -8, 16, 22);
            grav.RecalculateDetectors(self, 0);
            grav.ShadowRender = level.shadowRender;
            
            grav.MaxPull = grav.PullDelay = 0.25f;
            IsThrowable = true;
            SpeedMax = 8;
            AdjustAngleOnGrab = true;

            self.Y += (int)self.origin.Y - (int)prevOriginY;

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            // Shader set on the sprite; the flash countdown in Update switches UseEffect on and
            // off for it.
            self.Shader = new FullColorShader(_spriteHandler, Microsoft.Xna.Framework.Color.White);
        }

        public void SetHasBeenPickedUp() {
            hasBeenPickedUp = true;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            // The backdrop setting is followed only while on the idle loop (animation 0). Turning
            // the setting off freezes and hides the fruit; turning it on resumes play at a random
            // frame.
            if (active && self.CurrentAnim == 0) {
                if (isAnimating) {
                    if (!GraphicsInfo.AnimateBackdrops) {
                        isAnimating = false;
                        self.Animator.active = false;
                        self.Animator.CurrentFrame = 0;
                        self.Visible = false;
                    }
                }
                else if (GraphicsInfo.AnimateBackdrops) {
                    isAnimating = true;
                    self.Animator.active = true;
                    self.Animator.CurrentFrame = Utility.Randomize(10);
                    self.Visible = true;
                }
            }

            // UseEffect stays on while the countdown is above zero. Set to 7, the effect shows for
            // 6 updates and switches off on the 7th.
            if (flashDelay > 0) {
                --flashDelay;
                self.UseEffect = flashDelay > 0;
            }

            if (active) {
                // Tooltip labels depend on the control scheme. With a mouse, throw is on the right
                // button and consume on the left; with a gamepad, consume is on RT, throw on LT,
                // and an aim hint is shown on the right stick.
                if (IsHeroPickedUp) {
                    if (Input.mouseControl) {
                        level.guiUpdater.SetTooltipRight("throw", "mouseRight");
                        level.guiUpdater.SetTooltipLeft("consume", "mouseLeft");
                    }
                    else {
                        level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick");
                        level.guiUpdater.SetTooltipRight("consume", "RT");
                        level.guiUpdater.SetTooltipLeft("throw", "LT");
                    }
                }

                // The first pickup moves the fruit onto the hero's layer. Gravity is switched on
                // every time it is carried.
                if (isPickedUp) {
                    self.Animator.setAnimation(0);
                    self.Animator.active = true;
                    if (hasBeenPickedUp == false) {
                        hasBeenPickedUp = true;
                        self.Layer = level.heroMove.self.Layer;
                    }
                    grav.active = true;
                }
                else {
                    // Animation 1 is used only when the fruit was picked up before and is not
                    // thrown by an enemy or the player; otherwise it plays animation 0.
                    if (hasBeenPickedUp && !EnemyThrown && !PlayerThrown) {
                        self.Animator.setAnimation(1);
                    }
                    else {
                        self.Animator.setAnimation(0);
                    }

                    // A fruit not in flight can be batted by the hero's attack. One that was
                    // picked up before also has its angle reset to 0.
                    if (!EnemyThrown && !PlayerThrown) {
                        if (hasBeenPickedUp) {
                            self.angle = 0;
                        }
                        // The hero's box grows by 24 pixels on each side, 48 in total, so a
                        // 16-wide hero box becomes a 64-wide strike zone.
                        Rectangle strikeRect = hero.collisionRect;
                        strikeRect.Inflate(24, 0);

                        if (self.collisionRect.Intersects(strikeRect) && level.heroMove.attackAnimationActive) {
                            PlayerThrown = true;

                            --self.Y;
                            // Launch angle is 315 degrees, or 225 when the hero is flipped, which
                            // mirrors it around 270 degrees. Speed is 0.75, and the flash, steam,
                            // shake and sound follow.
                            float angleAdd = Geometry.Rad(315);
                            if (hero.IsFlipped) {
                                angleAdd = Geometry.Rad(225);
                            }
                            Launch(angleAdd, 0.75f);

                            flashDelay = 7;
                            level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer);
                            shakeMove.SetShakeAmount(3, 0, true);
                            AudioManager.PlaySound("FruitHit", "sndHit");
                        }
                    }
                    else {
                        // In flight, each close enemy whose HurtEnemy reports a hit for "fruit"
                        // makes the fruit bounce away. It travels along the direction from the
                        // enemy to the fruit at 0.5 plus a small random speed.
                        var enemiesCloseSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                        foreach (var enemy in enemiesCloseSprites) {
                            if (enemy.CollidesWith(self)) {
                                var enemyAnim = enemy.TryGetAnimator<BaseEnemyMovement>();
                                if (enemyAnim.HasValue) {
                                    bool hasHurt = enemyAnim.Value.HurtEnemy(0, "fruit", this);

                                    if (hasHurt) {
                                        float dir = Geometry.PointDirection(enemy.Pos, self.Pos);
                                        float speed = 0.5f + Utility.Randomize(0.25f);
                                        Launch(dir, speed);
                                    }
                                }
                            }
                        }

                        // When the Mechanic NPC is present, it is tested the same way, through
                        // EnemyCollisionAction instead of HurtEnemy.
                        if (level.npcList.ContainsKey("Mechanic")) {
                            Sprite mechSprite = level.npcList["Mechanic"];
                            IGunner mechAnim = mechSprite.MustGetAnimator<IGunner>();

                            if (self.CollidesWith(mechSprite)) {
                                bool didHit = mechAnim.EnemyCollisionAction("fruit", self);
                                if (didHit) {
                                    float dir = Geometry.PointDirection(mechSprite.Pos, self.Pos);
                                    float speed = 0.5f + Utility.Randomize(0.25f);
                                    Launch(dir, speed);
                                }
                            }
                        }


                        // A colliding gunner with an Alphonse movement receives the flame bars and
                        // the fruit is destroyed. The loop breaks there, so one fruit feeds only
                        // one gunner.
                        foreach (var gunner in level.gunnerList) {
                            if (self.CollidesWith(gunner) && flameBarsToAdd > 0) {
                                var gunnerMove = gunner.TryGetAnimator<GunnerAlphonseMovement>();
                                if (gunnerMove.HasValue) {
                                    gunnerMove.Value.AddFlameBar(flameBarsToAdd);
                                    AudioManager.PlaySound("FruitAddAlphonseFlames", "sndHit2");
                                    AudioManager.PlaySound("FruitAddAlphonseFlames2", "sndPickupItem");
                                    if (gunner.IsFlipped) {
                                        // The item particles appear 8 pixels to one side of the
                                        // fruit, chosen by which way the gunner is flipped.
                                        level.effects.CreateItemParticleEffect(self.X - 8, self.CenterY);
                                    }
                                    else {
                                        level.effects.CreateItemParticleEffect(self.X + 8, self.CenterY);
                                    }

                                    self.destroy();
                                    break;
                                }
                            }
                        }

                    }
                }
            }

        }

        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            // Bullets act only when CanBeShot is set. A lighter bullet returns before
            // bulletCollision is assigned.
            if (bullet != null && CanBeShot) {
                if (bullet.GetBulletType == BulletType.AlphonseLighter) return;

                // A fruit with gravity off is knocked at 270 degrees with speed 0.25. With gravity
                // on, it flies at speed 0.5, at 225 degrees, or 315 when the bullet is to the
                // right of the hero.
                int angleAdd = 270;
                float speedAdd = 0.25f;
                if (grav.active) { speedAdd = 0.5f; angleAdd = 225; if (bullet.self.X > level.hero.X) { angleAdd = 315; } }

                bulletCollision = BulletCollisionType.Destroy;
                --self.Y;
                Launch(Geometry.Rad(angleAdd), speedAdd);
                AudioManager.PlaySound("FruitLaunch", "sndHit");
                PlayerThrown = true;
                self.Animator.setAnimation(0);
                self.Animator.active = true;
                flashDelay = 7;
                // Same first-hit handling as a pickup: the fruit moves to the hero's layer once,
                // and gravity is switched on.
                if (hasBeenPickedUp == false) {
                    hasBeenPickedUp = true;
                    self.Layer = level.heroMove.self.Layer;
                }
                grav.active = true;
            }
            else {
                bulletCollision = BulletCollisionType.Nothing;
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null) {
            // A hero spin only flashes, shakes and steams the fruit and marks it picked up; it
            // does not launch it. Every other action returns false.
            if (action == "heroSpin") {
                Point addPos = self.collisionRect.Center;
                level.effects.CreateHitSteamEffect(addPos.X, addPos.Y, Geometry.Rad(90f), 90, 2, 4, self.Layer);
                shakeMove.SetShakeAmount(3, 0, true);
                Flash();
                bulletCollision = BulletCollisionType.Destroy;
                AudioManager.PlaySound("FruitSpun", "sndHit");
                if (hasBeenPickedUp == false) {
                    hasBeenPickedUp = true;
                    self.Layer = level.heroMove.self.Layer;
                }
                return true;
            }

            return false;
        }
    }
}
