/*
 * A ball swung on a Pendulum that hangs from the first obstacle tile above it, with a repeating
 * chain sprite stretched to the pendulum's length. Each Update either ticks the pendulum or, when
 * a toCopy name is given, copies that ball's angle plus an offset, optionally reflected. It then
 * puts the ball at the tip, grows the chain toward TargetSize, and rams the sprite named by
 * toDestroy using how far the tip moved that frame. Names are turned into sprites in
 * LoadAdditionalContent. Spin attacks push the swing. EternalPendulum and Piston lock the speed
 * once it passes a threshold, the first by zeroing friction and the second by switching to
 * ConstantSpeed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements 
{
    public class WreckingBall : BaseEnemyMovement
    {
        protected Pendulum pendulum;
        protected TextureSprite chain;
        protected Shaders.FullColorShader flash;
        /// <summary>
        /// Current chain length in pixels. SetChainWidth keeps it equal to the pendulum length.
        /// </summary>
        protected float size;

        protected Option<WreckingBall> ballToCopy;

        protected Rad activatedSpeed;
        protected Option<Rad> offset;

        /// <summary>
        /// Friction restored after each ram, which undoes the zero friction set by EternalPendulum.
        /// </summary>
        protected float originalFriction;

        private Option<string> lockedTo;
        private Option<string> toDestroyID;

        private Option<Sprite> toDestroy;

        private bool invert;

        public float TargetSize { get; set; }

        public WreckingBall(Level level,
            TextureSprite self,
            Arguments args)
            : base(level, self) {                
                // The start angle is in radians and defaults to 90 degrees, the same angle the
                // chain is first drawn at, with the anchor found straight above.
                var startAngle = args
                    .GetMaybe<float>("startAngle")
                    .OrElse(Geometry.Rad(90));
                float friction = args
                    .GetMaybe<float>("friction")
                    .OrElse(0.0025f);

                float activatedSpeed = args
                    .GetMaybe<float>("activatedSpeed")
                    .OrElse(0.023f);
                toDestroyID = args.GetMaybe<string>("toDestroy");
                this.activatedSpeed = new Rad(activatedSpeed);

                lockedTo = args.GetMaybe<string>("toCopy");
                invert = args.GetMaybe<bool>("invert").OrElse(false);
                
                // The offset is given in degrees and always holds a value here. The fallback in
                // Update only covers the type.
                offset = new Deg(args.GetMaybe<float>("offset")
                    .OrElse(0f))
                    .Rad;

                self.setOriginMiddle();
                self.Shader = new FullColorShader(_spriteHandler, Color.White);
                self.Visible = true;

                this.chain = TextureSprite.CreateSprite(level, 
                    "Levels\\Dungeon3\\swingChainRepeatable_32x32",
                    32, 32,
                    self.Pos, self.Layer);
                
                this.chain.setOriginMiddle();
                this.chain.Tint = Color.Black;

                Vector2 topPoint = FindTopPoint();
                // The distance from the anchor down to the ball's centre becomes the pendulum
                // length.
                int distance = self.Y - (int)topPoint.Y;

                chain.SetPosition(topPoint);
                chain.angle = Geometry.Rad(90);

                pendulum = new Pendulum(chain.Pos, distance);
                pendulum.Angle = new Rad(startAngle);
                pendulum.Friction = friction;
                originalFriction = friction;
                SetChainWidth(distance);

                // TargetSize starts at the current length, so nothing grows until something sets
                // it.
                TargetSize = size;

                self.SetCollisionDefinition(-40, -16, 80, 32);
                Rectangle obs = self.collisionDefinition;
                obs.Inflate(-2, 0);

                self.ObstacleEnabled = true;
                // The obstacle box is the 80 by 32 collision box.
                self.ObstacleCollisionList = new Rectangle[1];
                self.ObstacleCollisionList[0] = self.collisionDefinition;

                level.AddToEnemyList(self);
                level.AddToObstacleList(self);
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            
            if (lockedTo.HasValue) {
                var ball = lockedTo.Value;
                // Finds the enemy sprite named by toCopy and takes its first WreckingBall
                // animator. First throws if it has none.
                this.ballToCopy = this.level.enemyList[ball].SpriteAnimators.OfType<WreckingBall>().First();
            }

            // Stays None when no toDestroy id was given, so no ramming is done.
            this.toDestroy = toDestroyID.Map(str => level.npcList[str]);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (bullet.bulletType == BulletType.HeroSpinAttack) {
                // At constant speed, a hit only reverses the direction.
                if (pendulum.ConstantSpeed) {
                    pendulum.SetMomentum(new Rad(-(float)pendulum.Velocity));
                    ActivateEffect();
                }
                else {
                    // The push is 0.01 radians per frame, with a sign taken from which side of the
                    // hero the ball is on.
                    var sign = self.X < hero.X ? new Rad(0.01f) : new Rad(-0.01f);
                    var velocity = pendulum.Velocity;
                    var maxVelocity = -(float)pendulum.Velocity * 0.9f;

                    // A push against the swing either adds itself or replaces the velocity. For
                    // example, -0.004 plus 0.01 gives 0.006, which beats 0.9 × 0.004, so it is
                    // added. At -0.05, -0.04 does not beat 0.045, so velocity becomes +0.01, which
                    // stops a strong swing and restarts it slowly the other way.
                    if (!SameSign((float)velocity, (float)sign)) {
                        if ((float)velocity < 0 && (float)(velocity + sign) > maxVelocity) {
                            pendulum.AddMomentum(sign);
                        }
                        else if ((float)velocity > 0 && (float)(velocity + sign) < maxVelocity) {
                            pendulum.SetMomentum(sign);
                        }
                        else {
                            pendulum.SetMomentum(sign);
                        }
                    }
                    else {
                        // A push with the swing always adds 0.01.
                        pendulum.AddMomentum(sign);
                    }
                }
                // The flash only follows spin attacks.
                this.flashDelay = 7;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The tip is saved before the move, so newTip minus oldTip is this frame's movement,
            // used as the ram direction and strength.
            Vector2 oldTip = pendulum.Tip;

            if (!ballToCopy.HasValue) {
                pendulum.Tick();
            }
            else {
                var angleOffset = offset.OrElse(Rad.FromDeg(0));
                var targetAngle = ballToCopy.Value.pendulum.Angle + angleOffset;
                // With invert set, the copied angle is reflected about 90 degrees using its turn
                // distance from 90.
                if (invert) {
                    targetAngle = new Rad(Geometry.Rad(90)
                                    - Geometry.TurnDistance(Geometry.Rad(90), (float)targetAngle));
                }
                pendulum.Angle = targetAngle;
                
            }
            Vector2 newTip = pendulum.Tip;
            Rad angle = pendulum.Angle;

            this.chain.angle = (float)angle;
            self.SetPosition(pendulum.Tip);

            this.GrowSize();
            this.CheckDestructibleCollision(newTip - oldTip);
        }

        protected void GrowSize() {
            // Grows one pixel per frame. SetChainWidth also sets the pendulum length, so the ball
            // moves outward as the chain grows.
            size = GamedevUtility.Utility.StepTowards(size, 1, TargetSize);
            float oldSize = this.chain.Width;
            SetChainWidth(this.size);
            int newSize = this.chain.Width;

            // Fires once, on the frame growth reaches its target: the width changed this frame, it
            // is close to TargetSize, and no StirMovement is already running.
            if (TargetSize.IsCloseTo(newSize) && newSize != oldSize
                && !self.HasAnimator<StirMovement>()) {
                level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.02f);
                self.AddAnimator(new StirMovement(level, self, 2) { Timer = 15 });
            }
        }

        protected virtual void CheckDestructibleCollision(Vector2 direction) {
            if (CollidesWithTarget()) {
                var target = this.toDestroy.Value;
                var rammable = target.SpriteAnimators.OfType<IRammable>().FirstOrDefault();
                if (rammable != null) {
                    // On a ram, friction is restored and the swing reverses at half speed. A
                    // destroyed target is dropped so it is not hit again.
                    bool destroyed = rammable.Ram(new Rad(direction.GetAngle()), direction.Length());
                    pendulum.Friction = originalFriction;
                    pendulum.Velocity = new Rad(-(float)pendulum.Velocity * 0.5f);
                    level.cam.SetWildShake(4, 0.1f, 3);
                    if (destroyed) {
                        this.toDestroy = Option<Sprite>.None;
                    }
                }
            }
        }

        private bool CollidesWithTarget() {
            return toDestroy.SuchThat(spr => spr.CollidesWith(self)).HasValue;
        }

        protected virtual void ActivateEffect() {
            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.4f, 0.02f);
        }

        protected Vector2 FindTopPoint() {
            Vector2 checkPos = self.Pos;
            // Climbs in 16-pixel steps until inside an obstacle tile, steps back down 16, then
            // climbs one pixel at a time. From y 200 under a tile spanning 96 to 111, the coarse
            // steps stop at 104, back off to 120, and end at 111.
            while (!level.col.HasObstacleTile((int)checkPos.X, (int)checkPos.Y)) {
                checkPos.Y -= 16;
            }

            checkPos.Y += 16;

            while (!level.col.HasObstacleTile((int)checkPos.X, (int)checkPos.Y)) {
                checkPos.Y -= 1;
            }

            return checkPos;
        }

        protected void SetChainWidth(float width) {
            int intWidth = (int)width;
            chain.Width = intWidth;
            chain.SetDestinationRectWidth(intWidth);
            chain.TexRenderer.Repeat = true;

            Rectangle r = chain.TexRenderer.SourceRect;
            // The source rectangle is set to the new width with the repeating texture, so the
            // chain grows by tiling.
            chain.SetSourceRect(14 - intWidth, r.Y, intWidth, r.Height);

            // The float width goes to the pendulum, so the ball's distance is not rounded.
            pendulum.Length = width;
            this.size = width;
        }

        private bool SameSign(float a, float b) {
            // Zero counts as positive.
            return a >= 0 == b >= 0;
        }
	}

    /// <summary>
    /// Angle, speed and friction for one swinging point. Tip is worked out from Base, Length and
    /// Angle on every read.
    /// </summary>
    public class Pendulum : Movements.ITickable
    {

        public Pendulum(Vector2 basePoint, float length) {
            Length = length;
            Base = basePoint;
            // Starts at 90 degrees with zero velocity and zero friction until these are set.
            Angle = Rad.FromDeg(90);
        }

        public Vector2 Base { get; set; }
        public float Friction { get; set; }

        public Vector2 Tip {
            get { return this.Base + Geometry.ToVector(Length, Angle); }
        }

        public float Length { get; set; }
        public Rad Angle { get; set; }
        public Rad Velocity { get; set; }
        public bool ConstantSpeed { get; set; }

        /// <summary>
        /// Moves the tip 0.2 down for gravity and 0.2 toward the base. The angle change this
        /// causes, seen from the base, becomes the added speed. Friction first takes Friction times
        /// velocity away, for example 0.0025 × 0.04 = 0.0001. ConstantSpeed skips all of this, so
        /// the angle moves by the same amount each tick.
        /// </summary>
        public void Tick() {
            if (!ConstantSpeed) {
                Vector2 tip = this.Tip;
                Vector2 basePoint = this.Base;
                Vector2 movGravity = new Vector2(0, 0.2f);
                Vector2 movAngle = Geometry.ToVector(-0.2f, Angle);
                Vector2 pointWithMovement = tip + movGravity + movAngle;

                float tipDirection = Geometry.PointDirection(basePoint, tip);
                float direction = Geometry.PointDirection(basePoint, pointWithMovement);

                Rad addSpeed = new Rad(direction - tipDirection);
                float friction = -(float)Velocity * this.Friction;
                this.Velocity += friction;
                this.Velocity += addSpeed;
            }

            this.Angle += Velocity;
        }

        public void AddMomentum(Rad momentum) {
            Velocity += momentum;
        }

        public void SetMomentum(Rad momentum) {
            Velocity = momentum;
        }
    }

    public class EternalPendulum : WreckingBall
    {
        public EternalPendulum(Level level,
            TextureSprite self,
            Arguments args)
            : base(level, self, args) { }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Below activatedSpeed a hit pushes normally. Both checks run on the same hit, so a
            // push that lifts speed past activatedSpeed locks it at once. With friction at zero,
            // hits then do nothing until a ram restores friction.
            if (pendulum.Friction > 0 && pendulum.Velocity.Abs() < activatedSpeed)
            {
                base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            }
            if (pendulum.Friction > 0 && pendulum.Velocity.Abs() > activatedSpeed)
            {
                ActivateEffect();
                originalFriction = pendulum.Friction;
                // The speed is locked at activatedSpeed with its current sign, and the old
                // friction is kept for the ram to restore.
                pendulum.Velocity = (float)pendulum.Velocity > 0 ? activatedSpeed : new Rad(-activatedSpeed.Angle);
                pendulum.Friction = 0f;
                flashDelay = 7;
            }
        }
    }

    public class Piston : WreckingBall
    {
        public Piston(Level level,
            TextureSprite self,
            Arguments args)
            : base(level, self, args) { }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // After the normal push, any speed above 0.023 switches to constant speed at 0.023
            // with its sign. From then on the base handler reverses the direction on each spin
            // attack.
            if (!pendulum.ConstantSpeed && (float)pendulum.Velocity.Abs() > 0.023f) {
                this.ActivateEffect();
                pendulum.Velocity = (float)pendulum.Velocity > 0 ? new Rad(0.023f) : new Rad(-0.023f);
                level.effects.CreatePixelParticleEffect(self.X, self.Y, 20, (float)Rad.Random, 0, 20, Color.White, 2, 7, 0.02f, 0.025f, 0.05f);
                this.pendulum.ConstantSpeed = true;
                this.flashDelay = 7;
            }
        }
    }
}
