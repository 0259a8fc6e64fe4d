/*
 * Builds and drives a two-stage mini-boss made of a hub sprite, a body sprite, a chain of arm
 * pieces, a hat and two hands that can be picked up. The constructor hangs animators on each
 * sprite (gravity, damage, fade-outs, keyframed arm motion, pickup and hand movement) and
 * registers the sprites with the level's layer, enemy and pickup lists. LoadAdditionalContent then
 * sets the starting tint and stores the lava fade manager that CheckFadeIn reads every frame, so
 * it must run before the first active Update. Each Update either runs the fixed list of per-frame
 * checks or, while DoingRageJump is set, hands control to the rage-jump object until it completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public partial class MiniBossDungeon2 : BaseEnemyMovement, IRastaDaggerHitable
    {
        #region Instance Data

        private int jumpTop = 3300;

        #endregion Instance Data

        #region Constructors and Destructors

        public MiniBossDungeon2(SpriteHandler spriteHandler, TextureSprite self, TextureSpriteAnimator hubAnims,
            TextureSprite boss, TextureSpriteAnimator bossAnims) :
            base(spriteHandler, self)
        {
            HubAnims = hubAnims;
            Boss = boss;
            BossAnims = bossAnims;
            ratioSpeed = 0.035f;

            // The hub animator is parked on animation 0 and switched off, while the body starts on
            // animation 19, which CheckFlashing treats as the opening pose in which no flash tint
            // is applied.
            hubAnims.setAnimation(0);
            hubAnims.active = false;
            BossAnims.setAnimation(19);

            // The rage jump captures the hub's X position as it is at construction time, not as it
            // is when the jump starts.
            rageJump = new RageJump(level, Boss, this, self.X);

            // Init debris
            ceilingDebris = new CeilingDebrisManager(level, self, self.definedRectangles[0]);
            self.AddAnimator(ceilingDebris);

            // Gravity for the body is created switched off; PullDelay and MaxPull share 0.3 here,
            // and setting SecondStage to true later raises PullDelay to 0.5.
            gravity = MovementCreator.CreateGravityMovement(level.sprites, boss, level.collisions, null);
            // Gravity pull is instaneous for this entity
            gravity.PullDelay = gravity.MaxPull = 0.3f;
            gravity.MaxFallSpeed = 100;
            gravity.ShadowRender = level.shadowRender;
            gravity.active = false;
            Boss.AddAnimator(gravity);

            damageMove = new MinibossTakeDamageMovement(level, Boss, this);
            Boss.SpriteRenderer.shader =
                new FullColorShader(_spriteHandler, "solidColor", Color.White);
            Boss.AddAnimator(damageMove);
            Boss.flipped = SpriteEffects.None;
            // The box spans x from -20 to 20 and y from -110 to -54 relative to the body's origin,
            // so it is centred horizontally and sits above the origin.
            hurtsHeroRect = new Rectangle(-20, -110, 40, 56);
            level.AddToEnemyList(Boss);
            level.spriteLayer.AddSprite(Boss);
            // Slot layout: index 10 is a 1x1 anchor, index 9 the hand, indices 1 to 8 the arm
            // links and index 0 the shoulder, so the array runs from shoulder to hand and ends
            // with the anchor.
            armParts = new TextureSprite[11];
            var sprArm = InitArmPart(1, 1, -10000, "white");
            armParts[armParts.Length - 1] = sprArm;
            anchor = sprArm;
            // This holds the connected arms at the body
            for (int i = armParts.Length - 3; i > 0; i--)
            {
                // The loop runs i from 8 down to 1, so the links get z-orders 16, 14 and so on
                // down to 2, all above the anchor (-10000) and below the shoulder (100) and the
                // hand (10000).
                var sprArmBit = InitArmPart(31, 45, i * 2,
                    "Levels\\Dungeon2\\Miniboss\\sprMinibossArm_31x45_strip3");
                sprArmBit.origin = new Vector2(15, 22);
                sprArmBit.CreateAnimations(level, 1);
                sprArmBit.DefineAnimation(3, -1, 0, 0.09f);
                sprArmBit.Shader =
                    new FullColorShader(_spriteHandler, "solidColor", Color.White);
                armParts[i] = sprArmBit;
            }

            var sprShoulder = InitArmPart(34, 30, 100,
                "Levels\\Dungeon2\\Miniboss\\sprShoulder_34x30_strip3");
            // This overrides the 20x20 collision box that InitArmPart already set; the hand below
            // widens its own box to 40x40 the same way.
            sprShoulder.SetCollisionDefinition(-10, -10, 20, 20);
            sprShoulder.CreateAnimations(level, 1);
            sprShoulder.DefineAnimation(3, -1, 0, 0.09f);
            sprShoulder.Shader =
                new FullColorShader(_spriteHandler, "solidColor", Color.White);
            armParts[0] = sprShoulder;
            var sprHand = InitArmPart(46, 55, 10000,
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHand_46x55_strip3",
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandGrab_46x55_strip2");
            sprHand.SetCollisionDefinition(-20, -20, 40, 40);
            sprHand.CreateAnimations(level, 2);
            sprHand.DefineAnimation(3, -1, 0, 0.09f);
            sprHand.DefineAnimation(2, 0, 0, 0.12f, -1, "grab");
            sprHand.Shader =
                new FullColorShader(_spriteHandler, "solidColor", Color.White);
            // The hand fills index 9, the slot the link loop skipped; Hand keeps a direct
            // reference for code that needs the hand without indexing the array.
            armParts[armParts.Length - 2] = sprHand;
            Hand = sprHand;
            Hand.spriteID = "MinibossHand";

            // Every one of the 11 arm parts, the anchor included, gets its own fader; each is
            // created inactive, and the list keeps them in the same order as armParts.
            armFadeOuts = new List<OldZoomOutAndDestroy>();
            // Arm parts fade out
            foreach (var sprPart in armParts)
            {
                var fader = new OldZoomOutAndDestroy(level, sprPart, 0.05f);
                fader.ResetAndInvisibleWhenDone = true;
                fader.active = false;
                sprPart.AddAnimator(fader);
                armFadeOuts.Add(fader);
            }

            // The 4 passed here matches the four setAnimationDetails calls below, which configure
            // animations 0 to 3 after InitArmKeyframeAnimations has run.
            ArmAnims = new KeyframeAnimator(level.sprites, 4, armParts);
            ArmAnims.TweeningEnabled = true;
            InitArmKeyframeAnimations();

            ArmAnims.setAnimationDetails(0, 20, 0, 0, 0.12f);
            ArmAnims.setAnimationDetails(1, 28, 0, 0, 0.12f);
            ArmAnims.setAnimationDetails(2, 30, 0, 0, 0.12f);
            ArmAnims.setAnimationDetails(3, 24, 0, 0, 0.08f);
            ArmAnims.active = false;
            var sprHat = new TextureSprite(_spriteHandler, 44, 54,
                "Levels\\Dungeon2\\sprMinibossHat_44x54");
            sprHat.SpriteRenderer.loadTexture();
            sprHat.SpriteRenderer.shader =
                new FullColorShader(_spriteHandler, "solidColor", Color.White);
            hatMovement = new ComputerHatMovement(level, sprHat, this);
            sprHat.AddAnimator(hatMovement);

            // This z-order only holds while the hat is added to the layer; it is overwritten
            // further down with -1, which still keeps the hat one step above the body at -2.
            sprHat.zOrder = Boss.zOrder + 1;
            sprHat.AddToLayer(level);

            var sprHandLeft = new TextureSprite(_spriteHandler, 60, 54,
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandLand_60x54_strip8",
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandLeaning_60x54",
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandSplat_60x54_strip6");
            sprHandLeft.SpriteRenderer.loadTexture();
            sprHandLeft.Visible = false;
            sprHandLeft.setOriginBottom();
            sprHandLeft.SetCollisionDefinition(new Rectangle(-20, -25, 40, 20));
            level.spriteLayer.AddSprite(sprHandLeft);
            sprHandLeft.CreateAnimations(level, 3);
            sprHandLeft.DefineAnimation(8, 0, 0, 0.12f);
            sprHandLeft.DefineAnimation(1, -1, 0, 0.12f);
            sprHandLeft.DefineAnimation(6, 0, 0, 0.12f);

            var sprHandRight = new TextureSprite(_spriteHandler, 60, 54,
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandLand_60x54_strip8",
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandLeaning_60x54",
                "Levels\\Dungeon2\\Miniboss\\sprMinibossHandSplat_60x54_strip6");
            sprHandRight.SpriteRenderer.loadTexture();
            sprHandRight.Visible = false;
            sprHandRight.setOriginBottom();
            sprHandRight.SetCollisionDefinition(new Rectangle(-20, -25, 40, 20));
            level.spriteLayer.AddSprite(sprHandRight);
            sprHandRight.CreateAnimations(level, 3);
            sprHandRight.DefineAnimation(8, 0, 0, 0.12f);
            sprHandRight.DefineAnimation(1, -1, 0, 0.12f);
            // Both hands are set up identically except for this third animation, which runs at
            // 0.06 here against 0.12 on the left hand.
            sprHandRight.DefineAnimation(6, 0, 0, 0.06f);

            handPickup1 = new PickUpItem(level, sprHandLeft)
            {
                IsThrowable = true,
                SpeedMax = 7,
                CarryOffsetY = -7,
                CarryOffsetX = 10
            };
            sprHandLeft.AddAnimator(handPickup1);
            sprHandLeft.SendToFront = true;

            handPickup2 = new PickUpItem(level, sprHandRight)
            {
                IsThrowable = true,
                SpeedMax = 7,
                CarryOffsetY = -7,
                CarryOffsetX = 10
            };
            sprHandRight.AddAnimator(handPickup2);
            sprHandRight.SendToFront = true;

            hand1Move = new MinibossHandMovement(level, sprHandLeft, handPickup1);
            hand2Move = new MinibossHandMovement(level, sprHandRight, handPickup2);
            sprHandLeft.AddAnimator(hand1Move);
            sprHandRight.AddAnimator(hand2Move);
            sprHandLeft.spriteID = "BossHand1";
            sprHandRight.spriteID = "BossHand2";
            // The pickup list is keyed by the spriteIDs assigned just above, so those IDs must be
            // set before these calls.
            level.pickUpObjectList.Add(sprHandLeft.spriteID, sprHandLeft);
            level.pickUpObjectList.Add(sprHandRight.spriteID, sprHandRight);

            // These are outside hub so we have to get them from npcList
            plugs = new ShockPlug[2];
            // Every animator of every NPC sprite is scanned, and each ShockPlug found fills the
            // next free slot of plugs in the order the dictionary yields them.
            var socketCounter = 0;
            foreach (var spr in level.npcList.Values)
            {
                foreach (var animator in spr.SpriteAnimators)
                {
                    if (animator is ShockPlug)
                    {
                        var plug = animator as ShockPlug;
                        plugs[socketCounter] = plug;
                        socketCounter++;
                    }
                }
            }

            // Z-order the pieces so the hat floats over the character
            self.zOrder = 1;
            sprHat.zOrder = -1;
            Boss.zOrder = -2;
            _spriteHandler.AddCustomTexture("Effects\\sprLightningBurst_216x100");
            // Arm delay
            timer = 180;
            // Invert
            xSpeed = -2;

            // The stun counter starts at the full per-stage count; HPBar is created with a value
            // of 30.
            HitsLeftBeforeStun = HitsPerStage;
            HPBar = level.guiUpdater.CreateHealthBarBoss(30);
            chaseSparks = new List<MinibossSecondStageSpark>();

            LevelCreator.AddEvent(level, "Dungeon2/minibossTakenHeavyDamage");
            LevelCreator.AddEvent(level, "Dungeon2\\minibossShock");
            LevelCreator.AddEvent(level, "Dungeon2Lava/regrowArms");
            LevelCreator.AddEvent(level, "Dungeon2Lava/hatAttacked");
            // Spark sprites come from a shared pool of 50, keyed by "sparks", rather than being
            // created for each hit.
            poolSpark = Pool.SharedSprites<SparkEffect>("sparks", level, 50,
                "Effects\\Sparks\\sparkSheet_13x13", 13, 13);
        }

        public override void LoadAdditionalContent()
        {
            // Until the fight-start flag exists, hub and body are dimmed to a grey of BaseDarkness
            // on all three channels; CheckFadeIn later brightens them.
            if (!level.Flags.ContainsKey("Dungeon2\\startMinibossFight"))
            {
                self.Tint = Color.FromNonPremultiplied(BaseDarkness, BaseDarkness, BaseDarkness, 255);
                Boss.Tint = self.Tint;
            }
            // CheckFadeIn reads DisableFadeOut from this reference on every active frame.
            lavaAreaEffectManager = level.Interactors.Is<FadingLavaAreaEffectManager>();
        }

        #endregion // Constructors and Destructors

        /// <summary>
        /// Makes an arm part with a centred origin, zero alpha and a 20x20 collision box centred on
        /// the origin; callers add textures, animations and shaders, and may widen the box.
        /// </summary>
        private TextureSprite InitArmPart(int width, int height, int zOrder, params string[] textures)
        {
            var armPart = TextureSprite.CreateSprite(level, textures, width, height, 0, 0, level.spriteLayer);
            armPart.setOriginMiddle();
            armPart.Alpha = 0;
            armPart.zOrder = zOrder;
            armPart.SetCollisionDefinition(-10, -10, 20, 20);
            return armPart;
        }

        #region Properties

        public int ActiveShocks { get; set; }

        public bool LostHat => lostHat;

        /// <summary>
        /// True whenever attachedPlug holds a plug, so clearing that field is what detaches the
        /// boss.
        /// </summary>
        public bool AttachedToSocket => attachedPlug != null;

        public bool SecondStage
        {
            get => secondStage;
            // Setting true drops the damage movement's health to 1 and lengthens the gravity pull
            // delay; setting false only clears the flag and restores neither value.
            set
            {
                secondStage = value;
                if (value)
                {
                    damageMove.health = 1;
                    gravity.PullDelay = 0.5f;
                }
            }
        }

        private float CurrentSpeed
        {
            get
            {
                return 3;
            }
        }

        public bool IsDamageable
        {
            get
            {
                // The body can be hurt only in the second stage and only while its animation is
                // one of 0, 1, 2, 3, 5, 7, 8, 11 or 12; for example, animation 20 or 4 gives false
                // even in the second stage.
                var intro = BossAnims.CurrentAnimation == 0 || /*Jump*/BossAnims.CurrentAnimation == 1 || /*Fall*/
                    BossAnims.CurrentAnimation == 2 || /*Land*/BossAnims.CurrentAnimation == 3 || /*Emerge/Recover*/
                    BossAnims.CurrentAnimation == 5 || /*Hurt1*/BossAnims.CurrentAnimation == 7 || /*Hurt1_AntiAir*/
                    BossAnims.CurrentAnimation == 8 || /*Hurt2*/BossAnims.CurrentAnimation == 11 || /*hurt3*/
                    BossAnims.CurrentAnimation == 12; /*handRetrieval*/
                return intro && SecondStage;
            }
        }

        public int HitsLeftBeforeStun { get; set; }
        public bool DoingRageJump { get; set; }

        #endregion // Properties

        #region Methods

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // While movement has started and the hat is worn or stuck in the ceiling, the
                // health bar's hide delay is reset every frame, so the bar stays on screen.
                if (startMoving && PickedUpHat())
                {
                    HPBar.ResetHideDelay();
                }

                if (level.heroMove.cheats || GameInfo.CheatsEnabled)
                {
                    // With cheats on, P deals 100 hits of 20 damage in one frame, to the hat in
                    // the first stage and to the body in the second; the hat's flashingDelay is
                    // zeroed before each hit in both branches.
                    if (Input.State.KeyPressed(Keys.P))
                    {
                        if (!SecondStage)
                        {
                            var b = new BulletMovements.BulletMovement(level, self, BulletType.GeddyBullet);
                            for (var i = 0; i < 100; i++)
                            {
                                hatMovement.flashingDelay = 0;
                                hatMovement.bulletDamage(b, b.self, 20, false);
                            }
                        }
                        else
                        {
                            var b = new BulletMovements.BulletMovement(level, self, BulletType.GeddyBullet);
                            for (var i = 0; i < 100; i++)
                            {
                                hatMovement.flashingDelay = 0;
                                damageMove.bulletDamage(b, b.self, 20, false);
                            }
                        }
                    }
                }

                // During a rage jump none of the per-frame steps below run, so collisions, damage,
                // timers, arm animation and fade-in all pause until the jump completes.
                if (!DoingRageJump)
                {
                    CheckCurrentAnimation();
                    CheckAnimationFinished();
                    CheckCollisions();
                    CheckDamaged();
                    CheckKilled();
                    CheckFlashing();
                    UpdateTimer();
                    UpdateMotion();
                    UpdateAnchor();
                    UpdateChaseSparks();
                    UpdateArmAnimations();
                    CheckFadeIn();
                    base.Update(parent);
                }
                else
                {
                    // Start the rage jump
                    if (!rageJump.Started)
                    {
                        // Started guards this call, so Start runs once per jump, and the first
                        // Update happens in the same frame.
                        rageJump.Start();
                    }

                    // Update the rage jump
                    rageJump.Update(parent);
                    // Check for end
                    if (rageJump.Completed)
                    {
                        // Clearing the flag lets the normal per-frame steps resume on the next
                        // frame.
                        DoingRageJump = false;
                    }
                }
            }
        }

        /// <summary>
        /// Each frame adds 0.005 to fadeInRatio, clamped to 0..1, so a full fade takes 200 frames;
        /// the grey level is 90 + 165 * ratio, e.g. 0.5 gives 172.5, truncated to 172, and 1 gives
        /// 255.
        /// </summary>
        private void CheckFadeIn()
        {
            if (lavaAreaEffectManager.DisableFadeOut)
            {
                fadeInRatio += 0.005f;
                fadeInRatio = Utility.Clamp(fadeInRatio, 0f, 1f);
                var ratio = 90f + (255 - 90) * fadeInRatio;
                var ratioInt = (int) ratio;
                self.Tint = Color.FromNonPremultiplied(ratioInt, ratioInt, ratioInt, 255);
                // CheckFadeIn runs after CheckFlashing in Update, so while the fade is active this
                // tint replaces the flash colour that CheckFlashing set in the same frame.
                Boss.Tint = self.Tint;
            }
        }

        public void HitByDagger(TextureSprite knife)
        {
            // A dagger hit sets a 7-frame flash, plays two sounds, shakes the view and switches
            // the body to animation 20, the same animation ReadyForBattle sets.
            damageMove.flashingDelay = 7;
            AudioManager.PlaySound("MinibossDungeon2HitByDagger", "sndEnemyDeath");
            AudioManager.PlaySound("MBossSnd", "chaintimer05");
            SetShakeAmount(3, 0, true);
            BossAnims.setAnimation(20);
        }

        public void ReadyForBattle()
        {
            BossAnims.setAnimation(20);
        }

        private void CheckFlashing()
        {
            // Returning early keeps the dark tint from LoadAdditionalContent during animation 19,
            // which would otherwise be replaced with white.
            if (BossAnims.CurrentAnimation == 19)
            {
                // Do not flash in first anim
                return;
            }

            if (tintTimer > 0)
            {
                Boss.Tint = DefinedColors.ReflectColor;
            }
            else
            {
                Boss.Tint = Color.White;
            }
        }

        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds: holding O puts the camera on the
        /// hand, and P sets the hat's hit count to 25.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckDebugFunctions()
        {
            var input = Input.State;
            // Hold O to look at the hand
            if (input.KeyHeld(Keys.O))
            {
                level.cam.x = Hand.X;
                level.cam.y = Hand.Y;
            }

            if (input.KeyPressed(Keys.P))
            {
                hatMovement.Hits = 25;
            }
        }

        #endregion // Methods

        public bool PickedUpHat()
        {
            // True when the hat is worn or lodged in the ceiling; Update uses this to keep the
            // health bar visible.
            return hatMovement.IsWorn || hatMovement.PutInCeiling;
        }

        public void DisableFor(int time)
        {
            disabledTimer = time;
        }

        public void ShieldReflectAnimation()
        {
            lightningShield.Animator.PlayAnimation(0);
        }

        public void RemoveUnpluggedHands()
        {
            hand1Move.CheckFadeOut();
            hand2Move.CheckFadeOut();
        }

        public void HatAttacked()
        {
            stunnedTimer = 10;
        }

        public void StartMoving()
        {
            startMoving = true;
        }

        /// <summary>
        /// If all sockets are receiving power, give up the ghost.
        /// </summary>
        public bool ReceiveShock()
        {
            // For example, with both plugs holding a hand, both hand sprites get a fade-out, the
            // timer is set to ShockDelay and true is returned; if either plug is empty, nothing
            // changes and false is returned.
            var allPluggedIn = true;
            foreach (var plug in plugs)
            {
                if (!plug.HasAHandStuckInIt)
                {
                    allPluggedIn = false;
                }
            }

            if (allPluggedIn)
            {
                handPickup1.self.AddAnimator(new FadeOutMovement(level, handPickup1.self));
                handPickup2.self.AddAnimator(new FadeOutMovement(level, handPickup2.self));
                timer = ShockDelay;
            }

            return allPluggedIn;
        }

        public void Kill()
        {
            // Kill sets the killed flag, resets the shared timer to zero and turns the game
            // frame's back-buffer colour white.
            killed = true;
            timer = 0;
            level.MainGameFrame.BackBufferColor = Color.White;
        }
    }
}
