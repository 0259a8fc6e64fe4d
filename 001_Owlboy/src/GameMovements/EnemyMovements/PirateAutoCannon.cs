/*
 * An aimed pirate cannon state machine, advanced by calls to UpdateCannon. In Shooting it fires a
 * slow ball every ShootDelay frames. Alert switches to ShootFast, which swings toward the hero
 * over 20 frames and fires a fast ball. BackToWork waits 60 frames, then turns back to the idle
 * angle over 100 frames and ends in Idle or Shooting. A cannon with a parent search light
 * registers with it on load and stays unable to fire until SetActive(true).
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateAutoCannon : PirateCannonBase
    {
        private enum State {
            Idle,
            Shooting,
            ShootFast,
            BackToWork
        }

        private int timer;
        private float ratio;
        private bool canShoot;
        private bool fireOffscreen;
        private Rad idleAngle;
        private Rad currentAngle;
        private Rad targetAngle;
        private Rad previousAngle;

        private Pool<ReuseSprite> bulletPool;

        /// <summary>
        /// Stored-sprite id of the search light that owns this cannon.
        /// </summary>
        private Option<string> parentSearchLight;

        public PirateAutoCannon(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            parentSearchLight = args.GetMaybe<string>("parent");
            fireOffscreen = args.GetMaybe<bool>("fireOffScreen").OrElse(false);
            idleAngle = new Rad(self.angle);
            currentAngle = idleAngle;
            if (!parentSearchLight.HasValue) SetActive(true);
            // Uses the same pool name as PirateAutoCannonBasic.
            bulletPool = Pool.SharedSprites<CannonBall>("CannonBalls", level, 30, "Bullets\\cannonball_29x29_strip6", 29, 29);
            ShootDelay = 80;
            // ShootDelay must be set first, because entering Shooting copies it into the timer.
            CurrentState = State.Shooting;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            if (parentSearchLight.HasValue)
            {
                Sprite parent = level.storedSprites[parentSearchLight.Value];
                var searchLight = parent.MustGetAnimator<SearchLight>();
                // Lets the search light drive this cannon, for example through Alert and
                // SetActive.
                searchLight.AddCannon(this);
            }
        }

        private State CurrentState
        {
            get
            {
                return m_state;
            }
            // Every assignment reruns the entry setup, even when the state is unchanged.
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.BackToWork:
                        {
                            timer = 60;
                            previousAngle = currentAngle;
                            targetAngle = idleAngle;
                            ratio = 0;
                            break;
                        }
                    case State.Shooting:
                        {
                            timer = ShootDelay;
                            break;
                        }
                    case State.ShootFast:
                        {
                            shakeMove.SetShakeAmount(3, 3, randomOffset: true);
                            self.offsetX = 0;
                            self.offsetY = 0;
                            previousAngle = currentAngle;
                            // The aim is fixed at the hero's center when the alert starts; it does
                            // not track the hero afterwards.
                            targetAngle = Rad.Direction(self.Pos, level.hero.CenterPos);
                            ratio = 0;
                            break;
                        }
                    default: break;
                }
            }
        }

        private State m_state;

        public int ShootDelay { get; set; }
        /// <summary>
        /// True forces Idle at once; Idle has no handling in UpdateCannon, so the cannon waits
        /// there until Alert.
        /// </summary>
        public bool GoesIdle { get => m_goesIdle; set {
            m_goesIdle = value;
            if (value) {
                CurrentState = State.Idle;
            }
        } }

        private bool m_goesIdle;

        public void SetTimer(int time)
        {
            timer = time;
        }

        public override void Alert()
        {
            CurrentState = State.ShootFast;
        }

        public void SetActive(bool value)
        {
            canShoot = value;
        }

        public Option<SpriteManager> MaybeParent { get; set; }

        public void UpdateCannon()
        {
            // Nothing advances while inactive or while enemy movement is disabled.
            if (!active || !level.enemyMovementEnabled) return;
            switch (CurrentState)
            {
                case State.Shooting:
                {
                    timer--;
                    if (timer <= 0)
                    {
                        timer = ShootDelay;
                        // Counts as on screen when firing offscreen is allowed, the sprite updates
                        // offscreen, or a parent manages it; otherwise it needs to be in view.
                        var onScreen = (fireOffscreen || self.UpdateOffscreen || MaybeParent.HasValue) ? true : self.IsInsideView(level);
                        if (canShoot && onScreen)
                            Delay(1, Shoot);
                    }
                    break;
                }
                case State.ShootFast:
                {
                    // A step of 0.05 means the swing takes 20 updates.
                    ratio += 0.05f;
                    currentAngle = TweenBetween(previousAngle, targetAngle, ratio, Tween.EaseOutSine);
                    self.angle = currentAngle;
                    if (ratio >= 1)
                    {
                        currentAngle = targetAngle;
                        self.angle = currentAngle;
                        // Fires before the state changes, so Shoot still sees ShootFast and uses
                        // speed 15.
                        Shoot();
                        CurrentState = State.BackToWork;
                    }
                    break;
                }
                case State.BackToWork:
                {
                    timer--;
                    if (timer <= 0)
                    {
                        // The 60-frame timer stays at or below zero afterwards, so the ratio grows
                        // by 0.01 every update: 100 updates back to idle.
                        ratio += 0.01f;

                        currentAngle = TweenBetween(previousAngle, targetAngle, ratio, Tween.LinearTween);
                        self.angle = currentAngle;
                        if (ratio >= 1)
                        {
                            currentAngle = idleAngle;
                            self.angle = currentAngle;
                            CurrentState = GoesIdle ? State.Idle : State.Shooting;
                        }
                    }
                    break;
                }
                default: break;
            }
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;
            base.Update(parent);
        }

        public void DeleteBulletsOutside(params Rectangle[] rects)
        {
        }

        private static Rad TweenBetween(Rad previousAngle, Rad targetAngle, float ratio, TweenFunction function)
        {
            float previous = previousAngle.Angle;
            float target = targetAngle.Angle;
            // The tween runs from the previous angle to previous plus TurnDistance, not to the raw
            // target value.
            float distance = TurnDistance(previous, target);
            return Tween.ByFunction(previous, previous + distance, ratio, function).AsRad();
        }

        private void Shoot()
        {
            // Balls appear 25 units out along the barrel.
            var pos = self.Pos + ToVector(25, self.angle);
            Option<ReuseSprite> mayBeBullet = bulletPool.PlaceParticle(pos, level.spriteLayer);
            if (mayBeBullet.HasValue)
            {
                var bullet = mayBeBullet.Value.MustGetAnimator<CannonBall>();
                int speed = (CurrentState == State.ShootFast) ? 15 : 3;
                
                bullet.SetVelocity(currentAngle, speed);
                bullet.self.UpdateOffscreen = self.UpdateOffscreen;
                // Balls aimed past 90 degrees are flipped to face left.
                bullet.self.IsFlipped = currentAngle > Geometry.Rad(90);

                level.cam.SetWildShake(3, .25f, 3);
                if (self.IsInsideView(level))
                    AudioManager.PlaySound("PirateAutoCannonShoot", "sndHeavyShot2", 6);
            }

            // The muzzle blast is drawn even when the pool has no free ball.
            var explodePos = self.Pos + ToVector(40, currentAngle);
            level.effects.CreateSmallExplosion(explodePos, level.spriteLayer);
        }
    }
}
