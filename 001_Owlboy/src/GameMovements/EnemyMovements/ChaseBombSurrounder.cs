/*
 * Drives a flying bomb enemy through a state machine. It may glide in along a curved path, then it
 * unfolds and chases its target by steering its velocity. It explodes when it touches the hero,
 * when a hit kills it, or when a thrown bomb hits an obstacle. Assigning CurrentState runs that
 * state's entry actions (animation, timer, list registration), while Update runs the per-tick
 * behaviour of the current state and writes the separately tracked pos into the sprite. Hits knock
 * it back and return it to Opening, and the Tangled and Carried states handle being caught and
 * carried.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ChaseBombSurrounder : CarryEnemy, IResettable, IRecycler
    {
        private readonly Pool<ReuseSprite> explosions;
        private State m_state;
        /// <summary>
        /// Authoritative position. UpdatePos adds velocity to it and copies it into the sprite, so
        /// anything that moves the sprite directly must copy the sprite's position back here first,
        /// as Throw and Reset do.
        /// </summary>
        private Vector2 pos;
        private Vector2 velocity;
        /// <summary>
        /// Countdown for the timed states; each state's entry in the CurrentState setter loads it.
        /// </summary>
        private int timer;
        /// <summary>
        /// Signed count of recent ticks the target spent to the right (+) or left (-), clamped to
        /// -4..4 in Chase so that turning is delayed.
        /// </summary>
        private int direction;
        private int soundDelay;
        private float propellerSpeed;
        private readonly float grav;
        private BezierPath emergePath;
        /// <summary>
        /// Progress from 0 to 1 along emergePath while Appearing.
        /// </summary>
        private float ratio;
        private readonly float maxMoveSpeed;
        /// <summary>
        /// Region that hands the chase over to the hero when the hero enters it; it stays empty
        /// unless the sprite defines a rectangle at index 0.
        /// </summary>
        private readonly Rectangle startChaseRect = Rectangle.Empty;
        private readonly Option<string> target = Option<string>.None;
        private readonly int lifetime;

        public ChaseBombSurrounder(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            // Only the name is stored here; it is looked up later in LoadAdditionalContent.
            target = args.GetMaybe<string>("target");
        }    

        public ChaseBombSurrounder(Level level, TextureSprite self) : base(level, self)
        {
            pos = self.Pos;
            // One pooled explosion cloud, used by OnDestroy.
            explosions = Pool.Populate<NonTimeStoppingSteambombExplosion>(level, 1, "Effects\\explosionCloud_104x128_strip18", 104, 128);
            emergePath = BezierPath.None;
            if (self.definedRectangles != null)
            {
                startChaseRect = self.definedRectangles.GetMaybe(0).OrElse(Rectangle.Empty);
            }

            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(4, -1, 0, 0.02f, -1, "roll");
            self.DefineAnimation(4, 0, 0, 0.06f, 2, "unfold");
            self.DefineAnimation(7, -1, 0, 0.04f, -1, "fly");
            self.DefineAnimation(2, 0, 0, 0.04f, 2, "turn");
            self.setOriginMiddle();
            self.SetCollisionDefinition(-16, -16, 32, 32);
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            self.Shader = flashEffect;
            maxMoveSpeed = 4f;
            propellerSpeed = 0.12f;
            canBeTangled = true;
            CarryOrigin = new Vector2(self.Width / 2, 20);
            CarryOffset = new Vector2(-5, -20);
            grav = 0.08f;
            lifetime = 200;
            Target = level.hero;
            if(GamedevUtility.Utility.IsNull(self.spriteID))
            {
                self.spriteID = "ChaseBomb" + GameInfo.UniqueSpriteId;
            }
            // Reset ends by entering Chasing, so a newly built bomb starts chasing the hero at
            // once unless a target name replaces Target or SetState picks another state.
            Reset();
        }

        public override void LoadAdditionalContent()
        {
            if (target.HasValue)
            {
                Target = level.storedSprites[target.Value];
            }
        }

        /// <summary>
        /// Setting the state runs its entry actions; assigning the current state again reruns them,
        /// for example restarting its timer.
        /// </summary>
        private State CurrentState
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Appearing:
                        ratio = 0;
                        self.Animator.PlayAnimation("roll");
                        timer = 30;
                        break;
                    case State.Opening:
                        velocity = Vector2.Zero;
                        self.Animator.PlayAnimation("unfold");
                        SetShakeAmount(2, 2);
                        timer = 40;
                        // Faces the target before the chase starts.
                        self.IsFlipped = Target.X < self.X;
                        break;
                    case State.KnockedBack:
                        self.Animator.PlayAnimation("roll");
                        timer = 40;
                        break;
                    case State.Chasing:
                        timer = 0;
                        velocity = Vector2.Zero;
                        level.AddToEnemyList(self);
                        break;
                    case State.Tangled:
                        self.Animator.PlayAnimation("fly");
                        self.Animator.active = false;
                        level.AddToPickupList(self);
                        break;
                    case State.Carried:
                        self.Animator.active = false;
                        if (webController != null)
                        {
                            webController.UntangleEnemy();
                        }
                        // Once picked up it can't be tangled again until Reset.
                        canBeTangled = false;
                        stunned = false;
                        break;
                    case State.SpottedHero:
                        self.IsFlipped = level.hero.X < self.X;
                        self.Animator.PlayAnimation("fly");
                        velocity = Vector2.Zero;
                        timer = 60;
                        break;
                }
            }
        }

        /// <summary>
        /// Parses the name case-insensitively, so "chasing" selects Chasing; a name that is not a
        /// State value makes Enum.Parse throw.
        /// </summary>
        public void SetState(string state)
        {
            CurrentState = (State) Enum.Parse(typeof(State), state, true);
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            flashDelay = 7;
            CreateHurtEffect(self.X, self.Y, 2, 0, Rad.Random, 20f);
            AudioManager.PlaySound("chaseBombSurrounderHit", "sndHit");
            SetShakeAmount(3, 3);
            // Default knockback follows the bullet's own angle at speed 2; the special cases below
            // instead push the bomb straight away from the bullet's sprite.
            Rad bounceBack = Parse.AsRad(bullet.Angle);
            int bounceSpeed = 2;
            switch(bullet.bulletType)
            {
                case BulletType.HeroSpinAttack:
                    bounceSpeed = 6;
                    bounceBack = bullet.self.RadDirTo(self);
                    break;
                case BulletType.SurvivorCrutch:
                    bounceSpeed = 8;
                    bounceBack = bullet.self.RadDirTo(self);
                    // A crutch hit is always lethal, but the bomb is destroyed only after 30
                    // ticks, while it flies off in knockback.
                    health = 0;
                    Delay(30, self.destroy);
                    break;
                default:
                    // Health starts at 3 in Reset, so three 1-damage hits bring it to 0 here.
                    health -= damage;
                    if (health <= 0)
                    {
                        self.destroy();
                    }
                    break;
            }
            velocity = Geometry.ToVector(bounceSpeed, bounceBack);
            // Every hit, including a lethal one, enters KnockedBack for 40 ticks, after which the
            // bomb unfolds again.
            CurrentState = State.KnockedBack;
        }

        public Sprite Target { get; set; }

        private TextureSpriteAnimator Anim { get { return self.Animator; } }

        public override bool PickUp(Sprite carrysprite)
        {
            CurrentState = State.Carried;
            return base.PickUp(carrysprite);
        }

        public override void Throw(Rad angle)
        {
            base.Throw(angle);
            // The carrier moved the sprite directly, so pos must be resynced, or the next
            // UpdatePos would snap the bomb back to where it was picked up.
            pos = self.Pos;
            velocity = Geometry.ToVector(throwSpeed, angle);
        }

        /// <summary>
        /// Builds a cubic arc from pos to unfoldSpot whose two inner control points sit 50 px above
        /// the start height, at one and two thirds of the horizontal distance. For example, pos
        /// (0,100) to (300,100) gives control points (100,50) and (200,50). It only sets the path
        /// and facing; the Appearing state follows it.
        /// </summary>
        public void UnfoldAt(Vector2 unfoldSpot)
        {
            Vector2 diffVector = unfoldSpot - pos;
            Vector2 middlePoint = pos.WithOffset(diffVector.X / 3, -50);
            Vector2 aboveTarget = pos.WithOffset((diffVector.X / 3 * 2), -50);
            emergePath.Q1 = pos;
            emergePath.Q2 = middlePoint;
            emergePath.Q3 = aboveTarget;
            emergePath.Q4 = unfoldSpot;
            self.IsFlipped = diffVector.X < 0;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active || !level.CheckEnemyEnabled(parent))
            {
                return;
            }

            // The constructor makes the hero the target, so this check only matters after
            // LoadAdditionalContent set another target; the hero entering startChaseRect then
            // takes over the chase.
            if (Target != level.hero)
            {
                if (level.hero.CollidesWith(startChaseRect))
                {
                    Target = level.hero;
                    CurrentState = State.SpottedHero;
                }
            }
            else
            {
                // Keeps updating off screen so the chase continues after the bomb leaves the view.
                self.UpdateOffscreen = true;
            }

            switch(CurrentState)
            {
                case State.Appearing:
                    // At 0.02 per tick the bomb reaches the end of the path in 50 ticks.
                    ratio += 0.02f;
                    pos = emergePath.PositionAt(ratio);
                    self.SetPosition(pos);
                    if(ratio >= 1)
                    {
                        CurrentState = State.Opening;
                    }
                    break;
                case State.Opening:
                    timer--;
                    if(timer <= 0)
                    {
                        CurrentState = State.Chasing;
                    }
                    UpdatePos();
                    break;
                case State.KnockedBack:
                    velocity.Y += grav;
                    // Horizontal speed decays by 0.02 per tick while gravity pulls the bomb down.
                    velocity.X = velocity.X.StepTowards(0.02f);
                    UpdatePos();
                    timer--;
                    if(timer <= 0)
                    {
                        CurrentState = State.Opening;
                    }
                    break;
                case State.Chasing:
                    Chase();
                    UpdatePos();
                    break;
                case State.Tangled:
                    timer--;
                    if (timer <= 0)
                    {
                        if (webController != null && lifetime > 0)
                        {
                            webController.Wiggle(2, (float)Rad.Random);
                        }
                        timer = 240;
                    }
                    IgnoreCollision = true;
                    break;
                case State.Carried:
                    // While the bomb is held, the carrier positions it. The code below only runs
                    // once it has been let go, spinning and falling until it overlaps an obstacle.
                    if (IsCarried) break;
                    if (level.col.HasObstacle(self.collisionRect))
                    {
                        self.destroy();
                    }
                    self.angle += 0.04f;
                    velocity.Y += 0.16f;
                    UpdatePos();
                    break;
                case State.SpottedHero:
                    timer--;
                    if(timer <= 0)
                    {
                        Target = level.hero;
                        CurrentState = State.Chasing;
                    }
                    break;
            }

            UpdateFlashEffect();
            // Re-registered every tick with 50; OnDestroy registers 0.
            level.enemySearcher.RegisterThreat(self, 50, false);
        }

        private void UpdatePos()
        {
            pos += velocity;
            self.SetPosition(pos);
        }

        /// <summary>
        /// Steers by acceleration rather than by setting position. Vertically it gains -0.16 per
        /// tick when below the target (larger Y) and +0.08 otherwise, clamped to -4..5.
        /// Horizontally it steps 0.1 per tick toward ±4 on the target's side.
        /// </summary>
        protected virtual void Chase()
        {
            float yAccel = self.Y > Target.Y ? -grav * 3 : 0;
            yAccel += grav;
            bool right = self.X < Target.X;
            velocity.X = velocity.X.StepTowards(0.1f, right ? maxMoveSpeed : -maxMoveSpeed);
            velocity.Y += yAccel;
            AdjustPropellerSpeed(yAccel);
            velocity.Y = Utility.Clamp(velocity.Y, -4, 5);
            if (Target.X > self.X)
            {
                direction++;
            }
            else
            {
                direction--;
            }
            // The clamp gives hysteresis, because flipping needs the count to pass 3 on the other
            // side. From -4 it takes 8 ticks with the target on the right before the bomb turns,
            // so brief crossings don't make it flicker.
            direction = Utility.Clamp(direction, -4, 4);
            if (self.Animator.AnimationPlaying != "turn")
            {
                if ((direction > 3 && self.IsFlipped) || (direction < -3 && !self.IsFlipped))
                {
                    self.Animator.PlayAnimation("turn");
                    self.IsFlipped = !self.IsFlipped;
                }
            }
            // Plays a flap sound every 7 ticks while flying, only when the bomb is inside the
            // view.
            if (self.Animator.AnimationPlaying == "fly")
            {
                soundDelay--;
                if (soundDelay <= 0)
                {
                    if (self.IsInsideView(level))
                    {
                        AudioManager.PlaySound("chaseBombSurrounderFlap", "flap4", 10f);
                    }
                    soundDelay = 7;
                }
            }
        }
        /// <summary>
        /// Eases the stored animation speed by 0.01 per tick, toward 0.04 while climbing and toward
        /// 0.12 otherwise, only while the fly animation plays.
        /// </summary>
        private void AdjustPropellerSpeed(float verticalAccel)
        {
            if (Anim.AnimationPlaying == "fly")
            {
                if (verticalAccel < 0)
                {
                    propellerSpeed = propellerSpeed.StepTowards(0.01f, 0.04f);
                }
                else
                {
                    propellerSpeed = propellerSpeed.StepTowards(0.01f, 0.12f);
                }
                Anim.setCustomSpeed(propellerSpeed);
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            level.cam.SetWildShake(12, 0.5f, 3);
            // The cloud is placed 40 px below the bomb; if the pool yields no sprite, no cloud
            // appears.
            Vector2 effectPos = pos.WithOffset(0, 40);
            var visual = explosions.PlaceParticle(effectPos, self.Layer);
            if (visual.HasValue)
            {
                ReuseSprite spark = visual.Value;
                var movement = spark.MustGetAnimator<SteambombExplosionMovement>();
                movement.Explode(true, true);
            }
            // Ten small explosions at random angles, each 32 px from the centre plus a random
            // amount.
            for (int i = 0; i < 10; i++)
            {
                Vector2 particlePos = self.Pos + Geometry.ToVector(32 + Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360)));
                level.effects.CreateSmallExplosion(particlePos, self.Layer);
            }
            AudioManager.PlaySound("chaseBombSurrounderExplode", "sndExplosionSmall");
            level.enemySearcher.RegisterThreat(self, 0, false);
            Requeue();
        }

        public override void CollisionWithPlayer(TextureSprite sprHero)
        {
            base.CollisionWithPlayer(sprHero);
            // Contact only hurts while the bomb is not rolling or unfolding, and a damaging
            // contact also destroys the bomb.
            if (!Anim.IsAnimationPlaying("roll", "unfold"))
            {
                level.heroMove.HurtPlayer(20, true, false, true, 30, self);
                self.destroy();
            }
        }

        public void SetVelocity(Vector2 move)
        {
            velocity = move;
        }

        public void Requeue()
        {
        }

        /// <summary>
        /// Restores health, flags and pose and registers the sprite as an NPC. It then enters
        /// Chasing, whose entry also zeroes timer and velocity and registers the sprite as an
        /// enemy.
        /// </summary>
        public void Reset()
        {
            canBeTangled = true;
            stunned = false;
            health = 3;
            flashDelay = 0;
            self.UseEffect = false;
            ratio = 0;
            pos = self.Pos;
            self.angle = 0;
            self.Animator.PlayAnimation("roll");
            timer = 20;
            IgnoreCollision = false;
            level.AddToNpcList(self);
            CurrentState = State.Chasing;
        }

        public void Place()
        {
            Reset();
        }

        private enum State
        {
            Appearing,
            Opening,
            KnockedBack,
            Chasing,
            Tangled,
            Carried,
            SpottedHero
        }
    }
}
