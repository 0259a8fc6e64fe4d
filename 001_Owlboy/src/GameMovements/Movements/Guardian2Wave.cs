/*
 * Each active update walks the sprite list and pushes every sprite except the last sideways,
 * perpendicular to its own angle. The push is a sine of the sprite's distance along the chain, and
 * Offset then advances by WaveSpeed so the wave travels. Shifts are added to positions and
 * recorded in offsets. ResetOffsets subtracts them, so calling it before the next Update stops
 * shifts from piling up. WaveLength gets no value from the constructor.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Moves a chain of sprites sideways along a sine wave that travels down the chain.
    /// </summary>
    public class Guardian2Wave : SpriteAnimator
    {
        readonly List<TextureSprite> sprites;
        List<Point> offsets;

        public Guardian2Wave(Level level, List<TextureSprite> sprites)
            : base(level)
        {
            this.sprites = sprites;
            Offset = 0;
            Amplitude = 30;
            WaveSpeed = 0.2f;
        }

        public float Amplitude { get; set; }
        public float WaveLength { get; set; }
        public float Offset { get; set; }
        public float WaveSpeed { get; set; }
        public float? DefaultLinkDistance { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // The phase starts at Offset and grows by each link's length. That length is the
            // measured distance between neighbours, or DefaultLinkDistance when it is set.
            var offset = Offset;
            offsets = new List<Point>();
            for (var i = 0; i < sprites.Count - 1; i++)
            {
                var left = sprites[i];
                var right = sprites[i + 1];
                var dist = (float) Math.Sin(offset*MathHelper.TwoPi/WaveLength) * Amplitude;
                // The weight falls from the head toward the tail. With five sprites, the first
                // four get 1, 0.75, 0.5 and 0.25, and the last sprite is never moved.
                var ratio = (sprites.Count - 1 - i) / (sprites.Count - 1f);
                var shift = ShiftPart(left, dist, ratio);

                if (DefaultLinkDistance == null)
                    offset += (float) Geometry.PointDistance(left.Position, right.Position);
                else
                    offset += DefaultLinkDistance.Value;

                offsets.Add(shift);
            }
            // With WaveLength 100 and WaveSpeed 0.2, the wave takes 500 updates to complete one
            // cycle at a fixed point.
            Offset += WaveSpeed;
        }

        public void ResetOffsets()
        {
            if (offsets == null) return;
            for (var i = 0; i < sprites.Count - 1; i++)
            {
                var sprite = sprites[i];
                var offset = offsets[i];
                sprite.X -= offset.X;
                sprite.Y -= offset.Y;
            }
        }

        /// <summary>
        /// Forces one Update even while inactive, then leaves the animator inactive.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(null);
            active = false;
        }

        Point ShiftPart(TextureSprite part, float dist, float ratio)
        {
            // Weights under 0.1 become 0, which eases the shift to nothing.
            if (ratio < 0.1f) ratio = 0;
            dist = Tween.ByFunction(0, dist, ratio, Tween.EaseOutSine);
            float angle = part.angle + Geometry.Rad(90);
            var vector = Geometry.ToVector(dist, angle);
            part.X += (int) Math.Round(vector.X);
            part.Y += (int) Math.Round(vector.Y);
            return Utility.AsPoint(vector);
        }

    }
}
