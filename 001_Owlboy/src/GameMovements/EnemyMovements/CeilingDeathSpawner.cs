/*
 * Places pooled 32×32 parts along the ceiling across a horizontal span. SpawnParts picks columns
 * spaced by an interval outward from a launcher sprite. For each column, SpawnBetween traces a
 * path through the collision tiles in 16-pixel steps, climbing over obstacles it meets. It then
 * walks straight up to the first obstacle tile and places a part there. Parts come from a queue
 * filled with 50 at construction and refilled through Requeue, and each part's CeilingDeath
 * animator is given this spawner.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CeilingDeathSpawner : SpriteAnimator
    {
        private readonly Queue<IRecycler> parts;

        public CeilingDeathSpawner(Level level, TextureSprite self) : base(level, self)
        {
            // The Queue constructor enumerates the iterator at once, so all 50 sprites and
            // animators are built here rather than on the first spawn.
            this.parts = new Queue<IRecycler>(CreateParts(50));
        }

        private IEnumerable<IRecycler> CreateParts(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var part = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer);
                part.setOriginMiddle();
                var animator = new CeilingDeath(level, part, this);
                part.AddAnimator(animator);

                yield return animator;
            }
        }

        public void SpawnParts(Sprite launcher, int minX, int maxX, int interval)
        {
            var walkPos = launcher.Pos;

            // Swapping lets callers pass the bounds in either order.
            if (maxX < minX)
            {
                var tmp = maxX;
                maxX = minX;
                minX = tmp;
            }

            int dropX = (int)walkPos.X;
            // The comparisons are strict, so a launcher exactly on minX or maxX matches none of
            // the branches below and spawns nothing.
            var canDrop = (minX < dropX) && (dropX < maxX);

            // From inside the span, one pass runs left from the launcher to minX and another runs
            // right to maxX. Both passes start at dropX, so that column is visited twice. Example:
            // span 100–300, launcher at 180 and interval 40 give columns 180 and 140 leftward,
            // then 180, 220 and 260 rightward.
            if (canDrop)
            {
                if (minX < walkPos.X)
                    SpawnBetween(walkPos, minX, dropX, -interval, false);

                if (maxX > walkPos.X)
                    SpawnBetween(walkPos, dropX, maxX, interval, true);
            }
            else if (minX > dropX)
            {
                // With the launcher outside the span on either side, a single rightward pass
                // covers the whole span from minX.
                SpawnBetween(walkPos, minX, maxX, interval, true);
            }
            else if (maxX < dropX)
            {
                SpawnBetween(walkPos, minX, maxX, interval, true);
            }
        }

        private void SpawnBetween(Vector2 walkPos, int minX, int maxX, int interval, bool right)
        {
            // walkPos is not reset per column, so each column's trace starts where the previous
            // one ended. interval must be non-zero, and negative for the left pass, or this loop
            // never finishes.
            for (int walkX = right ? minX : maxX; right ? walkX < maxX : walkX > minX; walkX += interval)
            {
                var ok = right
                    ? WalkRight(ref walkPos, false, walkX)
                    : WalkLeft(ref walkPos, false, walkX);

                // collide records whether walkPos sits in an obstacle tile; it starts true when
                // the horizontal walk stopped on one.
                bool collide = ok;
                while (ok)
                {
                    // When blocked sideways, it climbs until it leaves the obstacle, then retries
                    // the horizontal walk. The loop ends once a horizontal walk reaches walkX
                    // without meeting another obstacle.
                    var walkedUp = WalkUp(ref walkPos, collide, -1);

                    if (walkedUp)
                        collide = !collide;

                    var walked = right
                        ? WalkRight(ref walkPos, false, walkX)
                        : WalkLeft(ref walkPos, false, walkX);

                    if (walked)
                        collide = !collide;

                    ok = walked;
                }

                var spawnPos = walkPos;
                // From the final position it walks up to the first change of tile state, normally
                // the first obstacle above. If nothing changes, the part lands at Y = -1.
                WalkUp(ref spawnPos, collide, -1);
                SpawnPart(spawnPos);
            }
        }

        /// <summary>
        /// Steps 16 pixels at a time until the tile state differs from inCollision or X passes
        /// limit. It returns true with walkPos on the first changed sample; otherwise it snaps X to
        /// limit and returns false. WalkRight and WalkUp do the same on their own axis and
        /// direction.
        /// </summary>
        private bool WalkLeft(ref Vector2 walkPos, bool inCollision, int limit)
        {
            bool collided = false;
            walkPos.X -= 16;

            while (true)
            {
                if (Changed(inCollision, walkPos))
                {
                    collided = true;
                    break;
                }

                if (walkPos.X >= limit)
                    walkPos.X -= 16;
                else
                    break;
            }

            if (!collided)
            {
                walkPos.X = limit;
                return false;
            }

            return true;
        }

        private bool WalkRight(ref Vector2 walkPos, bool inCollision, int limit)
        {
            bool collided = false;
            walkPos.X += 16;

            while (true)
            {
                if (Changed(inCollision, walkPos))
                {
                    collided = true;
                    break;
                }

                if (walkPos.X <= limit)
                    walkPos.X += 16;
                else
                    break;
            }

            if (!collided)
            {
                walkPos.X = limit;
                return false;
            }

            return true;
        }

        private bool WalkUp(ref Vector2 walkPos, bool inCollision, int limit)
        {
            bool collided = false;
            walkPos.Y -= 16;

            while (true)
            {
                if (Changed(inCollision, walkPos))
                {
                    collided = true;
                    break;
                }

                if (walkPos.Y >= limit)
                    walkPos.Y -= 16;
                else
                    break;
            }

            if (!collided)
            {
                walkPos.Y = limit;
                return false;
            }

            return true;
        }

        private bool Changed(bool inCollision, Vector2 walkPos)
            => (inCollision && !Col(walkPos)) || (!inCollision && Col(walkPos));

        private bool Col(Vector2 at)
            => level.col.HasObstacleTile((int)at.X, (int)at.Y);

        public void Requeue(IRecycler part)
        {
            parts.Enqueue(part);
        }

        private void SpawnPart(Vector2 spawnPos)
        {
            // When GetMaybe yields no part, this column gets nothing.
            var maybePart = parts.GetMaybe();

            if (maybePart.HasValue)
            {
                var part = maybePart.Value;
                part.self.Recover();
                part.self.SetPosition(spawnPos);
                part.self.Layer = self.Layer;
                part.Place();
            }
        }
    }
}
