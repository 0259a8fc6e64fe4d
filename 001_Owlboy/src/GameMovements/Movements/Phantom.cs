/*
 * Holds three animators. PhantomSpawner works only while the hero is inside its first defined
 * rectangle. Every SpawnDelay frames it takes a Phantom from a pool of ten and places it on a
 * camera edge, chosen from the spawn mode and from which edges of that rectangle reach past the
 * camera; the point is then clamped into the rectangle. Phantoms start transparent, accelerate
 * toward the hero, leave smoke from their own pool, burst into smoke when destroyed and die only
 * to the hero's spin attack. PhantomPlatform hangs a repeating chain from the ceiling above the
 * platform and resizes it as the platform moves up and down.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using XnaRectangle = Microsoft.Xna.Framework.Rectangle;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static Owlboy.ScreenManagement.GeometryExtensions;
using static Owlboy.ScreenManagement.Pool;

namespace Owlboy.GameMovements.Movements
{
    public class PhantomSpawner : SpriteAnimator
    {
        private enum SpawnMode
        {
            LeftAndRight, TopAndBottom, Left, Right, AllSides
        }

        private readonly Pool<ReuseSprite> phantoms;
        private readonly XnaRectangle insideRect;
        /// <summary>
        /// Countdown to the next spawn attempt; the SpawnDelay property below is the value it is
        /// reloaded with.
        /// </summary>
        private int spawnDelay;
        /// <summary>
        /// Read from the optional "delay" argument, 180 frames if it is absent.
        /// </summary>
        public int SpawnDelay { get; set; }
        private readonly SpawnMode spawnMode;
        /// <summary>
        /// Set by SpawnAt(int, int), so that the AllSides fallback steps can tell whether an
        /// earlier step already placed a phantom.
        /// </summary>
        private bool spawnedThisStep;

        public PhantomSpawner(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            insideRect = self.definedRectangles[0];
            phantoms = Populate<Phantom>(level, 10, "white", 32, 32);
            string smStr = args.Get<string>("spawnMode");
            SpawnDelay = args.GetMaybe<int>("delay").OrElse(180);

            // Enum.Parse needs a name that matches a SpawnMode member exactly in case, and throws
            // ArgumentException otherwise.
            spawnMode = (SpawnMode) Enum.Parse(typeof(SpawnMode), smStr);
        }

        public override void Update(Sprite parent)
        {
            // The base update runs even while the spawner is inactive.
            base.Update(parent);
            if (!active) return;

            // spawnDelay starts at 0, so it drops to -1 on the first active frame and a spawn
            // attempt happens at once.
            spawnDelay--;

            if (spawnDelay > 0) return;
            // The timer is reloaded whether or not the hero is inside and whether or not a phantom
            // appears, so attempts come every SpawnDelay frames.
            spawnDelay = SpawnDelay;

            spawnedThisStep = false;
            if (level.hero.CollidesWith(insideRect))
            {
                var leftmost = level.cam.Left();
                var rightmost = level.cam.Right();
                var uppermost = level.cam.Top();
                var lowermost = level.cam.Bottom();

                var viewableHeight = lowermost - uppermost;
                var viewableWidth = rightmost - leftmost;

                switch (spawnMode)
                {
                    case SpawnMode.Left:
                    {
                        // Placing at the camera edge only when the rectangle reaches past it
                        // matters, because otherwise the clamp in SpawnAt would pull the point
                        // inside the visible area.
                        var wentOutsideLeft = insideRect.Left < leftmost;

                        var y = uppermost + Utility.Randomize(viewableHeight);

                        if (wentOutsideLeft)
                        {
                            SpawnAt(leftmost, y);
                        }
                        break;
                    }
                    case SpawnMode.Right:
                    {
                        var wentOutsideRight = insideRect.Right > rightmost;

                        var y = uppermost + Utility.Randomize(viewableHeight);

                        if (wentOutsideRight)
                        {
                            SpawnAt(rightmost, y);
                        }
                        break;
                    }
                    case SpawnMode.LeftAndRight:
                    {
                        var wentOutsideRight = insideRect.Right > rightmost;
                        var wentOutsideLeft = insideRect.Left < leftmost;

                        var y = uppermost + Utility.Randomize(viewableHeight);

                        // If only one side reaches past the camera, that side is used; if both do,
                        // a coin flip decides.
                        if (wentOutsideLeft && !wentOutsideRight)
                        {
                            SpawnAt(leftmost, y);
                        }
                        else if (wentOutsideRight && !wentOutsideLeft)
                        {
                            SpawnAt(rightmost, y);
                        }
                        else if (wentOutsideLeft && wentOutsideRight)
                        {
                            var left = Utility.Randomize(1f) < 0.5f;
                            var x = left ? leftmost : rightmost;
                            SpawnAt(x, y);
                        }
                        break;
                    }
                    case SpawnMode.TopAndBottom:
                    {
                        var wentOutsideRight = insideRect.Right > rightmost;
                        var wentOutsideLeft = insideRect.Left < leftmost;

                        var x = leftmost + Utility.Randomize(viewableWidth);

                        if (wentOutsideRight && !wentOutsideLeft)
                        {
                            SpawnAt(x, uppermost);
                        }
                        else if (wentOutsideLeft && !wentOutsideRight)
                        {
                            SpawnAt(x, lowermost);
                        }
                        else if (wentOutsideLeft && wentOutsideRight)
                        {
                            var up = Utility.Randomize(1f) < 0.5f;
                            var y = up ? uppermost : lowermost;
                            SpawnAt(x, y);
                        }
                        break;
                    }
                    case SpawnMode.AllSides:
                    {
                        var wentOutsideRight = insideRect.Right > rightmost;
                        var wentOutsideLeft = insideRect.Left < leftmost;
                        var wentOutsideTop = insideRect.Top < uppermost;
                        var wentOutsideBottom = insideRect.Bottom > lowermost;

                        // Exactly one edge past the camera selects that edge; each flag excludes
                        // all three other edges, so at most one of these four spawns.
                        var outsideLeftOnly = wentOutsideLeft && !(wentOutsideTop || wentOutsideRight || wentOutsideBottom);
                        var outsideBottomOnly = wentOutsideBottom && !(wentOutsideTop || wentOutsideRight || wentOutsideLeft);
                        var outsideRightOnly = wentOutsideRight && !(wentOutsideTop || wentOutsideLeft || wentOutsideBottom);
                        var outsideTopOnly = wentOutsideTop && !(wentOutsideLeft || wentOutsideRight || wentOutsideBottom);

                        if (outsideLeftOnly)
                        {
                            SpawnLeft();
                        }

                        if (outsideRightOnly)
                        {
                            SpawnRight();
                        }

                        if (outsideBottomOnly)
                        {
                            SpawnBottom();
                        }

                        if (outsideTopOnly)
                        {
                            SpawnTop();
                        }

                        // Exactly two edges past the camera selects one of those two by coin flip;
                        // with three or four edges none of these pairs match.
                        if (!spawnedThisStep)
                        {
                            var leftRight = wentOutsideLeft && wentOutsideRight && !(wentOutsideTop || wentOutsideBottom);
                            var topBot = wentOutsideTop && wentOutsideBottom && !(wentOutsideLeft || wentOutsideRight);
                            var leftTop = wentOutsideTop && wentOutsideLeft && !(wentOutsideBottom || wentOutsideRight);
                            var rightTop = wentOutsideTop && wentOutsideRight && !(wentOutsideBottom || wentOutsideLeft);
                            var leftBottom = wentOutsideBottom && wentOutsideLeft && !(wentOutsideTop || wentOutsideRight);
                            var rightBottom = wentOutsideBottom && wentOutsideRight && !(wentOutsideTop || wentOutsideLeft);

                            var left = Utility.Randomize(1f) < 0.5f;
                            if (leftRight)
                            {
                                SpawnAt(left ? Side.Left : Side.Right);
                            }
                            else if (topBot)
                            {
                                SpawnAt(left ? Side.Top : Side.Bottom);
                            }
                            else if (leftTop)
                            {
                                SpawnAt(left ? Side.Left : Side.Top);
                            }
                            else if (rightTop)
                            {
                                SpawnAt(left ? Side.Right : Side.Top);
                            }
                            else if (leftBottom)
                            {
                                SpawnAt(left ? Side.Left : Side.Bottom);
                            }
                            else if (rightBottom)
                            {
                                SpawnAt(left ? Side.Right : Side.Bottom);
                            }
                        }

                        // When the left edge stays inside the camera, a random val chooses the
                        // edge: below 0.33 bottom, above 0.66 right, otherwise top.
                        if (!spawnedThisStep)
                        {
                            var val = Utility.Randomize(1f);
                            
                            if (!wentOutsideLeft)
                            {
                                if (val < 0.33f)
                                {
                                    SpawnBottom();
                                }
                                else if (val > 0.66f)
                                {
                                    SpawnRight();
                                }
                                else
                                {
                                    SpawnTop();
                                }
                            }
                        }

                        // Reached without a spawn only when the left edge is past the camera, so
                        // the first branch is skipped; each later branch whose edge stays inside
                        // places its own phantom from the same val.
                        if (!spawnedThisStep)
                        {
                            var val = Utility.Randomize(1f);

                            if (!wentOutsideLeft)
                            {
                                if (val < 0.33f)
                                {
                                    SpawnBottom();
                                }
                                else if (val > 0.66f)
                                {
                                    SpawnRight();
                                }
                                else
                                {
                                    SpawnTop();
                                }
                            }

                            if (!wentOutsideRight)
                            {
                                if (val < 0.33f)
                                {
                                    SpawnBottom();
                                }
                                else if (val > 0.66f)
                                {
                                    SpawnLeft();
                                }
                                else
                                {
                                    SpawnTop();
                                }
                            }

                            if (!wentOutsideBottom)
                            {
                                if (val < 0.33f)
                                {
                                    SpawnLeft();
                                }
                                else if (val > 0.66f)
                                {
                                    SpawnRight();
                                }
                                else
                                {
                                    SpawnTop();
                                }
                            }

                            if (!wentOutsideTop)
                            {
                                if (val < 0.33f)
                                {
                                    SpawnBottom();
                                }
                                else if (val > 0.66f)
                                {
                                    SpawnRight();
                                }
                                else
                                {
                                    SpawnLeft();
                                }
                            }
                        }


                        break;
                    }
                }
            }
        }

        private enum Side { Top, Left, Right, Bottom }

        /// <summary>
        /// The four side helpers pick a random point along one camera edge, spread over the visible
        /// height or width, and pass it to SpawnAt.
        /// </summary>
        private void SpawnLeft()
        {
            var uppermost = level.cam.Top();
            var lowermost = level.cam.Bottom();
            var viewableHeight = lowermost - uppermost;
            SpawnAt(level.cam.Left(), uppermost + Utility.Randomize(viewableHeight));
        }

        private void SpawnRight()
        {
            var uppermost = level.cam.Top();
            var lowermost = level.cam.Bottom();
            var viewableHeight = lowermost - uppermost;
            SpawnAt(level.cam.Right(), uppermost + Utility.Randomize(viewableHeight));
        }
        private void SpawnTop()
        {
            var leftmost = level.cam.Left();
            var rightmost = level.cam.Right();
            var viewableWidth = rightmost - leftmost;
            SpawnAt(leftmost + Utility.Randomize(viewableWidth), level.cam.Top());
        }
        private void SpawnBottom()
        {
            var leftmost = level.cam.Left();
            var rightmost = level.cam.Right();
            var viewableWidth = rightmost - leftmost;
            SpawnAt(leftmost + Utility.Randomize(viewableWidth), level.cam.Bottom());
        }

        /// <summary>
        /// Maps a Side to its helper, so the AllSides pair choices can pick an edge by value.
        /// </summary>
        private void SpawnAt(Side side)
        {
            switch (side)
            {
                case Side.Bottom: SpawnBottom(); break;
                case Side.Top: SpawnTop(); break;
                case Side.Left: SpawnLeft(); break;
                case Side.Right: SpawnRight(); break;
            }
        }

        /// <summary>
        /// Clamping keeps every phantom inside the zone; with the rectangle spanning x 100 to 400
        /// and the camera's left edge at 50, a left spawn lands at x 100.
        /// </summary>
        private void SpawnAt(int x, int y)
        {
            spawnedThisStep = true;

            x = Utility.Clamp(x, insideRect.Left, insideRect.Right);
            y = Utility.Clamp(y, insideRect.Top, insideRect.Bottom);
            phantoms.PlaceParticle(x, y, self.Layer);
        }
    }

    public class Phantom : BaseParticle
    {
        private readonly Pool<ReuseSprite> smokes;
        private int smokeDelay;

        public Phantom(Level level, TextureSprite self) : base(level, self)
        {
            // Each phantom owns a pool of 30 smoke particles that is reused for its trail and its
            // death burst.
            smokes = Populate<PhantomSmoke>
                (level, 30, "wispySmoke_52x58_strip10", 52, 58);
            // Starts fully transparent.
            self.Alpha = 0;
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            // Only the hero's spin attack destroys a phantom; other bullets get only the base
            // damage handling.
            if (bullet.bulletType == BulletType.HeroSpinAttack)
            {
                self.destroy();
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            // On destruction, places as many smoke particles as the pool holds at the phantom's
            // position.
            smokes.PlaceSeveral(self.Pos, smokes.Count, self.Layer);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Smoke is emitted before the active check, so a puff appears every 10 frames even
            // while the phantom is inactive.
            smokeDelay--;
            if (smokeDelay <= 0)
            {
                smokes.PlaceParticle(self.Pos, self.Layer);
                smokeDelay = 10;
            }
            
            if (!active) return;

            float peekAngle = self.PointDirection(level.hero);
            // Adds 0.02 toward the hero to the velocity each frame and then clamps it with a limit
            // of 1.5, so at full speed a phantom bends its path slowly instead of turning at once.
            var forward = Geometry.ToVector(0.02f, peekAngle);

            velocity += forward;
            velocity = Utility.Clamp(velocity, 1.5f);

            UpdatePos();
        }

        private class PhantomSmoke : BaseParticle
        {
            private readonly LightweightAnimator anim;

            public PhantomSmoke(Level level, TextureSprite self) : base(level, self)
            {
                anim = new LightweightAnimator(level, self, 10, 0.06f, true, false);
                self.AddAnimator(anim);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if (!active) return;
                // Each frame lowers the smoke's Y velocity by 0.01, so the puff drifts upward on
                // screen.
                velocity.Y -= 0.01f;
                UpdatePos();
            }

            public override void Reset()
            {
                base.Reset();
                // Each reuse gives the puff speed 1 in a random direction, so a burst spreads out
                // around the phantom.
                velocity = Geometry.ToVector(1, Rad.Random);
            }
        }
    }

    public class PhantomPlatform : SpriteAnimator
    {
        private readonly TextureSprite chain;
        private int lastY;

        public PhantomPlatform(Level level, TextureSprite self) : base(level, self)
        {
            // A 32×32 repeating chain texture is created at the platform's position on the
            // platform's layer.
            chain = TextureSprite.CreateSprite
                (level, "Levels\\Dungeon3\\swingChainRepeatable_32x32", 32, 32, self.Pos, self.Layer);
            chain.setOriginMiddle();
            var topPoint = FindTopPoint();

            // The chain is rotated 90 degrees so its width runs vertically; source and destination
            // widths are both set to the distance, and Repeat makes the texture tile along it
            // instead of stretching.
            var chainDistance = self.Y - (int)topPoint.Y;
            
            chain.SetPosition(topPoint);
            chain.angle = Geometry.Rad(90);
            chain.SetDestinationRectWidth(chainDistance);
            chain.SetSourceRectWidth(chainDistance);
            chain.TexRenderer.Repeat = true;
            level.AddToInteractors(this);
            lastY = self.Y;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) return;

            // When the platform moves by a vertical difference d, the chain width changes by d and
            // the source X shifts by -d; for example, a 3 px drop widens the chain by 3 and moves
            // the texture offset back by 3.
            if (self.Y != lastY)
            {
                var difference = self.Y - lastY;

                int destWidth = chain.DestinationRect.Width + difference;
                int srcOrigin = chain.TexRenderer.SourceRect.X;

                chain.SetDestinationRectWidth(destWidth);
                chain.SetSourceRectWidth(destWidth);
                chain.SetSourceRectX(srcOrigin - difference);
            }
            
            if (self.EarlierX != self.EarliestX)
            {
                var difference = self.X - self.EarlierX;
                var destination = self.X + difference;

                chain.X = destination;
            }

            // Stored so that the next frame measures only that frame's vertical movement.
            lastY = self.Y;
        }

        /// <summary>
        /// Scans upward in 16 px steps until it hits an obstacle tile, steps back down one step,
        /// then climbs 1 px at a time. For example, from y 200 the free checks at 184, 168 and 152
        /// are followed by a solid tile at 136; it returns to 152, then finds solid at 150 and
        /// returns that point.
        /// </summary>
        private Vector2 FindTopPoint()
        {
            var point = self.Pos;
            while (!level.col.HasObstacleTile((int)point.X, (int)point.Y))
            {
                point.Y -= 16;
            }
            point.Y += 16;

            while (!level.col.HasObstacleTile((int)point.X, (int)point.Y))
            {
                point.Y -= 1;
            }

            return point;
        }
    }
}
