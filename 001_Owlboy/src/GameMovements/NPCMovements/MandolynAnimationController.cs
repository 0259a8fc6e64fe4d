/*
 * Drives Mandolyn's wandering: a gravity movement, a LookAtHero animator and a
 * BetterRandomWalkingMovement are created together and attached to her sprite. When the
 * "leftVellie" flag is set, the controller switches itself off and registers the random walk as
 * its own animator on the sprite. Otherwise the walk is not added to the sprite and is advanced
 * only by the Tick call in this controller's Update. State changes go through the Step property,
 * whose setter applies each state's side effects.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class MandolynAnimationController : AnimationController
    {
        /// <summary>
        /// When false, Update forces the walk to Stopped before each Tick, keeping her in place.
        /// </summary>
        public bool canMove = true;
        private readonly TextureSpriteAnimator anims;
        private readonly Gravity gravity;
        private readonly LookAtHero lookAt;
        private readonly BetterRandomWalkingMovement randomWalk;
        private State state;
        private int move;
        /// <summary>
        /// Frames spent walking; reset to 0 by the Walking setter and incremented at the end of
        /// every active Update.
        /// </summary>
        private int timer;

        public MandolynAnimationController(Level level, TextureSprite self, TextureSpriteAnimator anims) : base(level,
            self)
        {
            this.anims = anims;
            active = true;
            movementType = "Mandolyn";

            gravity = MovementCreator.CreateGravityMovement(level, self, 13);
            self.AddAnimator(gravity);
            lookAt = new LookAtHero(level, self, level.hero)
            {
                active = false
            };
            self.AddAnimator(lookAt);
            
            // With this flag set, active is false, so this controller's Update returns at once and
            // only the registered randomWalk moves her.
            if (level.Flags.ContainsKey("leftVellie"))
            {
                active = false;
                randomWalk = new BetterRandomWalkingMovement(level, self, this, gravity, 240, 500, 200, 800)
                {
                    MovementDelay = 2
                };
                self.AddAnimator(randomWalk);
            }
            else
            {
                randomWalk = new BetterRandomWalkingMovement(level, self, this, gravity, 240, 500, 200, 800)
                {
                    MovementDelay = 2
                };
            }
        }

        /// <summary>
        /// Puts her back under gravity with the other two movements off and animation 0 restored.
        /// </summary>
        public void FallToGround()
        {
            gravity.active = true;
            lookAt.active = false;
            randomWalk.active = false;
            RestoreAnimation();
        }

        private State Step
        {
            get => state;
            // Assigning Flying immediately reassigns Walking, so Flying only passes through here;
            // the net effect is the Walking reset, timer included.
            set
            {
                state = value;
                switch (state)
                {
                    case State.Walking:
                        gravity.active = true;
                        lookAt.active = false;
                        timer = 0;
                        return;

                    case State.Talking:
                        anims.PlayAnimation(2);
                        lookAt.active = false;
                        self.Alpha = 1f;
                        return;

                    case State.Flying:
                        Step = State.Walking;
                        return;
                }
            }
        }

        public override void PlayWalkingAnimation()
        {
            base.PlayWalkingAnimation();
            anims.setAnimation(1);
        }

        public override void RestoreAnimation()
        {
            base.RestoreAnimation();
            anims.setAnimation(0);
        }

        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }
            switch (Step)
            {
                case State.Walking:

                    if (!canMove)
                        randomWalk.Stopped = true;
                    // Stopped is read back after Tick, so a stop caused by canMove or by the walk
                    // itself both count.
                    randomWalk.Tick();
                    if (randomWalk.Stopped)
                    {
                        // When standing within 100 pixels of the hero, she is flipped if she is to
                        // the hero's right; for example, X 300 against hero X 250 gives distance
                        // 50 and IsFlipped true.
                        var distFromHero = self.X - level.hero.X;
                        if (distFromHero.Abs() < 100)
                            self.IsFlipped = self.X > level.hero.X;
                    }
                    // After 121 walking frames, the Flying-to-Walking round trip resets timer to
                    // 0, and the timer++ below makes it 1.
                    if (timer > 120)
                    {
                        Step = State.Flying;
                    }

                    break;
                case State.Flying:
                    Step = State.Walking;
                    break;
            }

            timer++;
        }

        private enum State
        {
            Walking,
            Flying,
            Talking
        }
    }
}
