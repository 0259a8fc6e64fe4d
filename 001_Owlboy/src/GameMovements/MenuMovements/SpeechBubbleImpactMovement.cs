/*
 * Shakes a sprite vertically by Magnitude units in a repeating eight-update pattern and can remove
 * itself after Timer updates. Tick forces a single step while the animator is otherwise inactive.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.MenuMovements
{
    public class SpeechBubbleImpactMovement : SpriteAnimator
    {
        public Sprite Self { get; set; }
        public int Magnitude { get; set; }
        public int Timer { get; set; }
        private int step;
        public SpeechBubbleImpactMovement(Level level, Sprite self, int magnitude) : base(level)
        {
            this.Self = self;
            this.step = 0;
            this.Magnitude = magnitude;
        }
        public SpeechBubbleImpactMovement(Level level, TextureSprite self, int magnitude) : base(level, self)
        {
            this.Self = self;
            this.step = 0;
            this.Magnitude = magnitude;
        }
        public override void Update(Sprite parent)
        {
            if (active)
            {
                int moveY = 0;
                // step is incremented before the switch, so case 0 is never reached and the cycle
                // runs 1 through 8: up, up, down, down, up, up, down, down. With Magnitude 2 the
                // offsets are -2, -4, -2, 0, -2, -4, -2, 0, so the sprite is back at its start
                // every 8 updates.
                step++;
                switch(step)
                {
                    case 0:
                    case 1:
                    case 2:
                    moveY = -Magnitude;
                    break;
                    case 3:
                    case 4:
                    moveY = Magnitude;
                    break;
                    case 5:
                    case 6:
                    moveY = -Magnitude;
                    break;
                    case 7:
                    moveY = Magnitude;
                    break;
                    case 8:
                    moveY = Magnitude;
                    this.step = 0;
                    break;
                }
                Self.Y = Self.Y + moveY;
                // Timer 0 keeps the shake going indefinitely; a positive Timer removes this
                // animator when it runs out, leaving the sprite at whatever offset that step
                // produced.
                if (Timer > 0)
                {
                    Timer--;
                    if (Timer == 0)
                    {
                        Self.SpriteAnimators.Remove(this);
                    }
                }

            }
        }
        /// <summary>
        /// Forces one step whatever the active flag and leaves the animator inactive afterwards.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(Self);
            active = false;
        }
    }
}
