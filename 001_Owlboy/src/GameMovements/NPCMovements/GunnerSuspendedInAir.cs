/*
 * Runs a three-state machine for a gunner that can be carried while hanging in the air. It is Held
 * while its PickUpNPC reports being picked up, Falling once released, and Floating once gravity
 * has died down with the sprite on screen. Assigning CurrentState applies the new state's entry
 * actions, such as gravity precision and freezing the bob height. After each state's step, being
 * picked up returns the gunner to Held from any state.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    public class GunnerSuspendedInAir : SpriteAnimator
    {
        private readonly PickUpNPC pickup;

        private readonly Gravity gravity;

        private float sinstep;

        private float floatY;


        public GunnerSuspendedInAir(Level level, TextureSprite self) : base(level, self)
        {
            this.pickup = self.MustGetAnimator<PickUpNPC>();

            this.gravity = self.MustGetAnimator<Gravity>();
            // Pickup is switched on so the gunner can be grabbed straight away.
            this.pickup.active = true;
        }

        private enum State
        {
            Held,
            Falling,
            Floating
        }

        /// <summary>
        /// Starts as Held, the first enum value, without running the setter, so no entry action
        /// happens until the first transition.
        /// </summary>
        private State m_state;
        
        private State CurrentState
        {
            get {return m_state; }
            set {
                m_state = value;
                switch(m_state)
                {
                    case State.Held:
                        this.gravity.FloatingPointPrecision = false;
                        break;
                    
                    case State.Falling:
                        this.self.angle = 0f;
                        this.gravity.FloatingPointPrecision = true;
                        break;
                    
                    // Entering Floating zeroes the gravity force and records the current Y as the
                    // centre of the bob. It also sets isUsingCustomFallAnimation on Alphonse and
                    // Spiderguy.
                    case State.Floating:
                        switch(self.spriteID)
                        {
                            case "Alphonse":
                            this.self.MustGetAnimator<GunnerAlphonseMovement>().isUsingCustomFallAnimation = true;
                            break;
                            case "Spiderguy":
                            this.self.MustGetAnimator<GunnerSpiderguyMovement>().isUsingCustomFallAnimation = true;
                            break;
                        }
                        this.gravity.force = 0;
                        this.floatY = self.Y;
                        break;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch(CurrentState)
            {
                case State.Held:
                    if (this.pickup.IsPickedUp == false)
                    {
                        this.CurrentState = State.Falling;
                    }
                    break;
                
                case State.Falling:
                    switch(self.spriteID)
                    {
                        case "Mechanic":
                        case "Alphonse":
                        self.Animator.PlayAnimation("fall");
                        break;
                        case "Spiderguy":
                        self.Animator.PlayAnimation("dejectedDown");
                        break;
                    }
                    // Horizontal carry speed loses 2% per update while gravity is told to converge
                    // to zero.
                    this.pickup.velocityX *= 0.98f;
                    this.gravity.ConvergeToZero = true;

                    // The switch to Floating waits until the sprite is in view, so a gunner
                    // dropped off screen stays in Falling.
                    if (Utility.IsCloseTo(gravity.force, 0f) && self.IsInsideView(level))
                    {
                        this.CurrentState = State.Floating;
                    }

                    break;

                case State.Floating:
                    switch (self.spriteID)
                    {
                        case "Mechanic":
                        case "Alphonse":
                        case "Spiderguy":
                        if (self.Animator.AnimationPlaying != "floating" && self.Animator.AnimationPlaying != "floatingTalk")
                        {
                            self.Animator.PlayAnimation("floating");
                        }
                        break;
                    }
                    this.sinstep += 0.04f;
                    // sinstep grows by 0.04 per update, so Y swings up to 5 pixels either side of
                    // floatY, about 157 updates per cycle.
                    this.self.Y = (int)(this.floatY + Geometry.Sin(sinstep) * 5);
                    break;
                    
                    
            }

            // always check if picked up, in case we bounced out of held state, check again
            if (this.pickup.IsPickedUp == true)
            {
                // Re-entering Held on every picked-up update reapplies its entry action.
                this.CurrentState = State.Held;
            }
        }
    }
}
