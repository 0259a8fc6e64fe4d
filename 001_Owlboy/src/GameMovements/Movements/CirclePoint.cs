/*
 * Moves its sprite in a circle of Radius around (BaseX, BaseY), advancing the angle SinStep by
 * SinIncrement radians on every active update.
 */
using System;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class CirclePoint : SpriteAnimator
    {
        public CirclePoint(Level level, TextureSprite self)
            : base(level, self)
        {
            // The start angle is randomized from a full turn in radians, so separate instances do
            // not move in step.
            SinStep = Utility.Randomize(Geometry.Rad(360f));
            SinIncrement = 0.2f;
        }

        public int BaseX { get; set; }

        public int BaseY { get; set; }

        public float SinStep { get; set; }

        public float SinIncrement { get; set; }

        public float Radius { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            // Radius and the base point default to 0, so until they are set the sprite sits at (0,
            // 0).
            self.X = (int)(BaseX + Math.Cos(SinStep) * Radius);
            self.Y = (int)(BaseY + Math.Sin(SinStep) * Radius);
            SinStep += SinIncrement;
        }
    }
}
