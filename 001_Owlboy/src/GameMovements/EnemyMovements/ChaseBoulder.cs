/*
 * Drives a falling chase-scene boulder. It spins and falls under drag and gravity. When built with
 * a collision layout, each update it tests rotated squares against the guardian's lower collider
 * and against a column of boxes cast from the guardian. A hit knocks back both the guardian and
 * the boulder, flashes the boulder white for seven updates and then destroys it, and destruction
 * scatters three pooled rock fragments. Reset seeds position, spin and fall velocity; without it
 * the boulder sits at the origin with no velocity.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
    class ChaseBoulder : ChaseEnemy, IResettable {
        private readonly ChaseBoulderManager manager;
        /// <summary>
        /// Update reads its Value whenever collision is on, so passing an index also calls for
        /// passing a guardian.
        /// </summary>
        private readonly Option<GuardianInChaseScene> maybeGuardian;
        /// <summary>
        /// Parallel with rOffsets: rects[j] is a square around a center, and rOffsets[j] is that
        /// center's polar offset, rotated with the sprite each update; both stay null when index is
        /// -1.
        /// </summary>
        private readonly List<Rectangle> rects;
        private readonly List<RectOffset> rOffsets;
        private readonly Pool<ChaseBoulderFragment> boulderFragments;

        /// <summary>
        /// Holds the velocity the boulder had just before its last knockback, not the push itself.
        /// Fragments inherit it on destruction, and Reset clears it so an unhit boulder gives its
        /// fragments no launch velocity.
        /// </summary>
        private Option<Vector2> knockbackForce;
        private Vector2 pos, velocity;
        private Rad rotateSpeed;
        /// <summary>
        /// Counts the updates left in the post-hit flash. Collision checks pause while it is
        /// positive, and the boulder is destroyed when it counts down to zero.
        /// </summary>
        private int flashDelay;

        /// <summary>
        /// Keeps an offset in polar form so rotating it by the sprite's angle is just adding that
        /// angle; (10,-10) becomes length about 14.14.
        /// </summary>
        private struct RectOffset {
            public float length;
            public Rad angle;

            public RectOffset(Vector2 offset) {
                length = offset.Length();
                angle = new Rad(Geometry.GetAngle(offset));
            }
        }

        private static readonly SpriteCreateInfo Fragment1 = new SpriteCreateInfo("Levels\\Rocks\\_Brown\\RocksBrwnFlip03", 89, 81);
        private static readonly SpriteCreateInfo Fragment2 = new SpriteCreateInfo("Levels\\Rocks\\_Brown\\rocks05", 99, 88);
        private static readonly SpriteCreateInfo[] Fragments = {
            Fragment1,
            Fragment2
        };

        public ChaseBoulder(Level level, TextureSprite self, ChaseBoulderManager manager, GuardianInChaseScene guardian = null, int index = -1)
            : base(level, self) {
            this.manager = manager;

            maybeGuardian = guardian;
            var colorSwap = level.GetColorSwap(out _, "lavarockswap2");
            boulderFragments = Pool.SharedAnims<ChaseBoulderFragment>("ChaseBoulderFragment", level, 20, Fragments);
            // Only fragments not yet recolored get the lava swap, so fragments that were already
            // recolored are not swapped again.
            foreach (var chaseBoulderFragment in boulderFragments) {
                if (!chaseBoulderFragment.self.TexRenderer.Recolored) {
                    chaseBoulderFragment.self.Recolor(colorSwap);
                }
            }

            // -1 means no collision. 0 is one 20x20 square at the center; 1 and 2 are three
            // squares along opposite diagonals, 10 units apart on each axis. Any other index turns
            // collision on with empty lists.
            var shouldHaveCollision = index != -1;
            if (shouldHaveCollision) {
                CanCollide = true;

                rects = new List<Rectangle>();
                rOffsets = new List<RectOffset>();
                switch (index) {
                    case 0: {
                        rOffsets.Add(new RectOffset(new Vector2(0, 0)));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        break;
                    }
                    case 1: {
                        rOffsets.Add(new RectOffset(new Vector2(0, 0)));
                        rOffsets.Add(new RectOffset(new Vector2(10, -10)));
                        rOffsets.Add(new RectOffset(new Vector2(-10, 10)));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        break;
                    }
                    case 2: {
                        rOffsets.Add(new RectOffset(new Vector2(0, 0)));
                        rOffsets.Add(new RectOffset(new Vector2(-10, -10)));
                        rOffsets.Add(new RectOffset(new Vector2(10, 10)));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        rects.Add(new Rectangle(-10, -10, 20, 20));
                        break;
                    }
                }
            }

            // UseEffect switches this white shader on, which gives the hit flash.
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
        }

        public float MoveSpeedCoefficient {get; set;}
        public bool CanCollide {get; set;}

        public void Knockback(Sprite knockbacker, float forceCoefficient = 1f) {
            AudioManager.PlaySound("ChaseBoulderKnockback", "sndRockSmash4", -16f);
            AudioManager.PlayRandomSound("ChaseBoulderKnockback2", -16f, "sndRockSmash3", "sndRockSmash2");
            // The push points from the knockbacker toward the boulder, with magnitude 3 times
            // forceCoefficient.
            var angle = knockbacker.Direction(self);
            var force = Geometry.ToVector(3f * forceCoefficient, angle);
            knockbackForce = velocity;
            velocity += force;
        }

        public void Reset() {
            pos = self.Pos;
            rotateSpeed = Rad.Random * 0.005f;
            // The fall velocity is the manager's median scaled per boulder; a MoveSpeedCoefficient
            // left at its default 0 starts the boulder at rest.
            var fallSpeed = manager.MedianFallSpeed * MoveSpeedCoefficient;
            velocity = fallSpeed;
            knockbackForce = default;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }
            self.angle += rotateSpeed;
            // Drag comes before gravity, so the fall settles where v = 0.99v + 0.19, a terminal
            // speed of 19 units per update.
            velocity *= 0.99f;
            velocity.Y += 0.19f;
            pos += velocity;
            self.SetPosition(pos);

            if (rects != null && CanCollide) {
                // Rebuilt every update in sprite-local coordinates; during a flash the loop below
                // is skipped, so the entries stay as default empty rectangles.
                self.ObstacleCollisionList = new Rectangle[rects.Count];
                var maybeGuardian = this.maybeGuardian;
                var guardian = maybeGuardian.Value;
                var colliderArray = guardian.self.ObstacleCollisionList;
                var topCollider = colliderArray[0].WithOffset(guardian.self.Pos);
                // Guardian collider 1, moved into world space by the guardian's position, is the
                // one the squares are tested against.
                var botCollider = colliderArray[1].WithOffset(guardian.self.Pos);
                if (flashDelay <= 0) {
                    for (var j = 0; j < rects.Count; j++) {
                        var rOffset = rOffsets[j];
                        var rect = rects[j];
                            
                        // Rotates each square's center with the boulder. At angle 0 the (10,-10)
                        // offset stays put, so the local square spans (0,-20) to (20,0).
                        var pos = Geometry.ToVector(rOffset.length, rOffset.angle + self.angle).AsPoint();
                        self.ObstacleCollisionList[j] = new Rectangle(rect.X + pos.X, rect.Y + pos.Y, rect.Width, rect.Height);

                        // Adding the sprite position turns the same offset into the world-space
                        // rectangle used for the intersection tests.
                        pos.X += self.X;
                        pos.Y += self.Y;
                        var collideFlag = false;
                        var finalRect = new Rectangle(rect.X + pos.X, rect.Y + pos.Y, rect.Width, rect.Height);
                        // The lower guardian collider is checked first, and the box column is
                        // tried only if it misses, so one square causes at most one reaction.
                        if (finalRect.Intersects(botCollider)) {
                            guardian.Knockback(self, false, 1.5f);
                            Knockback(guardian.self);
                            flashDelay = 7;
                            collideFlag = true;
                        }
                        else if (CollidedWithHero(guardian.self, finalRect, 0, 75, 10)) {
                            // This branch pushes the boulder away from the hero rather than the
                            // guardian, and it knocks back the guardian with true instead of
                            // false.
                            guardian.Knockback(self, true);
                            Knockback(level.hero);
                            flashDelay = 7;
                            collideFlag = true;
                        }

                        // The first hit ends the loop, so the other squares cannot knock back a
                        // second time in the same update.
                        if (collideFlag) {
                            flashDelay = 7;
                            break;
                        }
                    }
                }
            }

            // Destroys a boulder once it is more than 200 units above the camera top computed for
            // its layer's vertical scroll; smaller Y is higher.
            var camTop = chase.GetCamTop(self.Layer.scrollingCoeff.Y);
            if (self.Y < camTop - 200) {
                self.destroy();
            }

            // Trace after a hit sets 7: this update flashes and counts down to 6, and the seventh
            // update counts 1 to 0 and destroys, so the flash lasts seven updates.
            self.UseEffect = flashDelay > 0;
            if (flashDelay > 0) {
                flashDelay--;
                if (flashDelay == 0) {
                    self.destroy();
                }
            }
        }

        public override void OnDestroy(Sprite parent) {
            base.OnDestroy(parent);
            // Three fragments are placed 20 units from the center in a random direction, each
            // passed through Launch.
            var offset = Geometry.ToVector(20, Rad.Random);
            boulderFragments.PlaceSeveral(self.CenterPos + offset, 3, self.Layer, Launch);
        }

        private void Launch(ChaseBoulderFragment fragment) {
            // Without a recorded knockback, the fragment is left as placed, with no launch
            // velocity or flash from here.
            if (knockbackForce.HasValue) {
                var force = knockbackForce.Value;
                var extraMove = Geometry.ToVector(1 + 2f.Randomize(), Rad.Random);
                fragment.Launch(force + extraMove);
            }
        }

        /// <summary>
        /// Tests boxes along a line from the guardian's center at its angle minus a quarter turn.
        /// With 0, 75 and 10 it checks 40x40 boxes at distances 0, 10 … 70, eight in all, and
        /// returns on the first overlap. delta must be positive or the loop never ends.
        /// </summary>
        private bool CollidedWithHero(Sprite guardian, Rectangle collider, float minDist, float maxDist, float delta) {
            for (var dist = minDist; dist < maxDist; dist += delta) {
                var center = guardian.Center.AsVector2();
                var offset = Geometry.ToVector(dist, guardian.angle - (float)Rad.PiOverTwo);
                var point = (center + offset).AsPoint();
                var checkRect = new Rectangle(point.X - 20, point.Y - 20, 40, 40);
                if (checkRect.Intersects(collider)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Pooled debris piece that falls with weaker gravity than the boulder, flashes briefly
        /// after Launch and returns to its own pool through Requeue.
        /// </summary>
        class ChaseBoulderFragment : ChaseParticle {
            private readonly Pool<ChaseBoulderFragment> pool;

            int flashDelay;

            public ChaseBoulderFragment(Level level, TextureSprite self, Pool<ChaseBoulderFragment> pool)
                : base(level, self) {
                this.pool = pool;
                self.Shader = new FullColorShader(_spriteHandler, Color.White);
            }

            public void Launch(Vector2 velocity) {
                this.velocity = velocity;
                // Launch sets 5, and Update decrements before reading it, so the fragment flashes
                // for four updates.
                flashDelay = 5;
                self.angle = (float)Rad.Random;
            }

            public override void Update(Sprite parent) {
                base.Update(parent);
                velocity *= 0.99f;
                // With gravity 0.16 after 0.99 drag, the fragment reaches a terminal fall of 16
                // units per update.
                velocity.Y += 0.16f;
                UpdatePos();

                var camTop = chase.GetCamTop(self.Layer.scrollingCoeff.Y);
                if (self.Y < camTop - 200) {
                    self.destroy();
                }
                // The counter keeps going below zero after the flash; only its sign matters.
                flashDelay--;
                self.UseEffect = flashDelay > 0;
            }

            public override void Reset() {
                base.Reset();
                // Clears the flash and velocity so a requeued fragment starts at rest and
                // unflashed when it is reused.
                flashDelay = 0;
                velocity = Vector2.Zero;
            }

            public override void Requeue() {
                pool.Requeue(this);
            }
        }
    }
}
