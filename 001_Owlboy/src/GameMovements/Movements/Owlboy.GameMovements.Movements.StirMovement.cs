/*
 * Jiggles a sprite by stepping it through a repeating eight-frame offset pattern scaled by
 * Magnitude, whose moves sum to zero over a full cycle. It runs as an ordinary animator while
 * active, or one step at a time through Tick. When a positive Timer counts down to zero and
 * RemoveAtEnd is set, it detaches from Self and undoes the offset it has accumulated.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class StirMovement : SpriteAnimator
    {
        private int step;
        private int movedX;
        private int movedY;

        /// <summary>
        /// This overload passes only the level to the base. All movement is applied to Self, not to
        /// the sprite handed to Update.
        /// </summary>
        public StirMovement(Level level, Sprite self, int magnitude) : base(level)
        {
            Self = self;
            step = 0;
            Magnitude = magnitude;
            RemoveAtEnd = true;
        }

        public StirMovement(Level level, TextureSprite self, int magnitude) : base(level, self)
        {
            Self = self;
            step = 0;
            Magnitude = magnitude;
            RemoveAtEnd = true;
        }

        public StirMovement(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Update dereferences Self, so it is assigned here before the first Update.
            Self = self;
            // The first argument is the magnitude, defaulting to 1. Stirs built from arguments
            // keep running when Timer ends.
            Magnitude = args.GetMaybe<int>(0).OrElse(1);
            RemoveAtEnd = false;
        }

        public int Magnitude { get; set; }
        public Sprite Self { get; set; }
        public int Timer { get; set; }
        public bool RemoveAtEnd { get; set; }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                int modX = 0;
                int modY = 0;
                // Offsets per step, with M as Magnitude: steps 1–2 move up M; 3–4 move right M and
                // down M; 5–6 move up M; 7–8 move left M and down M. The x moves sum to 0 and the
                // y moves sum to 0. Step 8 resets the counter.
                step++;
                switch (step)
                {
                    case 0:
                    case 1:
                    case 2:
                        modX = (0);
                        modY = (-Magnitude);
                        break;
                    case 3:
                    case 4:
                        modX = (Magnitude);
                        modY = (Magnitude);
                        break;
                    case 5:
                    case 6:
                        modX = (0);
                        modY = (-Magnitude);
                        break;
                    case 7:
                        modX = (-Magnitude);
                        modY = (Magnitude);
                        break;
                    case 8:
                        modX = (-Magnitude);
                        modY = (Magnitude);
                        step = 0;
                        break;
                    default:
                        break;
                }
                Self.X = (Self.X + modX);
                Self.Y = (Self.Y + modY);
                // The running totals let removal put Self back exactly where it was, even when it
                // stops mid-cycle.
                movedX += modX;
                movedY += modY;

                // Timer 0 means no limit. A positive Timer counts frames down; with RemoveAtEnd
                // false, reaching zero only ends the countdown.
                if (Timer > 0)
                {
                    Timer--;
                    if (Timer == 0 && RemoveAtEnd)
                    {
                        Self.SpriteAnimators.Remove(this);
                        Self.X -= movedX;
                        Self.Y -= movedY;
                    }

                }
            }
        }

        /// <summary>
        /// Runs exactly one step even while inactive, then leaves the animator inactive, so a
        /// caller can drive the motion frame by frame.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(Self);
            active = false;
        }

    }
}
