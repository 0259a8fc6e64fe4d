/*
 * Drives a helper sprite that runs to Molstrom, struggles there, can be knocked away, and after
 * landing runs back. The CurrentState setter applies each state's entry effects: facing, layer and
 * zOrder, sound, shake and animation. So states must be set through it, not through m_state.
 * Update runs the ongoing part of each state: stepping toward the slam position, moving a knocked
 * sprite pixel by pixel against walls, or pinning it to Molstrom. On arrival it calls
 * KnockbackMolstrom on Molstrom's MolstromInAdvent animator, passing itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class StrugglingGunner : SpriteAnimator
    {
        readonly Gravity gravity;

        readonly TextureSprite molstrom;

        /// <summary>
        /// The offset from Molstrom's X where the gunner stops. Its sign also sets the facing on
        /// arrival.
        /// </summary>
        readonly int slamOffset;
        /// <summary>
        /// The layer and zOrder from construction, restored on knockback after struggling moved the
        /// sprite to Molstrom's layer.
        /// </summary>
        readonly int origZOrder;
        readonly int targetZOrder;
        readonly SpriteList origLayer;

        int xSpeed;

        /// <summary>
        /// While above zero, horizontal knockback motion is paused.
        /// </summary>
        int recoverFromLandingDelay;

        /// <summary>
        /// Defaults to RunningToMolstrom, the enum's first member, without that state's entry
        /// effects until something assigns CurrentState.
        /// </summary>
        State m_state;

        public StrugglingGunner(Level level, TextureSprite self, TextureSprite molstrom, int slamOffset,
            int targetZOrder) : base(level, self)
        {
            this.molstrom = molstrom;
            this.slamOffset = slamOffset;
            this.targetZOrder = targetZOrder;

            origZOrder = self.zOrder;
            origLayer = self.Layer;

            gravity = self.MustGetAnimator<Gravity>();
        }

        State CurrentState
        {
            get { return m_state; }
            set
            {
                // Assigning the same state again repeats its entry effects.
                m_state = value;

                switch (value)
                {
                    case State.RunningToMolstrom:
                        self.IsFlipped = true;

                        Option<MechanicMovement> mechAnimator = self.TryGetAnimator<MechanicMovement>();
                        if (mechAnimator.HasValue)
                            mechAnimator.Value.SetRunning(true);
                        break;
                    case State.KnockedAway:
                        self.Layer = origLayer;
                        self.zOrder = origZOrder;

                        switch (self.spriteID)
                        {
                            case "Alphonse":
                                self.Animator.PlayAnimation("fall", false);
                                break;
                            case "Mechanic":
                                self.Animator.PlayAnimation("fall", false);
                                break;
                        }

                        break;
                    case State.Struggling:
                        AudioManager.PlaySound("MolstromInAdventStrugglingGunnerStruggle", "break");
                        level.cam.SetWildShake(4, 0.2f, 3);
                        self.Layer = molstrom.Layer;
                        self.zOrder = targetZOrder;
                        self.Animator.PlayAnimation("struggle", false);
                        break;
                }
            }
        }


        public void Reactivate()
        {
            // Update does nothing while the gunner is inactive. This resumes updates and replays
            // the running entry effects.
            active = true;
            CurrentState = State.RunningToMolstrom;
        }

        public bool IsStruggling()
        {
            return CurrentState == State.Struggling;
        }

        public void Knockback(float force, Rad angle)
        {
            // Only the vertical part goes to the Gravity animator. The horizontal part is rounded
            // to whole pixels and applied by Update, so a vector of (3.6, -3.5) gives xSpeed 4.
            Vector2 forceVector = GamedevUtility.Geometry.ToVector(force,  angle);
            gravity.force = forceVector.Y;
            xSpeed = GamedevUtility.Utility.Round(forceVector.X);

            CurrentState = State.KnockedAway;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;

            switch (CurrentState)
            {
                case State.RunningToMolstrom:
                    IAnimationController animationController = self.MustGetAnimator<IAnimationController>();
                    animationController.PlayWalkingAnimation();

                    int goal = molstrom.X + slamOffset;
                    // Moves at most 4 pixels and stops exactly on goal, so the equality test below
                    // can be met.
                    self.X = GamedevUtility.Utility.StepTowards(self.X, 4, goal);

                    if (self.X == goal)
                    {
                        self.IsFlipped = slamOffset > 0;
                        molstrom.MustGetAnimator<MolstromInAdvent>().KnockbackMolstrom(this);
                        CurrentState = State.Struggling;
                    }

                    break;

                case State.KnockedAway:
                    if (recoverFromLandingDelay <= 0)
                    {
                        int xDelta = xSpeed;
                        // Moving one pixel at a time lets a wall stop the sprite at its last free
                        // spot. Zeroing xSpeed stops later frames from pushing into the wall.
                        while (GamedevUtility.Utility.Abs(xDelta) > 0)
                        {
                            int origX = self.X;
                            self.X = xDelta > 0 ? self.X + 1 : self.X - 1;
                            xDelta = GamedevUtility.Utility.StepTowards(xDelta, 1, 0);

                            // Each step is checked against the wall on the side it moved toward.
                            bool hitWall = self.X > origX ? gravity.CheckRight() : gravity.CheckLeft();
                            if (hitWall)
                            {
                                self.X = origX;
                                xDelta = 0;
                                xSpeed = 0;
                            }
                        }

                        if (gravity.CheckBottom())
                        {
                            // The delay is set here and decremented below in the same frame.
                            // Running resumes 60 updates after landing, counting the landing
                            // frame.
                            recoverFromLandingDelay = 60;
                            animationController = self.MustGetAnimator<IAnimationController>();
                            animationController.RestoreAnimation();
                            level.cam.SetWildShake(3, 0.2f, 3);
                            AudioManager.PlaySound("StrugglingGunnerLand", "crush2");
                        }
                        else
                        {
                            switch (self.spriteID)
                            {
                                case "Alphonse":
                                    self.Animator.PlayAnimation("fall", false);
                                    break;
                                case "Mechanic":
                                    self.Animator.PlayAnimation("fall", false);
                                    break;
                            }
                        }
                    }

                    if (recoverFromLandingDelay > 0)
                    {
                        recoverFromLandingDelay--;

                        if (recoverFromLandingDelay <= 0)
                            CurrentState = State.RunningToMolstrom;
                    }

                    break;

                case State.Struggling:
                    // Copying Molstrom's X and offsets each frame keeps the gunner attached while
                    // Molstrom moves.
                    self.X = molstrom.X + slamOffset;
                    self.offsetX = molstrom.offsetX;
                    self.offsetY = molstrom.offsetY;
                    break;
            }
        }

        /// <summary>
        /// Keep RunningToMolstrom first, because it is the default value of m_state.
        /// </summary>
        enum State
        {
            RunningToMolstrom,
            Struggling,
            KnockedAway
        }
    }
}
