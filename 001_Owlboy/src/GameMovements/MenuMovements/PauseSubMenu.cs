/*
 * Base for pause-menu pages that slide in and out horizontally. FlipUp and SlideOut pick a
 * direction and set the flags, and Update calls UpdateSlide on every active update to move a float
 * offset. CurrentOffsetX is the floored copy of that offset, which PauseMenuMoveWithOffset adds to
 * each attached sprite's X. FlipUp also raises the page's tab by one unit for eight updates.
 */
using GamedevUtility;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.MenuMovements
{
    public abstract class PauseSubMenu : SpriteAnimator
    {
        public int TabIndex { get; set; }
        public TextureSprite Tab { get; set; }
        public int CurrentOffsetX { get; set; }
        public int CurrentOffsetZ { get; set; }

        protected readonly IPauseMenu Controller;

        /// <summary>
        /// Resting offset where a slide-in stops; it defaults to 0.
        /// </summary>
        protected int TargetOffsetX;

        protected bool SlidingIn;
        protected bool SlidingOut;
        protected bool MovingRight;

        private int tabJumpTimer;

        /// <summary>
        /// CurrentOffsetX is refreshed from this only in UpdateSlide, so SetPositionInstant takes
        /// effect on the next update.
        /// </summary>
        private float preciseXOffset;

        protected PauseSubMenu(SpriteHandler spriteHandler, TextureSprite tab, IPauseMenu controller) : base(spriteHandler)
        {
            this.Controller = controller;
            this.Tab = tab;
        }

        public void SetPositionInstant(int positionX)
        {
            preciseXOffset = positionX;
        }

        public void FlipUp(bool moveRight, bool instant = false)
        {
            this.Tab.Animator.PlayAnimation(1);
            SlidingIn = true;
            SlidingOut = false;
            this.Tab.Y -= 1;
            tabJumpTimer = 8;

            MovingRight = moveRight;
            // A page entering while moving right starts from 800 if it sits on the left, and one
            // moving left starts from -800 if it sits on the right; an offset already on the
            // matching side is kept.
            if (moveRight)
            {
                if (preciseXOffset < 0)
                {
                    preciseXOffset = 800;
                }
            }
            else
            {
                if (preciseXOffset > 0)
                {
                    preciseXOffset = -800;
                }
            }

            // Snaps to 0, and SlidingIn ends on the next UpdateSlide when TargetOffsetX is also 0.
            if (instant)
            {
                CurrentOffsetX = 0;
                preciseXOffset = 0;
            }

        }

        public void SlideOut(bool moveRight, bool instant = false)
        {

            SlidingOut = true;
            SlidingIn = false;
            this.MovingRight = moveRight;
            if (instant)
            {
                if (MovingRight)
                {
                    CurrentOffsetX = -800;
                    preciseXOffset = -800;
                }
                else
                {
                    CurrentOffsetX = 800;
                    preciseXOffset = 800;
                }
            }
        }

        public void UpdateSlide()
        {
            if (SlidingIn)
            {
                if (CurrentOffsetX != TargetOffsetX)
                {
                    // The step is a fifth of the remaining distance, clamped to 1..25. From 800 it
                    // moves 25 per update until within 125, then slows, and the final 1-unit steps
                    // land exactly on the target after flooring.
                    float dist = Utility.Clamp(Utility.Abs(CurrentOffsetX - TargetOffsetX) / 5f, 1, 25);
                    if (MovingRight)
                    {
                        preciseXOffset -= dist;
                    }
                    else
                    {
                        preciseXOffset += dist;
                    }
                }
                else
                {
                    SlidingIn = false;
                }
            }

            if (SlidingOut)
            {
                // Moving right slides the page off to the left until it passes -800; moving left
                // slides it right until CurrentOffsetX reaches 800.
                if (MovingRight)
                {
                    //moving left until you get to the left side
                    float dist = Utility.Clamp(Utility.Abs(CurrentOffsetX - 800) / 5f, 1, 25);
                    if (preciseXOffset > -800)
                    {
                        preciseXOffset -= dist;
                    }
                }
                else
                {
                    float dist = Utility.Clamp(Utility.Abs(CurrentOffsetX - 800) / 5f, 1, 25);
                    if (CurrentOffsetX < 800)
                    {
                        preciseXOffset += dist;
                    }
                }
            }
            else
            {
                SlidingOut = false;
            }

            CurrentOffsetX = Utility.Floor(preciseXOffset);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            UpdateSlide();

            if (tabJumpTimer > 0)
            {
                tabJumpTimer--;
                if (tabJumpTimer == 0)
                {
                    this.Tab.Y += 1;
                }
            }
        }

        public virtual void UnfocusedUpdate()
        { }

        /// <summary>
        /// Runs one update with a null parent whatever the active flag, then leaves the page
        /// inactive; overrides in subclasses run as well.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(null);
            active = false;
        }
    }
}
