/*
 * Holds the hero on a clock handle while the player pulls it. Each active Update pins the hero 20
 * pixels below the handle sprite and turns directional input into a pull strength stored in
 * pullFactor. After a short grab cooldown, the release button calls ReleaseGrab on the handle.
 * GetPull hands the stored strength out once and clears it.
 */
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.EnemyMovements;
using GamedevUtility;

namespace Owlboy.GameMovements.NPCMovements
{
    public class HeroPullHandleMove : HeroCarryMove
    {
        private readonly OwlClockHandle handleMove;
        /// <summary>
        /// Release is not checked until this has counted down from 3, one update at a time.
        /// </summary>
        private int grabCooldown;
        private float pullFactor;
        private int pullDelay;

        public HeroPullHandleMove(Level level, PlatformMovement heroMove, OwlClockHandle handleMove) : base(level, heroMove)
        {
            this.handleMove = handleMove;
            this.grabCooldown = 3;
        }

        /// <summary>
        /// Returns the pull stored since the last call and resets it to 0, so a second call with no
        /// new pull in between gets 0.
        /// </summary>
        public float GetPull()
        {
            float toReturn = this.pullFactor;
            this.pullFactor = 0f;
            return toReturn;
        }

        public override void Update(Sprite parent)
        {
            if (this.active)
            {
                mo.UpdateFlashing();
                if (mo.animator.AnimationFinished)
                {
                    mo.SetAnim("flyCarry", true);
                }
                var input = Input.State;
                if (Input.mouseControl)
                {
                    level.guiUpdater.SetTooltipRight("release", "mouseRight");
                }
                else
                {
                    level.guiUpdater.SetTooltipLeft("move", "thumbstick");
                    level.guiUpdater.SetTooltipLeftTop("release", "LT");
                }

                // After a pull, pullDelay restarts at 30 and counts down. Once it is below 20, a
                // fresh press of any direction pulls again early with strength 1 - pullDelay/30: a
                // press at 15 gives 0.5, at 19 about 0.37. At 0, simply holding a direction pulls
                // at full strength 1.
                if (this.pullDelay > 0)
                {
                    this.pullDelay--;
                    if (this.pullDelay < 20)
                    {
                        bool front = input.RightPressed || input.LeftPressed;
                        bool up = input.UpPressed || input.DownPressed;
                        if (front || up)
                        {
                            CalcAnim();
                            this.pullFactor = 1f - this.pullDelay / 30f;
                            this.pullDelay = 30;
                        }
                    }
                }
                else
                {
                    bool front = input.Right || input.Left;
                    bool up = input.Up || input.Down;
                    if (front || up)
                    {
                        CalcAnim();
                        this.pullFactor = 1f;
                        this.pullDelay = 30;
                    }
                }

                if (this.grabCooldown > 0)
                {
                    this.grabCooldown--;
                }
                else
                {
                    // Mouse control releases on B, otherwise on LT, matching the tooltips set
                    // above.
                    bool release = Input.mouseControl ? input.BReleased : input.LTReleased;
                    if (release)
                    {
                        this.handleMove.ReleaseGrab();
                    }
                }

                TextureSprite clock = handleMove.self;
                this.self.X = clock.X;
                this.self.Y = clock.Y + 20;
            }


            base.Update(parent);
        }

        /// <summary>
        /// Chooses the carry animation from the handle angle in degrees: above 400 flipped
        /// startFlyCarry, above 320 startDescendCarry, above 210 unflipped startFlyCarry, and
        /// anything else startFlyUpCarry. For example, 350 gives startDescendCarry.
        /// </summary>
        private void CalcAnim()
        {
            float degree = Geometry.Deg(this.handleMove.GetCurrentAngle());
            if(degree > 400)
            {
                mo.self.IsFlipped = true;
                mo.SetAnim("startFlyCarry", true);
            }
            else if (degree > 320)
            {
                mo.SetAnim("startDescendCarry", true);

            }
            else if (degree > 210)
            {
                mo.self.IsFlipped = false;
                mo.SetAnim("startFlyCarry", true);
            }
            else
            {
                mo.SetAnim("startFlyUpCarry", true);
            }
        }
    }
}
