/*
 * Drives a spike-shooting bat that patrols through its base class until it notices the hero. Once
 * it spots the hero, it runs a small state machine: a surprised stretch with an 80-frame pause,
 * then a charge animation, then a fan of five spikes, then back to patrolling. The SState setter
 * carries the side effects of each transition, so every change after construction goes through it.
 * The constructor writes m_state directly to skip those effects. Spikes come from a pool of eight
 * sprites built by PremakeSpike, and each shot only re-aims one of them.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyAggressiveShuffleBat : EnemyShuffleBat
    {
        enum ShuffleState
        {
            Moving,
            SpottedHero,
            Attacking,
        }
        
        /// <summary>
        /// Eight reusable spike sprites; when PlaceParticle yields no value, CreateSpikeProjectile
        /// fires nothing for that angle.
        /// </summary>
        private readonly Pool<ReuseSprite> spikes;
        private readonly StretchTweenEffect surprise;

        private Rectangle canSpotYouRect;
        private int timer;
        private ShuffleState m_state;
        
        public EnemyAggressiveShuffleBat(Level level, TextureSprite self) : base(level, self)
        {
            m_state = ShuffleState.Moving;
            // Defined rectangle 1 is the spotting area used by CanSpotHero; without it the bat
            // falls back to Rectangle.Empty.
            canSpotYouRect = self.definedRectangles.GetMaybe(1).OrElse(Rectangle.Empty);
            spikes = new Pool<ReuseSprite>(8, PremakeSpike);
            
            self.setOriginBottom();
            self.SetCollisionDefinition(-20, -40, 40, 40);
            
            level.AddToEnemyList(self);

            surprise = new StretchTweenEffect(level, self);
            self.AddAnimator(surprise);
        }

        private ShuffleState SState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    // Entering SpottedHero plays a short stretch and gives the hero 80 frames
                    // before the bat checks again whether it can still see them.
                    case ShuffleState.SpottedHero:
                        surprise.PerformStretch(0.05f);
                        timer = 80;
                        break;
                    
                    // Entering Attacking starts the charge and sets the timer to 10. The charge
                    // branch of Update does not touch the timer, so it still reads 10 when
                    // shootSpike begins.
                    case ShuffleState.Attacking:
                        self.Animator.PlayAnimation("chargeSpike", force: false);
                        timer = 10;
                        break;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            
            // The shuffle states only advance while the base class reports it is in its Moving
            // status.
            if (status != State.Moving)
                return;

            switch (SState)
            {
                case ShuffleState.Moving:
                {
                    if (CanSpotHero())
                    {
                        SState = ShuffleState.SpottedHero;
                    }
                    else
                    {
                        base.Update(parent);
                    }
                    break;
                }

                case ShuffleState.SpottedHero:
                {
                    timer--;
                    if (timer <= 0)
                    {
                        // If the hero is still in view after the pause, the bat attacks; otherwise
                        // it drops back to patrolling.
                        SState = CanSpotHero() ? ShuffleState.Attacking : ShuffleState.Moving;
                    }

                    break;
                }

                case ShuffleState.Attacking:
                {
                    TextureSpriteAnimator anim = self.Animator;
                    // The timer is frozen during chargeSpike; only after that animation finishes
                    // and shootSpike takes over does the countdown below run.
                    if (anim.AnimationPlaying == "chargeSpike")
                    {
                        if (anim.AnimationFinished)
                            anim.PlayAnimation("shootSpike", force: false);
                    }
                    else
                    {
                        // The bats should launch 5 projectiles in a spread of 45 deg.
                        if (timer == 10)
                        {
                            CreateSpikeProjectile(270);
                            CreateSpikeProjectile(225);
                            CreateSpikeProjectile(315);
                            CreateSpikeProjectile(180);
                            CreateSpikeProjectile(360);
                        }
                        
                        timer--;
                        if (timer <= 0)
                        {
                            SState = ShuffleState.Moving;
                        }
                    }

                    break;
                }
                    
            }
        }

        private void CreateSpikeProjectile(int deg)
        {
            var maybeParticle = spikes.PlaceParticle(self.Pos, self.Layer);
            if (maybeParticle.HasValue)
            {
                ReuseSprite spr = maybeParticle.Value;
                var proj = spr.MustGetAnimator<EnemyProjectile>();
                
                Rad angle = Rad.FromDeg(deg);
                // Every spike travels at speed 4; only the direction differs between the five
                // calls.
                Microsoft.Xna.Framework.Vector2 vel = Geometry.ToVector(4f, angle);

                // Rotates the spike graphic to match its direction of travel.
                spr.angle = (float)angle;
                proj.SetPosAndVelocity(self.Pos, vel);
            }
        }

        private bool CanSpotHero()
        {
            // When flipped, the bat looks toward larger X, otherwise toward smaller X. Example: a
            // bat at X 500 facing left sees a hero at 350 (in front, 150 < 200). It also reacts to
            // a hero at 540 behind it, because 40 < 60 passes canSpot2 regardless of facing.
            bool isHeroInFront = self.IsFlipped
                ? level.hero.X > self.X
                : level.hero.X < self.X;

            float xDistance = Geometry.Distance(self.X, level.hero.X);
            bool isVeryClose = xDistance < 200;

            bool isHeroVeryCloseAndCollide = canSpotYouRect.Intersects(level.hero.collisionRect);

            bool canSpot1 = isHeroInFront && (isVeryClose || isHeroVeryCloseAndCollide);
            bool canSpot2 = xDistance < 60;

            return canSpot1 || canSpot2;
        }

        private ReuseSprite PremakeSpike(Pool<ReuseSprite> pool)
        {
            var spikeSpr = new ReuseSprite(level, pool, "Levels\\Dungeon3\\sprSpiteBatSpike_17x9", 17, 9);
            spikeSpr.setOriginMiddle();
            
            // The angle and start position given here are replaced by SetPosAndVelocity on every
            // launch; speed 4 and damage 20 stay as set.
            spikeSpr.AddAnimator(new EnemyProjectile(_spriteHandler, spikeSpr, self.X, self.Y,
                0, 4f, 20));

            return spikeSpr;
        }
    }
}
