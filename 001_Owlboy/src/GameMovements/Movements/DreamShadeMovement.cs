/*
 * Moves a faint shade sprite along a sine/cosine sway around a base point. While ShowShades is
 * true it fades the shade in; while false it pushes it away from the hero and fades it out. Each
 * Update takes offsets from three phase timers, scaled by Width and Height, before advancing the
 * timers, and hands them to ShadesCircle or ShadesEscape. Afterwards the drawn size is stretched
 * according to how far the sprite moved since the previous tick. BaseX and BaseY set both the
 * anchor and the internal x and y that MoveTowardsOtus steers toward the hero.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using static System.Math;
using static GamedevUtility.Utility;
using static GamedevUtility.Geometry;
using System;
using Owlboy.SavedGames;

namespace Owlboy.GameMovements.Movements
{
    public class DreamShadeMovement : SpriteAnimator
    {
        public bool ShowShades { get; set; } = false;
        public bool DoubleSpeed { get; set; } = false;

        /// <summary>
        /// Setting the base also moves x, so hero tracking starts from the new anchor.
        /// </summary>
        public int BaseX { get { return baseX; } set { baseX = value; x = value; } }

        public int BaseY { get { return baseY; } set { baseY = value; y = value; } }

        public int Width { get; set; }
        public int Height { get; set; }

        public float AlphaOffset { get; set; } = 0;

        public bool MoveTowardsOtus { get; set; } = false;

        /// <summary>
        /// Phase timers in radians. Constructors seed them within one cycle (0 to 6.28) so shades
        /// do not sway in step.
        /// </summary>
        double xTimer;
        double yTimer;
        double alphaTimer;
        bool fadedIn = false;
        double xSpeed;
        double ySpeed;

        float lastXOffset;
        float lastYOffset;

        /// <summary>
        /// Latches true once DoubleSpeed has run. Afterwards the shade rises by fadeY, which
        /// nothing in this class resets.
        /// </summary>
        bool shadesAngry = false;
        int fadeY = 0;
        public DreamShadeMovement(Level level, TextureSprite self)
            : base(level.sprites, self)
        {
            xTimer = GameInfo.random.NextDouble() * 6.28;
            yTimer = GameInfo.random.NextDouble() * 6.28;
            alphaTimer = GameInfo.random.NextDouble() * 6.28;
            xSpeed = 0.02;
            ySpeed = 0.04;
            Width = 200;
            Height = 50;
            BaseX = 400;
            BaseY = 290;
        }

        public DreamShadeMovement(Level level, TextureSprite self, double xSeed, double ySeed)
            : base(level.sprites, self)
        {
            xTimer = xSeed;
            yTimer = ySeed;
            xSpeed = 0.02;
            ySpeed = 0.04;
            alphaTimer = GameInfo.random.NextDouble() * 6.28;
            Width = 200;
            Height = 50;
            BaseX = 400;
            BaseY = 290;

        }

        /// <summary>
        /// Width and Height are not set here, so they stay 0 and the sway offsets are zero until a
        /// caller sets them.
        /// </summary>
        public DreamShadeMovement(Level level, TextureSprite self, double xSeed, double ySeed, double xSpeed)
            : base(level.sprites, self)
        {
            xTimer = xSeed;
            yTimer = ySeed;
            this.xSpeed = xSpeed;
            ySpeed = xSpeed * 2;
            alphaTimer = GameInfo.random.NextDouble() * 6.28;
            BaseX = 400;
            BaseY = 290;
        }


        float x;
        float velocityX;

        float y;
        float velocityY;

        int baseX;
        int baseY;

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;

            float xOffset = (float)(Sin(xTimer) * Width);
            // fadeY is subtracted, so a growing fadeY lifts the shade.
            float yOffset = (float)(Cos(yTimer) * Height) - fadeY;

            //alpha gets lerped back and forth.
            float fade = (float)(0.25f + Sin(alphaTimer) * 0.15f) + AlphaOffset;

            xTimer += xSpeed;
            yTimer += ySpeed;
            alphaTimer += 0.1;

            GameFlags gameFlags = level.CurrentPlayerInfo.gameFlags;

            if (ShowShades)
            {
                if (DoubleSpeed)
                {
                    // Advances the timers a second time, doubling the sway rate for this tick.
                    xTimer += xSpeed;
                    yTimer += ySpeed;
                    shadesAngry = true;
                }
                else if (shadesAngry)
                {
                    fadeY += 3;
                }
                ShadesCircle(xOffset, yOffset, fade);
            }
            else
                ShadesEscape();
            
            float diffX = self.X - lastXOffset;
            float diffY = self.Y - lastYOffset;
            // Stretches the sprite along its direction of motion. For example, moving 2 px right
            // and 0 px vertically gives width +10 and height -10.
            self.SetDestinationRectWidth((int)(self.Width + Utility.Abs(diffX) * 5 - Utility.Abs(diffY) * 2));
            self.SetDestinationRectHeight((int)(self.Height + Utility.Abs(diffY) * 2 - Utility.Abs(diffX) * 5));
            lastXOffset = self.X;
            lastYOffset = self.Y;
        }

        /// <summary>
        /// Sin(0) and Cos(90 degrees) are both zero, so the next Update places the shade exactly on
        /// its base point, less fadeY.
        /// </summary>
        public void CenterOffsets()
        {
            xTimer = 0;
            yTimer = Geometry.Rad(90);
        }

        void ShadesCircle(double xOffset, double yOffset, float fade)
        {
            // Fades in by 0.005 per tick until it reaches the oscillating target, then follows
            // that target directly. For example, fading from 0 to 0.25 takes 50 ticks.
            if(!fadedIn)
            {
                if (self.Alpha < fade)
                    self.Alpha += 0.005f;
                else
                    fadedIn = true;
            }
            else
                self.Alpha = fade;

            if(MoveTowardsOtus)
            {
                int otusX = level.hero.X;
                int otusY = level.hero.Y;

                //These values are known to create nice movement. Don't ask questions.
                if (x < otusX) { velocityX += 0.2f; if (velocityX > 4) velocityX = 4; }
                if (x > otusX) { velocityX -= 0.2f; if (velocityX < -4) velocityX = -4; }
                if (y < otusY) { velocityY += 0.2f; if (velocityY > 4) velocityY = 4; }
                if (y > otusY) { velocityY -= 0.2f; if (velocityY < -4) velocityY = -4; }
                x += velocityX;
                y += velocityY;
                BaseX = Utility.Floor(x);
                BaseY = Utility.Floor(y);
            }

            self.X = (int)(BaseX + xOffset);
            self.Y = (int)(BaseY + yOffset);
        }

        void ShadesEscape()
        {
            // Clearing fadedIn makes the next ShadesCircle fade in gradually again instead of
            // snapping to the target.
            fadedIn = false;
            if (self.Alpha > 0)
                self.Alpha -= 0.01f;

            // Pushes the shade 5 px horizontally and 1 px vertically away from the hero each tick
            // while fading it by 0.01.
            if (self.X > level.hero.X)
                self.X += 5;
            else
                self.X -= 5;

            if (self.Y > level.hero.Y)
                self.Y += 1;
            else
                self.Y -= 1;
        }
    }
}
