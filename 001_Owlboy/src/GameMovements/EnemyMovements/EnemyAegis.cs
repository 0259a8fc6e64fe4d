/*
 * Runs a shielded ground enemy as a state machine. It waits until the hero enters the sprite's
 * first defined rectangle, then either fires bolts at three heights or stands idle, and it walks
 * to x positions it is sent to. A hero spin attack flips it, which opens a window in which other
 * bullets can hurt it. When its health drops to a multiple of three, it recovers, fires a charged
 * lightning ball, walks forward and resumes. Update calls MakeMoves for per-state behaviour, then
 * CheckFlashing and UpdateTimer, and fades the tint back toward white, while the State setter runs
 * each state's entry effects. At zero health a three-part defeat sequence plays explosions, throws
 * shield pieces and finally destroys the sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Linq;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyAegis : BaseEnemyMovement, IAnimationController
    {
        /// <summary>
        /// States of the behaviour machine, always assigned through the State property so that
        /// entry effects run. None waits for the hero to reach the trigger rectangle, Coward starts
        /// the defeat event on any hit, Flipped is the only state in which bullets deal damage, and
        /// Defeat plays the death sequence.
        /// </summary>
        private enum Action
        {
            None,
            Coward,
            Idle,
            Walking,
            Shooting,
            Flipped,
            Megabeaming,
            Defeat
        };

        /// <summary>
        /// Colors passed to the pixel particle bursts and to the bullet movements of both the small
        /// bolts and the lightning ball.
        /// </summary>
        private readonly List<Color> effectColorList;
        private readonly TextureSpriteAnimator anims;
        /// <summary>
        /// Name of the level event queued on defeat and started on any hit while Coward. Only the
        /// argument constructor sets it; otherwise it stays null and the defeat step skips it.
        /// </summary>
        private readonly string eventOnDefeat;
        /// <summary>
        /// When true, both the trigger and every arrival from walking lead to Shooting; otherwise
        /// they lead to Idle.
        /// </summary>
        private readonly bool shootSmallBolts;
        private Action state;
        /// <summary>
        /// flashDelay counts ticks of the solid-color shader flash, timer paces Shooting volleys
        /// and holds the walking pose, and deathTimer paces defeat parts 2 and 3.
        /// </summary>
        private int flashDelay = 0, timer = 0, deathTimer = 0;
        /// <summary>
        /// Counts ticks since the enemy left None. It serves as a modulo clock for walking speed
        /// and for the lightning-ball trail effects.
        /// </summary>
        private int persistentTimer = 0;
        /// <summary>
        /// Walking target in pixels. The value -1 means there is no target, so Walking plays its
        /// animation without moving.
        /// </summary>
        private int targetX = -1;
        /// <summary>
        /// Position within the current three-shot pattern, read and advanced by SetFiringSequence.
        /// </summary>
        private int shotsFired = 0;
        /// <summary>
        /// Suffix for the spriteIDs of spawned bolts and lightning balls. Bolts and balls share one
        /// counter, so each projectile from this enemy gets a distinct ID.
        /// </summary>
        private int bulletNumber = 0;
        /// <summary>
        /// Latch so that a shot fires only once while animation frame 4 lasts several ticks.
        /// </summary>
        private bool firedShot = false;
        /// <summary>
        /// Health snapshot taken on each flip. Flipped compares health against it so that recovery
        /// starts only after health has actually changed.
        /// </summary>
        private int previousHealth = 0;

        /// <summary>
        /// The charge and converge-beam sprites exist only while animation 11 of Megabeaming plays.
        /// The lightning ball reference is kept so Update can add trail effects and count
        /// TimesFired when the ball is deleted.
        /// </summary>
        private TextureSprite sprCharge, sprConvergeBeam, sprLightningBall;
        /// <summary>
        /// chargeTimer counts down during animations 10 and 11 and is refilled from chargeTimerMax,
        /// which shrinks by 0.02 per refill down to 1. Example: starting at 10, the first refill
        /// comes after 10 ticks, with the max at 9.98, so the timer is set to floor 9.
        /// </summary>
        private int chargeTimer = 10;
        private float chargeTimerMax = 10;
        /// <summary>
        /// Vertical offset from the enemy's Y for the next bolt. SetFiringSequence sets it to -128,
        /// -96 or -58.
        /// </summary>
        private int bulletOffsetY = 0;

        /// <summary>
        /// Layer names handed to each lightning ball's TintSourceMovement. SetTintLayers replaces
        /// this array, which affects only balls fired afterwards.
        /// </summary>
        private string[] layerNamesToTint = { "walls", "p01", "p012", "p014", "p016", "p05", "p06", "p07", "p08", "p09", "background",
            "blackWalls", "screwLayer", "walls", "behind", "p11", "p12", "realSpriteLayer" };
        /// <summary>
        /// Selects which three-shot sequence SetFiringSequence uses. Entering Shooting increments
        /// it, and the end of a megabeam resets it to 0.
        /// </summary>
        private int attackPattern = 0;
        /// <summary>
        /// Ticks of the explosion phase after defeatPart1 finishes. Starting at 101, small
        /// explosions land on 100, 90, and so on down to 10, and the big one comes at 0.
        /// </summary>
        private int deathExplodeTimer = 0;

        public bool HasSeenPlayer { get; set; }
        /// <summary>
        /// Incremented in Update each time a lightning ball is deleted, so it counts finished balls
        /// rather than launches.
        /// </summary>
        public int TimesFired { get; set; } = 0;

        /// <summary>
        /// The setter assigns the state first and then runs its entry effects, without checking
        /// whether the value changed. Re-assigning Shooting therefore bumps attackPattern again.
        /// None and Idle have no case, so assigning them only changes the field.
        /// </summary>
        private Action State
        {
            get => state;

            set
            {
                state = value;

                switch (state)
                {
                    case Action.Coward:
                        anims.PlayAnimation(0);
                        break;
                    case Action.Walking:
                        // Restores reflection, because entering Flipped switched bullet collisions
                        // to Destroy.
                        bulletCollision = BulletCollisionType.Reflect;
                        break;
                    case Action.Flipped:
                        bulletCollision = BulletCollisionType.Destroy;

                        anims.PlayAnimation(2);

                        break;
                    case Action.Shooting:
                        anims.PlayAnimation(0);

                        // The first shot starts once UpdateTimer has counted this down to 0, about
                        // 20 ticks after entering Shooting.
                        timer = 20;
                        shotsFired = 0;
                        // Each entry moves to the next pattern. Because the constructor leaves
                        // this at 0, the first time the enemy shoots it uses pattern 1.
                        attackPattern++;
                        break;
                    case Action.Megabeaming:
                        AudioManager.PlaySound("EnemyAegisMegabeam", "sndChargeShot");

                        anims.PlayAnimation(10);
                        break;
                    case Action.Defeat:
                        // deathExplodeTimer only starts counting in MakeMoves once this animation
                        // reports that it has finished.
                        anims.setAnimation("defeatPart1", false);
                        deathExplodeTimer = 101;

                        AudioManager.PlaySound("EnemyAegisDefeat", "sndEnemyDeath");

                        SetShakeAmount(6, 0, true);

                        CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1);

                        CreateHitSteamEffect(self.X, self.CenterY, 360.ToRadians(), 0, 5, 8, null, 99999, -1);

                        // Relies on the FullColorShader installed in the constructor. White is the
                        // color the flash started by flashDelay shows.
                        FullColorShader shader = self.SpriteRenderer.shader as FullColorShader;
                        shader.SetColor(Color.White);
                        flashDelay = 12;

                        // Zeroes enemyDamage for the rest of the defeat sequence.
                        enemyDamage = 0;

                        // Queues the defeat event through the level's event table. This step is
                        // skipped when no event name was given.
                        if (!GamedevUtility.Utility.IsNull(eventOnDefeat)) {
                            level.availableEvents[eventOnDefeat].AddNextEvent(this, null);
                        }

                        deathTimer = 60;
                        break;
                }
            }
        }

        public EnemyAegis(Level level, TextureSprite self) : base(level, self)
        {
            self.AddTextures(level, "Enemies\\Aegis\\", new string[] {
                "sprShootTop_97x195_strip7",

                "sprShootMiddle_strip7",

                "sprShootBottom_97x195_strip7",

                "sprChargeStart_strip11",

                "sprChargeLoop_strip6",

                "sprChargeShot_strip4",

                "sprChargeShotKnockback_strip5",

                "sprKnockbackRecover_strip2",

                "defeatPart1_strip3",

                "defeatPart2_strip5",

                "defeatPart3_strip6",
            });

            // Solid-color shader used for hit flashes. CheckFlashing enables it only while
            // flashDelay is positive, and the defeat code switches its color between white and
            // red.
            self.SpriteRenderer.shader = new Shaders.FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();

            // The same rectangle becomes the single obstacle rectangle, and the sprite is added to
            // the level's obstacle list.
            self.SetCollisionDefinition(-28, -180, 48, 164);
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = self.collisionDefinition;
            self.ObstacleEnabled = true;
            level.AddToObstacleList(self);

            // Eighteen slots, 0 to 17, which the code refers to by number. Slot 0 is the resting
            // pose, 1 is walking, 2 plays on being flipped, 3 is the only slot during which
            // bullets deal damage, and 4 is the recovery that leads into the megabeam. Slots 7 to
            // 9 are the three shot heights, 10 to 14 are handled by Megabeaming, and 15 to 17 are
            // the named defeat parts.
            self.CreateAnimations(level, 18);

            //0
            self.DefineAnimation(1, -1, 0, 0.12f, -1);

            //1
            self.DefineAnimation(6, -1, 0, 0.12f, -1);

            //2
            self.DefineAnimation(4, 0, 0, 0.12f, 3);

            //3
            self.DefineAnimation(2, -1, 0, 0.12f, -1);

            //4
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "shieldRecover");

            //5
            self.DefineAnimation(11, 0, 0, 0.03f, 6);

            //6
            self.DefineAnimation(11, 0, 0, 0.03f, -1);

            //7
            self.DefineAnimation(7, 0, 0, 0.12f, -1);

            //8
            self.DefineAnimation(7, 0, 0, 0.12f, -1);

            //9
            self.DefineAnimation(7, 0, 0, 0.12f, -1);

            //10
            self.DefineAnimation(11, 0, 0, 0.06f, -1);

            //11
            self.DefineAnimation(6, 1, 0, 0.06f, -1);

            //12
            self.DefineAnimation(4, 0, 0, 0.12f, -1);

            //13
            self.DefineAnimation(5, 0, 0, 0.12f, -1);

            //14
            self.DefineAnimation(2, 0, 0, 0.12f, -1);

            //15
            self.DefineAnimation(3, 0, 0, 0.06f, -1, "defeatPart1");

            //16
            self.DefineAnimation(5, 0, 0, 0.06f, -1, "defeatPart2");

            //17
            self.DefineAnimation(6, 0, 0, 0.06f, -1, "defeatPart3");

            // Cached so that the state code and the IAnimationController methods drive the same
            // animator.
            anims = self.Animator;

            movementType = "EnemyAegis";
            health = 12;
            previousHealth = health;
            enemyDamage = 20; //DON'T CHANGE THIS PLZ
            itemName = "BLUE_ISH";
            dropChance = 50;

            // None has no entry case, so this only sets the field, and the enemy then waits for
            // the trigger rectangle.
            State = Action.None;

            attackPattern = 0;

            // State is still None here, so this resolves to Reflect. The Coward case in the setter
            // does not change bulletCollision later.
            bulletCollision = State == Action.Coward ? BulletCollisionType.Nothing : BulletCollisionType.Reflect;

            effectColorList = new List<Color>() {
                new Color(103, 140, 150),		// Moon
			    new Color(81, 80, 102),			// Midnight
			    new Color(255, 252, 230),		// Glimmer
			    new Color(24, 22, 20)			// Charcoal
		    };
        }
        /// <summary>
        /// Runs the basic constructor first and then reads the unnamed arguments: an optional
        /// leading "coward" flag, the defeat event name, and an optional "true" that enables small
        /// bolts.
        /// </summary>
        public EnemyAegis(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // Default from a named argument; a third unnamed argument in the default case
            // overrides it.
            shootSmallBolts = args.GetMaybe<bool>("shootSmallBolts").OrElse(false);

            switch (args.UnnamedArgs.Length) {
                case 0:
                    {
                        break;
                    }

                case 1:
                    {
                        if (args[0] == "coward")
                        {
                            State = Action.Coward;
                            args = (Arguments) args.Skip(1).ToArray();
                        }
                        // The first remaining unnamed argument names the defeat event, which is
                        // registered with the sprite handler as a custom event.
                        eventOnDefeat = args[0];
                        _spriteHandler.AddCustomEvent(eventOnDefeat);
                        break;
                    }

                default:
                    {
                        // Example: unnamed arguments "coward", "bossDone", "true" give State
                        // Coward, eventOnDefeat "bossDone" and shootSmallBolts true. Without
                        // "coward", the event name is the first argument instead.
                        if (args[0] == "coward") {
                            State = Action.Coward;
                            args = (Arguments) args.Skip(1).ToArray();
                        }
                        eventOnDefeat = args[0];
                        if (args.UnnamedArgs.Length > 1) {
                            // Any value other than the exact string "true" turns small bolts off,
                            // even if the named argument enabled them.
                            shootSmallBolts = args[1] == "true";
                        }
                        _spriteHandler.AddCustomEvent(eventOnDefeat);
                        break;
                    }
            }
        }

        /// <summary>
        /// Spin attacks decide whether the enemy flips, and every other bullet matters only while
        /// Flipped. Whatever the bullet type, a hit on a Coward starts the defeat event, and the
        /// base class still processes the hit.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (bullet.bulletType == BulletType.HeroSpinAttack)
            {
                if (State != Action.Coward && State != Action.Defeat)
                {
                    // Animations 2 to 4 cover being flipped and recovering. A spin during them, or
                    // during the megabeam, only ricochets.
                    bool blocking = anims.CurrentAnimation == 2 || anims.CurrentAnimation == 3 || anims.CurrentAnimation == 4;
                    if (!blocking && State != Action.Megabeaming) {
                        State = Action.Flipped;
                        // Snapshot for the recovery check in MakeMoves' Flipped case.
                        previousHealth = health;

                        SetShakeAmount(4, 0, true);

                        AudioManager.PlaySound("EnemyAegisHit", "sndHit");

                        // Seven ticks of flash, but CheckFlashing decrements before testing, so
                        // the shader shows for six ticks.
                        flashDelay = 7;
                    } else {
                        SetShakeAmount(4, 0, true);

                        AudioManager.PlaySound("EnemyAegisRicochet", "ricochet");

                        // This tint is raised back toward white by Update, 10 per channel per
                        // tick. Red goes from 173 to 253 in eight ticks, and green from 230 to 250
                        // in two.
                        tintTimer = 7;
                        self.Tint = new Color(173, 230, 255);
                    }
                }
            }
            else
            {
                if (State == Action.Flipped) {
                    // Destroy, so that bullets are absorbed rather than reflected while flipped.
                    bulletCollision = BulletCollisionType.Destroy;

                    CreatePixelParticle(bullet.self.X, bullet.self.Y, bullet.Angle + 180.ToRadians(), 35, 8, 8, bullet.pixelColorList);

                    if (health > 0) {
                        // Damage only counts during animation 3. Hits during the other flipped
                        // animations still produce the particles and hit feedback below.
                        if (anims.CurrentAnimation == 3) {
                            health -= damage;
                        }

                        // Dropping to zero or below enters Defeat, whose setter queues the event
                        // and starts the death sequence.
                        if (health <= 0) {
                            State = Action.Defeat;
                        } else {
                            AudioManager.PlaySound("EnemyAegisHitFlipped", "sndHit");
                            SetShakeAmount(3, 0, true);
                            flashDelay = 7;

                            CreateHitSteamEffect(bullet.self.X, bullet.self.Y - 32, bullet.Angle, 180, 2, 8, null, 99999, -1);
                        }
                    }
                }
                else {
                    // Outside Flipped, ordinary bullets bounce off.
                    bulletCollision = BulletCollisionType.Reflect;
                }
            }

            // A Coward starts the event on a hit of any type, including a spin attack, which the
            // branch above otherwise ignores in this state.
            if (State == Action.Coward)
            {
                StartEvent(eventOnDefeat);
            }

            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// Only "Walking" and "Idle" are recognised, and any other string leaves the state
        /// unchanged. Walking set this way keeps the previous targetX.
        /// </summary>
        public void SetStatus(string status) {
            switch (status) {
                case "Walking":
                    State = Action.Walking;
                    break;
                case "Idle":
                    State = Action.Idle;
                    break;
            }
        }
        /// <summary>
        /// Copies the sequence into a new array, read by lightning balls fired later.
        /// </summary>
        public void SetTintLayers(IEnumerable<string> layers) {
            layerNamesToTint = layers.ToArray();
        }
        /// <summary>
        /// Starts walking toward x. MakeMoves moves the enemy one pixel every third tick and
        /// switches to Shooting or Idle on arrival.
        /// </summary>
        public void GoToX(int x) {
            targetX = x;
            State = Action.Walking;
        }

        /// <summary>
        /// Per-tick driver. State logic, flashing and timers run only while active, but the
        /// lightning ball's deletion check and trail effects run regardless of active.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (active) {
                MakeMoves();

                CheckFlashing();
                UpdateTimer();

                // Fades the tint toward white: each channel below 245 gains 10 per tick. Example:
                // after a shot sets (0, 128, 255), red reaches 250 in 25 ticks and green reaches
                // 248 in 12, and then both stop rising.
                if (self.Tint.R < 245)
                {
                    self.AddTintR(10);
                    if (self.Tint.R > 255)
                    {
                        self.SetTintR(255);
                    }
                }

                if (self.Tint.G < 245)
                {
                    self.AddTintG(10);
                    if (self.Tint.G > 255)
                    {
                        self.SetTintG(255);
                    }
                }

                if (self.Tint.B < 245)
                {
                    self.AddTintB(10);
                    if (self.Tint.B > 255)
                    {
                        self.SetTintB(255);
                    }
                }
            }

            if (sprLightningBall != null)
            {
                if (sprLightningBall.ShouldDelete())
                {
                    // Dropping the reference stops the trail effects, and TimesFired counts the
                    // ball as finished.
                    sprLightningBall = null;
                    TimesFired++;
                }
                else
                {
                    // persistentTimer only advances while the enemy is active and not None, and
                    // the trail follows that clock. A sparkle appears every 5 ticks, dust above
                    // the ball every 10, and dust below it every 20.
                    if (persistentTimer % 5 == 0 || persistentTimer % 15 == 0)
                    {
                        var sprSparkle1 = new TextureSprite(_spriteHandler, 36, 36, "Bullets\\sprLightningBall_36x36_strip9");
                        sprSparkle1.LoadTexture();
                        sprSparkle1.setOriginMiddle();

                        sprSparkle1.CreateAnimations(level, 1);
                        sprSparkle1.DefineAnimation(4, -1, 0, 0.06f, -1);

                        sprSparkle1.Alpha = 0.8f;
                        // Each sparkle fades out and destroys itself, so none of them need
                        // tracking here.
                        sprSparkle1.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.02f, sprSparkle1));

                        sprSparkle1.X = sprLightningBall.X - Utility.Randomize(48);
                        sprSparkle1.Y = sprLightningBall.Y + 48 - Utility.Randomize(96);

                        level.spriteLayer.AddSprite(sprSparkle1);
                    }

                    if (persistentTimer % 10 == 0) {
                        level.effects.CreateDustEffect(sprLightningBall.X - Utility.Randomize(48), sprLightningBall.Y - 64, 0, level.spriteLayer, 0.005f, 0, 0, 0, 0, 1, 1);
                    }

                    if (persistentTimer % 20 == 0)
                    {
                        level.effects.CreateDustEffect(sprLightningBall.X - Utility.Randomize(48), sprLightningBall.Y + 64, 0, level.spriteLayer, 0.005f, 0, 0, 0, 0, 1, 1);
                    }
                }
            }

            base.Update(parent);
        }

        /// <summary>
        /// One tick of per-state behaviour. The state changes made here are the trigger, arrival
        /// from walking, recovery into the megabeam, and the walk that follows it; hits change
        /// state in bulletDamage instead.
        /// </summary>
        private void MakeMoves()
        {
            switch (State)
            {
                case Action.None:
                    #region none
                    // definedRectangles[0] is both the trigger area and the bounds given to the
                    // bolts and the lightning ball. The null check keeps the enemy in None until
                    // the rectangles exist.
                    if (self.definedRectangles != null && level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                    {
                        if (shootSmallBolts) {
                            State = Action.Shooting;
                        } else {
                            State = Action.Idle;
                        }
                    }
                    #endregion
                    break;
                case Action.Idle:
                    #region idle
                    // Called every tick. Idle has no exit here, so only hits, SetStatus and GoToX
                    // leave it.
                    anims.setAnimation(0);
                    #endregion
                    break;
                case Action.Walking:
                    #region walking
                    // While a Shooting timer is still running, the walker keeps the resting pose
                    // and does not move.
                    if (timer > 0)
                    {
                        anims.PlayAnimation(0, false);
                        break;
                    }

                    // Makes sure animation 1, the walk cycle, is current.
                    if (anims.CurrentAnimation != 1)
                    {
                        anims.PlayAnimation(1);
                    }

                    if (anims.CurrentAnimation != 1)
                    {
                        anims.setAnimation(1);
                    }

                    // One pixel every third tick. Example: GoToX(X - 128) arrives after about 384
                    // ticks.
                    if (targetX != -1 && persistentTimer % 3 == 0)
                    {
                        // Moving left uses no flip and moving right flips horizontally, which also
                        // sets the facing later used for shots.
                        if (targetX < self.X)
                        {
                            self.X -= 1;
                            self.flipped = SpriteEffects.None;

                            if (self.X <= targetX)
                            {
                                if (shootSmallBolts) {
                                    State = Action.Shooting;
                                } else {
                                    State = Action.Idle;
                                }
                            }
                        }
                        else
                        {
                            // This branch is also taken when the enemy is already at targetX, so
                            // it then steps one pixel right and stops at once.
                            self.X += 1;
                            self.flipped = SpriteEffects.FlipHorizontally;

                            if (self.X >= targetX)
                            {
                                if (shootSmallBolts) {
                                    State = Action.Shooting;
                                } else {
                                    State = Action.Idle;
                                }
                            }
                        }
                    }
                    #endregion
                    break;
                case Action.Flipped:
                    #region flipped
                    // Health starts at 12, so recovery can trigger at 9, 6 or 3 once damage has
                    // landed since the flip. Example: three 1-damage hits take health from 12 to
                    // 9, which starts animation 4. A hit that skips past a multiple of three
                    // delays recovery until a later one.
                    if (health % 3 == 0 && health != previousHealth)
                    {
                        anims.PlayAnimation(4);
                    }

                    // Finishing the recovery animation is the only path into Megabeaming.
                    if (anims.CurrentAnimation == 4 && anims.AnimationFinished)
                    {
                        State = Action.Megabeaming;
                    }
                    #endregion
                    break;
                case Action.Shooting:
                    #region shooting
                    // Starts a new shot animation every 70 ticks.
                    if (timer <= 0)
                    {
                        SetFiringSequence();
                        timer = 70;
                    }

                    // The bolt leaves on frame 4 of the shot animation. firedShot resets on any
                    // other frame so that the next animation can fire again.
                    if (anims.CurrentFrame == 4)
                    {
                        if (!firedShot)
                        {
                            FireBullet(8);
                            firedShot = true;

                            // Blue tint on firing, which Update fades back toward white.
                            self.Tint = new Color(0, 128, 255);

                            // The shake direction follows the enemy's facing.
                            if (self.flipped == SpriteEffects.None) {
                                SetShakeAmount(3, 0, false);
                            } else {
                                SetShakeAmount(-3, 0, false);
                            }
                        }
                    }
                    else
                    {
                        firedShot = false;
                    }

                    // Returns to the resting pose between shots until the timer starts the next
                    // one.
                    if (anims.AnimationFinished)
                    {
                        anims.PlayAnimation(0);
                    }
                    #endregion
                    break;
                case Action.Defeat:
                    #region defeat
                    // Each defeat part advances only after its animation has finished, and its
                    // timer counts from then.
                    if (anims.AnimationFinished)
                    {
                        switch (anims.AnimationPlaying)
                        {
                            case "defeatPart1":
                                #region part1

                                if (deathExplodeTimer > 0)
                                {
                                    // Explosion phase: every tenth tick brings a small blast with
                                    // a flash and a shake, and reaching zero moves on to part 2.
                                    deathExplodeTimer--;

                                    if (deathExplodeTimer <= 0)
                                    {
                                        FullColorShader shader = self.SpriteRenderer.shader as FullColorShader;
                                        shader.SetColor(Color.Red);
                                        // Red shader flash for the shield break, replacing the
                                        // white color set on entering Defeat.
                                        flashDelay = 7;

                                        SetShakeAmount(6, 0, true);

                                        AudioManager.PlaySound("EnemyAegisDefeatPart1", "shieldBreak1");

                                        AudioManager.PlaySound("EnemyAegisDefeatPart1", "sndExplodeBig");

                                        // Part 2 waits 60 ticks after its animation finishes.
                                        deathTimer = 60;

                                        anims.setAnimation("defeatPart2");
                                        level.cam.SetShakeAmount(3, 0.5f);
                                        level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.5f, 0.05f);
                                        for (int i = 0; i < 3; i++)
                                        {
                                            // Explosions land around the upper body, at X+16 minus
                                            // a random amount and 92 pixels above Y minus a random
                                            // amount.
                                            level.effects.CreateExplosionEffect(self.X + 16 - Utility.Randomize(32), self.Y - 92 - Utility.Randomize(64), self.Layer);
                                        }
                                    }
                                    else
                                    {
                                        if (deathExplodeTimer % 10 == 0) {
                                            flashDelay = 3;
                                            SetShakeAmount(3, 0, true);

                                            AudioManager.PlaySound("EnemyAegisExplode", "explode");

                                            level.effects.CreateExplosionEffect(self.X + 16 - Utility.Randomize(32), self.Y - 92 - Utility.Randomize(64), self.Layer);
                                        }
                                    }
                                }

                                #endregion
                                break;
                            case "defeatPart2":
                                #region part2
                                // Counts down the 60 ticks set at the end of part 1.
                                deathTimer--;

                                if (deathTimer <= 0)
                                {
                                    deathTimer = 90;
                                    anims.setAnimation("defeatPart3");

                                    AudioManager.PlaySound("EnemyAegisDefeatPart2", "shieldBreak2");

                                    level.cam.SetShakeAmount(4, 0.5f);
                                    //Blow up other shield pieces
                                    deathTimer = 60;
                                    // deathTimer ends this block at 60, so part 3 also waits 60
                                    // ticks after its animation finishes.
                                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.025f);

                                    SetShakeAmount(3, 0, true);

                                    // Four pieces, using the ShieldParts textures 1 to 4, are
                                    // thrown from the enemy's center.
                                    for (int i = 1; i < 5; i++)
                                    {
                                        var shieldPiece = TextureSprite.CreateSprite(level, "Enemies\\Aegis\\ShieldParts\\" + i, 28, 59, self.X, self.CenterY, self.Layer);
                                        shieldPiece.setOriginMiddle();
                                        shieldPiece.SetCollisionDefinition(-15, -15, 30, 30);
                                        // The launch angle is 190 degrees plus a random amount, or
                                        // 305 plus a random amount when flipped. A speed of 5 plus
                                        // a random amount is then turned into x and y velocity.
                                        float angle = (190 + Utility.Randomize(45)).ToRadians();

                                        if (self.IsFlipped)
                                        {
                                            angle = (305 + Utility.Randomize(45)).ToRadians();
                                        }

                                        var moveAmount = Geometry.ToVector(5f + Utility.Randomize(3f), angle);

                                        var pMove = new ParticleMovement(level, shieldPiece, true, moveAmount.X, moveAmount.Y, Utility.Randomize(0.5f), 0.12f);
                                        pMove.bounceFromGround = true;
                                        pMove.grav.active = true;
                                        // Gravity starts from the launch vertical speed. The
                                        // pieces bounce off the ground while ignoring obstacles,
                                        // and friction slows their horizontal drift.
                                        pMove.grav.PullDelay = pMove.grav.MaxPull = 0.3f;
                                        pMove.grav.force = pMove.vspeed;
                                        pMove.grav.FloatingPointPrecision = true;
                                        pMove.grav.Bounce = true;
                                        pMove.grav.RecalculateDetectors(shieldPiece);
                                        pMove.IgnoreObstacles = true;

                                        pMove.rotateSpeed = -10f + Utility.Randomize(20f);
                                        pMove.frictionX = 0.02f;

                                        shieldPiece.AddAnimator(pMove);

                                        // Each piece waits 120 steps, then fades out and destroys
                                        // itself.
                                        var kill = new FadeOutAndDestroy(level, shieldPiece, 0.01f) { delaySteps = 120 };
                                        shieldPiece.AddAnimator(kill);
                                    }
                                }
                                #endregion
                                break;
                            case "defeatPart3":
                                #region part3

                                deathTimer--;

                                if (deathTimer <= 0)
                                {
                                    // Final step: the sprite is destroyed, and ten explosions are
                                    // spread from its position up to 195 pixels above.
                                    self.destroy();

                                    AudioManager.PlaySound("EnemyAegisDeath", "sndExplosionSmall2");

                                    //Blow even more stuff up!
                                    level.cam.SetShakeAmount(5, 0.5f);
                                    for (int i = 0; i < 10; i++)
                                    {
                                        level.effects.CreateExplosionEffect(self.X + 16 - Utility.Randomize(32), self.Y - Utility.Randomize(195), level.spriteLayer);
                                    }

                                    break;
                                }

                                #endregion
                                break;
                        }
                    }
                    #endregion
                    break;
                case Action.Megabeaming:
                    #region megabeaming
                    // The charge timer runs only during the two charge animations. It is refilled
                    // from a maximum that drops by 0.02 each time, with a floor of 1.
                    if (anims.CurrentAnimation == 10 || anims.CurrentAnimation == 11)
                    {
                        if (chargeTimer > 0)
                        {
                            chargeTimer--;

                            if (chargeTimer <= 0)
                            {
                                chargeTimerMax -= 0.02f;
                                if (chargeTimerMax <= 1)
                                {
                                    chargeTimerMax = 1;
                                }

                                chargeTimer = Utility.Floor(chargeTimerMax);
                            }
                        }
                    }

                    // During animation 13 the enemy slides one pixel per tick, leftward when
                    // flipped and rightward otherwise.
                    if (anims.CurrentAnimation == 13)
                    {
                        if (self.flipped == SpriteEffects.FlipHorizontally)
                        {
                            self.X -= 1;
                        }
                        else
                        {
                            self.X += 1;
                        }
                    }

                    if (anims.AnimationFinished)
                    {
                        switch (anims.CurrentAnimation)
                        {
                            case 10://Start charging
                                anims.setAnimation(11);

                                // The charge effect sits 24 pixels to the enemy's left when
                                // unflipped and to its right when flipped, and fades in from alpha
                                // 0. Its zOrder puts it above the beam.
                                sprCharge = TextureSprite.CreateSprite(level, "Effects\\sprLightningCharge_46x57_strip17", 46, 57, self.X - 24, self.Y - 96, self.Layer);
                                sprCharge.AddAnimator(new FadeIn(level, sprCharge, 0.01f, 0.75f));
                                sprCharge.Alpha = 0;

                                sprCharge.CreateAnimations(level, 1);
                                sprCharge.DefineAnimation(17, -1, 12, 0.06f, -1);
                                sprCharge.setOriginMiddle();
                                sprCharge.zOrder = 10000;

                                if (self.IsFlipped)
                                {
                                    sprCharge.IsFlipped = true;
                                    sprCharge.SetPosition(self.X + 24, self.Y - 96);
                                }

                                // The beam is created at X+24 and moved to X-24 when the enemy is
                                // unflipped, so it always ends up on the charge's side. Its origin
                                // (0, 36) anchors the left edge at mid-height.
                                sprConvergeBeam = TextureSprite.CreateSprite(level, "Effects\\sprConvergeBeamLoop_70x72_strip13", 70, 72, self.X + 24, self.Y - 104, self.Layer);

                                sprConvergeBeam.CreateAnimations(level, 1);
                                sprConvergeBeam.DefineAnimation(13, -1, 6, 0.1f, -1);
                                sprConvergeBeam.origin = new Vector2(0, 36f);
                                sprConvergeBeam.zOrder = 5000;

                                if (!self.IsFlipped)
                                {
                                    sprConvergeBeam.IsFlipped = true;
                                    sprConvergeBeam.SetPosition(self.X - 24, self.Y - 104);
                                }

                                break;
                            case 11://Charge sequence finished. Lock in spot and attack!
                                // Both effect sprites are destroyed and nulled before the ball
                                // launches, so the next megabeam creates fresh ones.
                                AudioManager.stopSound("sndChargeShot");
                                sprCharge.destroy();
                                sprCharge = null;
                                sprConvergeBeam.destroy();
                                sprConvergeBeam = null;

                                ShootLightningBall();

                                anims.setAnimation(13);
                                // The charge timers restart at 6 for the next megabeam rather than
                                // at the initial 10.
                                chargeTimerMax = 6;
                                chargeTimer = 6;
                                break;
                            case 13:
                                anims.setAnimation(14);
                                break;
                            // After the shot, the attack pattern restarts and the enemy walks 128
                            // pixels, rightward when flipped and leftward otherwise. Arrival then
                            // returns it to Shooting or Idle.
                            case 12:
                            case 14://Move back to idle state
                                shotsFired = 0;
                                attackPattern = 0;

                                if (self.IsFlipped)
                                {
                                    GoToX(self.X + 128);
                                }
                                else
                                {
                                    GoToX(self.X - 128);
                                }
                                break;
                        }
                    }
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Builds the megabeam projectile 48 pixels in front of the enemy and 96 above Y. It gets
        /// acceleration, a rumble, a LightningBallMovement bounded by the trigger rectangle, shared
        /// camera focus with the hero and a tint source. The stored reference lets Update add trail
        /// effects and count the ball once it is deleted.
        /// </summary>
        private void ShootLightningBall()
        {
            sprLightningBall = new TextureSprite(_spriteHandler, 150, 157, "Enemies\\Aegis\\sprLightningBall_150x157_strip8");
            sprLightningBall.LoadTexture();
            sprLightningBall.setOriginMiddle();
            sprLightningBall.collisionDefinition = new Rectangle(-64, -64, 128, 128);

            sprLightningBall.spriteID = self.spriteID + "LightningBullet" + bulletNumber;
            ++bulletNumber;

            sprLightningBall.CreateAnimations(level, 1);
            sprLightningBall.DefineAnimation(8, -1, 0, 0.08f, -1);

            if (!self.IsFlipped)
            {
                sprLightningBall.X = self.X - 48;
            }
            else
            {
                sprLightningBall.X = self.X + 48;
            }

            sprLightningBall.Y = self.Y - 96;

            // Heads right at 0 radians when flipped and left at 180 degrees otherwise, matching
            // the side the ball spawned on.
            float angle = self.IsFlipped ? (0).ToRadians() : Geometry.Rad(180);
            var bMove = new EnemyBulletMovement(level, sprLightningBall, 0, angle, 999, effectColorList)
            {
                IgnoreWallCollisions = true,
                InvulnerableToPunch = true,
                lightningDamage = 10
            };
            sprLightningBall.AddAnimator(bMove);

            sprLightningBall.AddAnimator(new AcceleratedMovement(level, sprLightningBall, 0, angle, 0.1f, 6));
            sprLightningBall.AddAnimator(new RumbleMovement(level, sprLightningBall, 640f));

            sprLightningBall.AddAnimator(new LightningBallMovement(level, sprLightningBall, self.definedRectangles[0]));
            sprLightningBall.AddToLayer(level.spriteLayer);

            level.heroMove.focusPoint.AddSharedFocusTextureSprite(sprLightningBall);

            // The tint source receives layerNamesToTint and a 1024-pixel square centered on the
            // launch point.
            TintSourceMovement tintMove = new TintSourceMovement(level, sprLightningBall, 128, 128, 255, "energyball", 0, layerNamesToTint, new Rectangle(sprLightningBall.X - 512, sprLightningBall.Y - 512, 1024, 1024), 10);

            sprLightningBall.AddAnimator(tintMove);
            sprLightningBall.zOrder = 9999;

            AudioManager.PlaySound("EnemyAegisShootLightningBall", "sndChargedShotFire");

            // The particle burst points the same way the ball travels.
            if (self.flipped == SpriteEffects.None)
            {
                level.effects.CreatePixelParticleEffect(sprLightningBall.X, sprLightningBall.Y, 25, (180).ToRadians(), 35, 16, effectColorList, 1, 4, 0.1f, 0.02f, 0.0f, 0, 2, 0);
            }
            else
            {
                level.effects.CreatePixelParticleEffect(sprLightningBall.X, sprLightningBall.Y, 25, (0).ToRadians(), 35, 16, effectColorList, 1, 4, 0.15f, 0.02f, 0.0f, 0, 2, 0);
            }
        }

        /// <summary>
        /// Picks the next shot height. Pattern 0 fires heights 0, 1, 2 and moves to pattern 1;
        /// pattern 1 fires 1, 2, 1 and moves to 2; pattern 2 fires 0, 1, 2 and wraps to 0. Any
        /// other pattern value fires height 1 and keeps counting without ever advancing.
        /// </summary>
        private void SetFiringSequence()
        {
            bool resetPattern = false;
            int animToPlay = 0;

            switch (attackPattern)
            {
                case 0:
                    switch (shotsFired)
                    {
                        case 0:
                            animToPlay = 0;
                            break;
                        case 1:
                            animToPlay = 1;
                            break;
                        case 2:
                            animToPlay = 2;
                            resetPattern = true;
                            attackPattern++;
                            break;
                    }
                    break;
                case 1:
                    switch (shotsFired)
                    {
                        case 0:
                            animToPlay = 1;
                            break;
                        case 1:
                            animToPlay = 2;
                            break;
                        case 2:
                            animToPlay = 1;
                            resetPattern = true;
                            attackPattern++;
                            break;
                    }
                    break;
                case 2:
                    switch (shotsFired)
                    {
                        case 0:
                            animToPlay = 0;
                            break;
                        case 1:
                            animToPlay = 1;
                            break;
                        case 2:
                            animToPlay = 2;
                            resetPattern = true;
                            attackPattern = 0;
                            break;
                    }
                    break;
                default:
                    animToPlay = 1;
                    break;
            }

            // The third shot resets the count, so the next call starts the new pattern from its
            // first shot.
            if (resetPattern)
            {
                shotsFired = 0;
            }
            else
            {
                shotsFired++;
            }

            // Height 0 is the highest shot at Y-128, 1 is the middle at Y-96, and 2 is the lowest
            // at Y-58.
            switch (animToPlay)
            {
                case 0:
                    anims.PlayAnimation(7, false);
                    bulletOffsetY = -128;
                    break;
                case 1:
                    anims.PlayAnimation(8, false);
                    bulletOffsetY = -96;
                    break;
                case 2:
                    anims.PlayAnimation(9, false);
                    bulletOffsetY = -58;
                    break;
            }
        }

        /// <summary>
        /// Spawns one small bolt. xOffset pushes it further in front: with 8 it starts 26 pixels
        /// from the enemy's X.
        /// </summary>
        private void FireBullet(int xOffset)
        {
            var sprBullet = new TextureSprite(_spriteHandler, 36, 36, "Bullets\\sprLightningBall_36x36_strip9");
            sprBullet.LoadTexture();
            sprBullet.setOriginMiddle();
            sprBullet.collisionDefinition = new Rectangle(-12, -12, 24, 24);

            sprBullet.spriteID = self.spriteID + "Bullet" + bulletNumber;
            ++bulletNumber;

            sprBullet.CreateAnimations(level, 1);
            sprBullet.DefineAnimation(4, -1, 0, 0.06f, -1);

            if (!self.IsFlipped)
            {
                sprBullet.X = self.X - (18 + xOffset);
            }
            else
            {
                sprBullet.X = self.X + (18 + xOffset);
            }

            var hero = level.hero;
            // When the enemy is off-screen, the bolt spawns 32 pixels past the camera edge on the
            // enemy's side of the hero, so it flies into view. When the enemy is on-screen, it
            // gets a muzzle particle burst instead.
            if (!self.IsInsideView(level))
            {
                Rectangle cameraRect = level.cam.ViewRect;

                if (hero.X < self.X)
                {
                    sprBullet.X = cameraRect.Right + 32;
                }
                else
                {
                    sprBullet.X = cameraRect.Left - 32;
                }
            }
            else
            {
                if (!self.IsFlipped)
                {
                    level.effects.CreatePixelParticleEffect(sprBullet.X, sprBullet.Y, 25, (180).ToRadians(), 35, 16, effectColorList, 1, 4, 0.1f, 0.02f, 0.0f, 0, 2, 0);
                }
                else
                {
                    level.effects.CreatePixelParticleEffect(sprBullet.X, sprBullet.Y, 25, (0).ToRadians(), 35, 16, effectColorList, 1, 4, 0.15f, 0.02f, 0.0f, 0, 2, 0);
                }
            }

            // Y is set after the X logic, so it uses the height chosen by SetFiringSequence in
            // either case.
            sprBullet.Y = self.Y + bulletOffsetY;

            float angle = self.IsFlipped ? Geometry.Rad(0) : Geometry.Rad(180);
            var bMove = new EnemyBulletMovement(level, sprBullet, 2, angle, 15, effectColorList)
            {
                IgnoreWallCollisions = true,
                InvulnerableToPunch = true,
                lightningDamage = 10
            };
            sprBullet.AddAnimator(bMove);
            // Gets the trigger rectangle as the bounds for its deletion animator.
            sprBullet.AddAnimator(new DeleteOutsideRectAndView(level, sprBullet, self.definedRectangles[0]));
            sprBullet.AddToLayer(level.spriteLayer);
            // Adds a vertical sine wobble on top of the straight travel.
            sprBullet.AddAnimator(new VerticalSinWaveMovement(_spriteHandler, sprBullet, 0.1f, 16));
            sprBullet.zOrder = 9999;

            AudioManager.PlaySound("EnemyAegisFireBullet", "sndLaser01");
        }

        /// <summary>
        /// A flashDelay of 7 gives six ticks with the shader on; the tick that reaches 0 switches
        /// it off.
        /// </summary>
        private void CheckFlashing()
        {
            if (flashDelay > 0)
            {
                --flashDelay;

                self.SpriteRenderer.SetUseEffect(flashDelay > 0);
            }
        }
        /// <summary>
        /// Neither timer runs before the enemy leaves None. timer stops at 0, while persistentTimer
        /// keeps growing.
        /// </summary>
        private void UpdateTimer()
        {
            if (State != Action.None)
            {
                if (timer > 0)
                {
                    --timer;
                }

                ++persistentTimer;
            }
        }

        /// <summary>
        /// External animation hooks: RestoreAnimation returns to the resting pose and
        /// PlayWalkingAnimation to the walk cycle, without changing State.
        /// </summary>
        public void RestoreAnimation()
        {
            anims.PlayAnimation(0);
        }

        public void PlayWalkingAnimation()
        {
            anims.PlayAnimation(1);
        }
    }
}
