/*
 * Lets a sprite be picked up, carried, aimed and thrown by the hero, taken by enemies, and then
 * flown as a projectile that hits walls and damages enemies. Update runs once per frame and has
 * two branches. When the item is loose, it moves a thrown item, resolves ceiling, floor and side
 * hits, damages enemies and may hand the item to an enemy. When the hero carries it, it computes
 * the aim angle, keeps the item at the carry offset and carries out a queued drop or throw through
 * Drop. Hero pickup goes through PickUpByHero, which shifts hero and item until they fit before
 * committing. The throw flags, the pickup flags and the hero movement's carrying fields are shared
 * by all these paths.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.ItemMovements
{
    public class PickUpItem : SpriteAnimator, ICarryItem, ICanGrab, IPulledByWeb
    {
        /// <summary>
        /// Loose thrown motion in Update only applies while this is true, so a non-throwable item
        /// that is flagged as thrown still gets no horizontal movement.
        /// </summary>
        public bool throwable = false;
        /// <summary>
        /// A pending drop request, set by DropNow, Throw or the auto-drop, and read only in the
        /// carried branch of Update. Update clears it at the end of every active frame, so a
        /// request that is not handled in that frame is lost.
        /// </summary>
        public bool dropNow = false;
        /// <summary>
        /// Read together with PlayerThrown and EnemyThrown as a third way to enable thrown motion.
        /// </summary>
        public bool thrown = false;
        public bool isPickedUp = false;
        public bool heroPickedUp = false;
        /// <summary>
        /// When set, a thrown item is destroyed on a ceiling, floor or side hit, or after damaging
        /// an enemy, instead of stopping or bouncing.
        /// </summary>
        public bool destroyOnImpact = false;
        /// <summary>
        /// When set, side walls reverse the X velocity at half speed and ceilings flag a bounce
        /// instead of zeroing velocity; a bounce also restores Gravity.MaxPull from OrigPull.
        /// </summary>
        public bool canBounce = false;
        /// <summary>
        /// Skips every wall, ceiling and floor check in the loose branch: the item is placed
        /// straight at posX and the landing check is not run.
        /// </summary>
        public bool ignoreWallCollisions = false;
        public bool ignorePlayerMustBeAbove = false;
        /// <summary>
        /// Reset at the start of every active Update and set by any ceiling, floor or side hit
        /// during that frame.
        /// </summary>
        public bool collisionWithWall = false;
        public bool overlappedPlayer = false;
        /// <summary>
        /// Set after damaging an enemy unless CanHitMultipleEnemies is set, and it blocks further
        /// damage from then on. Landing, pickup and PerformPlayerReflect clear it.
        /// </summary>
        public bool overlappedEnemy = false;
        public bool CanHitMultipleEnemies = false;
        /// <summary>
        /// Reset each frame, then set by any collision, landing or enemy hit during that frame.
        /// </summary>
        public bool Bounced = false;
        public bool CanBePickedUp = false;
        public bool CanBeGrappled = false;
        public bool IsGripGlovesRequired = false;

        /// <summary>
        /// Frames left before a carried item may be dropped or thrown. Pickup sets it to 2, and
        /// Update counts it down by one per frame.
        /// </summary>
        public int throwCooldown = 0;
        public int deflectCooldown = 0;
        public int HeroDamage = 0;
        /// <summary>
        /// Must be above zero for a thrown item to damage an enemy in HitEnemy, and it is passed on
        /// as the damage amount.
        /// </summary>
        public int EnemyDamage = 0;

        /// <summary>
        /// Per-frame amount that moves the thrown X velocity toward zero; zero disables it.
        /// </summary>
        public float friction = 0.0f;
        /// <summary>
        /// Last pad direction. It is reused when no direction is held; mouse and stick aiming do
        /// not update it.
        /// </summary>
        protected float lastAimAngle = 0.0f;

        public string collisionSound = null;
        public DestroyEffectType destroyEffect = DestroyEffectType.None;
        public CollisionEffectType collisionEffect = CollisionEffectType.None;

        public Sprite thisItem;
        public Gravity grav;
        /// <summary>
        /// Horizontal position kept as a float, so fractional velocity builds up over frames; the
        /// sprite only receives its truncated integer value.
        /// </summary>
        public float posX = 0.0f;

        public AimType AimingType { get; protected set; }
        public float MaxAimLength { get; protected set; }
        public bool ForceAimArc { get; protected set; }

        public float AddedHeightOnPickup { get; protected set; }

        protected float aimAngle = 0.0f;
        protected float lastPosX = 0.0f;
        /// <summary>
        /// Base throw speed that Drop, Launch and PerformPlayerReflect scale; set through SpeedMax
        /// so the gravity fall cap follows it.
        /// </summary>
        protected float throwSpeedMax = 0.0f;

        protected int currentHealth = 0;
        protected int maxHealth = 0;

        /// <summary>
        /// Frames during which neither hero nor enemy may pick the item up: 30 after an enemy
        /// throw, 45 after a hero drop or launch.
        /// </summary>
        protected int pickUpDelay = 0;
        /// <summary>
        /// Chooses whether a carried item is drawn 3 or 1 z-steps above the hero.
        /// </summary>
        protected bool aboveHeroOnPickup = false;
        /// <summary>
        /// Set inside HitEnemy after the first hit and cleared again right after the hit pass, so
        /// it only limits hits within one HitEnemy call.
        /// </summary>
        protected bool overlappedEnemyThisLoop = false;
        protected bool enemyPickedUp = false;
        protected bool canEnemyPickUp;
        protected bool canPull = true;

        protected Sprite hero;
        protected Vector2 currentVelocity;
        protected PlatformMovement playerMovement;
        protected CameraMovement camera;
        protected SortedList<string, Sprite> enemList;

        public string heroCollisionSoundEffect = "";


        /// <summary>
        /// A value of -1 means no offset was given; the constructor then derives one from the
        /// sprite's collision height.
        /// </summary>
        protected int yOffsetOnPickup = -1;
        public int YOffsetOnPickup {
            get { return yOffsetOnPickup; }
            set { yOffsetOnPickup = value; }
        }

        public bool EnemyThrown { get; protected set; }
        private bool m_playerThrown;
        public bool PlayerThrown { get => m_playerThrown; protected set => m_playerThrown = value; } 
        public bool IsHeavy { get; protected set; }

        private bool justThrown = false;
        private bool dropGently = false;
        private bool collidedWithPlayerLastTurn;
        private bool _adjustAngleOnGrab = false;
        public bool AdjustAngleOnGrab {
            get => _adjustAngleOnGrab;
            set => _adjustAngleOnGrab = value;
        }

        private BaseEnemyMovement currentEnemyOwner;

        public float throwStrength = 1f;


        /// <summary>
        /// Cleared by Launch and Drop, and set again once the item is more than 24 pixels clear of
        /// the hero or on any collision effect. CanPickUp refuses while it is false, so a thrown
        /// item cannot be grabbed back at once.
        /// </summary>
        private bool exitedHeroRectAfterThrow;
        public bool ExitedHeroRectAfterThrow {
            get => exitedHeroRectAfterThrow;
            protected set => exitedHeroRectAfterThrow = value;
        }


        /// <summary>
        /// Pickup area relative to the sprite's destination rectangle. Rectangle.Empty means none
        /// is used, and CanPickUp then skips the area test.
        /// </summary>
        protected Rectangle customPickupRectDef = Rectangle.Empty;

        public int CarryOffsetX { get; set; }
        public int CarryOffsetY { get; set; }
        public bool SpriteIsBackwards { get; set; }

        public bool CanEnemyPickUp
        {
            get { return canEnemyPickUp; }
            set { canEnemyPickUp = value; }
        }

        public bool IsPickedUp
        {
            get { return isPickedUp; }
            set { isPickedUp = value; }
        }

        public float AimAngle
        {
            get { return aimAngle; }
            protected set { aimAngle = value; }
        }

        public int CurrentHealth
        {
            get { return currentHealth; }
            // Clamps to the range 0 to maxHealth: with maxHealth 1, setting 5 stores 1 and setting
            // -3 stores 0. Changing MaxHealth later does not re-clamp the stored value.
            set { currentHealth = Math.Max( Math.Min(value, maxHealth), 0 ); }
        }

        public int MaxHealth
        {
            get { return maxHealth; }
            set { maxHealth = value; }
        }

        public bool IsThrowable
        {
            get { return throwable; }
            set { throwable = value; }
        }

        public int WebPullHp { get; set; }

        /// <summary>
        /// Setting this also caps the gravity's fall speed, truncated to int, so 7.9 gives a cap of
        /// 7. It has no effect on gravity if grav is still null.
        /// </summary>
        public float SpeedMax
        {
            get { return throwSpeedMax; }
            set
            {
                throwSpeedMax = value;
                if (grav != null)
                {
                    grav.MaxFallSpeed = (int)throwSpeedMax;
                }
            }
        }

        public bool IsHeroPickedUp
        {
            get { return heroPickedUp; }
        }

        public bool MoveWithHero { get; set; }

        [Obsolete]
        public bool ResizeCollisions { get; set; }

        public void SetCustomPickupRectDefinition(Rectangle newDef)
        {
            this.customPickupRectDef = newDef;
        }

        public Rectangle customPickupRect { get; protected set; }

        /// <summary>
        /// Gravity is taken from the argument, then from a Gravity animator already on the sprite,
        /// and otherwise a new one is created, given the level's shadow renderer and attached. When
        /// yOffsetOnPickup is -1, the pickup offset becomes the collision height minus 15, so a
        /// 40-pixel-tall item gets 25.
        /// </summary>
        public PickUpItem(Level level,
                            TextureSprite self,
                            Gravity grav = null,
                            int carryOffsetX = 0,
                            int carryOffsetY = 0,
                            int yOffsetOnPickup = -1,
                            bool throwable = false,
                            int maxSpeed = 0)
            : base(level, self)
        {
            this.CanBePickedUp = true;
            this.CanBeGrappled = true;

            this.active = true;
            this.MaxAimLength = 128;

            this.posX = self.X;

            if(yOffsetOnPickup != -1)
            {
                // Only recorded; nothing in this class reads ResizeCollisions.
                this.ResizeCollisions = true;
            }

            if(grav == null)
            {
                grav = self.GetAnimator<Gravity>();
            }

            if (grav == null)
            {
                this.grav = MovementCreator.CreateGravityMovement(level, self, 0);
                this.grav.ShadowRender = level.shadowRender;
                self.AddAnimator(this.grav);
            }
            else
            {
                this.grav = grav;
            }
            this.isPickedUp = false;
            this.maxHealth = 1;
            this.currentHealth = this.maxHealth;
            this.canEnemyPickUp = false;
            this.thisItem = self;
            this.enemList = level.enemyList;
            this.EnemyThrown = false;
            this.PlayerThrown = false;

            this.camera = level.cam;

            this.dropNow = false;

            this.ignorePlayerMustBeAbove = false;

            this.movementType = "PickUp";

            this.MoveWithHero = true;

            this.throwable = throwable;

            // Must come after grav is assigned, so the maximum fall speed reaches the gravity that
            // is actually used.
            this.SpeedMax = maxSpeed;

            this.CarryOffsetX = carryOffsetX;
            this.CarryOffsetY = carryOffsetY;
            
            if(yOffsetOnPickup == -1)
            {
                this.yOffsetOnPickup = self.collisionDefinition.Height - 15;
            }
            else
            {
                this.yOffsetOnPickup = yOffsetOnPickup;
            }

            // Starts true so that a freshly placed item can be picked up without first being
            // thrown.
            exitedHeroRectAfterThrow = true;
            
            hero = level.hero;
            playerMovement = level.heroMove;
        }

        public override void LoadAdditionalContent()
        {
            // Re-reads the hero sprite and hero movement from the level, so they match the level's
            // state at content load and not only at construction.
            hero = level.hero;
            playerMovement = level.heroMove;
            
            base.LoadAdditionalContent();
        }

        public void ResetThrow()
        {
            this.PlayerThrown = false;
            this.EnemyThrown = false;
        }

        public void SetIgnoreCollision(int value)
        {
        }

        /// <summary>
        /// Releases the item from an enemy and flies it at the given speed and angle. Because
        /// EnemyThrown is set, the hero cannot grab it, and the 30-frame pickupDelay blocks pickup
        /// by anyone. If the sprite has a BulletMovement, that movement is switched on and gravity
        /// ignores platforms.
        /// </summary>
        public void PerformEnemyThrow(Sprite thrower, float speed, float angle)
        {
            AudioManager.PlaySound("PickUpItemPerformEnemyThrow", "miss");

            this.sprThrower = thrower;

            this.PlayerThrown = false;
            this.EnemyThrown = true;
            this.isPickedUp = false;
            this.enemyPickedUp = false;
            this.pickUpDelay = 30;
            this.AimAngle = angle;

            this.SetVelocity(speed, this.aimAngle);

            this.grav.active = true;

            BulletMovement bulletMovement = this.self.GetAnimator<BulletMovement>();
            if (bulletMovement != null)
            {
                bulletMovement.active = true;
                this.grav.IgnorePlatforms = true;
            }
        }

        /// <summary>
        /// The angle argument is not used; the carried Update throws along AimAngle once justThrown
        /// is set.
        /// </summary>
        [Obsolete]
        public void Throw(Rad angle)
        {
            if (!DontDrop)
            {
                this.dropNow = true;
                this.justThrown = true;
            }
        }

        /// <summary>
        /// Withdraws a pending drop or throw before the carried Update handles it.
        /// </summary>
        public void CancelThrow()
        {
            this.dropNow = false;
            this.justThrown = false;
        }

        /// <summary>
        /// A gentle drop makes the carried Update use throw strength 0, so Drop releases the item
        /// with zero velocity.
        /// </summary>
        public void DropNow(bool gentleDrop = false)
        {
            if (!DontDrop)
            {
                this.dropNow = true;
                this.justThrown = false;
                this.dropGently = gentleDrop;
            }
        }

        public Gravity Gravity
        {
            get => grav;
            set => grav = value;
        }

        /// <summary>
        /// DontDrop blocks DropNow, Throw and the ceiling/floor auto-drop. DontAutodrop blocks only
        /// the auto-drop.
        /// </summary>
        public bool DontDrop { get; set; }
        public bool DontAutodrop { get; set; }
        public Sprite sprThrower { get; set; }
        /// <summary>
        /// Value written back to Gravity.MaxPull when the item bounces or hits an enemy without
        /// being destroyed.
        /// </summary>
        public float OrigPull { get; set; }
        public bool IgnoreEnemyBounce { get; set; }

        /// <summary>
        /// Per-frame step that does nothing unless active. Common bookkeeping (pickup rectangle,
        /// cooldowns, exit-from-hero check) runs first, then the loose or carried branch, then a
        /// hero-overlap check, the clearing of dropNow and the destroy effect.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                this.grav.CheckBottom(parent);

                // Rebuilt every frame from the current destination rectangle. For example, a
                // destination at (100,200) with definition (4,-10,20,8) gives (104,190,20,8).
                if (customPickupRectDef != Rectangle.Empty)
                {
                    int destX = self.DestinationRect.X + customPickupRectDef.X;
                    int destY = self.DestinationRect.Y + customPickupRectDef.Y;
                    int width = customPickupRectDef.Width;
                    int height = customPickupRectDef.Height;

                    customPickupRect = new Rectangle(destX, destY, width, height);
                }

                this.collisionWithWall = false;

                if (deflectCooldown > 0)
                {
                    deflectCooldown--;
                }
                if (throwCooldown > 0)
                {
                    throwCooldown--;
                }

                // The item's collision rectangle is grown by 24 pixels on every side, so a 16x16
                // box is tested as 64x64. The item counts as having left the hero only once this
                // larger box no longer touches the hero.
                if (!ExitedHeroRectAfterThrow)
                {
                    var rect = self.collisionRect;
                    rect.Inflate(24, 24);

                    if (!rect.Intersects(hero.collisionRect))
                    {
                        ExitedHeroRectAfterThrow = true;
                    }
                }

                Bounced = false;

                // Loose branch: thrown motion, collisions, enemy hits, landing and enemy pickup.
                if (!this.isPickedUp)
                {
                    if (this.PlayerThrown || this.EnemyThrown || this.thrown)
                    {
                        // Motion only runs while the item is in the air: collision index 3 is the
                        // floor flag, so a grounded item is not moved horizontally.
                        if (this.throwable && this.grav.active && !this.grav.collision[3])
                        {
                            if (friction > 0)
                            {
                                this.currentVelocity.X = Utility.StepTowards(currentVelocity.X, friction, 0.0f); 
                            }

                            // posX keeps the fraction; CheckHorizontalMovement compares it with
                            // lastPosX to find how many pixels to step.
                            this.posX += currentVelocity.X;

                            if (ignoreWallCollisions)
                            {
                                self.SetPosition((int)posX, self.Y);
                            }
                            else
                            {
                                // Bounced was reset at the start of this frame, so in practice
                                // this is the result of CheckAll whenever collisions are not
                                // ignored.
                                Bounced = !this.grav.IgnoreCollisions && (Bounced || this.grav.CheckAll(this.self));

                                if(Bounced && destroyOnImpact)
                                {
                                    this.self.destroy();
                                }

                                if(canBounce && Bounced)
                                {
                                    Gravity.MaxPull = OrigPull;
                                }

                                // Collision effect codes used here and in CheckHorizontalMovement:
                                // 0 right wall, 1 ceiling, 2 left wall, 3 floor.
                                if (!this.grav.IgnoreCollisions)
                                {
                                    // Ceiling hit: a thrown item is destroyed, bounces or stops.
                                    // An item not flagged as thrown bounces or stops, but is never
                                    // destroyed here.
                                    if (this.grav.CheckTop(this.self))
                                    {
                                        if (this.EnemyThrown || this.PlayerThrown)
                                        {
                                            if (destroyOnImpact)
                                            {
                                                this.self.destroy();
                                            }
                                            else
                                            {
                                                collisionWithWall = true;

                                                if (this.canBounce)
                                                {
                                                    Bounced = true;
                                                }
                                                else
                                                {
                                                    this.currentVelocity = Vector2.Zero;
                                                }

                                                this.CollisionEffect(1);
                                            }
                                        }
                                        else
                                        {
                                            if(canBounce)
                                            {
                                                Bounced = true;
                                            }
                                            else
                                            {
                                                this.currentVelocity = Vector2.Zero;
                                            }
                                                
                                            this.CollisionEffect(1);
                                        }
                                    }

                                    // Floor hit while thrown ends the throw, so later frames treat
                                    // the item as no longer thrown.
                                    if (this.grav.CheckBottom(this.self))
                                    {
                                        if (this.EnemyThrown || this.PlayerThrown)
                                        {
                                            this.EnemyThrown = false;
                                            this.PlayerThrown = false;
                                            collisionWithWall = true;

                                            if (destroyOnImpact)
                                            {
                                                this.self.destroy();
                                            }

                                            this.CollisionEffect(3);
                                        }
                                    }

                                    // Must run before SetPosition: it steps self.X pixel by pixel
                                    // for side walls and may snap posX back, and the position is
                                    // then written from posX.
                                    this.CheckHorizontalMovement();
                                }

                                self.SetPosition((int)posX, self.Y);
                            }

                            // Only hero throws damage enemies; enemy-thrown items skip HitEnemy.
                            if (this.PlayerThrown && !overlappedEnemyThisLoop)
                            {
                                this.HitEnemy();
                            }
                        }
                    }

                    overlappedEnemyThisLoop = false;
                    
                    // Landing check that runs for thrown and resting items alike. It ends any
                    // throw, sets Bounced and clears the overlap flags, so a landed item can hit
                    // enemies again after its next throw.
                    if (!this.ignoreWallCollisions && this.grav.CheckBottom(null))
                    {
                        if (this.EnemyThrown || this.PlayerThrown)
                        {
                            collisionWithWall = true;
                            this.CollisionEffect(3);

                            if (destroyOnImpact)
                            {
                                this.self.destroy();
                            }
                        }
                        Bounced = true;
                        this.PlayerThrown = false;
                        this.EnemyThrown = false;

                        this.overlappedPlayer = false;
                        this.overlappedEnemy = false;
                    }

                    this.self.X = self.X;
                    this.self.Y = self.Y;

                    // Counts down once per loose frame, so a 45-frame delay lasts 45 loose frames.
                    if (this.pickUpDelay > 0)
                    {
                        this.pickUpDelay--;
                    }

                    Rectangle posRect = this.self.collisionRect;

                    // Extends the pickup test area 13 pixels below the item.
                    posRect.Height += 13;

                    bool pickedUpByPlayer = false;
                    bool playerFlying = false;

                    if (level.heroMove != null)
                    {
                        pickedUpByPlayer = level.heroMove.isCarrying;
                        playerFlying = level.heroMove.IsFlying;
                    }

                    // The hero qualifies only while flying, not already carrying, with the delay
                    // expired, overlapping the extended box, and (unless ignorePlayerMustBeAbove)
                    // with the hero's bottom at or above the box's center Y. For example, with
                    // center Y 100, a hero bottom of 98 qualifies and 105 does not. The result is
                    // used here only to give the hero priority over enemies.
                    bool heroCanPickUp = (this.CanBePickedUp && !this.EnemyThrown && this.pickUpDelay == 0 && !pickedUpByPlayer && playerFlying) && posRect.Intersects(hero.collisionRect) && (ignorePlayerMustBeAbove || hero.collisionRect.Bottom <= posRect.Center.Y);

                    // Enemies may take the item only when it is pickable, enemy pickup is enabled,
                    // the delay has expired and the item is not in flight.
                    if (!heroCanPickUp && this.CanBePickedUp && this.canEnemyPickUp && this.pickUpDelay == 0 && !this.PlayerThrown && !this.EnemyThrown)
                    {
                        this.EnemyPickThisUp();
                    }
                }

                else if (this.heroPickedUp)
                {
                    // Carried branch: draw order, aiming, positioning and any queued drop or
                    // throw.
                    if (this.aboveHeroOnPickup)
                    {
                        parent.zOrder = hero.zOrder + 3;
                    }
                    else
                    {
                        parent.zOrder = hero.zOrder + 1;
                    }

                    // CALCULATE AIM ANGLE


                    if (Input.mouseControl)
                    {
                        // Angle from the item's collision center to the adjusted mouse position.
                        // Screen Y grows downward, so a mouse 10 pixels right and 10 pixels below
                        // gives π/4, pointing down-right.
                        float dxMouse = Input.adjustedMousePos.X - ( self.collisionRect.X + self.collisionRect.Width/2 );
                        float dyMouse = Input.adjustedMousePos.Y - ( self.collisionRect.Y + self.collisionRect.Height/2 );
                        aimAngle = (float)Math.Atan2(dyMouse, dxMouse);
                    }
                    else
                    {
                        Input state = Input.State;

                        // A stick deflection above 0.25 aims at the adjusted mouse position, just
                        // as mouse control does; smaller deflections fall through to the digital
                        // directions.
                        if(state.RightThumbstick.Length() > 0.25f)
                        {
                            float dxMouse = Input.adjustedMousePos.X - ( self.collisionRect.X + self.collisionRect.Width/2 );
                            float dyMouse = Input.adjustedMousePos.Y - ( self.collisionRect.Y + self.collisionRect.Height/2 );
                            aimAngle = (float)Math.Atan2(dyMouse, dxMouse);
                        }
                        else if (state.Left)
                        {
                            // With Y pointing down, 270° is straight up, so plain left (200°) and
                            // plain right (340°) are tilted 20° upward. Diagonals use 225°/135° on
                            // the left and -45°/45° on the right.
                            aimAngle = Geometry.Rad(200);
                            lastAimAngle = AimAngle;

                            if (state.Up)
                            {
                                aimAngle = Geometry.Rad(225);
                                lastAimAngle = AimAngle;
                            }
                            else if (state.Down)
                            {
                                aimAngle = Geometry.Rad(135);
                                lastAimAngle = AimAngle;
                            }
                        }
                        else if (state.Right)
                        {
                            aimAngle = Geometry.Rad(340);
                            lastAimAngle = AimAngle;

                            if (state.Up)
                            {
                                aimAngle = -Geometry.Rad(45);
                                lastAimAngle = AimAngle;
                            }
                            else if (state.Down)
                            {
                                aimAngle = Geometry.Rad(45);
                                lastAimAngle = AimAngle;
                            }
                        }
                        else if (state.Up)
                        {
                            aimAngle = Geometry.Rad(270);
                            lastAimAngle = AimAngle;
                        }
                        else if (state.Down)
                        {
                            aimAngle = Geometry.Rad(90);
                            lastAimAngle = AimAngle;
                        }
                        else
                        {
                            // With no direction held, the last pad direction is kept instead of
                            // resetting to a default.
                            aimAngle = lastAimAngle;
                        }
                    }

                    this.PositionNearHero();

                    // Each carried frame, the hero's current vertical force is copied into the
                    // item's gravity, and the hero is kept flagged as carrying.
                    this.grav.force = this.playerMovement.PlayerGravity.force;
                    this.playerMovement.isCarrying = true;

                    // Hero touches both ceiling and floor: drop immediately.
                    bool autoDropping = false;
                    // Collision index 1 is the ceiling flag and 3 the floor flag, so this fires
                    // when the hero is squeezed between the two. autoDropping then makes Drop push
                    // hero and item down out of the ceiling.
                    if (!DontDrop && !DontAutodrop && this.playerMovement.PlayerGravity.collision[1] && this.playerMovement.PlayerGravity.collision[3])
                    {
                        this.dropNow = true;
                        autoDropping = true;
                    }

                    bool readyToDrop = false;

                    readyToDrop = readyToDrop || this.dropNow;

                    if (readyToDrop || this.justThrown)
                    {
                        // While the cooldown runs, a DropNow request is discarded by the
                        // end-of-frame reset, but a Throw request stays pending, because
                        // justThrown is not reset at the end of the frame.
                        if (this.throwCooldown <= 0)
                        {
                            // A plain drop uses π/2, which is straight down; a throw uses the
                            // current aim angle. Which throw sound plays depends on whether
                            // SpeedMax is above zero.
                            float angle = MathHelper.PiOver2;

                            if (this.justThrown)
                            {
                                angle = AimAngle;

                                if(SpeedMax > 0)
                                {
                                    AudioManager.PlaySound("PickUpItemMiss", "miss");
                                }
                                else
                                {
                                    AudioManager.PlaySound("PickUpItemThrow", "sndHit2");
                                }
                                
                            }

                            this.justThrown = false;

                            float currentThrowStrength = this.throwStrength;

                            if (dropGently)
                            {
                                dropGently = false;
                                currentThrowStrength = 0f;
                            }    
                            
                            // Gentle drops pass strength 0, so SetVelocity gives zero speed in any
                            // direction.
                            this.Drop(angle, autoDropping, currentThrowStrength, false);
                        }
                    }
                }

                Rectangle heroColRect = level.hero.collisionRect;

                Rectangle heroColRectNextTurn = new Rectangle(heroColRect.X, heroColRect.Y, heroColRect.Width, heroColRect.Height);


                // Refreshes the hero's floor flag before the overlap test below.
                level.col.CheckBottom(level.hero, level.heroMove.PlayerGravity, null);


                // If the hero overlaps the item while airborne and the item was recently dropped
                // or launched, the 45-frame pickup delay is restarted.
                if (heroColRectNextTurn.Intersects(self.collisionRect))
                {
                    if (!level.heroMove.PlayerGravity.collision[3] && collidedWithPlayerLastTurn)
                    {
                        pickUpDelay = 45;
                        collidedWithPlayerLastTurn = true;
                    }
                }

                // Clears any drop request that the carried branch did not handle this frame.
                this.dropNow = false;


                // The configured destroy effect is spawned on the frame the sprite is marked for
                // deletion.
                if (this.self.ShouldDelete())
                {
                    this.CreateDefaultDestroyEffect();
                }
            }
        }

        /// <summary>
        /// Dispatches on destroyEffect. None and any unlisted value produce nothing; the other
        /// cases spawn debris, sound and camera shake as listed.
        /// </summary>
        public void CreateDefaultDestroyEffect()
        {
            switch (destroyEffect)
            {
                default:
                    break;
                case DestroyEffectType.Rock:
                    // Debris sprays at aimAngle plus 180°, which is opposite to the last aim
                    // direction.
                    EffectCreator.CreateSpriteSprayEffect(level, "Effects\\sprBrownWallDebris_8x7_strip4", self.X, self.Y, 5, 0.05f, aimAngle + Utility.ToRadians(180), 64, 8f, 2, 4, 0.2f, level.spriteLayer, 0f);
                    AudioManager.PlaySound("PickUpItemDestroyEffect", "sndCrack");
                    level.effects.CreateSmallExplosion(self.Pos, self.Layer, 0f, -1f);
                    break;
                case DestroyEffectType.Crumble:
                    CreateCrumbleEffect(self);
                    break;
                case DestroyEffectType.TortoiseMask:
                    CreateTortoiseMaskDestroyEffect();
                    AudioManager.PlaySound ("TortoiseMaskBreak", "shieldBreak2");
                    level.cam.SetShakeAmount (2f, 0.5f);
                    break;
            }
        }

        /// <summary>
        /// Moves self.X one pixel at a time over the distance from lastPosX to posX, checking the
        /// side walls at each pixel. With posX 103.6 and lastPosX 100, the loop takes four steps
        /// (3.6, 2.6, 1.6, 0.6); Update then sets X to (int)103.6 = 103. On a wall hit without
        /// bounce, the item moves back one pixel, velocity and gravity force are zeroed, and posX
        /// snaps to the sprite.
        /// </summary>
        private void CheckHorizontalMovement()
        {
            float hspeed = posX - lastPosX;

            if (Utility.Abs(hspeed) > 0f)
            {
                while (hspeed > 0f)
                {
                    --hspeed;
                    self.X++;

                    if (grav.CheckRight(self) && !grav.IgnoreCollisions)
                    {
                        collisionWithWall = true;

                        if ((PlayerThrown || EnemyThrown) && destroyOnImpact)
                        {
                            self.destroy();
                            break;
                        }
                        
                        // A bounce keeps posX as it is and only reverses and halves X velocity;
                        // for example, a velocity of 6 becomes -3.
                        collisionWithWall = true;

                        if(canBounce)
                        {
                            Bounced = true;

                            // Reverse velocity and let gravity handle the Y component.
                            currentVelocity.X = -currentVelocity.X / 2f;
                            break;
                        }

                        currentVelocity = Vector2.Zero;
                        // Zeroing gravity force as well makes a side-wall hit also end any upward
                        // or downward throw speed.
                        grav.force = 0;
                        self.X--;
                        posX = self.X;
                       
                        CollisionEffect(0);
                        break;
                    }
                }
                while (hspeed < 0f)
                {
                    hspeed++;
                    self.X--;

                    if (grav.CheckLeft(self) && !grav.IgnoreCollisions)
                    {
                        if ((PlayerThrown || EnemyThrown) && destroyOnImpact)
                        {
                            self.destroy();
                            break;
                        }
                        
                        collisionWithWall = true;
                        
                        if(canBounce)
                        {
                            Bounced = true;

                            // Reverse velocity and let gravity handle the Y component.
                            currentVelocity.X = -currentVelocity.X / 2f;
                            break;
                        }

                        currentVelocity = Vector2.Zero;
                        grav.force = 0;
                        self.X++;
                        posX = self.X;
                        
                        CollisionEffect(2);
                        break;
                    }
                }
                // Stored only when the item moved, so the next frame's delta starts from the
                // resolved position.
                lastPosX = posX;
            }
        }


        /// <summary>
        /// Two carry modes. With MoveWithHero, the item follows the hero at CarryOffsetX, mirrored
        /// when the hero is flipped, and at CarryOffsetY. Otherwise the hero is moved to hang from
        /// the item.
        /// </summary>
        protected void PositionNearHero()
        {
            if (MoveWithHero)
            {
                if (!hero.IsFlipped)
                {
                    self.X = hero.X + CarryOffsetX;
                }
                else
                {
                    self.X = hero.X - CarryOffsetX;
                }
                self.Y = hero.Y + CarryOffsetY;
                return;
            }

            // Without an offset, the hero is centered on the item. Its Y is chosen so that the
            // hero's collision box ends 5 pixels below the item's collision-definition top (item Y
            // plus definition Y), shifted by CarryOffsetY.
            hero.X = self.collisionRect.Center.X + CarryOffsetX;
            hero.Y = -hero.collisionDefinition.Y - (hero.collisionRect.Height - 5) +
                     self.collisionDefinition.Y + self.Y + CarryOffsetY;
            // With an offset, the offset is rotated by the item's angle (negated when the item is
            // flipped or drawn backwards), and the hero is placed at the item's position plus that
            // rotated point. For example, offset (10,0) at angle π/2 becomes about (0,10).
            if(CarryOffsetX != 0 || CarryOffsetY != 0)
            {
                Vector2 carryingOffset = new Vector2(CarryOffsetX, CarryOffsetY);
                
                var angle = (self.IsFlipped || SpriteIsBackwards) ? -self.angle : self.angle;
                var carryPointAngle = carryingOffset.GetAngle() + angle;
                var carryPoint = Geometry.ToVector(carryingOffset.Length(), carryPointAngle).AsPoint();
                hero.X = self.X + carryPoint.X;
                hero.Y = self.Y + carryPoint.Y;
            }
        }

        public virtual bool SpecialAction()
        {
            return true;
        }

        /// <summary>
        /// Converts speed and angle into a velocity: speed 8 at angle 0 gives (8,0), and at π/2
        /// gives (0,8), a downward gravity force of 8. posX and lastPosX are reset to the sprite's
        /// X so the next horizontal step starts from where the item really is.
        /// </summary>
        public void SetVelocity(float speed, float angle)
        {
            currentVelocity = Geometry.ToVector(speed, angle);
            grav.force = currentVelocity.Y;
            posX = self.X;
            lastPosX = self.X;
        }

        public Vector2 GetVelocity()
        {
            return currentVelocity;
        }

        /// <summary>
        /// Throws the item like Drop, but leaves the hero's animation, carried-item state and draw
        /// order alone, and sets the gravity height limit to the current Y.
        /// </summary>
        public void Launch(float angle, float throwStrength = 1f)
        {
            exitedHeroRectAfterThrow = false;
            self.Offset = Vector2.Zero;
            collidedWithPlayerLastTurn = true;
            pickUpDelay = 45;
            SetVelocity(SpeedMax * throwStrength, angle);
            grav.active = true;
            grav.MaxHeight = self.Y;
            this.isPickedUp = false;
            this.heroPickedUp = false;
            this.PlayerThrown = true;
            this.EnemyThrown = false;

            Option<BulletMovement> bulletMovement = this.self.TryGetAnimator<BulletMovement>();

            if (bulletMovement.HasValue)
            {
                bulletMovement.Value.active = true;

            }
        }

        /// <summary>
        /// Releases the item from the hero at SpeedMax times throwStrength along angle. Even a
        /// zero-speed drop marks it as PlayerThrown until it lands. Unless ignoreHero is set, the
        /// hero plays animation 60 (when not falling and SpeedMax is above zero) and removes the
        /// carried item.
        /// </summary>
        public virtual void Drop(float angle, bool correctPlayerTop, float throwStrength = 1f, bool ignoreHero = false)
        {
            exitedHeroRectAfterThrow = false;
            // Draws the released item 3 z-steps behind the hero.
            self.zOrder = hero.zOrder - 3;
            self.Offset = Vector2.Zero;
            collidedWithPlayerLastTurn = true;
            pickUpDelay = 45;

            SetVelocity(SpeedMax * throwStrength, angle);
            grav.force = currentVelocity.Y;
            this.isPickedUp = false;
            this.heroPickedUp = false;
            this.PlayerThrown = true;

            BulletMovement bulletMovement = this.self.GetAnimator<BulletMovement>();
            if (bulletMovement != null)
            {
                bulletMovement.active = true;
            }
            
            if(!ignoreHero)
            {
                if (playerMovement.animator.AnimationPlaying != "fall" && SpeedMax > 0)
                {
                    playerMovement.animator.setAnimation(60);
                }
                playerMovement.RemoveCarriedItem();
            }

            grav.active = true;
            // The current Y becomes the gravity's height reference right at the moment of release.
            grav.MaxHeight = self.Y;

            // Pushes the hero, then the item, down one pixel at a time until neither reports
            // ceiling contact, re-checking the top after each step.
            if (correctPlayerTop)
            {
                while (playerMovement.PlayerGravity.collision[1])
                {
                    hero.Y++;
                    level.col.CheckTop(hero, playerMovement.PlayerGravity, null);
                }
                while (grav.collision[1])
                {
                    self.Y++;
                    level.col.CheckTop(self, grav, null);
                }
            }
        }

        /// <summary>
        /// Spawns 15 mask pieces at random points inside the collision box shrunk by 5 pixels on
        /// each side. Each piece fades after a 60-step delay and flies directly away from the
        /// item's center at speed 4 plus a random amount, spinning and bouncing off the ground.
        /// </summary>
        private void CreateTortoiseMaskDestroyEffect()
        {
            for (int i = 0; i < 15; i++)
            {
                var pos = Utility.RandomPosition(self.collisionRect.WithInflate(-5, -5));
                int positionX = pos.X;
                int positionY = pos.Y;

                TextureSprite tortoisePieceEffect = TextureSprite.CreateSprite(level, "Effects\\sprTortoisePiece_11x17_strip2", 11, 17, positionX, positionY, level.spriteLayer, true);

                tortoisePieceEffect.setOriginMiddle();
                tortoisePieceEffect.zOrder = 10000;
                tortoisePieceEffect.angle = Utility.ToRadians(Utility.Randomize(360));

                tortoisePieceEffect.SetCollisionDefinition(-5, -5, 10, 10);

                // The source X is 11 times a rounded random value, which picks a frame from the
                // 11-pixel-wide strip.
                int whichSprite = 11 * Utility.Round(Utility.Randomize(1));

                tortoisePieceEffect.SetSourceRect(whichSprite, 0, 11, 17);

                FadeOutAndDestroy effectFade = new FadeOutAndDestroy(this._spriteHandler, 0.01f, tortoisePieceEffect);
                effectFade.delaySteps = 60;
                tortoisePieceEffect.AddAnimator(effectFade);

                int speedBounce = 4 + Utility.Randomize(4);
                float direBounce = Geometry.PointDirection(tortoisePieceEffect.Position, self.Center) + Utility.ToRadians(180);

                Vector2 movBounce = Geometry.ToVector(speedBounce, direBounce);
                ParticleMovement tortoisePieceMovement = new ParticleMovement(level, tortoisePieceEffect, true, 0, 0, 0, 0.12f);

                tortoisePieceMovement.hspeed = movBounce.X;
                tortoisePieceMovement.grav.active = true;
                tortoisePieceMovement.grav.force = movBounce.Y;
                tortoisePieceMovement.rotateSpeed = -(2 + Utility.Randomize(3));
                tortoisePieceMovement.frictionX = 0.1f;
                tortoisePieceMovement.bounceFromGround = true;
                tortoisePieceEffect.AddAnimator(tortoisePieceMovement);
            }
        }

        /// <summary>
        /// Damages nearby enemies using a collision box grown by 10 pixels on each side. For each
        /// visible, active enemy sprite that overlaps it, every BaseEnemyMovement on that sprite
        /// takes EnemyDamage through a temporary BulletMovement built on this sprite, unless the
        /// item has already hit an enemy or that enemy ignores thrown items. Movements that are not
        /// damaged may get a special interaction instead.
        /// </summary>
        protected void HitEnemy()
        {
            Rectangle posRect = self.collisionRect;
            posRect.Inflate(10, 10);

            if (this.PlayerThrown || this.EnemyThrown)
            {
                FastClearList<Sprite> enemyList = level.enemySearcher.GetCloseSprites(posRect);

                foreach (Sprite enem in enemyList)
                {
                    if (enem.Active && enem != self && enem.Visible && posRect.Intersects(enem.collisionRect))
                    {
                        if (!overlappedEnemyThisLoop)
                        {
                            for (int i = 0; i < enem.SpriteAnimators.Count; ++i)
                            {
                                SpriteAnimator anm = enem.SpriteAnimators[i];

                                BaseEnemyMovement enemyMovement = anm as BaseEnemyMovement;
                                if (enemyMovement != null)
                                {
                                        if (!overlappedEnemy && enemyMovement.active && !enemyMovement.IgnoreThrownItems && EnemyDamage > 0)
                                        {
                                            // Let the item bounce... I suppose?
                                            if (!IgnoreEnemyBounce)
                                            {
                                                Bounced = true;
                                                overlappedEnemyThisLoop = true;
                                            }

                                            enemyMovement.bulletDamage(
                                                new BulletMovement(this.level, this.self, 0, 10, 0, 0),
                                                enem,
                                                EnemyDamage,
                                                true
                                            );

                                            if (destroyOnImpact)
                                            {
                                                self.destroy();
                                            }
                                            else
                                            {
                                                // A surviving item restores its gravity pull so it
                                                // falls after the hit.
                                                Gravity.MaxPull = OrigPull;

                                            }

                                            if (!CanHitMultipleEnemies)
                                            {
                                                this.overlappedEnemy = true;
                                            }
                                        }
                                        else if (HasSpecialInteraction(enemyMovement))
                                        {
                                            DoSpecialInteraction(enemyMovement);
                                        }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subclass hook checked when no damage is dealt; the base returns false, so
        /// DoSpecialInteraction is not called from the base class.
        /// </summary>
        protected virtual bool HasSpecialInteraction(BaseEnemyMovement enem)
        {
            return false;
        }

        protected virtual void DoSpecialInteraction(BaseEnemyMovement enem)
        {

        }

        /// <summary>
        /// Walks the enemy list from the end. Each visible enemy overlapping the item that has an
        /// EnemyCanPickUp wanting an object and holding none gets this item as CurrentItem, and the
        /// item is marked as picked up by an enemy with its throw and overlap flags cleared.
        /// </summary>
        protected void EnemyPickThisUp()
        {
            for (int i = enemList.Values.Count - 1; i >= 0; --i)
            {
                Sprite enem = enemList.Values[i];

                if (enem.Visible)
                {
                    if (enem.collisionRect.Intersects(self.collisionRect))
                    {
                        foreach (SpriteAnimator a in enem.SpriteAnimators)
                        {
                            EnemyCanPickUp enemCanPickUp = a as EnemyCanPickUp;

                            if (enemCanPickUp != null)
                            {
                                if (enemCanPickUp.wantsObject)
                                {
                                    if (!enemCanPickUp.hasObject)
                                    {
                                        this.PlayerThrown = false;
                                        this.EnemyThrown = false;
                                        this.overlappedPlayer = false;
                                        this.overlappedEnemy = false;

                                        enemCanPickUp.CurrentItem = this;
                                        this.isPickedUp = true;
                                        this.enemyPickedUp = true;

                                        enemCanPickUp.hasObject = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base reaction to a collision (direction 0 right, 1 top, 2 left, 3 bottom) only marks the
        /// item as clear of the hero, so it can be picked up again after hitting something.
        /// Subclasses can add effects.
        /// </summary>
        protected virtual void CollisionEffect(int direction)
        {
            ExitedHeroRectAfterThrow = true;
        }

        /// <summary>
        /// Spawns an 8-frame landing dust animation at the given point and rotation, playing at
        /// 0.12 speed, with its origin at the bottom and raised by 8 pixels. It fades out by 0.015
        /// per step and is destroyed.
        /// </summary>
        protected void CreateLandingDust(int x, int y, float rotation)
        {
            TextureSprite effectSprite = new TextureSprite(this._spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
            effectSprite.SpriteRenderer.loadTexture();

            effectSprite.setOriginBottom();
            effectSprite.AddOriginY(-8);

            this.level.spriteLayer.AddSprite(effectSprite);
            effectSprite.X = x;
            effectSprite.Y = y;
            effectSprite.angle = rotation;

            TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(this._spriteHandler, 1);
            
            textureSpriteAnimator.setAnimationDetails(0, 8, 0, 0, 0.12f);
            textureSpriteAnimator.active = true;
            textureSpriteAnimator.setAnimation(0);

            effectSprite.AddAnimator(textureSpriteAnimator);

            float fadeOutSpeed = 0.015f;

            FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(this._spriteHandler, fadeOutSpeed, effectSprite);
            effectSprite.AddAnimator(fadeOutAndDestroy);
        }

        /// <summary>
        /// True when the item is active, not held, clear of the hero since its last throw, and, if
        /// a custom pickup area exists, that area overlaps the carrier's rectangle.
        /// </summary>
        public bool CanPickUp(Rectangle carrierColRect)
        {
            bool intersection = true;
            if( customPickupRect != Rectangle.Empty )
            {
                intersection = customPickupRect.Intersects(carrierColRect);
            }

            return intersection && active && !IsPickedUp && ExitedHeroRectAfterThrow;
        }

        [Obsolete]
        public bool PickUp(Sprite sprCarrierSprite)
        {
            return PickUpByHero();
        }

        private bool Collided(Gravity grav, bool goingRight)
        {
            return goingRight ? grav.CheckRight() : grav.CheckLeft();
        }

        /// <summary>
        /// Tries to fit hero and item together before committing. First the item slides pixel by
        /// pixel to the hero's X plus CarryOffsetX; if a wall stops it, the hero slides the other
        /// way until the offset matches. Then, with platforms ignored, the hero is lifted while its
        /// floor detector hits and its ceiling is free, and the detectors are stretched toward
        /// yOffsetOnPickup. If any step finds no room, both positions, the detectors and the
        /// carrying flag are restored and false is returned.
        /// </summary>
        public virtual bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {
            TextureSprite sprThis = this.self;
            TextureSprite sprHero = this.level.hero;

            int destHeroX = sprHero.X + CarryOffsetX;
            int destHeroY = sprHero.Y + yOffsetOnPickup;
            Gravity heroGrav = this.level.heroMove.PlayerGravity;
            Gravity itemGrav = Gravity;

            Vector2 itemPos = sprThis.Pos;
            Vector2 heroPos = sprHero.Pos;

            // The item's obstacle flag is turned off for the duration of the fitting checks and
            // restored before the result is decided.
            bool obstacleEnabled = sprThis.ObstacleEnabled;
            sprThis.ObstacleEnabled = false;

            // Move the hero and the item towards endX and endY 
            // respectively.
            bool reached = true;
            bool collided = false;
            // If the item already sits at the destination X, the slide loop does not run.
            bool goingRight = destHeroX > sprThis.X;
            int dir = goingRight ? 1 : -1;

            while (sprThis.X != destHeroX)
            {
                sprThis.X += dir;
                if (Collided(itemGrav, goingRight))
                {
                    sprThis.X -= dir;
                    reached = false;
                    break;
                }
            }
            if (!reached)
            {
                goingRight = !goingRight;
                dir = goingRight ? 1 : -1;
                while (sprThis.X - CarryOffsetX != sprHero.X)
                {
                    sprHero.X += dir;
                    if (Collided(heroGrav, goingRight))
                    {
                        sprHero.X -= dir;
                        collided = true;
                        break;
                    }
                }
            }
            if (!collided)
            {
                bool ignorePlatformsSave = heroGrav.IgnorePlatforms;
                heroGrav.IgnorePlatforms = true;
                while (heroGrav.CheckBottom() && !collided)
                {
                    if(!heroGrav.CheckTop())
                    {
                        sprHero.Y--;
                    }
                    else
                    {
                        collided = true;
                        break;
                    }
                }

                // Each pass moves the bottom detector down one pixel and lengthens the side
                // detectors by one, lifting the hero by a pixel whenever the floor is hit and the
                // ceiling is free. For example, a detector at Y 20 with an offset of 25 takes five
                // passes.
                while(heroGrav.detectorBottom.Y < yOffsetOnPickup && !collided)
                {
                    heroGrav.detectorBottom = heroGrav.detectorBottom.WithOffset(0, 1);
                    heroGrav.detectorLeft = heroGrav.detectorLeft.WithHeight(heroGrav.detectorLeft.Height + 1);
                    heroGrav.detectorRight = heroGrav.detectorRight.WithHeight(heroGrav.detectorRight.Height + 1);
                    if (heroGrav.CheckBottom())
                    {
                        if (!heroGrav.CheckTop())
                        {
                            sprHero.Y--;
                        }
                        else
                        {
                            collided = true;
                            break;
                        }
                    }
                }

                // Restores the platform setting after the fitting checks; a successful pickup then
                // sets it to true again.
                heroGrav.IgnorePlatforms = ignorePlatformsSave;

                int maxSx = Utility.Max(heroGrav.detectorLeft.Left, DetectorLeftWithOffset(itemGrav));
                int maxDx = Utility.Min(heroGrav.detectorRight.Right, DetectorRightWithOffset(itemGrav));

                while (maxSx < heroGrav.detectorLeft.Left && !collided)
                {
                    heroGrav.detectorBottom = heroGrav.detectorBottom.ExtendedLeft(1);
                    heroGrav.detectorTop = heroGrav.detectorTop.ExtendedLeft(1);
                    heroGrav.detectorLeft.X--;
                    if (heroGrav.CheckLeft())
                    {
                        if (!heroGrav.CheckRight())
                        {
                            sprHero.X++;
                        }
                        else
                        {
                            collided = true;
                            break;
                        }
                    }
                }
                while (maxDx > heroGrav.detectorRight.Right && !collided)
                {
                    heroGrav.detectorBottom.Width++;
                    heroGrav.detectorTop.Width++;
                    heroGrav.detectorRight.X++;
                    if (heroGrav.CheckRight())
                    {
                        if (!heroGrav.CheckLeft())
                        {
                            sprHero.X--;
                        }
                        else
                        {
                            collided = true;
                            break;
                        }
                    }
                }
            }
            
            // Restore obstacle
            sprThis.ObstacleEnabled = obstacleEnabled;
            // The origCollisions order is bottom, left, right, top. Without it, the hero movement
            // restores its own original detectors. The carrying flag goes back to origIsCarrying,
            // or to false when none is given.
            if (collided)
            {
                // Something has collided. Restore 'hero' and 'this' coords.
                // Restore also the gravity.
                sprHero.SetPosition(heroPos);
                sprThis.SetPosition(itemPos);
                if (origCollisions == null)
                {
                    this.level.heroMove.RestoreOriginalCollision();
                }
                else
                {
                    heroGrav.detectorBottom = origCollisions[0];
                    heroGrav.detectorLeft = origCollisions[1];
                    heroGrav.detectorRight = origCollisions[2];
                    heroGrav.detectorTop = origCollisions[3];
                }
                if (!origIsCarrying.HasValue)
                {
                    this.level.heroMove.isCarrying = false;
                }
                else
                {
                    this.level.heroMove.isCarrying = origIsCarrying.Value;
                }
            }
            else
            {
                // Commits the pickup: item gravity off, hero ignores platforms, a 2-frame cooldown
                // before any drop, throw flags cleared, and the hero movement records the item and
                // its sprite. A hero that is not flying gets a bounce up, and zoom is delayed for
                // 60 frames.
                this.isPickedUp = true;
                itemGrav.active = false;
                heroGrav.IgnorePlatforms = true;

                if (this.level.heroMove.attackAnimationActive)
                {
                    this.level.heroMove.animator.PlayAnimation("fly", false, 0);
                }

                this.throwCooldown = 2;
                this.PlayerThrown = false;
                this.EnemyThrown = false;
                this.overlappedPlayer = false;
                this.overlappedEnemy = false;

                AudioManager.PlaySound("PickUpItemPickUpByHero", "hero_choice");
                this.level.heroMove.itemGrabbed = this;
                this.level.heroMove.CarryingSprite = self;
                this.isPickedUp = true;
                if(!this.level.heroMove.IsFlying)
                {
                    this.playerMovement.BounceUp();
                }
                this.playerMovement.isCarrying = true;
                this.heroPickedUp = true;
                this.playerMovement.DelayZoom = 60;

                AudioManager.PlaySound("PickUpItemPickUpEffect", "sndHit");

                var pickupEffect = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprPickupEffect_67x26_strip7",
                                                                             level.hero.X, level.hero.Y - 32, 
                                                                             0.08f, level.spriteLayer);
                // The pickup effect is given a very large z value so it draws above everything
                // around it.
                pickupEffect.zOrder = 100000000;
                pickupEffect.setOriginMiddle();

                this.grav.active = false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Widens the item's left detector edge by the absolute carry offset, so left 100 with
        /// offset -12 gives 88; the right-side helper widens by the same amount.
        /// </summary>
        private int DetectorLeftWithOffset(Gravity g)
        {
            return g.detectorLeft.Left - Utility.Abs(CarryOffsetX);
        }
        private int DetectorRightWithOffset(Gravity g)
        {
            return g.detectorRight.Right + Utility.Abs(CarryOffsetX);
        }

        /// <summary>
        /// Enemy-driven pickup: records the owning enemy movement, marks the item as held by an
        /// enemy, turns its gravity off and clears the overlap flags.
        /// </summary>
        public void PickupByEnemy(BaseEnemyMovement enemy)
        {
            currentEnemyOwner = enemy;

            this.isPickedUp = true;
            this.enemyPickedUp = true;

            this.grav.active = false;

            overlappedPlayer = false;
            overlappedEnemy = false;
        }

        /// <summary>
        /// Sends an enemy-thrown item back toward its thrower at full SpeedMax. The direction from
        /// the thrower to the item is turned by 180°, so it points from the item back at the
        /// thrower. The item becomes a player throw that can damage enemies again; without a
        /// recorded thrower nothing happens.
        /// </summary>
        public virtual void PerformPlayerReflect()
        {
            if (sprThrower != null)
            {
                float reflectAngle = Geometry.PointDirection(sprThrower.collisionRect.Center.X, sprThrower.collisionRect.Center.Y, self.collisionRect.Center.X, self.collisionRect.Center.Y) + Utility.ToRadians(180);

                SetVelocity(this.SpeedMax, reflectAngle);

                this.PlayerThrown = true;
                this.EnemyThrown = false;

                this.overlappedEnemy = false;
            }
        }

        /// <summary>
        /// Spawns one debris particle using a random frame out of 4 (source X 0, 12, 24 or 36). It
        /// is placed at p offset by -8 to 7 pixels on each axis, with a random angle, random spin
        /// and speeds between -2 and 2, and a gravity of 0.1; it fades by 0.025 per step and is
        /// destroyed.
        /// </summary>
        private void CreateCrumbleEffect(Sprite p)
        {
            TextureSprite effeTexture = new TextureSprite(_spriteHandler, "barb-debris", 12, 13);
            TextureSpriteRenderer effeRenderer = effeTexture.SpriteRenderer as TextureSpriteRenderer;

            effeRenderer.SetSourceRectX(12 * GameInfo.random.Next(4));

            effeTexture.SpriteRenderer.loadTexture();

            effeTexture.setOriginMiddle();

            effeTexture.zOrder = int.MaxValue - 1;
            effeTexture.angle = MathHelper.ToRadians(GameInfo.random.Next(360));

            level.spriteLayer.AddSprite(effeTexture);

            FadeOutAndDestroy effeAnim = new FadeOutAndDestroy(_spriteHandler, 0.025f, effeTexture);
            effeTexture.AddAnimator(effeAnim);

            effeTexture.X = p.X - 8 + GameInfo.random.Next(16);
            effeTexture.Y = p.Y - 8 + GameInfo.random.Next(16);

            ParticleMovement partMov = new ParticleMovement(_spriteHandler, effeTexture);
            partMov.rotateSpeed = Convert.ToSingle(-2 + 4 * GameInfo.random.NextDouble());
            partMov.vspeed = Convert.ToSingle(-2 + 4 * GameInfo.random.NextDouble());
            partMov.hspeed = Convert.ToSingle(-2 + 4 * GameInfo.random.NextDouble());
            partMov.gravity = 0.1f;
            effeTexture.AddAnimator(partMov);
        }

        public TwigWebAnchor WebAnchor { get; set; }

        public SpriteAnimator Movement { get; private set; }

        /// <summary>
        /// Being pulled by a web turns gravity off and stores the anchor; the base release hook
        /// does not turn gravity back on.
        /// </summary>
        public virtual void WebPull(TwigWebAnchor web)
        {
            grav.active = false;
            this.WebAnchor = web;
        }

        public virtual void WebHit(ref Vector2 pos) { }

        public virtual void WebRelease() { }


        /// <summary>
        /// Reads false while the animator is inactive, whatever value was set.
        /// </summary>
        public virtual bool CanPull
        {
            get => canPull && this.active;
            set => canPull = value;
        }

        /// <summary>
        /// The base item offers no grapple point.
        /// </summary>
        public virtual Option<Vector2> GrapplePoint => Option<Vector2>.None;
    }

}
