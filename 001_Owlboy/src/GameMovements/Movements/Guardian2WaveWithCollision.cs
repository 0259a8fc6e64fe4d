/*
 * Runs the same travelling sine wave as Guardian2Wave, but each part's shift is checked after it
 * is made and undone if a check reports contact. The constructor gives every sprite a collision
 * box starting at (-16, -50), 32 wide and 100 tall. It also gives each sprite an inactive gravity
 * animator, whose side checks ShiftPart uses. Offsets record only shifts that stayed, so
 * ResetOffsets undoes exactly what the last Update moved.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class Guardian2WaveWithCollision : SpriteAnimator
    {
        readonly List<TextureSprite> sprites;
        List<Point> offsets;

        public Guardian2WaveWithCollision(Level level, List<TextureSprite> sprites)
            : base(level)
        {
            this.sprites = sprites;
            Offset = 0;
            Amplitude = 30;
            WaveSpeed = 0.2f;
            foreach (var sprite in sprites)
            {
                sprite.SetCollisionDefinition(-16, -50, 32, 100);
                var gravity = MovementCreator.CreateGravityMovement(sprite, level);
                // Added inactive so it does not move the sprite; ShiftPart only calls its Check
                // methods.
                gravity.active = false;
                sprite.AddAnimator(gravity);
            }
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

            var offset = Offset;
            offsets = new List<Point>();
            for (var i = 0; i < sprites.Count - 1; i++)
            {
                var left = sprites[i];
                var right = sprites[i + 1];
                // WaveLength must be set by the caller. With WaveLength 200, a sprite 50 units
                // further along the chain is a quarter cycle ahead.
                var dist = (float) Math.Sin(offset*MathHelper.TwoPi/WaveLength) * Amplitude;
                var ratio = (sprites.Count - 1 - i) / (sprites.Count - 1f);
                var shift = ShiftPart(left, dist, ratio);

                if (DefaultLinkDistance == null)
                    offset += (float) Geometry.PointDistance(left.Position, right.Position);
                else
                    offset += DefaultLinkDistance.Value;

                offsets.Add(shift);
            }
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
        /// Forces one Update regardless of active, after which the animator is inactive again.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(null);
            active = false;
        }

        Point ShiftPart(TextureSprite part, float dist, float ratio)
        {
            if (ratio < 0.1f) ratio = 0;
            dist = Tween.ByFunction(0, dist, ratio, Tween.EaseOutSine);
            float angle = part.angle + Geometry.Rad(90);
            var vector = Geometry.ToVector(dist, angle);
            // This is the position before the shift, and every revert returns here. A hit on the
            // vertical axis therefore also undoes a horizontal move that passed its own check.
            var pos = part.Position;

            // The shift is rounded once and reused for moving, checking and the return value, so
            // the recorded offset equals the move made.
            var applied = new Point((int) Math.Round(vector.X), (int) Math.Round(vector.Y));
            part.X += applied.X;
            part.Y += applied.Y;

            var gravity = part.GetAnimator<Gravity>();
            // The side to test comes from the direction of the shift. At exactly 0 no check is
            // made.
            if (applied.X < 0)
            {
                if (gravity.CheckLeft(part))
                    part.SetPosition(pos);
            }
            else if (applied.X > 0) 
            {
                if(gravity.CheckRight(part))
                    part.SetPosition(pos);
            }

            if (applied.Y < 0)
            {
                if (gravity.CheckTop(part))
                    part.SetPosition(pos);
            }
            else if (applied.Y > 0)
            {
                if (gravity.CheckBottom(part))
                    part.SetPosition(pos);
            }
            
            // Returns the shift actually applied, or zero when the move was reverted, so
            // ResetOffsets subtracts only what took effect.
            return part.Position == pos ? Point.Zero : applied;
        }

    }
}
