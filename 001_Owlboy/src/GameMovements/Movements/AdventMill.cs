/*
 * Animates the windmill blades and the clock on its tower, and can later make the whole assembly
 * ride a toppling tower. The constructor creates face, hands, cogs and back sprites at the mill's
 * position and stacks them by zOrder. In Idle, Update spins the blades at a fixed rate, sets the
 * hands from the machine's local time and slowly turns the cogs and the back. FollowBaseTower
 * switches to KnockedOut, which moves every piece to the above layer. From then on, Update keeps
 * the blades at their captured offset from the tower, rotating that offset with the tower while
 * the blade spin decays.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements
{
    public class AdventMill : SpriteAnimator
    {
        private enum State
        {
            Idle,
            KnockedOut
        }

        /// <summary>
        /// One minute is 2π/60 radians (6°), and one hour is five of those (30°), so 3 o'clock is
        /// π/2.
        /// </summary>
        private const float OneMinuteAngle = 2 * (float)Math.PI / 60;
        private const float OneHourAngle = OneMinuteAngle * 5;

        private readonly TextureSprite minutesIndicator;
        private readonly TextureSprite hoursIndicator;
        private readonly TextureSprite clockCogs;
        private readonly TextureSprite clockBack;
        private readonly TextureSprite[] otherParts;
        private readonly SpriteList aboveLayer;
        private TextureSprite baseTower;
        private Vector2 relativePos;
        private float bladesAngle;
        private float rotateSpeed;

        private State m_state;
        

        public AdventMill(Level level, TextureSprite self) : base(level, self)
        {
            aboveLayer = level.layerDictionary["aboveLayer"];
            // Sorting lets the zOrder values below decide the draw order once the parts are moved
            // onto this layer.
            aboveLayer.sortList = true;

            const int zOrder = 1000;
            var clockFace = TextureSprite.CreateSprite(level, "Levels\\Advent\\clockFront_96x96", 96, 96, self.X, self.Y);
            minutesIndicator = TextureSprite.CreateSprite(level, "Levels\\Advent\\sprMinutes_26x45", 26, 45, self.X, self.Y);
            hoursIndicator = TextureSprite.CreateSprite(level, "Levels\\Advent\\sprHours_22x29", 22, 29, self.X, self.Y); 
            clockCogs = TextureSprite.CreateSprite(level, "Levels\\Advent\\clockCogs_118x117", 118, 117, self.X, self.Y);
            clockBack = TextureSprite.CreateSprite(level, "Levels\\Advent\\clockBack_118x117", 118, 117, self.X, self.Y);

            otherParts = new[]
            {
                minutesIndicator, hoursIndicator, clockCogs, clockBack, clockFace
            };

            clockCogs.setOriginMiddle();
            clockBack.setOriginMiddle();
            clockFace.setOriginMiddle();

            minutesIndicator.setOriginBottom();
            // The origin Y is 45 + 30 = 75, so the hand pivots about a point 30 pixels beyond its
            // bottom end.
            minutesIndicator.SetOriginY(minutesIndicator.Height + 30);

            hoursIndicator.setOriginBottom();
            hoursIndicator.SetOriginY(minutesIndicator.Height + 15);

            // From front to back the stack is: minutes 999, hours 998, face 997, blades 996, cogs
            // 995, back 994.
            minutesIndicator.zOrder = zOrder - 1;
            hoursIndicator.zOrder = zOrder - 2;
            clockFace.zOrder = zOrder - 3;
            self.zOrder = zOrder - 4;
            clockCogs.zOrder = zOrder - 5;
            clockBack.zOrder = zOrder - 6;

            rotateSpeed = 0.02f;

            level.AddToInteractors(this);
        }

        private State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    // Only KnockedOut has a side effect; assigning Idle just stores the value.
                    case State.KnockedOut:
                        self.Layer = aboveLayer;
                        foreach (var otherPart in otherParts)
                        {
                            otherPart.Layer = aboveLayer;
                        }
                        break;
                }
            }
        }

        public void FollowBaseTower(TextureSprite baseTower)
        {
            this.baseTower = baseTower;
            // The offset is captured once; Update then rotates it by the tower's angle on every
            // frame.
            relativePos = self.Pos - baseTower.Pos;
            CurrentState = State.KnockedOut;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            switch (CurrentState)
            {
                case State.Idle:
                    {
                        bladesAngle += rotateSpeed;

                        var time = DateTime.Now;
                        // Example: at 14:37 the minute hand is at 37 × 6° = 222° and the hour hand
                        // at 14 × 30° = 420°, which is the same as 60°; the hour hand only moves
                        // when the hour changes.
                        minutesIndicator.angle = time.Minute * OneMinuteAngle;
                        hoursIndicator.angle = time.Hour * OneHourAngle;

                        clockCogs.angle += 0.001f;
                        clockBack.angle -= 0.004f;

                        self.angle = bladesAngle;
                        break;
                    }

                case State.KnockedOut:
                    {
                        // Rebuilds the captured offset at its original length with the tower's
                        // angle added, so the blades swing around the tower's position.
                        var len = relativePos.Length();
                        var angle = Geometry.GetAngle(relativePos);
                        var newRelativePos = Geometry.ToVector(len, angle + baseTower.angle);

                        // de-spin us
                        rotateSpeed *= 0.95f;
                        // A factor of 0.95 per update takes the spin from 0.02 to below 0.01 after
                        // 14 updates.
                        bladesAngle += rotateSpeed;

                        self.angle = bladesAngle + baseTower.angle;
                        self.SetPosition(baseTower.Pos + newRelativePos);

                        foreach (var part in otherParts)
                        {
                            // The clock parts take only the tower's angle, not the blade spin, and
                            // all are centred on the blades' new position.
                            part.angle = baseTower.angle;
                            part.SetPosition(self.Pos);
                        }

                        break;
                    }
            }
        }
    }
}
