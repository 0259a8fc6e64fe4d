/*
 * Drives an enemy that swings between the edges of an area while bobbing around its spawn height.
 * It switches to flight whenever a large dense-air area allows it, sidesteps newly fired bullets,
 * dashes at the hero, and kills plug beetles it touches. Setting CurrentState runs that state's
 * entry step. Update may force InAir, moves the unshifted pos for the current state, then places
 * the sprite at pos plus a sideways offset. bulletDamage reacts per state, and only some hits
 * reach TakeDamage. LoadAdditionalContent must run before Update, because CanFly reads the list it
 * builds.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.Shaders;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentDemon : BaseEnemyMovement
    {
        private enum State { OnGround, InCurrent, InAir, Sweeping, Falling }
        /// <summary>
        /// Starts at OnGround, the enum's first value, without that state's entry step having run.
        /// </summary>
        private State m_state;
        private readonly Gravity gravity;
        private List<IDenseAirArea> denseAirAreas;
        /// <summary>
        /// Sets the horizontal bounds for the InCurrent swing and the OnGround walk back; it is
        /// taken from the sprite's first defined rectangle.
        /// </summary>
        private Rectangle insideRect;

        private Vector2 velocity;
        private Vector2 pos;
        /// <summary>
        /// targetOffset is the wanted sidestep (-50, 0 or 50). offset eases toward it and is scaled
        /// by distance to the hero in Update.
        /// </summary>
        private float targetOffset, offset;
        /// <summary>
        /// moveDelay is a pause set by Sweeping, counted down in InAir, and also used to time the
        /// OnGround hop. turnDelay counts frames until the next edge swap in InCurrent, or until
        /// another dash is allowed in InAir.
        /// </summary>
        private int moveDelay;
        private int turnDelay;
        private int targetX;
        /// <summary>
        /// origY is the spawn height the InCurrent bob centres on; landY is the Y recorded on
        /// landing.
        /// </summary>
        private int origY, landY;

        public VentDemon(Level level, TextureSprite self) : base(level, self)
        {
            insideRect = self.definedRectangles[0];
            self.SetCollisionDefinition(-16, -48, 32, 32);
            self.Visible = true;
            self.CreateAnimations(level, 5, true, null);
            self.DefineAnimation(6, -1, 0, 0.04f, -1, "fly");
            self.DefineAnimation(8, -1, 0, 0.04f, -1, "walk");
            self.DefineAnimation(0, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(4, 0, 0, 0.06f, -1, "takeOff");
            self.DefineAnimation(1, -1, 0, 0.12f, -1, "idle");
            health = 5;
            enemyDamage = 20;
            gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            reflectShader = new ReflectShader(this._spriteHandler, self, 0.02f, 0f);
            flashEffect = new FullColorShader(this._spriteHandler, Color.White);
            this.DamageResistance = DamageResistance.None;

            origY = self.Y;
            pos = self.Pos;
            targetX = insideRect.Left + 1;

            level.AddToEnemyList(self);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            denseAirAreas = level.interactiveObjectList
                .OfType<IDenseAirArea>()
                .ToList();
        }

        private State CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;

                switch (m_state)
                {
                    case State.InCurrent:
                        self.Animator.PlayAnimation("fly", false, 0);
                        turnDelay = 60;
                        velocity = Vector2.Zero;
                        break;
                    case State.InAir:
                        self.Animator.PlayAnimation("fly", false, 0);
                        turnDelay = 120;
                        velocity = Vector2.Zero;
                        break;
                    case State.Falling:
                        self.Animator.PlayAnimation("fly", true, 0);
                        self.Animator.CurrentFrame = 0;
                        self.Animator.active = false;
                        break;
                    case State.Sweeping:
                        self.Animator.PlayAnimation("fly", true, 0);
                        self.Animator.CurrentFrame = 0;
                        self.Animator.active = false;

                        flashDelay = 20;
                        targetOffset = 0;
                        // Starts a dash at speed 5 toward the hero's centre, frozen on frame 0.
                        // Update holds it still while flashDelay is above zero. After 60 frames
                        // the delayed call returns it to InAir, whose entry zeroes velocity;
                        // moveDelay then keeps it hovering another 60 frames.
                        velocity = Geometry.VectorTowards(self.CenterPos, hero.CenterPos, 5);
                        Delay(60, () => CurrentState = State.InAir);
                        moveDelay = 60;
                        break;
                    case State.OnGround:
                        self.Animator.PlayAnimation("walk");
                        landY = self.Y;
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            switch (m_state)
            {
                case State.InCurrent:
                    if (bullet.bulletType == BulletType.HeroSpinAttack)
                    {
                        // In the current, only a spin attack within 45° of angle 0 or 180° knocks
                        // it out. velocity.X gets -5 for the 0° side and +5 for the 180° side,
                        // then it falls. Spin hits at other angles push it 5 vertically away from
                        // the bullet. Other bullets only set reflectDelay and deal no damage here.
                        var angle = self.Center.AsVector2().PointDirection(bullet.self.Center.AsVector2());
                        var facingRight = 0.Rad().AngleDistance(angle) < 45.Rad();
                        var facingLeft = 180.Rad().AngleDistance(angle) < 45.Rad();

                        if (facingRight || facingLeft)
                        {
                            if (facingRight)
                                velocity.X -= 5;
                            else
                                velocity.X += 5;

                            CurrentState = State.Falling;
                        }
                        else
                        {
                            if (bullet.self.Center.Y > self.Center.Y)
                                velocity.Y -= 5;
                            else
                                velocity.Y += 5;
                        }
                    }
                    else
                    {
                        reflectDelay = 20;
                    }
                    break;
                case State.InAir:
                    var angleToBullet = self.Center.AsVector2().PointDirection(bullet.self.Center.AsVector2());
                    // Hits whose direction from its centre lies within 45° of 90° are ignored. Any
                    // other hit knocks it 5 along the bullet's angle and deals damage.
                    var bulletIsHittingRight = 90.Rad().AngleDistance(angleToBullet) >= 45.Rad();

                    if (bulletIsHittingRight)
                    {
                        velocity += bullet.Angle.ToVector(5);
                        TakeDamage(bullet);
                    }
                    break;
                case State.Sweeping:
                case State.OnGround:
                case State.Falling:
                    TakeDamage(bullet);
                    break;
            }
        }

        private void TakeDamage(BulletMovements.BulletMovement bullet)
        {
            // Health starts at 5. At zero or below, the sprite is destroyed, with steam, smoke and
            // circle effects at its position.
            health -= bullet.GetDamage(this);
            flashDelay = 7;
            CreateHurtEffect(self.X, self.Y, 5, 0, GamedevUtility.Rad.Random, 360f, 0);

            SetShakeAmount(2, 2, true);

            if (health <= 0)
            {
                self.destroy();
                CreateHitSteamEffect(self.X, self.Y, GamedevUtility.Rad.Random, 360f, 5, 0);
                CreateSmokeEffect(self.X, self.Y, 1);
                CreateWhiteCircleEffect(self.X, self.Y, 1);
            }
        }

        private bool CanFly =>
            denseAirAreas.Any(a => a.IsLargeArea && a.CanFlyWithin(self));

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            if (CurrentState == State.InCurrent)
            {
                // Leaving insideRect's horizontal range while in the current makes it fall.
                var fallOutOfArea = !self.X.IsWithinRange(insideRect.Left, insideRect.Right);

                if (fallOutOfArea)
                    CurrentState = State.Falling;
            }

            // InAir and Sweeping are left as they are. Any other state switches to InAir whenever
            // flying is possible, which runs InAir's entry step and zeroes velocity.
            bool forceExit = CurrentState.Is(State.InAir, State.Sweeping);

            if (!forceExit && CanFly)
                CurrentState = State.InAir;

            switch (CurrentState)
            {
                case State.InCurrent:

                    // Every 60 frames the target swaps between the left and right edges, each 1
                    // pixel inside the area.
                    if (turnDelay > 0)
                    {
                        turnDelay--;
                        if (turnDelay == 0)
                        {
                            turnDelay = 60;

                            if (targetX > insideRect.Center.X)
                                targetX = insideRect.Left + 1;
                            else
                                targetX = insideRect.Right - 1;
                        }
                    }
                    // Velocity loses 10% per frame. Vertical velocity leans 0.1 per frame toward 3
                    // or -3 depending on which side of origY it is, so it bobs around the spawn
                    // height.
                    velocity += -velocity * 0.1f;

                    if (origY > self.Y)
                        velocity.Y = Utility.StepTowards(velocity.Y, 0.1f, 3);
                    else
                        velocity.Y = Utility.StepTowards(velocity.Y, 0.1f, -3);

                    self.IsFlipped = targetX > pos.X;
                    pos.X += velocity.X;
                    // Knockback moves X first; X then closes 10% of the remaining gap to targetX.
                    pos.X = Utility.EaseTowards(pos.X, 0.1f, targetX);
                    MoveHelper.MoveVertical(self, ref pos, gravity, velocity.Y);
                    break;
                case State.InAir:

                    if (moveDelay > 0)
                    {
                        moveDelay--;
                    }
                    else
                    {
                        if (turnDelay > 0)
                            turnDelay--;

                        var gunnerMove = level.CurrentGunnerMove;
                        // Only the first bullet the current gunner fired this frame is checked. A
                        // LightweightBullet's angle is used before a BulletMovement's.
                        var bullet = gunnerMove.JustFiredBullets.FirstOrDefault();

                        if (bullet != null)
                        {
                            var inPath = false;
                            var bulletMove = bullet.TryGetAnimator<BulletMovements.BulletMovement>();
                            var lightweight = bullet.TryGetAnimator<LightweightBullet>();

                            if (lightweight.HasValue)
                            {
                                var lightBullet = lightweight.Value.AsBulletMovement;
                                var bulletAngle = lightBullet.Angle;
                                inPath = IsInBulletPath(bullet, bulletAngle);
                            }
                            else if (bulletMove.HasValue)
                            {
                                var proj = bulletMove.Value;
                                var bulletAngle = proj.Angle;
                                inPath = IsInBulletPath(bullet, bulletAngle);
                            }

                            // When the bullet's path crosses its padded bounds, targetOffset jumps
                            // to -50 if it was 0 or positive, and to 50 otherwise.
                            if (inPath && Utility.IsCloseTo(targetOffset, 0, -50, 50))
                            {
                                if (targetOffset >= 0)
                                    targetOffset = -50;
                                else
                                    targetOffset = 50;
                            }
                        }

                        var direction = Geometry.PointDirection(self.X, self.Y, hero.X, hero.Y);
                        var forwardMovement = direction.ToVector(0.3f);

                        // Damping by 10% and adding 0.3 toward the hero settles at a speed of 3
                        // per frame, since v = 0.9v + 0.3 gives v = 3.
                        velocity -= velocity * 0.1f;
                        velocity += forwardMovement;
                        pos += velocity;

                        var distance = self.PointDistance(hero);

                        // A dash needs the hero within 100 pixels and turnDelay spent. InAir's
                        // entry sets turnDelay to 120, which only starts counting after moveDelay
                        // reaches 0.
                        if (distance < 100 && turnDelay <= 0)
                            CurrentState = State.Sweeping;
                    }

                    break;
                case State.Sweeping:

                    if (flashDelay <= 0)
                        pos += velocity;
                    break;
                case State.Falling:

                    velocity.Y += 0.16f;
                    velocity -= velocity * 0.01f;
                    pos += velocity;

                    var touchedGround = false;
                    // Lifts the sprite and pos one pixel at a time while CheckBottom reports true,
                    // then lands.
                    while (gravity.CheckBottom())
                    {
                        touchedGround = true;
                        self.Y--;
                        pos.Y--;
                    }

                    if (touchedGround)
                        CurrentState = State.OnGround;

                    break;
                case State.OnGround:

                    if (moveDelay > 0)
                    {
                        moveDelay--;

                        var hopTime = 20f;
                        // The hop uses the last 20 counts of moveDelay. At 10 the fraction is (20
                        // - 10) / 20 = 0.5, and Y snaps back to landY when moveDelay reaches 0.
                        var timeFraction = (hopTime - moveDelay) / hopTime;
                        pos.Y = Tween.ByFunction(landY, landY - 20, timeFraction, Tween.Hop);

                        if (moveDelay == 0)
                            pos.Y = landY;
                    }
                    else
                    {
                        var x = insideRect.Center.X;
                        // Walks 1.5 per frame to the area's centre X and re-enters the current
                        // once it is exactly there.
                        pos.X = Utility.StepTowards(pos.X, 1.5f, x);
                        self.IsFlipped = x > pos.X;

                        if (pos.X == x)
                            CurrentState = State.InCurrent;
                    }

                    break;
            }

            offset = Utility.EaseTowards(offset, 0.1f, targetOffset);

            // The sidestep scales with distance to the hero: the distance is clamped to 50–120,
            // reduced by 50, and divided by 70. At 85 pixels the fraction is 0.5, so an offset of
            // 50 moves the sprite 25 pixels perpendicular to the hero direction. At 50 pixels or
            // closer there is no shift.
            var len = (pos.PointDistance(hero.Pos)
                .Clamp(50, 120) - 50);
            var angle = pos.PointDirection(hero.Pos);
            var min = 50f;
            var max = 120f;
            var distFraction = len / (max - min);
            var length = (offset * distFraction);

            var offsetVector = Geometry.ToVector(length, angle + 90.Rad());
            var newPos = pos + offsetVector;
            // Only the sprite is shifted; pos keeps the unshifted path for the next frame.
            self.SetPosition(newPos);

            UpdateFlashEffect();

            CheckForPlugBeetlesToEat();
        }

        private void CheckForPlugBeetlesToEat()
        {
            PlugBeetle plugBeetleToEat = null;

            // Kills at most one touching plug beetle per frame, skipping any already marked for
            // deletion.
            var closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
            foreach (var sprite in closeSprites)
            {
                var animator = sprite.TryGetAnimator<PlugBeetle>();

                if (animator.HasValue)
                {
                    var beetle = animator.Value;

                    if (beetle.self.CollidesWith(self) && !beetle.self.ShouldDelete())
                    {
                        plugBeetleToEat = beetle;
                        break;
                    }
                }
            }

            if (plugBeetleToEat != null)
                plugBeetleToEat.Kill();
        }

        private bool IsInBulletPath(Sprite bullet, float bulletAngle)
        {
            var bulletPos = bullet.Position;
            // Tests a 1000-pixel segment ahead of the bullet against the collision rectangle,
            // grown by 10 pixels on every side.
            var _1000ahead = (bullet.Pos + bulletAngle.ToVector(1000)).AsPoint();
            var selfBounds = self.collisionRect;
            selfBounds.Inflate(10, 10);

            return Geometry.LineIntersectsRect(
                p1: bulletPos,
                p2: _1000ahead,
                r: selfBounds);
        }
    }
}
