/*
 * Implements a patch of grabbing arms. GrabberArea spawns EnemyGrabber arms along a spawn
 * rectangle while the hero stands in an inner rectangle. Each arm is a chain of thin sprites that
 * a Waver lays out as a wobbling line, with a separate hand sprite at its tip. Each arm runs a
 * four-state machine: Searching grows towards the hero; Grabbing latches on, slows the hero and
 * blocks jumping; Throwing hurts and launches the hero; Shrinking retracts when the hero leaves or
 * the area hides its arms. The State setter runs entry actions that take and return the hero's
 * speed. The arm's Update steers the angle, sets the length, places the hand and ticks the Waver
 * once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GrabberArea : SpriteAnimator
    {
        /// <summary>
        /// Read by every arm each update; while true, arms are forced to Shrinking.
        /// </summary>
        public bool GrabbersHidden { get; set; }

        int numGrabbers;
        int maxGrabbers;
        /// <summary>
        /// Seed for Random; every area starts from the same value, so each area draws the same
        /// sequence of offsets.
        /// </summary>
        float seed;
        bool horizontal;
        Rectangle spawnRect;
        Rectangle insideRect;
        List<EnemyGrabber> grabbers;
        Deg baseAngle;

        public GrabberArea(Level level, TextureSprite self) : this(level, self, "")
        {
        }
        public GrabberArea(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Defaults are active, a base angle of 270 degrees, horizontal spawning and 50 units
            // between arms. The first defined rectangle is the spawn line and the second is the
            // trigger area.
            active = args.GetMaybe<bool>("active").OrElse(true);
            baseAngle = new Deg(args.GetMaybe<float>("baseAngle").OrElse(270));
            horizontal = args.GetMaybe<bool>("horizontal").OrElse(true);
            var space = args.GetMaybe<int>("space").OrElse(50);
            spawnRect = self.definedRectangles[0];
            insideRect = self.definedRectangles[1];
            // The cap is the spawn span divided by space, e.g. a 200-wide spawn rectangle with
            // space 50 allows 4 arms. Space must be nonzero, and a span shorter than space allows
            // none.
            maxGrabbers = horizontal ? (spawnRect.Width / space) : (spawnRect.Height / space);
            grabbers = new List<EnemyGrabber>(maxGrabbers);
            seed = 124.12412f;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            var hero = level.hero;
            // At most one arm spawns per update while the hero overlaps the trigger area.
            // numGrabbers only grows in this class, so the cap counts every arm the area has ever
            // spawned.
            if (insideRect.Intersects(hero.collisionRect) && numGrabbers < maxGrabbers)
            {
                var grabber = SpawnGrabber();
                grabbers.Add(grabber);
            }
        }

        EnemyGrabber SpawnGrabber()
        {
            // The random offset runs along the spawn axis; the other coordinate is the rectangle's
            // centre.
            int spawnX = horizontal ? (spawnRect.X + (int)Random(spawnRect.Width, true)) : (spawnRect.X + (spawnRect.Width / 2));
            int spawnY = !horizontal ? (spawnRect.Y + (int)Random(spawnRect.Height, true)) : (spawnRect.Y + (spawnRect.Height / 2));
            // Each arm is a 3x3 sprite on the area's layer carrying its own EnemyGrabber animator.
            var s = TextureSprite.CreateSprite(level, "white", 3, 3, spawnX, spawnY, self.Layer);
            var grabber = new EnemyGrabber(level, s, baseAngle, insideRect, this);
            s.AddAnimator(grabber);
            numGrabbers++;
            return grabber;
        }

        /// <summary>
        /// Deterministic sequence: the seed grows by its own remainder modulo 14.15124, and the
        /// seed's fractional part scales x. From 124.12412 the remainder is 10.9142 and the seed
        /// becomes 135.03832, so an x of 200 gives about 7.66.
        /// </summary>
        float Random(float x, bool positive = false)
        {
            seed += seed % 14.15124f;
            var r = Utility.Abs(seed);
            var res = (r % 1) * x;
            if (positive)
            {
                return Utility.Abs(res);
            }
            return res;
        }
    }

    public class EnemyGrabber : SpriteAnimator
    {
        /// <summary>
        /// The chain holds NumParts sprites plus the arm sprite itself. MaxLength caps the grown
        /// length; it is also the reach that starts or breaks a grab and the grab cooldown after a
        /// hero attack.
        /// </summary>
        const int NumParts = 10;
        const int MaxLength = 60;

        enum Action
        {
            Searching,
            Grabbing,
            Shrinking,
            Throwing
        }

        /// <summary>
        /// Angular acceleration and velocity of the arm in radians per update, used by
        /// AccelTowardsTarget.
        /// </summary>
        float accel;
        float velocity;

        float targetLength;
        float currentLength;

        /// <summary>
        /// Counts down while Grabbing; 0 means unarmed, and reaching 0 from 1 starts Throwing.
        /// </summary>
        int throwTimer;
        int grabCooldown;
        Deg baseAngle;
        TextureSprite hand;
        Waver waveMove;
        List<TextureSprite> armParts;

        /// <summary>
        /// Holds the amount taken from the hero's max running speed while it is taken; None means
        /// nothing is owed back.
        /// </summary>
        Option<float> stolenSpeed;
        Rectangle insideRect;
        GrabberArea creator;

        #region property members
        Action m_state;
        /// <summary>
        /// Entry actions run on every assignment, including repeats of the current state.
        /// </summary>
        Action State
        {
            get
            {
                return m_state;
            }
            set
            {
                m_state = value;
                var hero = level.heroMove;
                switch (m_state)
                {
                    case Action.Grabbing:
                        {
                            // The guard keeps the speed from being taken twice when Grabbing is
                            // entered again before it is given back.
                            if (!stolenSpeed.HasValue)
                            {
                                stolenSpeed = 1f;
                                hero.maxRunningSpeed -= stolenSpeed.Value;
                                hero.CanJump = false;
                            }

                            GrabbingAnim = true;
                            break;
                        }
                    case Action.Searching:
                        {
                            // Searching and Shrinking give the speed back, so an arm that goes
                            // Grabbing, then Throwing keeps it until it searches or shrinks.
                            GiveSpeedBack();

                            GrabbingAnim = false;
                            break;
                        }
                    case Action.Throwing:
                        {
                            // The hurt lands at once, and the launch waits 2 through Delay. The
                            // launch puts landing dust at the arm, turned a quarter turn from the
                            // direction to the hero. It then sets the hero's gravity force to -6
                            // and momentum to 6, and clears throwTimer.
                            hero.HurtPlayer(20, true, ignoreHurtDelay: true, defaultFlashingDelay: 30, other: null, hurtDelay: 30);
                            Delay(2, () =>
                            {
                                var dust = level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                                if (dust != null)
                                {
                                    dust.angle = (float)(self.Direction(level.hero) + Rad.FromDeg(90f));
                                }
                                hero.PlayerGravity.force = -6;
                                hero.GiveMomentum(6);
                                throwTimer = 0;
                            });
                            break;
                        }
                    case Action.Shrinking:
                        {
                            GiveSpeedBack();
                            // Shrinking leaves throwTimer at 30, the same value a fresh grab
                            // starts from.
                            throwTimer = 30;
                            break;
                        }
                }
            }
        }
        /// <summary>
        /// Returns the stolen speed and jumping at most once per theft, since the Option is cleared
        /// after use.
        /// </summary>
        void GiveSpeedBack()
        {
            var hero = level.heroMove;
            if (stolenSpeed.HasValue)
            {
                hero.maxRunningSpeed += stolenSpeed.Value;
                stolenSpeed = Option<float>.None;
                hero.CanJump = true;
            }
        }
        public float GrownLength
        {
            get
            {
                return waveMove.TotalLength;
            }
            set
            {
                // Amplitude is one fifth of the length, so a 60-long arm waves 12 either side and
                // a length of 0 is straight.
                waveMove.Amplitude = value / 5f;
                waveMove.TotalLength = value;
            }
        }

        bool m_grabbingAnim;

        public bool GrabbingAnim
        {
            get
            {
                return m_grabbingAnim;
            }
            set
            {
                m_grabbingAnim = value;
                if (value)
                {
                    // The hand texture is a two-frame 16x16 strip: the second frame is the grab,
                    // the first the open hand.
                    hand.SetSourceRect(16, 0, 16, 16);
                }
                else
                {
                    hand.SetSourceRect(0, 0, 16, 16);
                }
            }
        }
        #endregion

        public EnemyGrabber(Level level, TextureSprite self, Deg baseAngle, Rectangle insideRect, GrabberArea creator) : base(level, self)
        {
            this.creator = creator;
            this.insideRect = insideRect;
            this.baseAngle = baseAngle;
            self.angle = (float)baseAngle.Rad;
            self.setOriginMidLeft();
            self.Tint = CreateGreenishColor();

            var handPos = HandPosition;
            // The hand is a separate sprite at the arm's tip, tinted like the arm.
            hand = TextureSprite.CreateSprite(level, "Enemies\\Grabber\\sprGrabberHand_16x16_strip2",
                                                16, 16, handPos.X, handPos.Y, self.Layer);
            hand.setOriginMidLeft();
            hand.SetOriginX(2);
            hand.Tint = self.Tint;
            armParts = InitParts();
            // Starts straight with amplitude 0 and a random phase, so arms do not wave in step;
            // Update drives it through Tick.
            waveMove = new Waver(level, armParts)
            {
                Amplitude = 0,
                Angle = baseAngle.Rad,
                Distribution = Tween.Hop,
                SinOffset = Utility.Randomize(MathHelper.TwoPi),
                WaveLength = 50f
            };
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            var hero = level.hero;
            // The target angle is taken before any state change, so every case this update steers
            // towards the same hero direction.
            Rad targetAngle = GetTargetAngle();

            // Hiding overrides whatever state the arm is in, once per update.
            if (creator.GrabbersHidden)
            {
                State = Action.Shrinking;
            }

            ScaleHand();
            switch (State)
            {
                case Action.Grabbing:
                    {
                        // While grabbing, the length snaps straight to the hero distance through
                        // GetNewSize instead of growing gradually.
                        targetLength = GeometryExtensions.PointDistance(self, hero);
                        float moveTo = targetLength;
                        SetLength(moveTo);
                        AccelTowardsTarget((float)targetAngle);
                        bool closeEnough = moveTo < MaxLength;
                        // The grab breaks when the hero is at or beyond MaxLength. A hero attack
                        // also breaks it, kicking the angular velocity to plus or minus 0.5 at
                        // random and blocking a new grab for 60 updates.
                        if (!closeEnough)
                        {
                            State = Action.Searching;
                        }

                        var hmove = level.heroMove;
                        if (hmove.attackAnimationActive)
                        {
                            velocity = Utility.Randomize(1f) > 0.5f ? -0.5f : 0.5f;
                            grabCooldown = MaxLength;
                            State = Action.Searching;
                        }

                        hand.SetScale(1f);

                        // A fresh grab arms the timer at 30 and it counts down once per Grabbing
                        // update, so the throw starts on the 30th. Later assignments in this case
                        // win, so a throw on that update replaces a break to Searching.
                        throwTimer = throwTimer == 0 ? 30 : throwTimer;
                        if (throwTimer > 0)
                        {
                            throwTimer--;
                            if (throwTimer == 0)
                            {
                                State = Action.Throwing;
                            }
                        }

                        break;
                    }
                case Action.Searching:
                    {
                        targetLength = GeometryExtensions.PointDistance(self, hero);
                        float returnTo = targetLength;
                        GrowTowardsTarget(returnTo);
                        AccelTowardsTarget((float)targetAngle);
                        bool atTargetLength = returnTo < MaxLength;
                        bool coolDown = grabCooldown == 0;
                        // Grabbing needs the hero closer than MaxLength and the cooldown at 0;
                        // leaving the trigger area is checked afterwards and overrides it with
                        // Shrinking.
                        if (atTargetLength && coolDown)
                        {
                            State = Action.Grabbing;
                        }

                        if (!hero.collisionRect.Intersects(insideRect))
                        {
                            State = Action.Shrinking;
                        }

                        if (grabCooldown > 0)
                        {
                            grabCooldown--;
                        }
                        break;
                    }
                case Action.Shrinking:
                    {
                        GrowTowardsTarget(0);

                        float turn = Geometry.TurnDistance(self.angle, (float)baseAngle.Rad);
                        // Eases back towards the base angle by a fifteenth of the remaining turn
                        // each update, e.g. 30 degrees off becomes 28 the next.
                        self.angle += turn / 15f;
                        if (!creator.GrabbersHidden && hero.collisionRect.Intersects(insideRect))
                        {
                            State = Action.Searching;
                        }
                        break;
                    }
                case Action.Throwing:
                    {
                        // The throw swings the arm back towards the hero by a tenth of the
                        // remaining turn each update. It returns to Searching once the signed turn
                        // is under 2 degrees.
                        Rad angle = new Rad((float)waveMove.Angle);
                        float turn = Geometry.TurnDistance((float)targetAngle, (float)angle);
                        if (turn < (float)Rad.FromDeg(2f).Abs())
                        {
                            State = Action.Searching;
                        }

                        angle = angle.StepTowards(new Rad(turn) / 10f, targetAngle);
                        self.angle = (float)angle;
                        break;
                    }
            }

            // The hand goes to the tip from the previous Tick, since the Waver is re-laid only
            // after it, so the hand trails the chain by one update.
            hand.SetPosition(waveMove.FinalPosition);
            hand.angle = self.angle;
            waveMove.Angle = new Rad(self.angle);
            // Advancing the phase by 0.1 each update makes the wave travel along the arm.
            waveMove.SinOffset += 0.1f;
            waveMove.Tick();
        }

        void ScaleHand()
        {
            // Hand scale grows linearly until the arm is 30 long, e.g. length 15 gives 0.5. The
            // hand hides when the scale is about 0, and Grabbing then forces scale 1.
            int grownMinimum = 30;
            var scale = GrownLength / grownMinimum;
            if (scale > 1)
            {
                scale = 1;
            }
            hand.SetScale(scale);
            hand.Visible = !scale.IsCloseTo(0);
        }
        void AccelTowardsTarget(float targetAngle)
        {
            float angleTo = AngleTo(targetAngle);
            // A fixed push of 0.02 towards the target plus damping of a tenth of velocity;
            // velocity only gains while still inside 0.1 in that direction. From rest turning
            // positive it becomes 0.02, then 0.038. After a 0.5 kick the damping wins and it drops
            // to 0.47.
            accel = angleTo > 0 ? 0.02f : -0.02f;

            accel += (-velocity / 10);
            if (accel < 0 && velocity > -0.1f)
            {
                velocity += accel;
            }
            else if (accel > 0 && velocity < 0.1f)
            {
                velocity += accel;
            }

            self.angle += velocity;
        }
        void SetLength(float length)
        {
            GrownLength = GetNewSize(length);
        }
        void GrowTowardsTarget(float target)
        {
            // The step is 2 when growing and 1 otherwise, decided from targetLength rather than
            // the target argument. So while Shrinking towards 0 the pace follows the last measured
            // hero distance.
            int dir = 0;
            if (targetLength > currentLength)
            {
                dir = 2;
            }
            else
            {
                dir = 1;
            }
            currentLength = Utility.StepTowards(currentLength, dir, target);

            GrownLength = GetNewSize(currentLength);

        }
        float GetNewSize(float dist)
        {
            // Leaves room for the hand and caps at MaxLength: if hand.Width is 16, a distance of
            // 40 gives 24, 100 gives 60 and 10 gives 0.
            float clampTo = Math.Min(MaxLength, dist - hand.Width);
            if (clampTo < 0)
            {
                clampTo = 0;
            }
            return clampTo;
        }
        Rad GetTargetAngle()
        {
            var hero = level.hero;
            var angle = GeometryExtensions.PointDirection(self, hero);
            return new Rad(angle);
        }
        List<TextureSprite> InitParts()
        {
            var l = new List<TextureSprite>();
            // The arm sprite itself is the first part, so the Waver moves self too and the chain
            // has NumParts + 1 sprites.
            l.Add(self);
            for (int i = 0; i < NumParts; i++)
            {
                var s = TextureSprite.CreateSprite(level, "white", 3, 3, self.X, self.Y, self.Layer);
                s.origin = self.origin;
                s.Tint = self.Tint;
                l.Add(s);
            }
            return l;
        }

        /// <summary>
        /// Bounds of 45 degrees either side of the base angle.
        /// </summary>
        Rad MaxAngle
        {
            get
            {
                return baseAngle.Rad + new Deg(45).Rad;
            }
        }
        Rad MinAngle
        {
            get
            {
                return baseAngle.Rad - new Deg(45).Rad;
            }
        }
        Point HandPosition
        {
            get
            {
                // The tip lies the arm sprite's drawn width along its angle from its position.
                var p = Geometry.ToVector(self.DestinationRect.Width, self.angle);
                return (self.Pos + p).AsPoint();
            }
        }
        float AngleTo(float angle)
        {
            return Geometry.TurnDistance(self.angle, angle);
        }
        static Color CreateGreenishColor()
        {
            // Each channel adds Utility.Randomize(55) to a base whose green value is the highest.
            return new Color(72 + Utility.Randomize(55),
                             200 + Utility.Randomize(55),
                             72 + Utility.Randomize(55));
        }
    }

    /// <summary>
    /// Lays a list of sprites end to end along Angle, each offset across it by a sine wave.
    /// </summary>
    public class Waver : SpriteAnimator, ITickable
    {
        public float SinOffset { get; set; }
        public float Amplitude { get; set; }
        public float WaveLength { get; set; }
        public float TotalLength { get; set; }
        public Rad Angle { get; set; }
        public Option<TweenFunction> Distribution { get; set; }

        List<TextureSprite> Parts { get; set; }

        /// <summary>
        /// parts must be non-empty: its first sprite is the Waver's own and anchors the chain.
        /// </summary>
        public Waver(Level level, List<TextureSprite> parts) : base(level, parts[0])
        {
            Parts = parts;
            SinOffset = 0;
            Amplitude = 10;
            WaveLength = 40;
        }
        public Point FinalPosition { get; private set; }
        public Rad FinalAngle { get; private set; }
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            float wave = 0;
            var last = self.Pos;
            for (int i = 0; i < Parts.Count; i++)
            {
                var part = Parts[i];
                part.SetPosition(last);

                // The phase comes from how far along the chain this part starts: wave modulo
                // WaveLength as a fraction of a full turn, plus SinOffset. It is scaled by
                // Amplitude and, when set, by Distribution at i / Count.
                float mod = (wave % WaveLength) / WaveLength;
                mod *= 2 * (float)Math.PI;
                float curveY = (float)Math.Sin(mod + SinOffset) * Amplitude;

                if (Distribution.HasValue)
                {
                    var curve = Distribution.Value;
                    var amount = (float)i / Parts.Count;
                    float byAmount = curve.AtPoint(amount);
                    curveY *= byAmount;
                }

                // Each joint sits LengthPerPart further along Angle, plus curveY across it. The
                // part is turned to face the joint and stretched to reach it, so the parts meet
                // end to end; e.g. TotalLength 60 over 11 parts puts joints about 5.45 apart along
                // the axis.
                wave += LengthPerPart;
                var part1 = Geometry.ToVector(wave, Angle);
                var part2 = Geometry.ToVector(curveY, Angle + MathHelper.PiOver2);
                var nextPosition = self.Pos + part1 + part2;
                var nextAngle = Geometry.PointDirection(last, nextPosition);
                var distance = Geometry.PointDistance(last, nextPosition);
                part.angle = (float)nextAngle;
                part.SetDestinationRectWidth((int)Math.Ceiling(distance));
                last = nextPosition;
                if (i == Parts.Count - 1)
                {
                    FinalPosition = nextPosition.AsPoint();
                    FinalAngle = new Rad(part.angle);
                }
            }
        }

        /// <summary>
        /// Sets active for exactly one layout and clears it again, so layout happens only through
        /// Tick.
        /// </summary>
        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
        
        float LengthPerPart
        {
            get
            {
                // Divides by Parts.Count, which the constructor needs to be at least 1.
                return TotalLength / Parts.Count;
            }
        }
    }
}
