/*
 * Builds a ring of lava pistons around the engine sprite and moves each one in and out through a
 * repeating cycle. For each angle in the "angles" argument the constructor makes two pistons 0.25
 * rad apart, each based CircleRadius pixels from the engine's position and linked to the engine
 * sprite. Each Piston steps through GoingOut, Out, GoingIn and In; the CurrentState setter resets
 * the tween ratio and the magnitudes. Only the inward stroke can hurt the hero, and only while its
 * magnitude is falling.
 */
using System.Linq;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HazardEngine : SpriteManager
    {
        /// <summary>
        /// Distance in pixels from the engine's position to each piston's base point.
        /// </summary>
        const int CircleRadius = 430;

        public HazardEngine(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            var angles = args.Get<List<int>>("angles");
            var pistons = new List<Piston>();

            foreach (int ang in angles)
            {
                GamedevUtility.Rad rot = GamedevUtility.Rad.FromDeg(ang);
                for (int i = 0; i < 2; i++)
                {
                    // The second piston of each pair trails the first by 0.25 radians, about 14
                    // degrees.
                    float delayRad = 0.25f * i;
                    TextureSprite tex = TextureSprite.CreateSprite(level, @"levels\dungeon2\lavapillarmovinghorizontal", 250, 116, 0, 0, self.Layer);
                    tex.setOriginMidLeft();
                    GamedevUtility.Rad pistonRot = rot + delayRad;

                    Piston pist = new Piston(level, tex, self.Pos, pistonRot);
                    // BaseRadius must be set before Angle is reassigned, because the Angle setter
                    // computes baseOffset from BaseRadius. The Piston constructor sets Angle while
                    // BaseRadius is still 0.
                    pist.BaseRadius = CircleRadius;
                    pist.Angle = pistonRot;
                    self.addLinkedSprite(tex);
                    tex.AddAnimator(pist);
                    pistons.Add(pist);
                    AddSprite(tex);
                }
            }
        }

        class Piston : BaseEnemyMovement
        {
            /// <summary>
            /// Easing used only for the inward stroke; the outward stroke uses EaseOutSine.
            /// </summary>
            readonly TweenFunction tweenFunction;
            /// <summary>
            /// The obstacle rectangles grown by 16 on every side, making 40×40 squares 72×72. They
            /// are relative to the piston position and used only for hurting the hero.
            /// </summary>
            readonly Rectangle[] collisionRects;
            readonly Vector2 basePos;
            GamedevUtility.Rad angle;

            /// <summary>
            /// Offset from basePos to the piston's point on the ring, recomputed whenever Angle
            /// changes.
            /// </summary>
            Vector2 baseOffset;
            float sinStep;
            /// <summary>
            /// Progress from 0 to 1 through the current state, reset by the CurrentState setter.
            /// </summary>
            float ratio;
            float startMagnitude;
            float targetMagnitude;
            /// <summary>
            /// Magnitude from the previous frame, compared against the current one to detect the
            /// falling inward motion.
            /// </summary>
            float lastMagnitude;

            State m_state;

            public Piston(Level level, TextureSprite self, Vector2 basePos, GamedevUtility.Rad angle) : base(level, self)
            {
                this.basePos = basePos;
                this.Angle = angle;
                self.angle = (float)angle;
                tweenFunction = new LinearBounce(0.7f, 0.9f);
                self.ObstacleEnabled = true;
                self.ObstacleCollisionList = CreateObstacleRects();
                collisionRects = self.ObstacleCollisionList.Select(r => r.WithInflate(16, 16)).ToArray();
                self.spriteID = "Piston" + GameInfo.UniqueSpriteId;

                CurrentState = State.GoingOut;
                level.AddToObstacleList(self);
            }

            private State CurrentState
            {
                get => m_state;
                // Entering a moving state fixes the tween range: GoingOut runs -60 to 60 and
                // GoingIn runs 60 to -60. In and Out are pauses that only restart ratio.
                set
                {
                    m_state = value;
                    switch (m_state)
                    {
                        case State.GoingIn:
                            ratio = 0;
                            startMagnitude = 60;
                            targetMagnitude = -60;
                            break;
                        case State.GoingOut:
                            ratio = 0;
                            startMagnitude = -60;
                            targetMagnitude = 60;
                            break;
                        case State.In:
                        case State.Out:
                            ratio = 0;
                            break;
                    }
                }
            }

            /// <summary>
            /// Builds eight overlapping 40×40 squares along the piston's axis, relative to its
            /// position. The centres start 64 pixels out (4 steps of 16) and sit 16 apart, reaching
            /// 176. It reads self.angle, so the constructor sets that first.
            /// </summary>
            private Rectangle[] CreateObstacleRects()
            {
                Vector2 currentPos = Vector2.Zero;
                Rectangle[] rects = new Rectangle[8];
                var rotatorVector = Geometry.ToVector(16f, self.angle);
                currentPos += rotatorVector * 4f;
                for (int i = 0; i < rects.Length; i++)
                {
                    Rectangle colRect = new Rectangle((int)currentPos.X - 20, (int)currentPos.Y - 20, 40, 40);
                    rects[i] = colRect;
                    currentPos += rotatorVector;
                }
                return rects;
            }

            public int BaseRadius { get; set; }
            public GamedevUtility.Rad Angle
            {
                get => angle;
                set
                {
                    angle = value;
                    baseOffset = Geometry.ToVector(BaseRadius, angle);
                }
            }

            /// <summary>
            /// Each frame ratio moves by a set step: 0.03 going out (about 34 frames), 0.04 in each
            /// pause (25 frames) and 0.05 going in (20 frames). A full cycle takes roughly 104
            /// frames.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                switch (CurrentState)
                {
                    case State.GoingOut:
                        ratio += 0.03f;
                        float magnitude = Tween.ByFunction(startMagnitude, targetMagnitude, ratio, Tween.EaseOutSine);
                        Vector2 thisOffset = Geometry.ToVector(magnitude, Angle);
                        // Magnitude -60 places the piston 60 pixels inward from its ring point,
                        // and +60 places it 60 pixels outward.
                        SetPosition(thisOffset);
                        lastMagnitude = magnitude;
                        if (ratio >= 1f)
                        {
                            CurrentState = State.Out;
                        }
                        break;
                    case State.GoingIn:
                        ratio += 0.05f;
                        magnitude = Tween.ByFunction(startMagnitude, targetMagnitude, ratio, tweenFunction);
                        thisOffset = Geometry.ToVector(magnitude, Angle);
                        SetPosition(thisOffset);
                        // This runs before lastMagnitude is updated, so the check compares against
                        // the previous frame's value.
                        CheckHeroCollision(magnitude);
                        lastMagnitude = magnitude;
                        // Dust puffs appear once near 70% of the inward stroke, offset
                        // perpendicular to the piston by up to 16 pixels on either side.
                        if (Utility.IsCloseTo(ratio, 0.7f))
                        {
                            var dustLoc = Geometry.ToVector(16, self.angle + (float)Rad.PiOverTwo);
                            for (int i = 0; i < 3; i++)
                            {
                                Vector2 loc = self.Pos + dustLoc - (dustLoc * Utility.Randomize(2));
                                int x = (int)loc.X;
                                int y = (int)loc.Y;
                                level.effects.CreateDustEffect(x, y, 1, 0, level.layerDictionary["frontLayer"]);
                            }
                        }
                        if (ratio >= 1f)
                        {
                            CurrentState = State.In;
                        }
                        break;
                    case State.In:
                        ratio += 0.04f;
                        if (ratio >= 1f)
                        {
                            CurrentState = State.GoingOut;
                        }
                        break;
                    case State.Out:
                        ratio += 0.04f;
                        if (ratio >= 1f)
                        {
                            CurrentState = State.GoingIn;
                        }
                        break;
                }

                // Keeps the drawn rotation matched to Angle every frame.
                self.angle = (float)Angle;
            }

            private void SetPosition(Vector2 currentOffset)
            {
                self.SetPosition(basePos + baseOffset + currentOffset);
            }

            private void CheckHeroCollision(float magnitude)
            {
                // The hero is checked only when the magnitude dropped by more than 1 since last
                // frame. A drop from 30 to 25 checks, while holding still or moving outward never
                // hurts.
                if (lastMagnitude > magnitude + 1f)
                {
                    bool collided = HeroCollision();
                    if (collided)
                        level.heroMove.HurtPlayer(1000, false, false, true);
                }
            }

            private bool JustReachedMagnitude(float magnitude)
            {
                return Utility.Abs(magnitude) == 60 && Utility.Abs(lastMagnitude) != 60;
            }

            private bool HeroCollision()
            {
                foreach (var colRect in collisionRects)
                {
                    // Stored rectangles are relative, so each is shifted by the piston's current
                    // position before testing.
                    var rect = colRect.WithOffset(self.Pos);
                    if (level.hero.CollidesWith(rect))
                    {
                        return true;
                    }
                }
                return false;
            }

            private enum State
            {
                GoingIn,
                GoingOut,
                In,
                Out
            }
        }
    }
}
