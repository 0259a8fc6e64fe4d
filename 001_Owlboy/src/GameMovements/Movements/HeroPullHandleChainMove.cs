/*
 * Implements the hero's side of holding a HandleChainPulley. Each tick it turns directional input
 * into a pull value that the pulley reads and clears through GetPull. It ends the hold when a
 * release button is let go, and it pins the hero just under the handle. After a pull, input is
 * ignored for 10 ticks. The next 20 ticks accept a fresh press with a partial pull value, and once
 * the 30-tick delay runs out, a held direction gives a full pull.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class HeroPullHandleChainMove: HeroCarryMove
    {
        /// <summary>
        /// Pending pull strength, from 0 to 1, left here until the pulley consumes it through
        /// GetPull.
        /// </summary>
        private float pullFactor;
        private int pullDelay;
        /// <summary>
        /// Release buttons are ignored for the first 3 ticks after grabbing, so a button let go
        /// just after the grab does not let go of the handle at once.
        /// </summary>
        private int grabCooldown;
        bool canMove;
        HandleChainPulley handleMove;
        
        public HeroPullHandleChainMove(Level level, PlatformMovement heroMove, HandleChainPulley handleMove) : base(level, heroMove)
        {
            this.handleMove = handleMove;
            grabCooldown = 3;
            canMove = true;
        }

        public void SetCanMove(bool move)
        {
            canMove = move;
        }

        public float GetPull()
        {
            // Read-and-clear: a second call in the same tick returns 0.
            float value = pullFactor;
            pullFactor = 0f;
            return value;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Update overwrites canMove from the cutscene state every tick, so input and
                // release are blocked only while a cutscene plays.
                canMove = !level.CutsceneIsPlaying;
                mo.UpdateFlashing();

                if(mo.animator.CurrentAnimation == 5)
                {
                    mo.SetAnim("flyCarry", true);
                }

                if (mo.animator.AnimationFinished)
                {
                    mo.SetAnim("flyCarry", true);
                }
                

                var input = Input.State;
                bool hasInput;
                if(pullDelay > 0)
                {
                    pullDelay -= 1;
                    // During the first 10 ticks of the delay nothing registers. After that only a
                    // new press counts, and it is worth more the later it comes: pressing at
                    // pullDelay 15 gives 1 - 15/30 = 0.5.
                    if (pullDelay < 20 && canMove)
                    {
                        bool right = input.RightPressed;
                        bool left = input.LeftPressed;
                        bool up = input.UpPressed;
                        bool down = input.DownPressed;
                        hasInput = right || left || up || down;

                        if (hasInput)
                        {
                            CalcAnim();
                            pullFactor = 1f - (pullDelay / 30f);
                            pullDelay = 30;
                        }
                    }
                }
                else if(canMove)
                {
                    // Once the delay has run out, holding any direction is enough, and it gives a
                    // full pull of 1.
                    bool right = input.Right;
                    bool left = input.Left;
                    bool up = input.Up;
                    bool down = input.Down;
                    hasInput = right || left || up || down;

                    if (hasInput)
                    {
                        CalcAnim();
                        pullFactor = 1f;
                        pullDelay = 30;
                    }
                }


                if(grabCooldown > 0)
                {
                    grabCooldown--;
                }
                else
                {
                    if (canMove)
                    {
                        bool hasButtonReleased;

                        // With mouse control only B releases the handle; with a gamepad LT, RT, X
                        // or B do.
                        if (Input.mouseControl)
                        {
                            hasButtonReleased = input.BReleased;
                        }
                        else
                        {
                            hasButtonReleased = input.LTReleased
                                || input.RTReleased
                                || input.XReleased
                                || input.BReleased;
                        }

                        if (hasButtonReleased)
                        {
                            handleMove.ReleaseGrab();
                        }
                    }
                }
                

                var chair = handleMove.self;
                // The hero hangs 24 pixels below the handle and 2 pixels to the side, the side
                // depending on which way it faces.
                if (self.IsFlipped)
                {
                    self.X = chair.X + 2;
                }
                else
                {
                    self.X = chair.X - 2;
                }

                self.Y = chair.Y + 24;
            }

            base.Update(parent);
        }

        void CalcAnim()
        {
            mo.SetAnim("startFlyUpCarry", true);
        }
    }
}
