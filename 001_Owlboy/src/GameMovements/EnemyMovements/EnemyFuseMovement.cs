/*
 * Drives a flying fuse enemy that hovers around a patrol rectangle until something lights it, then
 * chases the hero with a flame attached. After it is doused, it charges at the hero in straight
 * dashes that ricochet off walls. Update runs once per tick and dispatches on the Status value,
 * while the outside hooks (bulletDamage, HurtEnemy, LightUp, Douse, GetWet and the water
 * interface) only set fields such as status, flameTimer, isWet and blastTimer for the next Update
 * to read. The float field pos holds the real position and is copied to the sprite each tick, with
 * offsetPos added for the hovering bob. Once isWet is set, a countdown swells the sprite until
 * Explode hurts nearby enemies, ignites grass and vines, breaks boulders and destroys the sprite.
 */
#region

using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.LightMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using Steamworks;
using Microsoft.Xna.Framework.Input;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
#endregion

namespace Owlboy.GameMovements.EnemyMovements {
    /// <summary>
    /// Status.Wet, set by Douse, and the isWet flag, set by GetWet or StartExplode, are separate
    /// things: the first leads into the dash attack loop, the second starts the countdown that ends
    /// in Explode.
    /// </summary>
    public class EnemyFuseMovement : BaseEnemyMovement, IAnimationController, ISubmergable, IInteractive, IFlame {
        /// <summary>
        /// Read only by the switch in Update. Hurt and Death have no branch there, so a fuse in
        /// either state is not moved by the switch. ChargeAttack, Attack and HitWall cycle into
        /// each other until health runs out or the fuse is picked up.
        /// </summary>
        private enum Status {
            Idle,
            Wet,
            ChargeAttack,
            Attack,
            HitWall,
            Death,
            Stunned,
            StunnedOnGround,
            Hurt,
            FollowTarget
        }

        private readonly HitlinesCreator hitlineCreator;
        private readonly PickUpItem pickUp;
        private readonly Gravity gravity;
        private readonly TextureSprite sprFlame;
        private readonly FlameMovement flameMove;

        /// <summary>
        /// Shared tick counter whose meaning depends on status: the patrol pause in Idle, the
        /// wind-up in ChargeAttack, and the rest after a dash or a wall bounce.
        /// </summary>
        private int actionCooldown;
        /// <summary>
        /// Wet state puffs steam steamCount times, one puff each time steamTimer runs down.
        /// </summary>
        private int steamTimer;
        private int steamCount;
        private int flapCooldown;
        /// <summary>
        /// Dash speed in pixels per tick, used with direction (radians) in Attack and HitWall.
        /// </summary>
        private float speed;
        private float direction;
        /// <summary>
        /// Event name started by LightUp when not null; nothing shown here sets it.
        /// </summary>
        private string eventOnIgnite;
        /// <summary>
        /// While true, a wet fuse trails water drops every third tick; StartExplode clears it,
        /// GetWet leaves it set.
        /// </summary>
        private bool waterEffectOnExplode = true;

        private Rectangle patrolArea;
        private TextureSprite sprScripted;
        /// <summary>
        /// Spawn position; Explode writes it back into pos before destroying the sprite.
        /// </summary>
        private Vector2 originalPos;
        private Vector2 velocity;
        /// <summary>
        /// Float position that every branch moves; the integer sprite position is set from it, so
        /// fractional movement is not lost between ticks.
        /// </summary>
        private Vector2 pos;
        private Vector2 targetPos;
        private Vector2 offsetVelocity;
        /// <summary>
        /// Small bounce added on top of pos by UpdateOffsetPos, giving the hovering bob without
        /// moving the real position.
        /// </summary>
        private Vector2 offsetPos;
        private Status status;
        private bool pickedUp;
        /// <summary>
        /// Point relative to the hero's centre that FollowTarget steers toward, so the fuse circles
        /// the hero instead of sitting on top of it.
        /// </summary>
        private Vector2 flightOffset;
        private int flightOffsetTimer;
        /// <summary>
        /// Set to 720 by LightUp and lowered by one each tick; the flame is put out when it reaches
        /// zero.
        /// </summary>
        private int flameTimer;
        /// <summary>
        /// Latches once the player throws the fuse; from then on any contact or wall collision
        /// makes it explode.
        /// </summary>
        private bool isThrown;
        /// <summary>
        /// 120-tick fuse countdown used for sounds, shaking and tint blinking while wet.
        /// </summary>
        private int blastTimer;
        public TextureSpriteAnimator animations;
        public PulseLight lightSource;
        private bool isWet;
        /// <summary>
        /// Grows from 0 toward 1 while isWet; it drives the swelling scale and reaching 1 triggers
        /// Explode.
        /// </summary>
        private float explodeFactor;
        private ShakerAngleMovement shakeAngleMove;
        /// <summary>
        /// Reusable water drop particles, 35 at most at once; PlaceParticle yields no value when
        /// the pool is empty, and both users check for that.
        /// </summary>
        private Pool<ReuseSprite> waterDrops;

        private int lightUpDelay;
        private TorchLightable targetTorch;

        /// <summary>
        /// Animators are added to the sprite in this order: gravity, light, pickUp, shaker. Gravity
        /// and pickUp must exist before the PickUpItem is built, because it takes the gravity
        /// instance.
        /// </summary>
        public EnemyFuseMovement(Level level, TextureSprite self) : base(level, self) {
            waterDrops = new Pool<ReuseSprite>(35, level.effects.PremakeWaterdrop);

            self.setOriginMiddle();
            // 64x64 box centred on the origin while flying; it is swapped for a smaller 32x35 box
            // once the fuse is spun, carried or thrown.
            self.SetCollisionDefinition(-32, -32, 64, 64);
            hitlineCreator = HitlinesCreator.GetOrNew(level);

            level.effects.PrepareMetalDebris(50);
            level.AddToInteractors(this);
            this.enemyDamage = 0;
            // The first flight offset change waits 60 ticks plus a random amount up to 60, so
            // several fuses do not circle in step.
            flightOffsetTimer = 60 + GamedevUtility.Utility.Randomize(60);
            gravity = MovementCreator.CreateGravityMovement(self, level);
            // Gravity starts switched off with zero pull so the fuse floats; it is activated only
            // when the fuse is stunned or carried.
            gravity.gravity = 0;
            gravity.active = false;
            gravity.MaxPull = gravity.PullDelay = 0.35f;
            self.AddAnimator(gravity);
            self.AddTextures(level, "Enemies\\Fuse\\",
                "hurt", "fly_strip5", "ignite_strip5", "flyFlame_strip5");
            var newTorch = new TextureSprite(this._spriteHandler, "Misc\\Lights\\light_320", 320, 320);
            newTorch.LoadTexture();
            newTorch.setOriginMiddle();
            newTorch.UpdateOffscreen = true;
            // The light starts with radius 0, so the fuse gives no light until LightUp adds 128 to
            // it.
            var l = new PulseLight(level, newTorch, true, 0f);
            l.distinguishable = false;
            this.SetLightSource(l);
            this.self.UpdateOffscreen = true;
            this.self.CreateAnimations(level, 10);
            // Uses the first rectangle defined on the sprite if there is one, otherwise a 64x64
            // box around the spawn point.
            if (this.self.definedRectangles != null) {
                patrolArea = self.definedRectangles[0];
            } else {
                patrolArea = new Rectangle(self.Position.X - 32, self.Position.Y - 32, 64, 64);
            }

            // Ten definitions fill the ten slots made by CreateAnimations. The numeric
            // setAnimation calls elsewhere (6 for hurt, 7 for fly, 8 for ignite) depend on this
            // order, so reordering these lines changes what those calls play.
            this.self.DefineAnimation(5, -1, 0, 0.15f, -1, "flyFlame");
            this.self.DefineAnimation(2, 0, 0, 0.3f, -1, "startCharge");
            this.self.DefineAnimation(1, -1, 0, 0.15f, -1, "charge");
            this.self.DefineAnimation(2, 1, 0, 0.15f, -1, "crash");
            this.self.DefineAnimation(4, -1, 0, 0.12f, -1, "daze");
            this.self.DefineAnimation(6, 0, 0, 0.15f, -1, "recover");
            this.self.DefineAnimation(1, 0, 0, 0f, -1, "hurt");
            this.self.DefineAnimation(5, -1, 0, 0.15f, -1, "fly");
            this.self.DefineAnimation(5, 0, 0, 0.12f, -1, "ignite");
            this.self.DefineAnimation(5, -1, 0, 0.15f, -1, "flyFlame2");
            animations = this.self.Animator;
            active = true;
            self.Animator.setAnimation("fly", false);
            // Counts wall ricochets during the dash attack; the third wall hit knocks the fuse
            // down.
            health = 3;
            heroCollisionSoundEffect = "strike2";
            this.AlwaysPush = false;
            this.InvulnerableToPunch = true;
            this.IgnoreCollision = false;
            this.originalPos = new Vector2( self.X,  self.Y);
            this.targetPos = this.originalPos;
            this.pos = originalPos;
            // Bullets bounce off an unlit fuse; LightUp, Douse and most hits switch this to
            // Destroy.
            this.bulletCollision = BulletCollisionType.Reflect;
            this.self.zOrder = int.MaxValue;
            // The solid colour shader is the hit flash; flashDelay decides how long it stays on,
            // and Douse and the ricochet recolour it.
            self.SpriteRenderer.shader = new FullColorShader(this._spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();
            this.flashEffect = new FullColorShader(this._spriteHandler);
            this.flashEffect.LoadEffect();
            this.reflectShader = new ReflectShader(this._spriteHandler, self, 0.02f, 0.1f);
            this.reflectShader.Ticks = this.reflectShader.Ticks.Value - 5;
            status = Status.Idle;
            pickUp = new PickUpItem(level, self, gravity, 0, -24, 12, false, 0);
            pickUp.IsThrowable = true;
            pickUp.SpeedMax = 12;
            pickUp.ResizeCollisions = true;
            self.AddAnimator(pickUp);
            level.AddToPickupList(self);
            // The flame is a separate sprite drawn just above the fuse. It stays hidden, and its
            // FlameMovement inactive, until LightUp.
            sprFlame = TextureSprite.CreateSprite(_spriteHandler, "Effects\\lighterFlame_22x22_strip5", 22, 22, self.X,
                self.Y, self.Layer);
            sprFlame.zOrder = self.zOrder + 1;
            sprFlame.CreateAnimations(level, 1, true, _spriteHandler);
            sprFlame.DefineAnimation(5, -1, 0, 0.1f, -1, "");
            sprFlame.Visible = false;
            sprFlame.setOriginMiddle();
            sprFlame.SetCollisionDefinition(-20, -20, 40, 40);
            flameMove = new FlameMovement(level, sprFlame);
            flameMove.active = false;
            sprFlame.AddAnimator(flameMove);
            shakeAngleMove = new ShakerAngleMovement(level, self);
            self.AddAnimator(shakeAngleMove);
        }

        /// <summary>
        /// Arms a delayed lighting. Update counts d down each tick, and at zero it lights the fuse
        /// and snuffs the given torch; with a null torch the delay just runs out.
        /// </summary>
        public void SetTargetTorch(int d, TorchLightable torch) {
            lightUpDelay = d;
            targetTorch = torch;
        }

        /// <summary>
        /// Removes the fuse's light. When the level is being darkened (targetAlpha above 0), it
        /// also leaves a separate light of radius 75 at the fuse's position that fades on a 15-step
        /// timer.
        /// </summary>
        public override void OnDestroy(Sprite parent) {
            level.darknessControl.RemoveLightSource(lightSource);
            lightSource.self.destroy();
            DarknessControlMovement dark = level.darknessControl;
            if (dark.targetAlpha > 0) {
                var nightTex = TextureSprite.CreateSprite(level, "Misc\\Lights\\light_150", 150, 150, self.Pos, self.Layer);
                nightTex.setOriginMiddle();
                nightTex.Visible = false;
                var nightLight = new FadeLight(level, nightTex, true, 0, 5f);
                nightLight.SetFadeTimer(15);
                nightLight.SetRadius(75);
                nightTex.AddAnimator(nightLight);
                nightTex.UpdateOffscreen = true;
            }

            base.OnDestroy(parent);
        }

        /// <summary>
        /// Besides storing the area, this aims the Idle patrol at its centre, so the fuse first
        /// flies there before picking random points.
        /// </summary>
        public void SetPatrolArea(Rectangle patrolArea) {
            this.patrolArea = patrolArea;
            targetPos.X = patrolArea.Center.X;
            targetPos.Y = patrolArea.Center.Y;
        }

        public void SetLightSource(PulseLight light) {
            lightSource = light;
            this.self.AddAnimator(lightSource);
        }

        /// <summary>
        /// flameTimer is set to 720 here and lowered by one each tick, so the guard refuses a
        /// relight until at least 60 ticks have passed (720 - 60 = 660). A fuse that is already wet
        /// cannot be lit at all.
        /// </summary>
        public void LightUp() {
            if (this.flameTimer <= 660 && !this.isWet) {
                this.lightSource.AddRadius(128);
                this.lightSource.SetRadiusPerStep(8f);
                // Only a drifting or chasing fuse switches into the chase; a stunned or dashing
                // fuse gets the flame but keeps its current state.
                if (this.status == Status.Idle || this.status == Status.FollowTarget) {
                    // Slot 8 is "ignite"; Update swaps to "flyFlame2" when it finishes.
                    this.animations.setAnimation(8, false, 0);
                    this.status = Status.FollowTarget;
                }

                if (this.eventOnIgnite != null) {
                    this.StartEvent(this.eventOnIgnite);
                }

                bulletCollision = BulletCollisionType.Destroy;
                AudioManager.PlaySound("EnemyFuseLightUp", "flameSpark");
                // Horizontal bob is zeroed so the chase starts from the real position;
                // FollowTarget keeps it at zero every tick.
                this.offsetPos.X = 0;
                this.offsetVelocity.X = 0;
                this.SetShakeAmount(3, 3, true);
                flameTimer = 720;
                flashEffect.SetColor(Color.OrangeRed);
                flashDelay = 7;
                sprFlame.Visible = true;
                flameMove.active = true;
            }
        }

        /// <summary>
        /// Water is checked before bullet type, so any bullet carrying water damage douses the fuse
        /// even if its type would light it. Both the douse and the lighter return before
        /// base.bulletDamage runs.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            if (bullet.waterDamage > 0) {
                Douse();
                return;
            }
            switch (bullet.GetBulletType) {
                case BulletType.AlphonseLighter:
                    LightUp();
                    return;
                case BulletType.GeddyBullet:
                case BulletType.AlphonseShotgunBlast:
                    // Starts the wet countdown and then still falls through to the base damage
                    // handling below.
                    StartExplode();
                    break;
                // A spin attack knocks the fuse to the ground: it is stunned, launched up and away
                // from the hero, and given the smaller ground box.
                case BulletType.HeroSpinAttack:
                    status = Status.StunnedOnGround;
                    this.animations.setAnimation("daze", false);
                    self.Y -= 1;
                    // 325 and 215 degrees mirror each other about the vertical, so the launch
                    // leans toward whichever side the hero faces.
                    var d = Geometry.Rad(325);
                    if (level.hero.IsFlipped) {
                        d = Geometry.Rad(215);
                    }
                    pickUp.Launch(d, 0.75f);
                    level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0.0f, 180f, 3, 8, self.Layer);
                    this.SetShakeAmount(3, 0, true);
                    AudioManager.PlaySound("EnemyFuseSpun", "hitWall1");
                    AudioManager.PlaySoundPitched("EnemyFuseSpun", "spot2",0.7f + Utility.Randomize(0.2f),4);
                    level.cam.SetWildShake(9, 0.5f, 3);
                    // After the box changes, the gravity detectors are rebuilt; without this they
                    // would keep testing the old 64x64 box.
                    this.self.SetCollisionDefinition(-16, -8, 32, 35);
                    gravity.RecalculateDetectors(self);
                    break;
                default:
                    // Bullets that carry a JugMovement pass through without effect; every other
                    // bullet flashes the fuse gold and is destroyed.
                    if (bullet.self.TryGetAnimator<JugMovement>().HasValue) {
                        bulletCollision = BulletCollisionType.Nothing;
                    } else {
                        AudioManager.PlaySound("EnemyFuseJump", "jumpHard");
                        this.flashDelay = 7;
                        this.SetShakeAmount(3, 3, true);
                        flashEffect.SetColor(Color.Gold);
                        bulletCollision = BulletCollisionType.Destroy;
                    }
                    break;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        /// <summary>
        /// Puts out the flame and starts the scene in which the fuse steams and then turns on the
        /// hero. The splash and steam sounds, the bullet setting and the contact damage apply even
        /// when there is no light source.
        /// </summary>
        public void Douse() {
            if (this.lightSource != null) {
                this.pos = this.self.Pos;
                this.lightSource.SetTargetRadius(0);
                this.lightSource.SetRadiusPerStep(8f);
                this.animations.setAnimation(6, false, 0);
                this.status = Status.Wet;
                // Ten puffs, the first on the next tick and then one every 10 ticks, so the scene
                // lasts about 91 ticks.
                this.steamCount = 10;
                this.steamTimer = 1;
                this.flashDelay = 7;
                var shader = (FullColorShader) self.SpriteRenderer.shader;
                shader.SetColor(Color.Red);
                this.SetShakeAmount(3, 0, true);
                this.level.effects.CreateSteamSpreadingEffect(self.X, self.Y, level.spriteLayer, 0.75f, 1f, 10);
                var colours = new List<Color>() {
                    new Color(79, 114, 153),
                    new Color(121, 175, 219),
                    new Color(60, 89, 119),
                };
                level.effects.CreatePixelParticleEffect(self.X, self.Y, 25, 0, 360, 16, colours,
                    3, 6f, 0.2f, 0.025f, 0.05f, 0, 2f);
                // Hero movement lock, cutscene bars and camera are all claimed under the key
                // "fuse". The Wet branch of Update releases them with the same key when the steam
                // runs out.
                level.heroMove.DisableMovement("fuse");
                level.CutsceneManager.RequestCutsceneBars("fuse");
                level.cam.setTarget(this.self);
            }

            bulletCollision = BulletCollisionType.Destroy;
            AudioManager.PlaySound("EnemyFuseDouse", "splash");
            AudioManager.PlaySound("EnemyFuseDouse", "steam");
            // Contact damage is 0 before dousing; from here on, touching the fuse hurts.
            enemyDamage = 25;
        }

        /// <summary>
        /// Base update runs first, then everything else only while active. The flash effect is
        /// still updated when inactive.
        /// </summary>
        public override void Update(Sprite parent) {
            base.Update(parent);
            if (active) {
                // Delayed lighting armed by SetTargetTorch.
                if (lightUpDelay > 0) {
                    lightUpDelay--;
                    if (lightUpDelay <= 0 && targetTorch != null) {
                        LightUp();
                        targetTorch.SnuffOut(16f);
                    }
                }
                // On the first tick the fuse is carried, it drops into StunnedOnGround with
                // gravity on and contact damage off. The status check keeps the sounds and shake
                // from repeating every tick.
                if (pickUp.IsPickedUp) {
                    this.self.IsFlipped = !level.hero.IsFlipped;
                    if (this.status != Status.StunnedOnGround) {
                        AudioManager.PlaySound("EnemyFuseStunned", "spot");
                        shakeAngleMove.SetShakeAmount(5);
                        this.status = Status.StunnedOnGround;
                        gravity.active = true;
                        gravity.ActiveOffScreen = true;
                        AudioManager.PlaySound("EnemyFuseStunned", "sndEnemyDeath");
                        level.cam.SetShakeAmount(4, 0.5f);
                        enemyDamage = 0;
                        self.angle = 0;
                        animations.setAnimation("daze", false);
                        AudioManager.PlaySound("EnemyFuseStunned", "break");
                        actionCooldown = -1; //skip recover
                    }
                }
                // The flash shader stays on for flashDelay ticks; for example a value of 7 shows
                // it for six ticks and clears it on the seventh.
                if (this.flashDelay > 0) {
                    this.flashDelay--;
                    parent.SpriteRenderer.SetUseEffect(this.flashDelay > 0);
                }

                // Chains the one-shot ignite animation into the looping flame flight.
                if (this.animations.AnimationFinished && this.animations.AnimationPlaying == "ignite") {
                    this.animations.setAnimation("flyFlame2", false, 0);
                }
                if (this.flameTimer > 0) {
                    this.flameTimer--;
                }
                switch (status) {
                    // Idle waits out actionCooldown, then picks a random point in patrolArea and
                    // flies to it at 1 pixel per tick. Within 8 pixels it pauses for 30 ticks and
                    // picks again. For example, a target 40 pixels away is reached in about 32
                    // ticks.
                    case Status.Idle:
                        UpdateOffsetPos();
                        if (actionCooldown > 0) {
                            actionCooldown--;
                            if (actionCooldown <= 0) {
                                targetPos = new Vector2(patrolArea.X + Utility.Randomize(patrolArea.Width), patrolArea.Y + Utility.Randomize(patrolArea.Height));
                                this.direction = Geometry.PointDirection(this.pos, targetPos);
                            }
                        } else {
                            this.direction = Geometry.PointDirection(pos, targetPos);
                            pos += Geometry.ToVector(1, direction);
                            self.IsFlipped = targetPos.X > pos.X;
                            // The 8-pixel tolerance avoids needing an exact hit, since 1-pixel
                            // steps rarely land on the target exactly.
                            if (Geometry.PointDistance(this.pos, targetPos) < 8f) {
                                actionCooldown = 30;
                            }
                        }
                        self.SetPosition(pos + offsetPos);
                        break;
                    // Chases the hero with separate X and Y acceleration of 0.025 per tick. The
                    // push is four times stronger when the current velocity points away from the
                    // target, so the fuse turns around quickly instead of overshooting far.
                    case Status.FollowTarget:
                        offsetVelocity.X = 0;
                        offsetPos.X = 0;
                        TextureSprite heroPlayer = level.hero;
                        Vector2 heroTarget = heroPlayer.CenterPos + this.flightOffset;
                        float newForceX = 0.025f;
                        if (heroTarget.X < self.X) {
                            if (this.velocity.X > 0) {
                                this.velocity.X -= newForceX * 4;
                            } else {
                                this.velocity.X -= newForceX;
                            }
                        } else if (this.velocity.X < 0) {
                            this.velocity.X += newForceX * 4;
                        } else {
                            this.velocity.X += newForceX;
                        }

                        if (heroTarget.Y < self.Y) {
                            if (this.velocity.Y > 0) {
                                this.velocity.Y -= newForceX * 4;
                            } else {
                                this.velocity.Y -= newForceX;
                            }
                        } else if (this.velocity.Y < 0) {
                            this.velocity.Y += newForceX * 4;
                        } else {
                            this.velocity.Y += newForceX;
                        }
                        // The orbit angle turns 1 degree per tick, so once offsets are being
                        // refreshed the target point circles the hero at radius 32 every 360
                        // ticks.
                        direction += Geometry.Rad(1);
                        --this.flightOffsetTimer;
                        // The timer reaches zero once, after the random 60 to 120 tick start. It
                        // is then reset to 1, so from then on the offset is recomputed every tick.
                        if (this.flightOffsetTimer <= 0) {
                            this.flightOffsetTimer = 1;
                            float direction = this.direction;
                            this.flightOffset = GamedevUtility.Geometry.ToVector(32f, direction);
                        }
                        // The speed limit grows with distance: hForce = 0.5 + distance / 32, with
                        // distance capped at 128. For example, at 64 pixels the cap is 2.5 per
                        // axis, and at 128 or more it is 4.5.
                        float point_distance = Geometry.PointDistance(self.Pos, heroTarget);
                        point_distance = Utility.Clamp(point_distance, 0, 128);
                        var hForce = 0.5f + point_distance / 32;
                        this.velocity.X = Utility.Clamp(this.velocity.X, -hForce, hForce);
                        this.velocity.Y = Utility.Clamp(this.velocity.Y, -hForce, hForce);
                        self.IsFlipped = this.velocity.X > 0;
                        pos += this.velocity;
                        self.SetPosition(pos + offsetPos);
                        // When the flame runs out, the fuse goes back to Idle with a new 64x64
                        // patrol box around where it is now, not around its spawn point.
                        if (this.flameTimer <= 0) {
                            this.animations.setAnimation("fly", false, 0);
                            sprFlame.Visible = false;
                            this.lightSource.SetTargetRadius(0);
                            self.Tint = Color.White;
                            this.status = Status.Idle;
                            this.patrolArea = new Rectangle(self.Position.X - 32, self.Position.Y - 32, 64, 64);
                            targetPos = new Vector2(patrolArea.X + Utility.Randomize(patrolArea.Width), patrolArea.Y + Utility.Randomize(patrolArea.Height));
                            this.actionCooldown = 60;
                        }
                        UpdateOffsetPos();
                        self.SetPosition(pos + offsetPos);
                        break;
                    // Doused fuse: puffs dust every 10 ticks. After the last puff it releases the
                    // hero and camera, turns toward the hero and starts a 60-tick wind-up.
                    case Status.Wet:
                        if (this.steamCount > 0) {
                            this.steamTimer--;
                            if (this.steamTimer <= 0) {
                                this.steamCount--;
                                this.steamTimer = 10;
                                this.level.effects.CreateDustEffect(self.X, self.Y, 32,
                                    level.spriteLayer, 0.005f, -1, -3, -2, 2, 1, 1);
                                if (this.steamCount <= 0) {
                                    level.heroMove.EnableMovement("fuse", false);
                                    level.CutsceneManager.CancelCutsceneBarRequest("fuse");
                                    level.cam.setTarget(level.hero);
                                    this.actionCooldown = 60;
                                    this.status = Status.ChargeAttack;
                                    this.animations.setAnimation("startCharge", false, 0);
                                    direction = Geometry.PointDirection(self.Center.AsVector2(), level.hero.Center.AsVector2());
                                    var dir = Geometry.ToDegrees(direction);
                                    // dir is in degrees, and either range form is accepted. An
                                    // angle pointing left (above 90 up to 270, or below -90)
                                    // leaves the sprite unflipped, which matches Idle, where
                                    // flipped means the target is to the right.
                                    if ((dir > 90 && dir <= 270) || dir < -90) {
                                        self.IsFlipped = false;
                                    } else {
                                        self.IsFlipped = true;
                                    }
                                }
                            }
                        }

                        break;
                    // Wind-up before a dash. At 15 ticks left, the aim is refreshed toward the
                    // hero's current centre; when the count reaches zero, the dash starts at speed
                    // 16 along that direction.
                    case Status.ChargeAttack:
                        this.actionCooldown--;
                        if (this.actionCooldown <= 0) {
                            this.animations.setAnimation("charge", false, 0);
                            this.speed = 16;
                            this.status = Status.Attack;
                            this.level.cam.SetShakeAmount(3, 0.5f);
                            AudioManager.PlaySound("EnemyFuseDash", "sndDashAttack");
                            ReuseSprite newDust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                            if (newDust != null) {
                                newDust.angle = direction + Utility.ToRadians(90);
                            }
                            if (self.IsFlipped) {
                                // Rotates the sprite to the dash angle, adding 180 degrees when
                                // unflipped because the art then faces the other way.
                                self.angle = direction;
                            } else {
                                self.angle = direction + Utility.ToRadians(180);
                            }
                        } else if (this.actionCooldown == 15) {
                            this.direction =
                                Geometry.PointDirection(self.Center.AsVector2(), level.hero.Center.AsVector2());
                        }

                        break;
                    // Moves along direction while speed winds down by 0.25 per tick; if it drops
                    // by that each tick, 16 reaches 4 in 48 ticks. A wall hit before that point
                    // reverses the dash.
                    case Status.Attack:
                        pos += Geometry.ToVector(speed, direction);
                        self.SetPosition(pos);
                        speed = Utility.StepTowards(speed, 0.25f);
                        // Coming from ChargeAttack, actionCooldown is already 0, so the first
                        // decrement ends the dash at once and starts a fresh 60-tick wind-up.
                        if (speed <= 4) {
                            actionCooldown--;
                            if (actionCooldown <= 0) {
                                actionCooldown = 60;
                                status = Status.ChargeAttack;
                                animations.setAnimation("startCharge");
                                self.angle = 0;
                            }
                        } else if (gravity.CheckAll(self)) {
                            // Only the first intact boulder overlapping the fuse is hit per
                            // collision.
                            foreach (SpriteAnimator interactiveObject in level.interactiveObjectList) {
                                if (interactiveObject is BoulderBlockMovement boulder &&
                                    !boulder.broken && self.collisionRect.Intersects(boulder.self.collisionRect)) {
                                    boulder.Hit();
                                    break;
                                }
                            }
                            CreateHitSteamEffect(self.X, self.Y, 0.0f, Utility.Randomize(360), 2, 4);
                            // Reverses the dash direction.
                            direction += Utility.ToRadians(180);
                            AudioManager.PlaySound("EnemyFuseRicochet", "ricochet");
                            flashDelay = 7;
                            var shader = (FullColorShader) self.TexRenderer.shader;
                            shader.SetColor(Color.White);
                            self.angle = 0;
                            animations.setAnimation("hurt", false, 0);
                            // Health starts at 3, so the third wall hit knocks the fuse out and
                            // the first two only bounce it.
                            health--;
                            // Knock-out: gravity takes over, the fuse is pushed 16 pixels away
                            // from the wall, and the reversed 4-speed vector is split into
                            // horizontal velocity and the starting gravity force.
                            if (health <= 0) {
                                gravity.active = true;
                                gravity.ActiveOffScreen = true;
                                pos += Geometry.ToVector(16, direction);
                                self.SetPosition(pos);
                                speed = 4f;
                                var fallVec = Geometry.ToVector(speed, direction);
                                velocity.X = fallVec.X;
                                gravity.force = fallVec.Y;
                                status = Status.Stunned;
                                AudioManager.PlaySound("EnemyFuseDeath", "sndEnemyDeath");
                                level.cam.SetShakeAmount(4, 0.5f);
                                enemyDamage = 0;
                            } else {
                                // Bounces back at speed 2 to 3 and later resumes charging.
                                speed = 2 + Utility.Randomize(1);
                                status = Status.HitWall;
                                actionCooldown = 30;
                                level.cam.SetShakeAmount(3, 0.5f);
                            }
                        }

                        break;
                    // Slides back while speed drops by 0.1 per tick (2.5 takes 25 ticks), then
                    // waits 30 ticks before winding up again.
                    case Status.HitWall:
                        speed = Utility.StepTowards(speed, 0.1f);
                        pos += Geometry.ToVector(speed, direction);
                        self.SetPosition(pos);
                        if (speed <= 0) {
                            actionCooldown--;
                            if (actionCooldown <= 0) {
                                actionCooldown = 30;
                                status = Status.ChargeAttack;
                                animations.setAnimation("startCharge");
                            }
                        }

                        break;
                    // Falling after knock-out: spins 20 degrees per tick and slows horizontally
                    // until gravity.collision[3] reports a landing, then lies dazed.
                    case Status.Stunned:
                        velocity.X = Utility.StepTowards(this.velocity.X, 0.025f);
                        self.angle += Utility.ToRadians(20);
                        if (gravity.collision[3]) {
                            self.angle = 0f;
                            this.status = Status.StunnedOnGround;
                            this.animations.setAnimation("daze", false);
                            this.level.effects.CreateLandingDust(self.X, self.Y + 16, self.Layer);
                            AudioManager.PlaySound("EnemyFuseLandStunned", "break");
                            this.actionCooldown = 420;
                        }

                        pos.X += velocity.X;
                        self.X = (int) pos.X;
                        // A flame that runs out while falling or dazed is hidden and its light
                        // faded, without changing state.
                        if (this.flameTimer <= 0) {
                            sprFlame.Visible = false;
                            this.lightSource.SetTargetRadius(0);
                            self.Tint = Color.White;
                        }

                        break;
                    // Lying on the ground, the fuse slides to a stop and halts when detector 0 or
                    // 2 reports contact. While held or thrown, the pick-up moves the sprite, so
                    // pos is copied back from it to stay in step.
                    case Status.StunnedOnGround:
                        if (!pickUp.IsPickedUp && !pickUp.PlayerThrown) {
                            velocity.X = Utility.StepTowards(this.velocity.X, 0.1f);
                            if (gravity.collision[0] || gravity.collision[2]) {
                                velocity.X = 0;
                            }
                            pos.X += velocity.X;
                            self.X = (int) pos.X;
                        } else {
                            pos = self.Position.AsVector2();
                        }
                        if (this.flameTimer <= 0) {
                            sprFlame.Visible = false;
                            this.lightSource.SetTargetRadius(0);
                            self.Tint = Color.White;
                        }

                        break;
                }
                // Runs once per throw: shrinks the collision box and rebuilds the gravity
                // detectors to match, as the spin attack does.
                if (pickUp.PlayerThrown && !isThrown) {
                    isThrown = true;
                    this.self.SetCollisionDefinition(-16, -8, 32, 35);
                    gravity.RecalculateDetectors(self);
                }

                // A burning fuse sends "fuseFire" to shootable sprites near it. The reach grows
                // from 16 to 32 pixels around its box while carried, so a held fuse works as a
                // torch.
                if (sprFlame.Visible) {
                    foreach (Sprite nearSprite in level.enemySearcher.GetCloseSprites(self.collisionRect)) {
                        var r = self.collisionRect;
                        if (pickUp.isPickedUp) {
                            r.Inflate(32, 32);
                        } else {
                            r.Inflate(16, 16);
                        }
                        if (self != nearSprite && r.Intersects(nearSprite.collisionRect)) {
                            var enemyMovement = nearSprite.TryGetAnimator<IShootable>();
                            if (enemyMovement.HasValue) {
                                enemyMovement.Value.HurtEnemy(0, "fuseFire", this);
                            }
                        }
                    }
                }

                // A thrown fuse explodes on touching any sprite with an enemy movement, or when
                // any side of the gravity box hits something.
                if (isThrown) {
                    foreach (Sprite nearSprite in level.enemySearcher.GetCloseSprites(self.collisionRect)) {
                        if (self != nearSprite && self.CollidesWith(nearSprite)) {
                            if (nearSprite.TryGetAnimator<BaseEnemyMovement>().HasValue) {
                                Explode(self);
                            }
                        }
                    }
                    if (gravity.CheckLeft() || gravity.CheckRight() || gravity.CheckTop() || gravity.CheckBottom()) {
                        Explode(self);
                    }
                }

                // The carried box is set again every tick. Every 120 level ticks a dry fuse
                // squeaks and wobbles.
                if (pickUp.IsPickedUp) {
                    this.self.SetCollisionDefinition(-16, -8, 32, 35);
                    if (!isWet && level.ticks % 120 == 0) {
                        shakeAngleMove.SetShakeAmount(5);
                        AudioManager.PlaySoundPitched("EnemyFuseSqueak", "moltSquack", 0 + Utility.Randomize(0.25f),-3);
                        AudioManager.PlaySound("EnemyFuseSqueak", "sndHit");
                    }
                }
                if (sprFlame.Visible) {
                    this.CalcFlamePos();
                }

                // Wet countdown: explodeFactor gains about 1/120 per tick, so Explode comes
                // roughly 120 ticks after GetWet or StartExplode.
                if (isWet) {
                    if (waterEffectOnExplode) {
                        if (level.ticks % 3 == 0) {
                            var rx = self.CenterX - 16 + Utility.Randomize(32);
                            var ry = self.CenterY - 8 + Utility.Randomize(16);
                            var newWaterdrop = waterDrops.PlaceParticle(rx, ry, level.spriteLayer);
                            if (newWaterdrop.HasValue) {
                                newWaterdrop.Value.zOrder = int.MaxValue;
                                var rain = newWaterdrop.Value.MustGetAnimator<WaterDropRaincloud>();
                                rain.SetVelocity(Utility.Randomize(3f), Rad.FromDeg(Utility.Randomize(360)));
                                rain.SetAlphaPerStep(0.01f);
                            }
                        }
                    }
                    if (explodeFactor < 1) {
                        explodeFactor += 0.00833333333f;
                        if (explodeFactor >= 1) {
                            AudioManager.stopSound("sndFuseTimer");
                            Explode(self);
                        } else {
                            // Scale grows steadily by explodeFactor/4, plus an eased pulse that
                            // gets faster and larger as explodeFactor rises. For example, at 0.5
                            // the steady part is 1.125.
                            var blinkScale = 1f + (explodeFactor / 4f) + Tween.ByFunction(0, explodeFactor / 2f, explodeFactor * 20f, Tween.EaseInOutSine);
                            self.SetScale(blinkScale);
                        }
                    }
                }

                // The sound cues fall at fixed points of the 120-tick count: the build-up at 90,
                // and a squeak with pitch explodeFactor/2 plus a steam burst every 15 ticks.
                if (this.blastTimer > 0) {
                    this.blastTimer--;
                    if (blastTimer == 90) {
                        AudioManager.PlaySound("EnemyFuseBlastTimer", "buildup");
                    }
                    if (this.blastTimer % 15 == 0) {
                        AudioManager.PlaySoundPitched("EnemyMoltSqueak", "moltSquack", explodeFactor / 2, -3);
                        shakeAngleMove.SetShakeAmount(6 * explodeFactor);
                        CreateHitSteamEffect(self.X, self.Y, 0.0f, Utility.Randomize(180f), 3, 12);
                    }
                    var blinkRate = this.blastTimer / 10;
                    // blinkRate above 1 means blastTimer is at least 20, so the divisor blastTimer
                    // / 10 is at least 2 and never zero. The tint flips every blastTimer/10 ticks:
                    // every 12 near the start, every 6 at 60, and not at all below 20.
                    if (blinkRate > 1) {
                        if (blastTimer % (blastTimer / 10) == 0) {
                            self.Tint = self.Tint == Color.White ? Color.Orange : Color.White;
                        }
                    }
                } else if (sprFlame.Visible && level.ticks%15 ==0) {
                    self.Tint = self.Tint == Color.White ? Color.Orange : Color.White;
                }

                // The light sprite is a separate sprite and must be moved to the fuse each tick.
                if (lightSource != null) {
                    lightSource.self.SetPosition(self.Position);
                }
            }

            this.UpdateFlashEffect();
        }

        /// <summary>
        /// Bob simulation: offsetVelocity falls by 0.12 per tick. A new upward kick of 2 to 3 comes
        /// whenever the wing animation reaches frame 1, or when the offset sinks to 4. Each kick
        /// also nudges the offset back toward horizontal zero by 0.25 to 0.5.
        /// </summary>
        private void UpdateOffsetPos() {
            offsetVelocity.Y += 0.12f;
            offsetPos += offsetVelocity;
            if (self.Animator.ChangedFrameTo(1)) {
                offsetVelocity.Y = -(2 + Utility.Randomize(1f));
                if (offsetPos.X < 0) {
                    offsetVelocity.X = 0.25f + Utility.Randomize(0.25f);
                } else {
                    offsetVelocity.X = -(0.25f + Utility.Randomize(0.25f));
                }
            }

            if (offsetPos.Y >= 4) {
                offsetVelocity.Y = -(2 + Utility.Randomize(1f));
                // Forcing frame 1 keeps the wing flap in step with the bounce when the kick comes
                // from the floor rather than the animation.
                self.Animator.CurrentFrame = 1;
                if (offsetPos.X < 0) {
                    offsetVelocity.X = 0.25f + Utility.Randomize(0.25f);
                } else {
                    offsetVelocity.X = -(0.25f + Utility.Randomize(0.25f));
                }
            }
        }

        /// <summary>
        /// Plays a pitched sound each time the flame loops to frame 1. The flame's position is only
        /// updated on its frame 0, so it stays put for the rest of each loop.
        /// </summary>
        private void CalcFlamePos() {
            if (this.sprFlame.Animator.ChangedFrameTo(1)) {
                AudioManager.PlaySoundPitched("EnemyFuseFlamePeep", "kickoff", 0.25f + Utility.Randomize(0.1f), 0f);
            }

            if (this.sprFlame.Animator.CurrentFrame == 0) {
                Vector2 newPos = self.Pos;
                // The default is the fuse's own position. Dazed puts the flame 36 pixels toward
                // the facing side and 6 down. The flame flight animations park the sprite far off
                // screen at -1000, since those animations already draw a flame.
                switch (self.Animator.AnimationPlaying) {
                    case "daze":
                        if (self.IsFlipped)
                            newPos.X = self.X + 36;
                        else
                            newPos.X = self.X - 36;
                        newPos.Y = self.Y + 6;
                        break;
                    case "flyFlame":
                    case "flyFlame2":
                        newPos.X = -1000;
                        newPos.Y = -1000;
                        break;
                }

                sprFlame.SetPosition(newPos);
                sprFlame.IsFlipped = !self.IsFlipped;
            }
        }

        /// <summary>
        /// Spawns a pop bubble 22 pixels toward the facing side and 5 up, jittered by up to 3
        /// pixels in each axis.
        /// </summary>
        private void CreateDazeBubble() {
            Vector2 newPos = self.Pos;
            if (self.IsFlipped)
                newPos.X = self.X + 22;
            else
                newPos.X = self.X - 22;

            newPos.Y = self.Y - 5;
            newPos.X += (3 - Utility.Randomize(6));
            newPos.Y += (3 - Utility.Randomize(6));
            EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\popBubble_7x7_strip4", (int) newPos.X,
                (int) newPos.Y,
                0.12f, self.Layer);
        }

        /// <summary>
        /// The "fireFly" and "torch" actions light the fuse and report success without taking
        /// damage; anything else goes to the base handler.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement) {
            if (action == "fireFly") {
                LightUp();
                return true;
            } else if (action == "torch") {
                LightUp();
                return true;
            } else {
                return base.HurtEnemy(damage, action, otherMovement);
            }
        }

        /// <summary>
        /// Ends the fuse. If it is still held, the hero is hurt for 50. Dry grass within 64 pixels
        /// and vines within 128 catch fire, and intact boulders within 128 break. Enemies within
        /// 100 pixels, or overlapping the box, are sent "explode" with 1000 damage. Then the cloud,
        /// hit lines and debris are spawned, and the flame and fuse sprites are destroyed.
        /// </summary>
        public void Explode(TextureSprite p) {
            AudioManager.stopSound("sndFuseTimer");
            AudioManager.PlaySound("EnemyFuseExplodeDeath", "sndExplosionSmall");
            p.Visible = false;
            velocity = Vector2.Zero;
            p.SetTintG(255);
            p.SetTintB(255);
            this.IgnoreCollision = true;
            this.enemyDamage = 25;
            // Only a fuse that is actually held when it explodes hurts the hero.
            if (pickUp.active && pickUp.isPickedUp) {
                level.heroMove.HurtPlayer(50, true, true, true, 30, self, 30);
            }
            foreach (GrassDryMovement grassDryMovement in this.level.grassList) {
                if (Vector2.Distance(new Vector2( p.X,  p.Y), new Vector2( grassDryMovement.self.X,  grassDryMovement.self.Y)) < 64.0) {
                    grassDryMovement.CatchFire();
                }
            }

            foreach (VineMovement vineMovement in this.level.vineList) {
                if (Vector2.Distance(new Vector2( p.X,  p.Y), new Vector2( vineMovement.self.X,  vineMovement.self.Y)) < 128.0) {
                    vineMovement.CatchFire();
                }
            }

            // The scan restarts from the beginning after each broken boulder and ends only after a
            // full pass breaks nothing. The broken flag keeps a boulder from being counted again.
            bool hasLoopedBoulders = true;
            while (hasLoopedBoulders) {
                hasLoopedBoulders = false;
                foreach (SpriteAnimator interactiveObject in this.level.interactiveObjectList) {
                    if (interactiveObject is BoulderBlockMovement boulder &&
                        !boulder.broken && Vector2.Distance(new Vector2( this.self.X,  this.self.Y), new Vector2( boulder.self.X,  boulder.self.Y)) < 128.0) {
                        this.createBoulderCrashEffect(boulder.self.X, boulder.self.Y);
                        boulder.Break(this.self);
                        hasLoopedBoulders = true;
                        break;
                    }
                }
            }
            foreach (Sprite nearSprite in this.level.enemySearcher.GetCloseSprites(self.collisionRect)) {
                float distToSprite = GamedevUtility.Geometry.PointDistance(self.Pos, nearSprite.Pos);
                bool intersects = (double) distToSprite < 100.0 || this.self.collisionRect.Intersects(nearSprite.collisionRect);
                // The fuse's own sprite is skipped, so it does not send itself the explode damage.
                if (intersects && nearSprite != this.self) {
                    var enemyMovement = nearSprite.TryGetAnimator<BaseEnemyMovement>();
                    if (enemyMovement.HasValue) {
                        enemyMovement.Value.HurtEnemy(1000, "explode", this);
                    }
                }
            }

            this.level.cam.SetShakeAmount(3f, 0.5f);
            AudioManager.PlaySound("EnemyFuseExplodeDeath", "sndExplodeBig");
            TextureSprite newTex = TextureSprite.CreateSprite(level, "Effects\\explosionCloud_104x128_strip18", 104, 128, this.self.X, this.self.Y, level.spriteLayer, true);
            // Origin is centred horizontally (104 / 2) and set at 78 of 128 vertically, so the
            // cloud rises above the blast point.
            newTex.origin = new Vector2(52, 78);
            var lw = new LightweightAnimator(level, newTex, 19, 0.06f, false);
            newTex.AddAnimator(lw);
            newTex.AddAnimator(new LightweightAnimatorDestroyer(level, newTex, lw, 18));
            newTex.zOrder = 10000000;
            hitlineCreator.PutSpriteOnLayer(self.X, self.Y, self.Layer);

            level.effects.CreateMetalDebrisCircle(self.X, self.Y, self.Layer, 25, 8f,
                    6f, 6f);
            this.self.UpdateOffscreen = true;
            // pos is reset to the integer spawn point after the sprite is hidden.
            this.pos.X = (int)this.originalPos.X;
            this.pos.Y = (int)this.originalPos.Y;
            sprFlame.destroy();
            this.self.destroy();
        }

        /// <summary>
        /// Slot 7 is "fly"; both animation-controller hooks return the fuse to its plain flight
        /// loop.
        /// </summary>
        public void RestoreAnimation() {
            this.animations.setAnimation(7, false, 0);
        }

        public void PlayWalkingAnimation() {
            this.animations.setAnimation(7, false, 0);
        }

        /// <summary>
        /// Only when the fuse is close within the camera view: shakes the camera and places 15
        /// small explosions at random points in the fuse's own collision box.
        /// </summary>
        public void createBoulderCrashEffect(int x, int y) {
            if (this.level.cam.IsCloseWithinView(this.self.X, this.self.Y)) {
                this.level.cam.SetShakeAmount(6f, 0.5f);
                for (int index = 0; index < 15; ++index) {
                    this.level.effects.CreateSmallExplosion(GamedevUtility.Utility.RandomPos(this.self.collisionRect), this.self.Layer);
                }
            }
        }

        /// <summary>
        /// Starts the wet countdown without water drops. The isWet guard makes repeat calls do
        /// nothing, so blastTimer and the sounds start only once.
        /// </summary>
        public void StartExplode() {
            if (this.isWet) {
                return;
            }
            isWet = true;
            waterEffectOnExplode = false;
            self.Tint = new Color(180, 180, 255);
            flashDelay = 12;
            SetShakeAmount(3, 3, true);
            blastTimer = 120;
            if (sprFlame.Visible) {
                sprFlame.Visible = false;
            }
            level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
            CreateHitSteamEffect(self.CenterX, self.CenterY, 0.0f, 180f, 5, 8, self.Layer);
            for (int i = 0; i < 5; ++i) {
                level.effects.CreateSmallExplosion(self.CenterPos + Geometry.ToVector((8 + Utility.Randomize(8)), Geometry.Rad(Utility.Randomize(360))), self.Layer);
            }
            AudioManager.PlaySound("EnemyFuseGetWet", "sndDashAttack", 4f);
            AudioManager.PlaySound("EnemyFuseGetWet", "sndFuseTimer");
            // One tick later a StopTimeScreen is pushed for a short hit-pause.
            Delay(1, StopTime);
            // Only a drifting or chasing fuse switches to Hurt, which has no Update branch, so it
            // stops moving while it swells. A dashing or stunned fuse keeps its state.
            if (status == Status.Idle || status == Status.FollowTarget) {
                animations.setAnimation("hurt", true);
                status = Status.Hurt;
            }
        }

        /// <summary>
        /// Same start as StartExplode, but it also bursts up to 25 pooled water drops outward at
        /// speeds 1 to 3 and plays a splash. It leaves the trailing drops switched on for the
        /// countdown.
        /// </summary>
        public void GetWet() {
            if (this.isWet) {
                return;
            }
            isWet = true;
            self.Tint = new Color(180, 180, 255);
            flashDelay = 12;
            SetShakeAmount(3, 3, true);
            blastTimer = 120;
            if (sprFlame.Visible) {
                sprFlame.Visible = false;
            }
            level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
            CreateHitSteamEffect(self.CenterX, self.CenterY, 0.0f, 180f, 5, 8, self.Layer);
            for (int i = 0; i < 25; ++i) {
                var x = self.CenterX - 16 + Utility.Randomize(32);
                var y = self.CenterY - 16 + Utility.Randomize(32);
                var newWaterdrop = waterDrops.PlaceParticle(x, y, this.self.Layer);
                if (newWaterdrop.HasValue) {
                    var layerSpeed = 1f + Utility.Randomize(2f);
                    var layerDir = Rad.FromDeg(Utility.Randomize(360f));
                    var raincloud = newWaterdrop.Value.MustGetAnimator<WaterDropRaincloud>();
                    raincloud.SetVelocity(layerSpeed, layerDir);
                }
            }
            for (int i = 0; i < 5; ++i) {
                level.effects.CreateSmallExplosion(self.CenterPos + Geometry.ToVector((8 + Utility.Randomize(8)), Geometry.Rad(Utility.Randomize(360))), self.Layer);
            }
            AudioManager.PlaySound("EnemyFuseGetWet", "splashShort", 6f);
            AudioManager.PlaySound("EnemyFuseGetWet", "sndDashAttack", 4f);
            AudioManager.PlaySound("EnemyFuseGetWet", "sndFuseTimer");
            Delay(1, StopTime);
            if (status == Status.Idle || status == Status.FollowTarget) {
                animations.setAnimation("hurt", true);
                status = Status.Hurt;
            }
        }
        /// <summary>
        /// Pushes an 18-length StopTimeScreen above the current screens.
        /// </summary>
        private void StopTime() {
            GameInfo.ScreenManager.AddScreen(new StopTimeScreen(level, 18), -1);
        }

        /// <summary>
        /// Reports the fuse as submerged once the countdown has started, whatever the cause.
        /// </summary>
        public bool IsSubmerged => this.isWet;
        /// <summary>
        /// Entering water starts the countdown and always reports success.
        /// </summary>
        public bool Submerge() {
            GetWet();
            return true;
        }

        /// <summary>
        /// Leaving water is refused, so a wet fuse never returns to dry.
        /// </summary>
        public bool Emerge() {
            return false;
        }

        public bool TouchWater() {
            GetWet();
            return true;
        }
    }
}
