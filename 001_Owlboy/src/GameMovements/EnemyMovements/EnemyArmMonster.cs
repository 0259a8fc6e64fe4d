/*
 * Drives a floating enemy that grows up to six arms, chases the hero, boosts toward the hero and
 * makes its arms attack, then writhes and explodes when its health runs out. EnemyArmMonster is an
 * animator on the body sprite: each Update runs a five-state machine, moves the stored position by
 * a velocity, and then lays out a ring sprite and a shield ring around the body. Arms are built in
 * CreateArm and registered with an ArmPositioner and with an ArmAttackSequenceController, which
 * the monster ticks only while attacking. The sequencer fires every consecutive shoot arm at once,
 * then one vine arm, every 40 updates. ChaseIntoArmMove eases the monster's vertical position
 * toward the center of a rectangle while the hero stands inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements.ArmMonsterParts;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;



namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Pos is the position that counts: Move adds velocity to it and copies it to the sprite each
    /// update, so outside code such as ChaseIntoArmMove steers the body by writing Pos.
    /// </summary>
    public class EnemyArmMonster : BaseEnemyMovement, IMonsterArmBase
    {
        private enum State
        {
            Chasing,
            Boosting,
            Growing,
            Dying,
            Attacking,
        }

        private const float MaxSpeed = 0.4f;
        private const int RingOffset = 18;

        /// <summary>
        /// Always change the state through CurrentState, because its setter does the per-state
        /// setup such as the attack delay, boost target and death sequence.
        /// </summary>
        private State m_State = State.Chasing;
        private Vector2 velocity;
        private Vector2 pos;
        private Vector2 boostTarget;
        private int growDelay;
        private int attackDelay;
        private int currentRingOffset;
        private bool timeToGrow;
        private bool regrowShieldArm;
        private bool combatStarted;
        /// <summary>
        /// Set from level arguments. It makes the monster grow arms on a timer before it behaves
        /// normally, without waiting for the hero to come close.
        /// </summary>
        private bool forceSpawn;
        /// <summary>
        /// Latched to true by the AllArmsGrown getter the first time five arms are counted, and
        /// never cleared afterwards.
        /// </summary>
        private bool grownOnce;
        private List<Arm> arms;
        private TextureSprite ring;
        private TextureSprite shieldRing;
        private TextureSpriteAnimator ringAnims;
        private Timer timer;
        
        

        /// <summary>
        /// Holds arm type names set by SetArmSpawnOrder. The top of the stack is the next arm
        /// CreateArm builds, and random arms are used once it is null or empty.
        /// </summary>
        private Stack<string> ArmSpawnOrder;

        private ArmAttackSequenceController attackSequencer;
        private ArmPositioner armPositioner;
        private BigExplodeSequence explodeSequence;

        /// <summary>
        /// Reads the level arguments: "forceSpawn" enables the timed start-up growth, and
        /// "inactive" leaves active false so Update stops right after the base update.
        /// </summary>
        public EnemyArmMonster(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            if (args.Contains("forceSpawn"))
            {
                this.forceSpawn = true;
            }

            if (args.Contains("inactive"))
            {
                this.active = false;
            }
        }

        /// <summary>
        /// Builds the body animations, the ring and shield ring sprites, and the helper animators.
        /// It then sets 30 health, 20 contact damage and a 50-update first grow delay.
        /// </summary>
        public EnemyArmMonster(Level level, TextureSprite self)
            : base(level, self)
        {
            self.setOriginMiddle();
            // With the origin in the middle, this gives a 120 by 120 box centered on the body.
            self.SetCollisionDefinition(-60, -60, 120, 120);

            self.CreateAnimations(level, 6);
            self.DefineAnimation(11, 0, 0, 0.03f, 1, "idle");
            self.DefineAnimation(3, 0, 0, 0.08f, 0, "idlePt2");
            self.DefineAnimation(8, 0, 0, 0.08f, 0, "turn");
            self.DefineAnimation(8, 2, 4, 0.08f, -1, "suck");
            self.DefineAnimation(2, 0, 0, 0.08f, 0, "endSuck");
            self.DefineAnimation(5, 0, 0, 0.12f, -1, "death");

            int mainLayerIndex = level.sprites.GetLayerIndex(self.Layer);
            // The ring is drawn two layers below the body's layer.
            SpriteList ringLayer = level.sprites.GetLayer(mainLayerIndex - 2);
            this.ring = TextureSprite.CreateSprite(level, "Enemies\\ArmMonster\\sprArmMonsterRing_122x108", 122, 108, self.X, self.Y, ringLayer);
            this.ring.setOriginMiddle();

            this.shieldRing = TextureSprite.CreateSprite(level, "Enemies\\ArmMonster\\shieldRing_64x90_strip9", 64, 90, self.X, self.Y, self.Layer);
            // The shield ring stays hidden until CheckShowShield finds a shield arm.
            this.shieldRing.Alpha = 0.0f;
            this.ringAnims = this.shieldRing.CreateAnimations(level, 1, false);
            this.shieldRing.DefineAnimation(9, 0, 0, 0.12f, -1, "");
            this.shieldRing.SetOriginY(this.shieldRing.Height / 2);

            // This runs before arms and armPositioner exist. It works because it only reads the
            // body animator, the state and the hero position.
            PositionRingAndArms();

            this.arms = new List<Arm>();
            this.armPositioner = new ArmPositioner(level, this.self, this);
            this.self.AddAnimator(this.armPositioner);
            this.attackSequencer = new ArmAttackSequenceController(level);

            this.timer = new Timer(level);
            self.AddAnimator(this.timer);

            FocusPointMovement focus = new FocusPointMovement(level.sprites, self, 300, true, 50, 1.0f, false);
            self.AddAnimator(focus);

            this.pos = self.Pos;

            // The body and ring share one white solid-color shader, and CheckFlashing turns it on
            // for the hit flash.
            this.self.Shader = ring.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);

            this.enemyDamage = 20;
            this.DamageResistance = DamageResistance.None;
            this.CurrentState = State.Chasing;
            this.health = 30;

            growDelay = 50;
        }

        private State CurrentState
        {
            get { return m_State; }

            set
            {
                // Each assignment reruns the setup below, even when the state does not change.
                // Boosting from Boosting picks a fresh target, and Dying twice would build a
                // second explosion, which Kill prevents.
                m_State = value;
                switch (m_State)
                {
                    case State.Chasing:

                        // An attack can start at the earliest 140 updates after the monster
                        // returns to chasing.
                        attackDelay = 140;
                        break;
                    case State.Boosting:
                        const float TargetDistance = 4000;
                        // The target is placed TargetDistance / AirResistance ahead toward the
                        // hero. That is about 133 units with shoot arms (resistance 30), or about
                        // 267 units without them (15).
                        float speed = TargetDistance / AirResistance;
                        boostTarget = self.Pos + Geometry.ToVector(speed, Geometry.PointDirection(self.Pos, level.hero.Pos));
                        break;
                    case State.Dying:
                        self.Animator.PlayAnimation("death");
                        explodeSequence = new BigExplodeSequence(level, self, 10);
                        List<Sprite> toDelete = new List<Sprite>()
                        {
                            ring,
                            shieldRing,
                        };
                        // The explosion sequence, ticked in the Dying case, sprays ten goo blobs
                        // and removes the rings and arms when it reports death, and sprays two
                        // blobs per explosion.
                        explodeSequence.OnDeath += () => CreateGooRain(self, 10);
                        explodeSequence.OnDeath += () => DestroyMonster(toDelete);
                        explodeSequence.OnExplosion += () => CreateGooRain(self, 2);

                        foreach (Arm arm in this.arms)
                        {
                            arm.StartWrithing();
                        }
                        break;
                    case State.Attacking:
                        // Setting false resets the sequencer to its first arm with a 30-update
                        // wait.
                        this.attackSequencer.AttackSequenceCompleted = false;
                        break;
                    case State.Growing:
                        break;
                }
            }
        }

        public string SpriteID { get { return this.self.spriteID; } }

        public Option<TextureSpriteAnimator> ShieldRingAnims { get { return this.ringAnims; } }

        public bool Flipped
        {
            get
            {
                TextureSpriteAnimator animator = self.Animator;
                bool ringFlipped = animator.AnimationPlaying == "turn";
                // This is an exclusive or. While the turn animation plays, the reported facing is
                // already the new one, even though IsFlipped only changes when the turn ends.
                return (!self.IsFlipped && ringFlipped) || (self.IsFlipped && !ringFlipped);
            }
        }
        public bool IsArmMonster { get { return true; } }

        public SpriteShader Shader { get { return this.self.Shader; } }
        Point IMonsterArmBase.Pos { get { return this.self.Position; } }
        public int ZOrder { get { return this.self.zOrder; } }
        public bool AllArmsGrown
        {
            get
            {
                // Five arms count as fully grown. Reading this property has the side effect of
                // latching grownOnce.
                var allGrown = this.arms.Count >= 5;
                if (allGrown)
                    this.grownOnce = true;

                return allGrown;
            }
        }
        public Vector2 Pos
        {
            get
            {
                return this.pos;
            }
            set
            {
                this.pos = value;
            }
        }

        public int ActiveDelay { get; set; }
        public bool CanMove { get; set; }

        private bool OkToMoveAndAttack
        {
            get
            {
                // A queued shield regrowth also lets the monster move and attack with fewer than
                // five arms.
                bool armsGrown = AllArmsGrown || this.regrowShieldArm;
                return armsGrown;
            }
        }
        private float AirResistance
        {
            get
            {
                // Shoot arms make boosts shorter and slower. Boost divides the remaining distance
                // by this value, and the boost target distance shrinks with it.
                if (HasShootArms)
                    return 30.0f;

                return 15.0f;
            }
        }

        private bool HasShootArms { get { return this.armPositioner.TopShootArms.Count != 0 || this.armPositioner.BottomShootArms.Count != 0; } }
        private bool HasShieldArms { get { return this.armPositioner.ShieldArms.Count != 0; } }

        private bool WithinAttackRange
        {
            get
            {
                float distance = Geometry.PointDistance(self.Pos, this.level.hero.Pos);
                // Shoot arms can attack from 500 units away, while the other arms need the hero
                // within 300.
                var attackRange = HasShootArms ? 500 : 300;
                return distance < attackRange;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(!this.active)
            {
                return;
            }

            // These run every active update, before any state logic, so destroyed arms are already
            // gone from the list when AllArmsGrown counts it.
            CheckShowShield();
            CheckArmsDestroyed();
            CheckAnimationFinished();

            const int regrowTimer = 20;
            // In the force-spawn phase, growDelay starts at 50, so the first grow comes on the
            // 50th update. After that, each grow comes 20 updates later, until grownOnce is set or
            // six arms exist. Between grows the update returns early, so the monster neither moves
            // nor attacks.
            if(this.forceSpawn && !this.grownOnce && arms.Count < 6)
            {
                if(this.growDelay > 0)
                {
                    this.growDelay--;
                }
                if(this.growDelay <= 0)
                {
                    this.growDelay = regrowTimer;
                    CurrentState = State.Growing;
                }
                else
                {
                    return;
                }
            }

            // After full growth, ActiveDelay freezes the monster completely, with no movement and
            // no flash countdown, until it reaches zero.
            if(this.grownOnce && ActiveDelay > 0)
            {
                ActiveDelay--;
                return;
            }

            switch(CurrentState)
            {
                case State.Chasing:
                    // Attack and boost checks cannot both fire in one update, because one needs
                    // the hero within attack range and the other needs the hero outside it.
                    AccelerateTowardsHero();
                    CheckTimeToGrow();
                    CheckTurn();
                    CheckTimeToAttack();
                    CheckTimeToBoost();
                    break;
                case State.Boosting:
                    Boost();
                    CheckTurn();
                    CheckTimeToAttack();
                    CheckTimeToGrow();
                    break;
                case State.Growing:
                    Decelerate();
                    CheckTurn();
                    UpdateGrowth();
                    break;
                case State.Dying:
                    Decelerate();
                    explodeSequence.Tick();
                    break;
                case State.Attacking:
                    AccelerateTowardsHero();
                    this.attackSequencer.Tick();
                    // Every update with an attack adds 30 to the timer's counter. CheckShake
                    // shakes the monster once the timer reports its counter reached zero.
                    if (this.attackSequencer.JustAttacked)
                    {
                        timer.AddCounter(30);
                    }
                    CheckShake();

                    if (attackSequencer.AttackSequenceCompleted)
                        CurrentState = State.Chasing;
                    break;
            }

            // Movement and layout run after the state logic, so a state chosen this update already
            // affects this update's position.
            CheckFlashing();
            Move();
            PositionRingAndArms();
        }

        /// <summary>
        /// Entries are pushed in reverse so the first listed name is popped first. For example,
        /// "shield, vine, shoot" spawns the shield arm first. Each entry is trimmed of spaces.
        /// </summary>
        public void SetArmSpawnOrder(string spawnOrder)
        {
            var order = spawnOrder.Split(',');
            this.ArmSpawnOrder = new Stack<string>();
            foreach(var arm in Enumerable.Reverse(order))
            {
                this.ArmSpawnOrder.Push(arm.Trim());
            }
        }

        public void ClampArmsVerticallyToRegion(Rectangle region)
        {
            foreach(var arm in arms)
            {
                arm.SetVerticalClampRectangle(region);
            }
        }

        /// <summary>
        /// The next grow builds a ShieldArm, and moving and attacking stay allowed until that arm
        /// exists.
        /// </summary>
        public void QueueArmRegrowth()
        {
            this.regrowShieldArm = true;
        }

        private void CheckShowShield()
        {
            // This fires only once, while the ring is still invisible. It starts the ring
            // animation and draws the ring 20 above the body's z-order.
            if(HasShieldArms && shieldRing.Alpha == 0)
            {
                shieldRing.Animator.PlayAnimation(0);
                shieldRing.Alpha = 1;
                shieldRing.zOrder = self.zOrder + 20;
            }
        }

        private void CheckFlashing()
        {
            // A hit sets flashDelay to 5, so the effect stays on for the next four updates.
            if(flashDelay > 0)
            {
                flashDelay--;
            }

            //kinda' funky way to set the flash but who cares, right
            self.TexRenderer.SetUseEffect(flashDelay > 0);
        }

        private void CheckArmsDestroyed()
        {
            // Destroyed arms are collected first and removed afterwards, because removing from a
            // list while enumerating it throws.
            var toBeRemoved = new List<Arm>(arms.Count);
            foreach(var arm in arms)
            {
                if(arm.Destroyed)
                {
                    toBeRemoved.Add(arm);
                }
            }
            foreach(var arm in toBeRemoved)
            {
                arms.Remove(arm);
            }
        }

        private void CheckTimeToBoost()
        {
            if(!WithinAttackRange && OkToMoveAndAttack)
            { 
                CurrentState = State.Boosting;
            }
        }

        private void Boost()
        {
            if(!CanMove)
                return;

            // Each update covers 1/AirResistance of the remaining distance, so the boost slows as
            // it nears the target. The 0.2 floor below keeps it from stalling short of the target.
            velocity = (boostTarget - self.Pos) / AirResistance;

            if (velocity.Length() < 0.2f)
                velocity = Geometry.ToVector(0.2f, Geometry.GetAngle(velocity));

            // On arrival, the monster attacks if the hero is within 200 units. Otherwise it sets
            // Boosting again, which aims a new boost at the hero's current position.
            if (Geometry.PointDistance(this.pos + velocity, boostTarget) < 1.0f)
            {
                float distance = Geometry.PointDistance(self.Pos, this.level.hero.Pos);
                CurrentState = distance < 200.0f ? State.Attacking : State.Boosting;
            }
        }

        private void CheckShake()
        {
            if (timer.CounterReachedZero)
                SetShakeAmount(4.0f, 0.0f, true);
        }

        private void CheckTimeToAttack()
        {
            if (!CanMove)
                return;

            // The countdown only advances while the monster may move and is chasing or boosting.
            if(this.attackDelay > 0)
            {
                this.attackDelay--;
            }

            if (WithinAttackRange && OkToMoveAndAttack && this.attackDelay == 0)
            {
                CurrentState = State.Attacking;
            }
        }

        private void CheckTurn()
        {
            //contrary to how it reads but if velocity.x is < 0 while isn't flipping it's time to flip, and vice versa
            TextureSpriteAnimator ringAnimator = self.Animator;
            bool ringFlipped = ringAnimator.AnimationPlaying == "turn";
            // A turn starts only when the facing disagrees with the horizontal velocity and no
            // turn is already playing. Zero velocity counts as facing right.
            if(velocity.X < 0 != self.IsFlipped && !ringFlipped)
            { 
                ringAnimator.PlayAnimation("turn");
            }
        }

        private void CheckAnimationFinished()
        {
            TextureSpriteAnimator ringAnimator = self.Animator;
            // The flip is committed only when the animator moves off the turn animation, so the
            // sprite mirrors once, after the turn finishes.
            if(ringAnimator.CurrentAnimation != ringAnimator.LastAnimation)
            {
                // 2 is the turn animation
                switch(ringAnimator.LastAnimation)
                {
                    case 2:
                        self.IsFlipped = !self.IsFlipped;
                        break;
                }
            }
        }

        private void PositionRingAndArms()
        {
            // The ring slides toward the side given by Flipped with a StepTowards step of 3,
            // across a full swing of 36 units from -18 to 18. It sits 10 units below the body.
            int targetRingOffset = Flipped ? RingOffset : -RingOffset;
            currentRingOffset = GamedevUtility.Utility.StepTowards(currentRingOffset, 3, targetRingOffset);
            ring.X = self.X + currentRingOffset;
            ring.Y = self.Y + 10;
            ring.offsetX = self.offsetX;
            ring.offsetY = self.offsetY;
            float heroDirection = Geometry.PointDirection(self.Pos, this.level.hero.Pos);
            

            switch(CurrentState)
            {
                case State.Dying:
                    ParticleMovement particleMovement = shieldRing.GetAnimator<ParticleMovement>();
                    // The null check makes sure the shield ring gets its falling particle motion
                    // only once. This method runs every update while the monster is dying.
                    if(particleMovement == null)
                    {
                        const float speedAbs = 3.0f;
                        const float spinAbs = 10.0f;
                        const float bounceReduction = 0.5f;
                        const float startFriction = 0.02f;

                        // This local self is the shield ring, not the monster body. Everything
                        // down to AddAnimator sets up the ring as a bouncing, spinning particle
                        // with gravity.
                        TextureSprite self = shieldRing;
                        self.SetCollisionDefinition(-self.Width / 2, -self.Height / 2, self.Width, self.Height);
                        Vector2 speedVector = Geometry.ToVector(speedAbs + GamedevUtility.Utility.Randomize(2.0f), GamedevUtility.Utility.Randomize(MathHelper.TwoPi));
                        ParticleMovement particle = new ParticleMovement(level, self, true, speedVector.X, speedVector.Y, GamedevUtility.Utility.Randomize(bounceReduction));
                        particle.bounceFromGround = true;
                        particle.grav.active = true;
                        particle.grav.PullDelay = particle.grav.MaxPull = 0.1f;
                        particle.grav.force = particle.vspeed;
                        particle.grav.FloatingPointPrecision = true;
                        particle.grav.Bounce = true;
                        particle.grav.RecalculateDetectors(self, 0);
                        particle.rotateSpeed = -spinAbs + GamedevUtility.Utility.Randomize(spinAbs * 2.0f);
                        particle.frictionX = startFriction;
                        
                        self.AddAnimator(particle);
                    }
                    break;
                case State.Chasing:
                default:
                    // In every state except Dying, the shield ring stays on the body and rotates
                    // to face the hero.
                    shieldRing.SetPosition(self.Pos);
                    shieldRing.angle = heroDirection;
                    shieldRing.offsetX = self.offsetX;
                    shieldRing.offsetY = self.offsetY;
                    break;

            }
        }

        private void UpdateGrowth()
        {
            // The arm appears only once Decelerate has nearly stopped the monster. Each Decelerate
            // call removes a tenth of each velocity component, so a speed of 1.6 needs about 27
            // updates to fall below 0.1.
            if(velocity.Length() < 0.1f)
            {
                CreateArm();
                CurrentState = State.Chasing;
            }
        }

        private void CheckTimeToGrow()
        {
            const int regrowTimer = 180;

            // A queued shield regrowth restarts the countdown at 180 updates when no other
            // countdown is running.
            if (!this.timeToGrow && this.regrowShieldArm && growDelay == 0)
            {
                growDelay = regrowTimer;
            }
            if (growDelay > 0)
            {
                growDelay--;
                if (growDelay == 0)
                {
                    timeToGrow = true;
                }
            }

            if(timeToGrow)
            {
                TextureSprite hero = level.hero;
                float distance = Geometry.PointDistance(self.Position, hero.Position);

                // combatStarted latches once the hero first comes within 400 units. Until then,
                // timeToGrow stays true and growth waits.
                this.combatStarted |= (distance < 400);

                if (this.combatStarted && !AllArmsGrown)
                {
                    CurrentState = State.Growing;
                    if(!this.regrowShieldArm)
                    {
                        // Normal growth schedules the next arm 50 updates later. A regrowth leaves
                        // the countdown at zero so that it restarts at 180.
                        growDelay = 50;
                    }
                    timeToGrow = false;
                }
            }
            
        }

        private void AccelerateTowardsHero()
        {
            if(!CanMove)
            {
                return;
            }

            TextureSprite hero = level.hero;
            float angle = Geometry.PointDirection(self.Position, hero.Position);
            // Speed grows by 0.04 per update toward the hero. It is capped at 0.4 with shoot arms
            // and at 1.6 without them, which takes 40 straight updates to reach from rest.
            Vector2 accelerationVector = Geometry.ToVector(0.04f, angle);

            velocity += accelerationVector;

            float maxSpeed = MaxSpeed;
            if (!HasShootArms)
                maxSpeed *= 4.0f;

            if (velocity.Length() > maxSpeed)
            {
                float direction = Geometry.ToAngle(velocity);
                velocity = Geometry.ToVector(maxSpeed, direction);
            }
        }

        private void DecelerateHard()
        {
            velocity = GamedevUtility.Utility.StepTowards(velocity, 0.05f, 0.05f, Vector2.Zero);
        }

        private void Decelerate()
        {
            // The step per axis is a tenth of that component's size, so velocity shrinks by about
            // ten percent per call.
            float xAmount = GamedevUtility.Utility.Abs(velocity.X / 10.0f);
            float yAmount = GamedevUtility.Utility.Abs(velocity.Y / 10.0f);
            velocity = GamedevUtility.Utility.StepTowards(velocity, xAmount, yAmount, Vector2.Zero);
        }

        private void Move()
        {
            pos += velocity;
            self.SetPosition(pos);
        }

        /// <summary>
        /// Creates an invisible 32 by 32 sprite placed 44 units from the body at a random angle,
        /// kept relative to the body, and attaches the new arm to it. The arm type is a ShieldArm
        /// when a regrowth is queued, otherwise the next name in the spawn order, otherwise random.
        /// </summary>
        private void CreateArm()
        {
            float angle = GamedevUtility.Utility.Randomize((float)(2 * Math.PI));
            Vector2 armOffset = Geometry.ToVector(44, angle);
            Point armOffsetPt = GamedevUtility.Utility.AsPoint(armOffset);
            TextureSprite arm = TextureSprite.CreateSprite(level, "white", 32, 32, self.X + armOffsetPt.X, self.Y + armOffsetPt.Y, self.Layer);
            arm.Visible = false;
            var defaultAnimator = new RelativePositioner(this.level, arm, this.self);
            arm.AddAnimator(defaultAnimator);

            Arm a;
            if(!this.regrowShieldArm)
            {
                if(this.ArmSpawnOrder == null || this.ArmSpawnOrder.Count == 0)
                {
                    a = Arm.MakeRandomArm(this.level, arm, defaultAnimator, self, this);
                }
                else
                {
                    var toSpawn = this.ArmSpawnOrder.Pop();
                    a = Arm.MakeArm(this.level, toSpawn, arm, defaultAnimator, self, this);
                }
            }
            else
            {
                a = new ShieldArm(this.level, arm, defaultAnimator, this);
                a.Body = self;
            }
            a.angle = angle;
            arm.AddAnimator(a);
            

            // Only arms from normal growth go into the positioner's lists. A regrown shield arm is
            // handed over through AddMissingShield below.
            if(!this.regrowShieldArm)
            {
                if(a is ShieldArm)
                {
                    ShieldArm shieldArm = a as ShieldArm;
                    armPositioner.ShieldArms.Add(shieldArm);
                }
                else if(a is VineArm)
                {
                    VineArm vineArm = a as VineArm;
                    armPositioner.VineArms.Add(vineArm);
                }
                else if(a is ShootArm)
                {
                    ShootArm shootArm = a as ShootArm;
                    if(shootArm.Top)
                    {
                        armPositioner.TopShootArms.Add(shootArm);
                    }
                    else
                    {
                        armPositioner.BottomShootArms.Add(shootArm);
                    }
                }
            }

            arms.Add(a);
            // The sequencer is told about every arm, but it leaves shield arms out of its attack
            // order.
            attackSequencer.AddArm(a);
            
            if(armPositioner.MissingShields)
            {
                armPositioner.AddMissingShield((ShieldArm)a);
                // Clearing the flag here ends the regrowth. After that, OkToMoveAndAttack depends
                // on the arm count again.
                this.regrowShieldArm = false;
            }
        }

        private void CreateGooRain(TextureSprite self, int amount)
        {
            for(int i = 0; i < amount; i++)
            {
                // The goo sprite name is built from this random number.
                int spitAmount = (1 + GamedevUtility.Utility.Randomize(2));
                TextureSprite gooBlob = TextureSprite.CreateSprite(
                    level,
                    "Effects\\sprSpit" + spitAmount + "_103x87_strip6",
                    103, 87,
                    self.Center.X, self.Center.Y,
                    self.Layer);

                gooBlob.Tint = Color.Black;

                const float speedAbs = 2.0f;
                // Each blob flies in a random direction at a base speed of 2 plus a random extra.
                float speedVariable = speedAbs + GamedevUtility.Utility.Randomize(2.0f);
                Vector2 speedVector = Geometry.ToVector(speedVariable, GamedevUtility.Utility.Randomize(MathHelper.TwoPi));

                gooBlob.AddAnimator(new ParticleMovement(level, gooBlob, false, speedVector.X, speedVector.Y, GamedevUtility.Utility.Randomize(2.0f)));
                gooBlob.AddAnimator(new LightweightAnimator(level, gooBlob, 6, 0.12f));
            }
        }

        private void DestroyMonster(IEnumerable<Sprite> spritesToDelete)
        {
            foreach(var sprite in spritesToDelete)
            {
                sprite.destroy();
            }

            // Arms are only killed here, when the explosion sequence finishes. Until then they
            // just writhe.
            foreach(Arm arm in this.arms)
            {
                arm.Kill();
            }

            FocusPointMovement focus = self.GetAnimator<FocusPointMovement>();
            focus.Deactivate();
            // Gives the focus back to the hero after the dying body's focus point is deactivated.
            focus.FocusOnHero();
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // Spin attacks pass through the base handling but do no damage here.
            if(bullet.bulletType != BulletType.HeroSpinAttack)
            {
                health -= bullet.GetDamage(DamageResistance);
                bulletCollision = BulletCollisionType.Destroy;
                this.flashDelay = 5;

                //prevents weird bouncing effect on projectile hit
                velocity.Y = 0;

                // Pixel particles fly opposite to the bullet's direction (its angle plus 180
                // degrees), starting 32 units above the body.
                CreatePixelParticle(self.X, self.Y - 32, (float)(bullet.Angle + GamedevUtility.Utility.ToRadians(180)), 35.0f, 8, 8, bullet.pixelColorList);

                if(health <= 0)
                {
                    // With 30 health, the killing hit skips the shake, sound and steam of a normal
                    // hit.
                    Kill();
                }
                else
                {
                    SetShakeAmount(3.0f, 0.0f, true);

                    AudioManager.PlaySound("EnemyArmMonsterHit", "sndHit");

                    CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180f, 2, 8, null);
                }
            }
        }

        private void Kill()
        {
            // The guard keeps extra hits while dying from rebuilding the explosion sequence.
            // Contact damage drops to zero for the rest of the death.
            if (this.CurrentState == State.Dying)
                return;

            enemyDamage = 0;

            this.CurrentState = State.Dying;
        }

       
    }

    /// <summary>
    /// Pulls the monster vertically into a zone. It works through the monster's Pos, so Move
    /// carries the change over to the sprite.
    /// </summary>
    public class ChaseIntoArmMove : SpriteAnimator
    {
        private EnemyArmMonster monster;
        /// <summary>
        /// between 0 and 1
        /// </summary>
        private float ratio;
        private float? startY;
               
        public ChaseIntoArmMove(Level level, TextureSprite self) : base(level, self)
        {
            // The monster is looked up once, from the sprite this animator is built with, so an
            // EnemyArmMonster animator must already be attached to that sprite.
            this.monster = self.GetAnimator<EnemyArmMonster>();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The zone is this sprite's first defined rectangle. The easing only runs while the
            // hero's collision rectangle overlaps it.
            if(self.definedRectangles[0].Intersects(level.hero.collisionRect))
            {
                Vector2 pos = monster.Pos;
                int centerOfRectangle = self.definedRectangles[0].Center.Y;

                if(!this.startY.HasValue)
                {
                    // The starting height is recorded on the first update the hero is inside, so
                    // the ease always starts from where the monster was at that moment.
                    this.startY = pos.Y;
                }

                // The ratio rises by 0.02 per update, so the ease to the rectangle's center takes
                // 50 updates. Leaving the zone resets it, and a later entry starts again from the
                // current height.
                ratio += 0.02f;
                ratio = GamedevUtility.Utility.Clamp(ratio, 0.0f, 1.0f);
                pos.Y = Tween.ByFunction(this.startY.Value, centerOfRectangle, ratio, Tween.EaseOutSine);
                
                monster.Pos = pos;
            }
            else
            {
                ratio = 0.0f;
                this.startY = null;
            }
        }
    }

    /// <summary>
    /// Orders non-shield arms with shoot arms before vine arms, then fires them in groups, waiting
    /// between groups, and reports when every fired arm has stopped attacking.
    /// </summary>
    public class ArmAttackSequenceController : SpriteAnimator, ITickable
    {
        private class ArmAttackComparer : Comparer<Arm>
        {
            /// <summary>
            /// Shoot arms sort before vine arms, and any other pair counts as equal.
            /// </summary>
            public override int Compare(Arm x, Arm y)
            {
                if(x is ShootArm && y is VineArm)
                {
                    return -1;
                }

                if(x is VineArm && y is ShootArm)
                {
                    return 1;
                }

                return 0;
            }
        }

        private List<VineArm> vineArms;
        private List<ShootArm> shootArms;
        private List<Arm> allArms;
        private ArmAttackComparer comparer;
        
        private int currentArm;
        private int delay;
        private bool m_sequenceCompleted;

        public ArmAttackSequenceController(Level level) : base(level)
        {
            this.vineArms = new List<VineArm>();
            this.shootArms = new List<ShootArm>();
            this.allArms = new List<Arm>();
            this.comparer = new ArmAttackComparer();
            // The first sequence only starts 200 updates after construction unless
            // AttackSequenceCompleted is set to false, which shortens the wait to 30.
            this.delay = 200;
        }

        public bool AttackSequenceCompleted
        {
            get { return m_sequenceCompleted; }
            set
            {
                m_sequenceCompleted = value;
                if (!m_sequenceCompleted)
                {
                    this.delay = 30;
                    this.currentArm = 0;
                }
            }
        }

        public bool JustAttacked { get; private set; }

        public void AddArm(Arm arm)
        {
            var vineArm = arm as VineArm;
            var shootArm = arm as ShootArm;

            if(vineArm != null)
            {
                vineArms.Add(vineArm);
            }
            if(shootArm != null)
            {
                shootArms.Add(shootArm);
            }
            // Shield arms are kept out of the attack order, and the list is re-sorted after every
            // addition.
            if(!(arm is ShieldArm))
            {
                allArms.Add(arm);
            }

            allArms.TimSort(comparer);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if(!active)
                return;

            // JustAttacked is true only for the update in which some arm fired.
            JustAttacked = false;

            List<Arm> toBeRemoved = new List<Arm>();
            foreach(Arm arm in allArms)
            {
                if(arm.Destroyed)
                {
                    toBeRemoved.Add(arm);
                }
            }
            foreach(Arm arm in toBeRemoved)
            {
                allArms.Remove(arm);
            }

            // When the countdown hits zero, every consecutive shoot arm from currentArm fires at
            // once, then the vine arm after them, if any. For [Shoot, Shoot, Vine, Vine], the
            // first group fires both shoots and vine 2, and 40 updates later vine 3 fires.
            if(delay > 0)
            {
                delay--;
                if(delay == 0)
                {
                    if(currentArm < allArms.Count)
                    {
                        Arm arm = allArms[currentArm];
                        while(arm is ShootArm)
                        {
                            arm.Attack();
                            JustAttacked = true;
                            if(currentArm + 1 < allArms.Count)
                            {
                                currentArm++;
                                arm = allArms[currentArm];
                            }
                            else
                            {
                                currentArm++;
                                break;
                            }
                        }

                        // If the last arm is a shoot arm, the loop breaks with arm still being
                        // that shoot arm, so no vine fires.
                        if(delay == 0 && arm is VineArm)
                        {
                            arm.Attack();
                            JustAttacked = true;
                            currentArm++;
                        }
                    }
                    // The countdown restarts at 40 every time. Once every arm has fired, later
                    // expiries do nothing until the sequence is reset.
                    delay = 40;
                }
            }

            // Completion is checked independently of the countdown, so a sequence with no
            // non-shield arms completes on its first tick.
            if(currentArm >= allArms.Count)
            {
                bool stillAttacking = false;
                foreach(Arm arm in allArms)
                {
                    var vArm = arm as VineArm;
                    if(vArm != null) //yeah they're kinda weird with two bools plus float timer
                    {
                        // A vine arm counts as still attacking only while both of its flags are
                        // set.
                        stillAttacking |= (vArm.Attacking && vArm.AttackTimerStarted);
                    }
                    else
                    {
                        stillAttacking |= arm.Attacking;
                    }
                }

                if(!stillAttacking)
                {
                    AttackSequenceCompleted = true;
                }
            }
        }

        /// <summary>
        /// The controller does work only when the monster calls this method while attacking. It is
        /// left inactive afterwards, so any other Update call returns right after the base update.
        /// </summary>
        public void Tick()
        {
            this.active = true;
            Update(null);
            this.active = false;
        }
    }
}
