/*
 * Hazards for an elevator level: a molt enemy that rises and then spews fire, blades that spin and
 * hurt the hero, boulders that split into smaller boulders and rubble, a metal chunk that reflects
 * shots and can be knocked into other enemies, and managers for pushing the hero and spawning
 * vents. Most classes cast level.vars to D3Elevator and read its ticks and FireOnScreen to decide
 * when to spawn, respawn, fade or destroy. Children come from pools filled by Pool.Populate and
 * placed with PlaceParticle, whose result may be empty and is checked each time. Boulders share
 * one flow: bulletDamage or HurtEnemy lowers health and starts flashDelay, UpdateFlashEffect
 * counts it down, and when it reaches zero with no health left Explode places the children before
 * the boulder is destroyed.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using System;
    using System.Linq;
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Animators = Owlboy.ScreenManagement.Animators;
    using Renderers = Owlboy.ScreenManagement.Renderers;

    #region Moving molt

    /// <summary>
    /// Enemy that waits in Rising for a random delay, then stays in SpewingFire and sends out fire
    /// particles; it is destroyed once it has lived more than 200 ticks and is outside the view.
    /// </summary>
    public class D3ElevatorMolt : D3ElevAnimal
    {
        /// <summary>
        /// At most 10 fire particles from one molt can be out at once; when PlaceParticle yields
        /// nothing, that tick simply spawns no fire.
        /// </summary>
        private readonly Pool<ReuseSprite> fireParticles;

        public D3ElevatorMolt(Level level, TextureSprite self) : base(level, self)
        {
            // Collision box is 40 by 40, centred on the origin (from -20 to +20 on each axis).
            self.SetCollisionDefinition(-20, -20, 40, 40);
            this.reflectShader = new Shaders.ReflectShader(this._spriteHandler, self, 0.02f);
            self.AddOriginY(10);
            this.fireParticles = Pool.Populate<Fire>(level, 10, "levels\\level2\\molt-fire", 55, 55);
            // Ten animations are defined to match the count of 10 given here; only "mouthOpen" and
            // "hurt" carry names, and those two are the ones the state setter plays.
            self.CreateAnimations(level, 10, true, null);
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(5, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(12, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(3, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(2, "mouthOpen", -1, 0, 0.12f, -1, null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(2, -1, 0, 0.12f, -1, "", null);
            self.DefineAnimation(1, "hurt", -1, 0, 0.12f, -1, null);
            // Starts on the hurt animation, matching the Rising state the field starts in.
            self.Animator.PlayAnimation("hurt", false, 0);
            bulletCollision = BulletCollisionType.Destroy;
        }

        private enum State
        {
            Rising,
            Dying,
            SpewingFire
        }

        private State m_state = State.Rising;

        /// <summary>
        /// Assigning a state has side effects: Rising replays "hurt" and sets delay again to 60
        /// plus Randomize(180), SpewingFire plays "mouthOpen", and Dying changes nothing but the
        /// field.
        /// </summary>
        private State CurrentState {
            get => this.m_state;
            set {
                this.m_state = value;
                switch (this.m_state)
                {
                    case State.Rising:
                        this.self.Animator.PlayAnimation("hurt", false, 0);
                        this.delay = 60 + Utility.Randomize(180);
                        break;
                    case State.SpewingFire:
                        this.self.Animator.PlayAnimation("mouthOpen", false, 0);
                        break; 
                    case State.Dying:
                        break; 
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch (this.CurrentState)
            {
                // Rising counts delay down by one a tick and switches to SpewingFire once it
                // reaches 0 or below.
                case State.Rising:
                    this.delay--;
                    if (this.delay <= 0)
                    {
                        this.CurrentState = State.SpewingFire;
                    }
                    break;
                // Here delay counts up from where Rising left it, so starting at 0 a fire particle
                // goes out on ticks 0, 3, 6 and so on: one every third tick.
                case State.SpewingFire:
                    var angle = new Rad(this.self.angle);
                    Rad backwards = angle;
                    if (this.delay % 3 == 0)
                    {
                        const int dist = 10;
                        // The particle is placed 10 units from the molt's centre along its current
                        // angle and is given a speed of 4 plus Randomize(3) along that same angle.
                        var dir = Geometry.ToVector(dist, backwards);
                        var placed = this.fireParticles.PlaceParticle(this.ob + dir, this.self.Layer);
                        if (placed.HasValue)
                        {
                            var place = placed.Value;
                            // One step above the molt's own zOrder.
                            place.zOrder = this.self.zOrder + 1;
                            var anim = place.MustGetAnimator<BaseParticle>();
                            anim.SetVelocity(4f + Utility.Randomize(3f), angle);
                        }
                    }

                    this.delay++;
                    break;
                // Dying eases velocity toward zero by 0.1 and keeps lowering flashDelay; the molt
                // is removed once flashDelay reaches -7.
                case State.Dying:
                    this.velocity.X = Utility.EaseTowards(this.velocity.X, 0.1f, 0);
                    this.velocity.Y = Utility.EaseTowards(this.velocity.Y, 0.1f, 0);
                    this.flashDelay--;
                    if (this.flashDelay <= -7)
                    {
                        this.self.destroy();
                    }

                    break;
            }
           

            // The 200-tick grace keeps a fresh molt from being removed before it has entered the
            // view.
            this.timeSinceSpawn++;
            if (this.timeSinceSpawn > 200 && !this.self.IsInsideView(this.level))
            {
                this.self.destroy();
            }

            // Turning the molt also turns the direction its fire goes, since SpewingFire reads
            // self.angle.
            this.self.angle += this.rotateSpeed;
            this.UpdateVelocityAndPos();
            this.UpdateFlashEffect();
        }

        private int delay;
        private int timeSinceSpawn;

        public override void Reset()
        {
            base.Reset();
            this.delay = 60 + Utility.Randomize(60);
            // Assigning through the property replays the hurt animation and sets delay again, so a
            // reused molt restarts its rising wait.
            this.CurrentState = State.Rising;
            this.health = 10;
            this.timeSinceSpawn = 0;
        }

		/// <summary>
		/// Fire particle from the molt's pool: 20 enemy damage, a 9-frame lightweight animation,
		/// and removal once off screen through DeleteOffScreen.
		/// </summary>
		private class Fire : BaseParticle
		{
            public Fire(Level level, TextureSprite self) : base(level, self)
            {
                this.enemyDamage = 20;
                self.spriteID = GameInfo.UniqueSpriteId;
                this.anim = new Animators.LightweightAnimator(level, self, 9, 0.02f, true);
                self.AddAnimators(this.anim, new DeleteOffScreen(level, self));
            }

			private readonly Animators.LightweightAnimator anim;

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                // Velocity keeps 99% of itself each tick, so after 100 ticks about 37% of the
                // launch speed is left.
                this.velocity *= 0.99f;
                this.UpdatePos();
            }

            public override void Reset()
            {
                base.Reset();
                // Each reuse gets a random facing and restarts its animation at frame 0, then is
                // put back on the level's enemy list.
                this.self.angle = (float)Rad.Random;
                this.anim.CurrentFrame = 0;

                this.level.AddToEnemyList(this.self);
            }
        }
	}

    #endregion

    #region Objects sent by D3ElevatorSender

    /// <summary>
    /// Blade that rides the wall layer through MoveWithLayer, spins, and hurts the hero on contact;
    /// when its top passes below the camera it returns above the view, until the elevator's ticks
    /// pass 2400, after which it is destroyed instead.
    /// </summary>
    public class D3ElevatorSideBlade : BaseEnemyMovement
    {
        private readonly D3Elevator d3elev;

        public D3ElevatorSideBlade(Level level, TextureSprite self) : base(level, self)
        {
            this.self.setOriginMiddle();
            var wall = (ShiftableSpriteList)level.layerDictionary["wallLayer"];
            this.self.AddAnimator(new MoveWithLayer(level, self, wall));
            this.d3elev = (D3Elevator)level.vars;
        }

        private enum Side
        {
            Left, Right
        }

        private Side side;

        /// <summary>
        /// UpdateOffscreen doubles as the "already placed" mark: a blade that already has it set
        /// returns at once, so calling Place again keeps its position.
        /// </summary>
        public void Place(bool rightSide)
        {
            if (this.self.UpdateOffscreen)
            {
                // don't continually reset current blades
                return; 
            }

            this.self.UpdateOffscreen = true;
            // A blade still on the main sprite layer is moved to "betweenLayer"; one already on
            // another layer stays there.
            if (this.self.Layer == this.level.spriteLayer)
            {
                this.self.Layer = this.level.layerDictionary["betweenLayer"];
            }

            this.side = rightSide ? Side.Right : Side.Left;

            var x = 0;
            switch (this.side)
            {
                // Scans the row at the camera's top in 16-pixel steps from the camera's left edge
                // until a tile is an obstacle, then goes one step further; for example, with the
                // left edge at 0 and the first obstacle at 32, x takes 0, 16, 32 and ends at 48.
                case Side.Left:
                    x = this.level.cam.Left();
                    while (!this.level.col.HasObstacleTile(x, this.level.cam.Top()))
                    {
                        x += 16;
                    }

                    x += 16;
                    break;
                // Mirror of the left case: scans leftward from the camera's right edge and ends
                // one 16-pixel step past the first obstacle tile.
                case Side.Right:
                    x = this.level.cam.Right();
                    while (!this.level.col.HasObstacleTile(x, this.level.cam.Top()))
                    {
                        x -= 16;
                    }

                    x -= 16;
                    break;
            }

            this.self.X = x;
            // Starts 100 pixels above the top of the view.
            this.self.Y = this.level.cam.Top() - 100;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (this.self.RealDestRect.Top > this.level.cam.Bottom())
            {
                if (this.d3elev.ticks > 2400)
                {
                    this.self.destroy();
                }
                else
                {
                    this.self.Y = this.level.cam.Top() - 100;
                }
            }

            // Contact costs the hero 20; this runs every tick the circle overlaps.
            if (this.CheckCollision(this.level.hero))
            {
                this.level.heroMove.HurtPlayer(20, true);
            }

            // Adds 0.2 to the angle each tick for the spin, and moves Y down by 4 on top of the
            // layer's shift.
            this.self.UnsafeSetAngle(this.self.angle + 0.2f);
            this.self.Y -= 4;
        }

        private bool CheckCollision(Sprite other)
        {
            // Hit test is a circle of radius 40 around the blade's X and Y against the other
            // sprite's collision rectangle.
            return Geometry.CircleCollision(this.self.X, this.self.Y, 40, other.collisionRect);
        }
    }

    /// <summary>
    /// Spinning blade that hurts the hero on contact and bounces up to three times: off obstacle
    /// tiles to the left and right and off the top and bottom of the view. Once it has no bounces
    /// left it is destroyed as soon as it is outside the view.
    /// </summary>
    public class D3ElevBlade : BaseParticle
    {
        private int numBounces;

        public D3ElevBlade(Level level, TextureSprite self) : base(level, self)
        {
            this.self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (this.CheckCollision(this.level.hero))
            {
                this.level.heroMove.HurtPlayer(20, true);
            }

            // Bounces only count while the blade is inside the view; outside it with bounces left,
            // it just keeps moving.
            if (this.numBounces > 0 && this.self.IsInsideView(this.level))
            {
                var rect = this.self.RealDestRect;
                // Each side is only tested in the direction the blade moves, and the bounce sets
                // the sign with Abs instead of negating, so a blade still overlapping a wall on
                // the next tick is not turned back into it.
                var left = this.velocity.X < 0 && this.TileCollision(rect.Left, this.ob.Y);
                var right = this.velocity.X > 0 && this.TileCollision(rect.Right, this.ob.Y);
                var top = this.velocity.Y < 0 && this.IsOutsideView(this.ob.X, rect.Top);
                var bottom = this.velocity.Y > 0 && this.IsOutsideView(this.ob.X, rect.Bottom);

                if (left)
                {
                    this.velocity.X = Utility.Abs(this.velocity.X);
                }

                if (right)
                {
                    this.velocity.X = -Utility.Abs(this.velocity.X);
                }

                if (top)
                {
                    this.velocity.Y = Utility.Abs(this.velocity.Y);
                }

                if (bottom)
                {
                    this.velocity.Y = -Utility.Abs(this.velocity.Y);
                }

                // Any number of sides hit in one tick uses up a single bounce; for example,
                // hitting a wall and the view's top together takes numBounces from 3 to 2.
                if (left | right | top | bottom)
                {
                    this.numBounces--;
                }
            }
            else if (this.numBounces == 0 && !this.self.IsInsideView(this.level))
            {
                this.self.destroy();
            }
            
            this.self.UnsafeSetAngle(this.self.angle + 0.2f);

            this.UpdatePos();
        }

        public override void Reset()
        {
            base.Reset();
            this.numBounces = 3;
        }

        private bool IsOutsideView(float x, float y)
        {
            return !this.level.cam.ViewRect.Contains((int)x, (int)y);
        }

        private bool TileCollision(float x, float y)
        {
            return this.level.col.IsObstacleTile((int)x, (int)y);
        }

        private bool CheckCollision(Sprite other)
        {
            // Circle of radius 40 around the blade's ob position against the other sprite's
            // collision rectangle.
            return Geometry.CircleCollision(this.ob.X, this.ob.Y, 40, other.collisionRect);
        }
    }

    /// <summary>
    /// Boulder that takes no health loss from bullets: shots are reflected and tint it, an Alphonse
    /// blast launches it, and while it moves fast after such a blast it hits the other enemies it
    /// touches. Its Explode does nothing, so it never breaks apart.
    /// </summary>
    public class D3MetallicChunk : D3ElevatorBaseBoulder
    {
        private int reflectDelay;

        public D3MetallicChunk(Level level, TextureSprite self) : base(level, self, 40)
        {
            this.collideSound = "shieldBreak1";
            this.shootSound = new[] { "stepMetalsurface" };
            this.bulletCollision = BulletCollisionType.Reflect;
        }

        /// <summary>
        /// Replaces the base boulder's handling entirely, without calling it; every bullet plays
        /// the reflect sound and effect, whatever its type.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            AudioManager.PlaySound("D3MetallicChunkReflect", this.sndReflect);
            bullet.CreateReflectEffect(this.self);
            
            var vel = Vector2.Zero;
            var hit = false;
            // The first blast while not already launched pushes it at 16 along the bullet's angle;
            // after 60 ticks ReadyForNewHit clears the flag so another blast can launch it again.
            if (!this.hitByAlphonse && bullet.bulletType == BulletMovements.BulletType.AlphonseShotgunBlast)
            {
                hit = true;
                vel = Geometry.ToVector(16, bullet.Angle);
                this.hitByAlphonse = true;
                this.flashDelay = 2;
                this.hitByAlphonse = true;
                this.Delay(60, this.ReadyForNewHit);
            }
            else if (bullet.bulletType == BulletMovements.BulletType.GeddyBullet)
            {
                // TakeDamageFromGeddy returns health unchanged here, so a Geddy shot only starts
                // the 7-tick light blue tint that Update shows.
                this.health = this.TakeDamageFromGeddy(this.health);

                this.reflectDelay = 7;
            }

            if (hit)
            {
                this.flashDelay = 7;
                this.SetShakeAmount(2, 2);
            }

            AudioManager.PlayRandomSound("D3MetallicChunkHit", this.shootSound);
            this.velocity += vel;
        }

        private void ReadyForNewHit()
        {
            this.hitByAlphonse = false;
        }

        public override bool HurtEnemy(int damage, string action, Animators.SpriteAnimator otherMovement)
        {
            // Another chunk's hit only knocks this one by 8 along that chunk's direction of
            // travel, with no health loss; knockbackDelay then blocks further knocks for 60 ticks
            // while they still overlap.
            if (action == "MetalChunk" && this.knockbackDelay <= 0)
            {
                var chunk = (D3MetallicChunk)otherMovement;
                this.velocity += Geometry.ToVector(8f, Geometry.GetAngle(chunk.Velocity));
                this.knockbackDelay = 60;

                return true;
            }

            return false;
        }

        protected override int TakeDamageFromGeddy(int health)
        {
            return health;
        }

        protected override float GetSmashVolume()
        {
            return 10f;
        }

        protected override void Explode()
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // reflectDelay keeps going below zero; only values above zero tint the chunk.
            this.reflectDelay--;
            this.self.Tint = this.reflectDelay > 0 ? Color.LightBlue : Color.White;

            // While launched and moving faster than 3, every enemy with a BaseEnemyMovement that
            // overlaps the chunk gets HurtEnemy with the "MetalChunk" action and the chunk itself,
            // which boulders treat as a kill and chunks as a knock.
            if (this.hitByAlphonse && this.velocity.Length() > 3)
            {
                var enemies = this.level.enemyList.Values;
                foreach (var enemy in enemies)
                {
                    var option = enemy.TryGetAnimator<BaseEnemyMovement>();
                    if (option.HasValue && enemy.CollidesWith(this.self))
                    {
                        option.Value.HurtEnemy(20, "MetalChunk", this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Half-size boulder with a radius of 20 that breaks into rubble.
    /// </summary>
    public class D3ElevatorSmallBoulder : D3ElevatorBaseBoulder
    {
        public D3ElevatorSmallBoulder(Level level, TextureSprite self) : base(level, self, 20)
        {
            // Ten pieces of rubble in the pool; Explode tries to place all of them.
            this.pool = Pool.Populate<D3ElevatorRubble>(level, 10, Sprites.GreyRubble);
            self.SetScale(0.5f);
        }

        protected override int TakeDamageFromGeddy(int health)
        {
            // A single Geddy shot takes all of its health.
            return 0;
        }

        protected override float GetSmashVolume()
        {
            return 6f;
        }

        protected override void Explode()
        {
            var level = (D3Elevator)this.level.vars;
            var count = this.pool.Count;
            for (var i = 0; i < count; i++)
            {
                // Rubble goes to the elevator's particle layer, each piece at speed 4 in a random
                // direction.
                var f = this.pool.PlaceParticle(this.self.Pos, level.ParticleLayer);
                if (f.HasValue)
                {
                    var place = f.Value;
                    var rubble = place.MustGetAnimator<D3ElevatorRubble>();
                    rubble.SetVelocity(4, Rad.Random);
                }
            }
        }
    }

    /// <summary>
    /// Full-size boulder with a radius of 40 that splits into three small boulders.
    /// </summary>
    public class D3ElevatorBoulder : D3ElevatorBaseBoulder
    {
        private const int Children = 3;

        public D3ElevatorBoulder(Level level, TextureSprite self) : base(level, self, 40)
        {
            // The pool holds exactly Children small boulders, so one boulder can have at most
            // three out at a time.
            this.pool = Pool.Populate<D3ElevatorSmallBoulder>(level, Children, Sprites.VellieGrayBoulders);
        }

        protected override int TakeDamageFromGeddy(int health)
        {
            // Each Geddy shot costs one point; with the 3 health Reset gives, the third shot
            // breaks it.
            return health - 1;
        }

        protected override float GetSmashVolume()
        {
            return 10;
        }

        protected override void Explode()
        {
            for (var i = 0; i < Children; i++)
            {
                var f = this.pool.PlaceParticle(this.self.Pos, this.self.Layer);
                if (f.HasValue)
                {
                    var place = f.Value;
                    var boulder = place.MustGetAnimator<D3ElevatorSmallBoulder>();
                    // Children fan out around the parent's direction of travel at -45, 0 and +45
                    // degrees for i = 0, 1 and 2, each at the parent's current speed.
                    var angle = Geometry.GetAngle(this.velocity);
                    var add = -Geometry.Rad(45);
                    add += i * Geometry.Rad(45);
                    boulder.SetVelocity(this.velocity.Length(), new Rad(angle + add));
                }
            }
        }
    }

    /// <summary>
    /// Shared behaviour of the elevator boulders: they drift with negative gravity, damp their
    /// speed, bounce off walls with a spin kick, draw a stacked shadow, take hits from bullets and
    /// metal chunks, and are destroyed once they leave the area above or below the camera.
    /// </summary>
    public abstract class D3ElevatorBaseBoulder : BaseParticle
    {
        protected Pool<ReuseSprite> pool;
        protected int knockbackDelay;

        private readonly D3Elevator d3elev;

        public D3ElevatorBaseBoulder(Level level, TextureSprite self, int radius) : base(level, self)
        {
            this.d3elev = (D3Elevator)level.vars;
            this.enemyDamage = 20;
            // Negative gravity lowers velocity.Y each tick; together with the 0.96 damping in
            // Update, vertical speed settles where v = 0.96 × (v − 0.08), which is about −1.92.
            this.Gravity = -0.08f;
            // Swaps in a renderer that draws the shadow under the sprite, built from the current
            // texture renderer's texture and source rectangle.
            this.self.SpriteRenderer = new BoulderWithShadowRenderer(this.self.TexRenderer);
            this.self.spriteID = GameInfo.UniqueSpriteId;
            this.self.Shader = new Shaders.FullColorShader(this._spriteHandler, Color.White);
            // Square collision box of side 2 × radius centred on the origin; for radius 40 it
            // spans -40 to +40.
            self.SetCollisionDefinition(-radius, -radius, radius * 2, radius * 2);
            self.UpdateOffscreen = true;
        }

        private float rotateSpeed;

        protected bool hitByAlphonse;

        protected abstract int TakeDamageFromGeddy(int health);

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            var startHealth = this.health;
            var vel = Vector2.Zero;
            // Only the first Alphonse blast counts: health drops to 0 and the boulder is pushed at
            // 16; the flag is cleared only by Reset, so later blasts on the same boulder fall
            // through to the other cases.
            if (!this.hitByAlphonse && bullet.bulletType == BulletMovements.BulletType.AlphonseShotgunBlast)
            {
                this.health = 0;
                vel = Geometry.ToVector(16, bullet.Angle);
                this.hitByAlphonse = true;
                this.flashDelay = 2;
            }
            else if (bullet.bulletType == BulletMovements.BulletType.GeddyBullet)
            {
                this.health = this.TakeDamageFromGeddy(this.health);
                vel = Geometry.ToVector(2f, bullet.Angle);
            }
            
            // Any health loss sets flashDelay to 7, overriding the 2 from the blast branch; when
            // health has reached 0, UpdateFlashEffect explodes the boulder once those 7 ticks have
            // run out.
            if (startHealth > this.health)
            {
                this.flashDelay = 7;
                this.SetShakeAmount(2, 2);
            }

            AudioManager.PlayRandomSound("D3ElevatorBaseBoulderHit", this.shootSound);
            this.velocity += vel;
        }

        protected string[] shootSound = new []{ "rockDream1", "rockDream2" };
        protected string collideSound = "sndRockSmash4";

        protected abstract float GetSmashVolume();

        public override bool HurtEnemy(int damage, string action, Animators.SpriteAnimator otherMovement)
        {
            // A fast metal chunk kills the boulder outright and knocks it by 8 along the chunk's
            // direction of travel; knockbackDelay keeps the same contact from repeating this for
            // 60 ticks. It returns true only when it reacted.
            if (action == "MetalChunk" && this.knockbackDelay <= 0)
            {
                var chunk = (D3MetallicChunk)otherMovement;
                this.velocity += Geometry.ToVector(8f, Geometry.GetAngle(chunk.Velocity));
                this.health = 0;
                this.flashDelay = 7;
                this.SetShakeAmount(2, 2);
                AudioManager.PlayRandomSound("D3ElevatorBaseBoulderChunked", this.shootSound);
                this.knockbackDelay = 60;

                return true;
            }

            return false;
        }

        protected abstract void Explode();
        public float Gravity { get; set; }
        public override void Update(Sprite parent)
        {
            // Order each tick: gravity, damping, spin, wall bounce, move, then the flash countdown
            // that may explode the boulder.
            base.Update(parent);

            this.velocity.Y += this.Gravity;
            this.velocity *= 0.96f;

            this.self.angle += this.rotateSpeed;

            this.TryCollide();
            this.UpdatePos();

            this.UpdateFlashEffect();

            // With fire on screen the shadow fades by 0.02 a tick, so a full shadow is gone after
            // 50 ticks.
            if (this.d3elev.FireOnScreen)
            {
                // fade out shadow
                this.ShadowAlpha = Utility.StepTowards(this.ShadowAlpha, 0.02f, 0);
            }

            if (this.LeftTheArea)
            {
                this.self.destroy();
            }

            if (this.knockbackDelay > 0)
            {
                this.knockbackDelay--;
            }
        }

        /// <summary>
        /// With negative gravity a boulder counts as gone once its bottom is more than 200 pixels
        /// above the camera's top; otherwise once its top is more than 100 pixels below the
        /// camera's bottom.
        /// </summary>
        private bool LeftTheArea {
            get {
                if (this.Gravity < 0)
                {
					var bottom = this.level.cam.Top();
				    var rect = this.self.RealDestRect;
                    return rect.Bottom + 200 < bottom;
                }
				else
				{
					var top = this.level.cam.Bottom();
				    var rect = this.self.RealDestRect;
				    return rect.Top - 100 > top;
				}
			}
        }

        public override void Reset()
        {
            base.Reset();
            // Starts with an upward kick of 2, a random spin of up to 0.02 either way, and 3
            // health, and is put on the enemy list so bullets and chunks can reach it.
            this.velocity = new Vector2(0, -2f);
            this.rotateSpeed = (float)Rad.Between(-0.02f, 0.02f);
            this.level.AddToEnemyList(this.self);
            this.hitByAlphonse = false;
            this.health = 3;
            // A boulder reused while fire is already on screen has no shadow from its first frame
            // instead of fading one out.
            if (this.d3elev.FireOnScreen)
            {
                this.ShadowAlpha = 0;
            }
        }

        private BoulderWithShadowRenderer Renderer => (BoulderWithShadowRenderer)this.self.SpriteRenderer;
        private float ShadowAlpha
        {
            get { return this.Renderer.Alpha; }
            set { this.Renderer.Alpha = value; }
        }

        /// <summary>
        /// Draws a soft shadow under the boulder by stacking darker copies of its texture before
        /// the normal draw.
        /// </summary>
        private class BoulderWithShadowRenderer : Renderers.TextureSpriteRenderer
        {
            private readonly Shaders.FullColorShader shadow;

            public BoulderWithShadowRenderer(Renderers.TextureSpriteRenderer texRenderer) 
                : base(texRenderer.spriteHandler)
            {
                this.Texture = texRenderer.Texture;
                this.SourceRect = texRenderer.SourceRect;
                this.shadow = new Shaders.FullColorShader(texRenderer.spriteHandler, Color.Black);
                this.shadow.LoadEffect();
                this.shadow.Active = true;
                this.Alpha = 1;
            }

            public bool Smallest { get; set; }
            public float Alpha { get; set; }

            public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
            {
                if (this.Alpha != 0)
                {

                    // Each of the 20 copies sits 10 pixels lower (5 when Smallest) and 2 pixels
                    // narrower than the last; with Alpha at 1 and not Smallest, strength starts at
                    // 0.2, step is 0.01, and the copies go from 0.19 down to about 0.
                    int dropDist = this.Smallest ? 5 : 10;
                    float strength = this.Smallest ? 0.1f : 0.2f;
                    strength *= this.Alpha;

                    var drawRect = parent.DestinationRect;
                    var steps = 20;
                    var step = strength / steps;

                    for (var i = 0; i < steps && strength > 0; i++)
                    {
                        strength -= step;
                        drawRect.Y += dropDist;
                        drawRect.Width -= 2;
                        spriteBatch.Draw(
                            this.texture,
                            drawRect,
                            this.SourceRect,
                            Color.Black * strength,
                            parent.angle,
                            parent.origin,
                            parent.flipped,
                            0);
                    }
                }

                // The boulder itself is drawn last so it sits over its shadow; with Alpha at 0
                // only this draw happens.
                base.Draw(spriteBatch, parent);
            }
        }

        private void TryCollide()
        {
            var a = this.self.collisionRect;
            // Only the edge the boulder is moving toward is tested, at mid-height of its collision
            // rectangle.
            var right = this.velocity.X > 0
                && this.level.col.IsObstacleTile(a.Right, a.Center.Y);
            var left = this.velocity.X < 0
                && this.level.col.IsObstacleTile(a.Left, a.Center.Y);
            if (left | right)
            {
                // A bounce reverses horizontal speed and keeps 90% of it, so -3 becomes 2.7.
                this.velocity.X = (-this.velocity.X) * 0.9f;

                // Hitting a left wall pushes the spin to at most -0.05 and a right wall to at
                // least 0.05, and moves the boulder one pixel away from the wall so it doesn't
                // stay inside it.
                if (left)
                {
                    this.rotateSpeed -= 0.05f;
                    this.rotateSpeed = Utility.Min(this.rotateSpeed, -0.05f);
                    this.ob.X++;
                }

                if (right)
                {
                    this.rotateSpeed += 0.05f;
                    this.rotateSpeed = Utility.Max(this.rotateSpeed, 0.05f);
                    this.ob.X--;
                }

                AudioManager.PlaySound("D3ElevatorBaseBoulderCollide", this.collideSound, this.GetSmashVolume());
            }
        }

        private void UpdateFlashEffect()
        {
            if (this.flashDelay > 0)
            {
                this.flashDelay--;
                // Explode and destroy happen only at the tick flashDelay reaches zero, and only if
                // health is gone by then; a hit that leaves health just flashes.
                if (this.flashDelay == 0 && this.health <= 0)
                {
                    this.Explode();
                    this.self.destroy();
                }
            }

            // The flash effect shows for as long as flashDelay stays above zero.
            this.self.UseEffect = this.flashDelay > 0;
        }
	}

    /// <summary>
    /// Rubble from a small boulder: it speeds up upward by a random accel each tick, bounces off
    /// walls and is destroyed once its bottom is above the camera's top.
    /// </summary>
    public class D3ElevatorRubble : BaseParticle
    {
        public D3ElevatorRubble(Level level, TextureSprite self) : base(level, self)
        {
            this.self.UpdateOffscreen = true;
        }

        private float accel;
        private float rotateSpeed;
        
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!this.active)
            {
                return;
            }

            this.velocity.Y -= this.accel;
            this.TryCollide();

            this.self.angle += this.rotateSpeed;

            this.UpdatePos();

            if (this.self.RealDestRect.Bottom < this.level.cam.Top())
            {
                this.self.destroy();
            }
        }

        public override void Reset()
        {
            base.Reset();
            this.velocity = Vector2.Zero;
            // Each piece gets an accel of 0.02 plus Randomize(0.08) and a spin of up to 0.05
            // either way, so pieces drift apart.
            this.accel = 0.02f + Utility.Randomize(0.08f);
            this.rotateSpeed = (float)Rad.Between(-0.05f, 0.05f);
        }

        private void TryCollide()
        {
            var a = this.self.collisionRect;
            // Unlike boulders, both sides are tested whatever the direction, so a piece touching a
            // wall on either side reverses and keeps 90% of its horizontal speed.
            var right = this.level.col.IsObstacleTile(a.Right, a.Center.Y);
            var left = this.level.col.IsObstacleTile(a.Left, a.Center.Y);
            if (left | right)
            {
                this.velocity.X = (-this.velocity.X) * 0.9f;
                if (left)
                {
                    this.rotateSpeed -= 0.05f;
                    this.ob.X++;
                }

                if (right)
                {
                    this.rotateSpeed += 0.05f;
                    this.ob.X--;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Overrides the hero's horizontal speed while pushes are applied: momentum holds the pushed
    /// speed, and move.CustomSpeed is set from it each tick, with None handing control back to the
    /// hero.
    /// </summary>
    public class D3ElevMomentumManager : Animators.SpriteAnimator
    {
        private Option<float> momentum;
        private bool pushedThisStep;

        public D3ElevMomentumManager(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var move = this.level.heroMove;
            if (this.momentum.HasValue)
            {
                // A tick without a push moves momentum 0.2 toward the hero's own speed; for
                // example, from 3 with the hero at 0 it goes 2.8, 2.6 and so on, and is cleared
                // after about 15 ticks.
                if (!this.pushedThisStep)
                {
                    this.momentum = Utility.StepTowards(this.momentum.Value, 0.2f, move.horizontalSpeed);
                }

                if (Utility.IsCloseTo(this.momentum.Value, move.horizontalSpeed))
                {
                    this.momentum = Option<float>.None;
                }
            }

            move.CustomSpeed = this.momentum;
            // The flag is cleared after each Update, so pushes must keep coming every tick to hold
            // off the decay.
            this.pushedThisStep = false;
        }

        /// <summary>
        /// The first push seeds momentum from the hero's current speed and flashes the hero for 7
        /// ticks; each push then adds accel and clamps to plus or minus maxRunningSpeed.
        /// </summary>
        public void AddMomentum(float accel)
        {
            var current = this.level.heroMove.horizontalSpeed;
            if (!this.momentum.HasValue)
            {
                this.momentum = current;
                this.level.heroMove.ShaderFlashDelay = 7;
            }

            var max = this.level.heroMove.maxRunningSpeed;
            this.momentum = this.momentum.Value + accel;
            this.momentum = Utility.Clamp(this.momentum.Value, -max, max);
            this.pushedThisStep = true;
        }
    }

    /// <summary>
    /// Spawns batches of vents at alternating sides of the camera once the elevator's ticks pass
    /// 3600, one batch per 600 ticks, and owns the momentum manager on the same sprite.
    /// </summary>
    public class D3ElevVentManager : Animators.SpriteAnimator
    {
        private readonly D3Elevator levelInfo;
        private readonly D3ElevMomentumManager momentumManager;
        private readonly ShiftableSpriteList layer;
        private readonly Pool<ReuseSprite> vents;
        private readonly int distanceBetweenVents;
        private readonly int distanceBetweenSides;
        private readonly int ventsPerSide;
        private int lastSpawnedY;
        private int remainingThisSide;
        private bool left;

        public D3ElevVentManager(Level level, TextureSprite self) : base(level, self)
        {
            this.levelInfo = (D3Elevator)level.vars;
            this.momentumManager = new D3ElevMomentumManager(level, self);
            self.AddAnimator(this.momentumManager);
            // The momentum manager is registered as an interactor as well as added to this sprite.
            level.AddToInteractors(this.momentumManager); 
            this.layer = (ShiftableSpriteList) self.Layer;
            this.vents = Pool.Populate<D3ElevVent>(level, 10, "levels\\dungeonpirate\\_iron\\floor_77x11", 77, 11);
            this.distanceBetweenSides = 600;
            this.distanceBetweenVents = 90;
            this.ventsPerSide = 4;
            this.remainingThisSide = this.ventsPerSide;
            this.lastSpawnedY = -1;
        }

        /// <summary>
        /// Pooled vents get their animators' content loaded along with this manager's.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (var vent in this.vents)
            {
                foreach (var anim in vent.SpriteAnimators)
                {
                    anim.LoadAdditionalContent();
                }
            }
        }

        private bool m_fire;

        /// <summary>
        /// Turning Fire from true to false sets Fire on every active vent; Update sets it to true
        /// each tick, and new vents copy its current value.
        /// </summary>
        private bool Fire
        {
            get { return this.m_fire; }
            set {
                if (this.m_fire && !value)
                {
                    foreach (var place in this.vents.ActiveParticles)
                    {
                        place.MustGetAnimator<D3ElevVent>().Fire = true;
                    }
                }

                this.m_fire = value;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!this.active)
            {
                return;
            }

            var ticks = this.levelInfo.ticks;
            var invincibleDist = 3600;
            // lastSpawnedY holds the ticks of the last batch, starting at -1 so the first batch
            // goes out as soon as ticks passes 3600.
            if (ticks > invincibleDist && ticks - this.lastSpawnedY > this.distanceBetweenSides)
            {
                var startSide = this.left;
                var idx = 0;
                // SpawnVent counts down remainingThisSide and flips left after four calls, even
                // when the pool yields nothing, so this loop always ends and each batch has four
                // vents.
                while (startSide == this.left)
                {
                    this.SpawnVent(idx);
                    idx++;
                }
                this.lastSpawnedY = (int)ticks;
            }

            this.Fire = true;
        }

        private void SpawnVent(int index)
        {
            // Vents sit 100 pixels beyond the camera's edge on the current side, at 40, 130, 220
            // and 310 pixels above the camera's bottom for indexes 0 to 3.
            var x = this.left
                ? this.level.cam.Left() - 100
                : this.level.cam.Right() + 100;
            var y = this.level.cam.Bottom() - 40 - index * this.distanceBetweenVents;
            var place = this.vents.PlaceParticle(x, y, this.layer);
            if (place.HasValue)
            {
                var reuse = place.Value;
                // Left-side vents are turned 90 degrees and right-side ones -90; FacingLeft is set
                // for the right-side ones.
                reuse.angle = (float)(this.left ? Rad.FromDeg(90f) : Rad.FromDeg(-90f));
                var vent = reuse.MustGetAnimator<D3ElevVent>();
                vent.Fire = this.Fire;
                vent.FacingLeft = !this.left;
            }

            this.remainingThisSide--;
            if (this.remainingThisSide <= 0)
            {
                this.left = !this.left;
                this.remainingThisSide = this.ventsPerSide;
            }
        }

        /// <summary>
        /// Clearing active makes Update return early, so no more vents spawn and Fire stops being
        /// set.
        /// </summary>
        public void Deactivate()
        {
            this.active = false;
        }

        /// <summary>
        /// Destroys the vents currently out; the pool itself stays with the manager.
        /// </summary>
        public void Destroy()
        {
            foreach (var vent in this.vents.ActiveParticles)
            {
                vent.destroy(); 
            }
        }
	}
}
