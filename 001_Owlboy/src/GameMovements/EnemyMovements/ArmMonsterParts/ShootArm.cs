/*
 * Lays an arm monster limb along a cubic Bézier curve built from the arm's base angle, a list of
 * pose offsets and small sine wiggles. The head part aims and fires rock-breaking bullets. The arm
 * grows out over 100 updates, then counts shootTimer down; Attack cuts the countdown to 60 frames.
 * When it runs out, one bullet is fired and a 20-frame attack window runs before the arm moves to
 * its next pose, blended in over 20 updates. RockBreakerBullet, added to each bullet, breaks the
 * first BreakableRock it overlaps.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.EnvironmentMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements.ArmMonsterParts
{
    public class ShootArm : Arm
    {
        /// <summary>
        /// Angle offsets in radians for the curve's second, third and fourth control points.
        /// </summary>
        struct Position
        {
            public float p2Offset;
            public float p3Offset;
            public float p4Offset;
        }

        private float armAngleOffset = 0;
        /// <summary>
        /// Poses the arm steps through after each attack window; the constructor seeds one random
        /// pose.
        /// </summary>
        private List<Position> positions;
        /// <summary>
        /// Pose the arm is blending away from; empty until the first attack window ends.
        /// </summary>
        private Option<Position> lastPosition;

        int currentPosition = 0;

        /// <summary>
        /// Blend factor from lastPosition to the current pose, raised by 0.05 per update and
        /// clamped to 0..1, so a blend takes 20 updates.
        /// </summary>
        float ratio;


        /// <summary>
        /// Random length adjustments for the control points, chosen once in the constructor.
        /// </summary>
        float p2LengthOffset, p3LengthOffset, p4LengthOffset;

        /// <summary>
        /// Amplitude in radians of the sine wiggle added to each control-point angle.
        /// </summary>
        float armAngleWiggleRoom;
        float sinStep = 0;

        float bounceRatio;
        TweenFunction bounce;

        TextureSprite head;
        //shootDuration and shootTimer are in frames
        int shootDuration;
        int shootTimer;

        /// <summary>
        /// Scales how far along the curve the parts spread; 0 bunches every part at the base and 1
        /// spreads them fully.
        /// </summary>
        float growthRatio;

        public ShootArm(Level level, TextureSprite self, RelativePositioner positioner, IMonsterArmBase monster, bool? top = null)
            : base(level, self, positioner, monster)
        {
            AimForHero = true;

            var chain = (ChainMovement)this.chain;

            chain.IntegerPrecision = true;

            positions = new List<Position>();

            Position p = new Position();
            p.p2Offset = -Geometry.Rad(15) + Utility.Randomize(Geometry.Rad(30));
            p.p3Offset = -Geometry.Rad(15) + Utility.Randomize(Geometry.Rad(30));
            p.p4Offset = -Geometry.Rad(15) + Utility.Randomize(Geometry.Rad(30));
            positions.Add(p);

            p2LengthOffset = -15 + Utility.Randomize(30f);
            p3LengthOffset = -15 + Utility.Randomize(30f);
            p4LengthOffset = -15 + Utility.Randomize(30f);

            // The last part is the head that aims and shoots; CreateArmPart gives the last index
            // the end sprite.
            head = parts[parts.Count - 1];
            // A long countdown, so the arm waits 90000 frames before firing unless Attack shortens
            // it.
            shootTimer = 90000;

            // With no side given, a coin flip may set Top; otherwise Top keeps its default false.
            if (!top.HasValue)
            {
                if (Utility.Randomize(1f) < 0.5f)
                {
                    Top = true;
                }
            }
            else
            {
                Top = top.Value;
            }

            bounce = Tween.Hop;

            armAngleWiggleRoom = 0.2f;
            // Going through the CurrentState setter resets growthRatio to 0.
            CurrentState = State.Growing;
        }

        State m_state;

        /// <summary>
        /// Setting the state also sets growthRatio: 0 for Growing and 1 for Normal; Dying leaves it
        /// unchanged.
        /// </summary>
        State CurrentState
        {
            get { return m_state; }
            set
            {
                m_state = value;

                switch (m_state)
                {
                    case State.Growing:
                        {
                            growthRatio = 0;
                            break;
                        }
                    case State.Normal:
                        {
                            growthRatio = 1;
                            break;
                        }
                    case State.Dying:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Replaces the pose list, or with useBasePosition appends to it, converting each degree
        /// triple to radians. The three lists must be the same length or ArgumentException is
        /// thrown. When useBasePosition is false they must also be non-empty, since UpdatePositions
        /// indexes positions[currentPosition]. Any pose count above 1 switches UpdatePositions from
        /// the fixed bends to the offsets alone.
        /// </summary>
        public void SetOffsets(bool useBasePosition, List<int> p2, List<int> p3, List<int> p4)
        {
            if (p2.Count != p3.Count || p3.Count != p4.Count)
            {
                throw new ArgumentException("Must have equal amounts of angles for all points on the arm.");
            }

            if (!useBasePosition)
            {
                positions.Clear();
            }

            for (int i = 0; i < p2.Count; i++)
            {
                Position p = new Position();
                p.p2Offset = Geometry.Rad(p2[i]);
                p.p3Offset = Geometry.Rad(p3[i]);
                p.p4Offset = Geometry.Rad(p4[i]);
                positions.Add(p);
            }
        }

        public override bool Attacking
        {
            // True during the 20-frame window that opens when a countdown ends; UpdatePositions
            // freezes the base angle meanwhile.
            get { return shootDuration > 0 && active; }
        }

        public bool AimForHero { get; set; }

        public bool Top { get; set; }

        public Rad Angle
        {
            get { return new Rad(positioner.OrigAngle); }
            set { positioner.OrigAngle = (float)value; }
        }

        protected override int GetNumParts()
        {
            return 6;
        }

        protected override void UpdatePositions()
        {
            // A dying arm falls back to the base class positioning and ignores the curve.
            if (ArmState == Arm.State.Dying)
            {
                base.UpdatePositions();
                return;
            }


            AdjustPart(0);

            // While not attacking, the base angle moves a tenth of the TurnDistance toward
            // TargetAngle each update; freezing it during an attack keeps the aim steady for the
            // shot.
            if (!Attacking)
            {
                positioner.OrigAngle += Geometry.TurnDistance(positioner.OrigAngle, TargetAngle) / 10f;
            }

            var angle = positioner.OrigAngle;

            var p1 = parts[0].Pos;

            // shootTimer falls below 60 only near the end of a countdown or during a shot, and
            // only then does the wiggle phase advance.
            if (shootTimer < 60)
            {
                sinStep += 0.12f;
                armAngleWiggleRoom = Utility.StepTowards(armAngleWiggleRoom, 0.02f, 0.1f);
            }
            else
            {
                armAngleWiggleRoom = Utility.StepTowards(armAngleWiggleRoom, 0.02f, 0.2f);
            }

            float rot2, rot3, rot4;
            // Both start as the current pose; with a previous pose, position becomes a linear
            // blend. Example: last p2Offset 0, target 0.4 rad and ratio 0.25 give 0.1 rad.
            Position position = positions[currentPosition];
            Position target = positions[currentPosition];

            if (lastPosition.HasValue)
            {
                var hasPer = lastPosition.Value;

                position.p2Offset = hasPer.p2Offset + (target.p2Offset - hasPer.p2Offset) * ratio;
                position.p3Offset = hasPer.p3Offset + (target.p3Offset - hasPer.p3Offset) * ratio;
                position.p4Offset = hasPer.p4Offset + (target.p4Offset - hasPer.p4Offset) * ratio;
            }

            // With only the seeded pose, fixed bends of 20° and 30° are applied around the base
            // angle and mirrored by Top. armAngleOffset is added for Top and subtracted otherwise.
            // Poses set through SetOffsets are used as given.
            if (positions.Count == 1)
            {
                if (Top)
                {
                    angle = angle + armAngleOffset;
                    // The sine phases differ by π/2 and π/4 so the control points wiggle out of
                    // step with each other.
                    rot2 = angle - Geometry.Rad(20) + position.p2Offset + (float)(Math.Sin(sinStep) * armAngleWiggleRoom);
                    rot3 = angle + Geometry.Rad(30) + position.p3Offset + (float)(Math.Sin(sinStep + Math.PI / 2) * armAngleWiggleRoom);
                    rot4 = angle - Geometry.Rad(20) + position.p4Offset + (float)(Math.Sin(sinStep + Math.PI / 4) * armAngleWiggleRoom);
                }
                else
                {
                    angle = angle - armAngleOffset;
                    rot2 = angle + Geometry.Rad(20) + position.p2Offset + (float)(Math.Sin(sinStep) * armAngleWiggleRoom);
                    rot3 = angle - Geometry.Rad(30) + position.p3Offset + (float)(Math.Sin(sinStep + Math.PI / 2) * armAngleWiggleRoom);
                    rot4 = angle + Geometry.Rad(20) + position.p4Offset + (float)(Math.Sin(sinStep + Math.PI / 4) * armAngleWiggleRoom);
                }
            }
            else
            {
                rot2 = angle + position.p2Offset + (float)(Math.Sin(sinStep) * armAngleWiggleRoom);
                rot3 = angle + position.p3Offset + (float)(Math.Sin(sinStep + Math.PI / 2) * armAngleWiggleRoom);
                rot4 = angle + position.p4Offset + (float)(Math.Sin(sinStep + Math.PI / 4) * armAngleWiggleRoom);
            }

            // All control points are measured from the base part p1: p2p2 about 50 units out, p1p4
            // and p2p4 about 120. Each length swings by ±2 with sinStep.
            var p1p2 = p1;
            var p2p2 = Geometry.ToVector(50 + p2LengthOffset + (float)(Math.Sin(sinStep) * 2), rot2) + p1p2;

            var p1p4 = Geometry.ToVector(120 + p3LengthOffset + (float)(Math.Sin(sinStep + Math.PI / 2) * 2), rot3) + p1p2;
            var p2p4 = Geometry.ToVector(120 + p4LengthOffset + (float)(Math.Sin(sinStep + Math.PI / 4) * 2), rot4) + p1p2;

            // Parts are spaced evenly by t = i / ChainLength scaled by growthRatio, so t stays
            // below 1 and the head sits short of the curve's end point. Example with ChainLength 6
            // and growthRatio 0.5: part 3 gets t = 0.5 × 0.5 = 0.25.
            for (int i = 0; i < ChainLength; i++)
            {
                var part = parts[i];
                float t = (float)(i) / (ChainLength);

                t *= growthRatio;

                var pointT = PointOnPath(p1p2, p2p2, p1p4, p2p4, t);
                part.SetPosition(pointT);
            }
        }

        /// <summary>
        /// Evaluates a cubic Bézier curve by repeated linear interpolation: three lerps, then two,
        /// then one. Ratio 0 returns p1 and ratio 1 returns p4; at 0.5 the four points weigh 1/8,
        /// 3/8, 3/8 and 1/8.
        /// </summary>
        Vector2 PointOnPath(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, float ratio)
        {
            var va = Geometry.Lerp(p1, p2, ratio);
            var vb = Geometry.Lerp(p2, p3, ratio);
            var vc = Geometry.Lerp(p3, p4, ratio);

            var vd = Geometry.Lerp(va, vb, ratio);
            var ve = Geometry.Lerp(vb, vc, ratio);

            return Geometry.Lerp(vd, ve, ratio);
        }

        /// <summary>
        /// Index 0 gets the start sprite and the last index the large end sprite that becomes the
        /// head. Middle indices alternate between two sprites by parity, and portraitCreated marks
        /// that an end sprite was already chosen. Every part gets an ArmPart animator; only the
        /// last also gets an ArmWebPoint.
        /// </summary>
        protected override void CreateArmPart(int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                string spriteName = "Enemies\\ArmMonster\\ArmParts\\";
                int width = 0, height = 0, originY = 0;
                bool portraitCreated = false;

                if (i == 0)
                {
                    portraitCreated = true;
                    spriteName += "shootArmStart_22x29";
                    width = 22;
                    height = 29;

                    originY = 15;
                }
                else if (i == amount - 1)
                {
                    portraitCreated = true;
                    spriteName += "shootArmEnd_66x65";
                    width = 66;
                    height = 65;

                    originY = 30;
                }

                if (!portraitCreated)
                {
                    if (i % 2 == 1)
                    {
                        spriteName += "shootArmMiddle1_26x31";
                        width = 26;
                        height = 31;

                        originY = 15;
                    }
                    else
                    {
                        spriteName += "shootArmMiddle2_33x43";
                        width = 33;
                        height = 43;

                        originY = 22;
                    }
                }

                TextureSprite armPart = TextureSprite.CreateSprite(level, spriteName, width, height, self.X, self.Y, self.Layer, true);
                armPart.origin = new Vector2(0, originY);

                parts.Add(armPart);

                if (i == amount - 1)
                {
                    armPart.AddAnimator(new ArmWebPoint(level, armPart, this, positioner));
                }

                armPart.AddAnimator(new ArmPart(level, armPart, this));
            }
        }

        /// <summary>
        /// Shortens whatever countdown is running to 60 frames; Update fires when it reaches zero.
        /// </summary>
        public override void Attack()
        {
            shootTimer = 60;
        }

        public override void Update(Sprite parent)
        {
            // The base update runs first; the rest runs only while the animator is active.
            base.Update(parent);

            if (!active)
            {
                return;
            }

            ratio += 0.05f;
            ratio = Utility.Clamp(ratio, 0, 1);

            switch (CurrentState)
            {
                case State.Growing:
                    {
                        // At 0.01 per update, growing to full length takes 100 updates.
                        growthRatio += 0.01f;

                        if (growthRatio >= 1)
                        {
                            CurrentState = State.Normal;
                        }
                        break;
                    }
                case State.Normal:
                    {
                        // Only the base Arm state decides whether the arm still aims and shoots.
                        if (ArmState != Arm.State.Dying)
                        {
                            var hero = level.hero;

                            if (AimForHero)
                            {
                                head.angle = Geometry.PointDirection(head.Pos, hero.Pos);
                            }
                            else
                            {
                                head.angle = positioner.OrigAngle;
                            }

                            // Trace after Attack: shootTimer counts 60 → 0, which opens a 20-frame
                            // window with shootTimer 1. The next update drops shootTimer to 0,
                            // fires once and resets it to 20. shootDuration then runs out after 19
                            // more updates while shootTimer is still 1, so each window fires one
                            // bullet.
                            if (shootDuration > 0)
                            {
                                if (shootTimer > 0)
                                {
                                    shootTimer--;

                                    if (shootTimer == 0)
                                    {
                                        shootTimer = 20;
                                        Shoot();
                                    }
                                }

                                shootDuration--;
                                if (shootDuration == 0)
                                {
                                    // After the window the next countdown is 9000 frames, and the
                                    // arm starts blending from the pose just left toward the next
                                    // one.
                                    shootTimer = 9000;
                                    lastPosition = positions[currentPosition];

                                    // Advances the pose index, passed through ExceedsTo with the
                                    // bounds 0 and Count-1.
                                    currentPosition = (currentPosition + 1).ExceedsTo(0, positions.Count - 1);
                                    ratio = 0;


                                }
                            }
                            else if (shootTimer > 0)
                            {
                                shootTimer--;

                                if (shootTimer == 0)
                                {
                                    shootDuration = 20;
                                    shootTimer = 1;
                                }
                            }

                            if (bounceRatio > 0 && bounceRatio < 1)
                            {
                                bounceRatio += 0.02f;

                                if (bounceRatio >= 1)
                                {
                                    bounceRatio = 0;
                                }
                            }

                            armAngleOffset = Tween.ByFunction(0, 0.4f, bounceRatio, bounce);

                            bounceRatio = 0;
                            sinStep = 0;
                        }
                        break;
                    }
            }

            UpdateVerticalClamp();
        }

        void Shoot()
        {
            var astart = 1 - shootDuration / 60f;

            var start = Geometry.Rad(30);
            var end = -Geometry.Rad(5);

            if (!Monster.IsArmMonster)
            {
                start = end = 0;
            }

            var angleToAdd = start + (end - start) * astart;

            var hero = level.hero;
            var angle = Geometry.PointDirection(head.Pos, hero.Center.AsVector2());

            if (Top)
            {
                angle = angle + angleToAdd;
            }
            else
            {
                angle = angle - angleToAdd;
            }

            // This choice sets the final direction: a non-arm-monster owner with AimForHero shoots
            // straight at the hero, and every other case shoots along the arm's current angle.
            if (!Monster.IsArmMonster && AimForHero)
            {
                angle = head.PointDirection(hero);
            }
            else
            {
                angle = positioner.OrigAngle;
            }

            CreateBullet(head.X, head.Y, angle);
        }

        /// <summary>
        /// Spawns a lightning ball at the head, drawn one step behind it. Attaches its animation,
        /// its enemy bullet motion, rock breaking and off-screen deletion.
        /// </summary>
        void CreateBullet(int x, int y, float angle)
        {
            AudioManager.PlaySound("ShootArmCreateBullet", "sndLaser01");

            var pos = new Vector2(x, y);
            var bulletAngle = angle;
            TextureSprite bullet = TextureSprite.CreateSprite(level, "Bullets\\sprLightningBall_36x36_strip9", 36, 36, (int)pos.X, (int)pos.Y, level.spriteLayer, true);

            bullet.SetCollisionDefinition(new Rectangle(-12, -4, 20, 8));
            bullet.zOrder = head.zOrder - 1;
            // The bullet keeps updating off-screen, where its DeleteOffScreen animator is
            // attached.
            bullet.UpdateOffscreen = true;
            bullet.angle = bulletAngle;
            bullet.setOriginMiddle();

            bullet.AddAnimator(new LightweightAnimator(level, bullet, 9, 0.06f, false, true));
            bullet.spriteID = Monster.SpriteID + "shootArm" + GameInfo.UniqueSpriteId;

            // The bullet passes through walls, can be punched, knocks the hero out on a hit, and
            // cannot be reflected by the hero.
            var bulletMove = new EnemyBulletMovement(level, bullet, 7f, bulletAngle, 25, new List<Color>() { Color.White });
            bulletMove.leaveTrail = false;
            bulletMove.IgnoreWallCollisions = true;
            bulletMove.InvulnerableToPunch = false;
            bulletMove.KnockOutHero = true;
            bulletMove.CanBeReflectedByHero = false;

            bullet.AddAnimator(bulletMove);
            bullet.AddAnimator(new RockBreakerBullet(level, bullet));
            bullet.AddAnimator(new Owlboy.GameMovements.Movements.DeleteOffScreen(level, bullet));

            bounceRatio += 0.02f;
        }

        /// <summary>
        /// ShootArm's own life cycle, separate from the base Arm.State read through ArmState;
        /// Update has no case for Dying here.
        /// </summary>
        enum State
        {
            Growing,
            Normal,
            Dying
        }
    }

    /// <summary>
    /// Animator added to each arm bullet. Every active update it scans the sprites overlapping the
    /// bullet. On the first one carrying a BreakableRock, it deals 100 damage to the rock and
    /// destroys the bullet, returning at once so one bullet breaks at most one rock.
    /// </summary>
    public class RockBreakerBullet : SpriteAnimator
    {
        public RockBreakerBullet(Level level, TextureSprite self)
            : base(level, self)
        {

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            var sprites = level.col.GetCollidableSprites(self);

            foreach (var sprite in sprites)
            {
                if (sprite.CollidesWith(self))
                {
                    var rock = sprite.TryGetAnimator<BreakableRock>();

                    if (rock.HasValue)
                    {
                        var v = rock.Value;
                        // The bullet is wrapped in a GeddyBullet-typed BulletMovement so the
                        // rock's own bulletDamage handles the breaking.
                        v.bulletDamage(new BulletMovements.BulletMovement(level, self, BulletType.GeddyBullet), v.self, 100, false, null);
                        self.destroy();
                        return;
                    }
                }
            }
        }
    }
}
