/*
 * Drives the floor slope set pieces of the chase from the music clock in
 * GuardianChaseTimingManager. Spawning waits until the clock passes 2160. New sprites are placed
 * against the camera's bottom-left, lowered by currentOffset. Update eases currentOffset between
 * the keyed targets that GetTargetOffset returns. Collision tests a rectangle or sprite against a
 * triangle inside each active sprite.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FloorSetPieceManager : SlopeSetPieceManager<BotSlopeSetPiece>
    {
        private readonly GuardianChaseTimingManager timingManager;

        private Option<int> previousTargetOffset;
        private Option<int> targetOffset;
        private float currentOffset;
        private float ratio;

        public FloorSetPieceManager(Level level, TextureSprite self, int distancePerSpawn, int numSimultaneous,
             string layerName, int zOrder) : base(level, self, distancePerSpawn, numSimultaneous, layerName, zOrder)
        {
            // level.vars has to hold a GuardianChaseTimingManager; any other type makes this cast
            // throw InvalidCastException.
            this.timingManager = (GuardianChaseTimingManager) level.vars;
        }

        protected override void Spawn()
        {
            uint time = this.timingManager.TimeInMusic;

            if(time > 2160)
            {
                base.Spawn();
            }
        }

        protected override void GetFirstSpawnPosition(out int x, out int y)
        {
            x = level.cam.Left(this.layer.scrollingCoeff.X);
            y = level.cam.Bottom(this.layer.scrollingCoeff.Y);
        }

        protected override void SpriteOffset(TextureSprite sprite, out int offsetX, out int offsetY)
        {
            offsetX = -sprite.DestinationRect.Width;
            // The sprite is shifted left by its width and up by its height, then moved down by the
            // current eased offset, so later spawns follow the keyed floor height.
            offsetY = -sprite.DestinationRect.Height + (int) currentOffset;
        }

        /// <summary>
        /// Returns true if specified rectangle collides with any of the currently active sprites.
        /// </summary>
        /// <param name="c">The rectangle that might be colliding with one of the sprites</param>
        /// <returns>true if a collision has occurred; otherwise, false</returns>
        public bool Collision(Rectangle c)
        {
            foreach(TextureSprite spr in this.activeSprites)
            {
                Rectangle rect = spr.DestinationRect;

                // The triangle uses the rectangle's top-left, bottom-right and bottom-left
                // corners, all raised by 80; the point named topRight is at Right, Bottom. Only
                // the bottom-left corner of c is tested.
                Point topLeft = new Point(rect.X, rect.Y - 80);
                Point topRight = new Point(rect.Right, rect.Bottom - 80);
                Point botLeft = new Point(rect.X, rect.Bottom - 80);

                Point p = new Point(c.X, c.Bottom);

                bool collision = Geometry.PointInTriangle(p, topLeft, topRight, botLeft);

                if(collision)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Collision(Sprite sprite)
        {
            return this.Collision(sprite.collisionRect);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            uint time = timingManager.TimeInMusic;

            Option<int> newTarget = GetTargetOffset(time);

            if(newTarget.HasValue)
            {
                int val = newTarget.Value;

                if(targetOffset.HasValue)
                {
                    int oldVal = targetOffset.Value;
                    float dist = Geometry.Distance(oldVal, val);

                    // A new target replaces the old one only when Geometry.Distance between them
                    // exceeds 30. The ease then restarts from the present currentOffset, so an
                    // interrupted ease does not jump. A keyframe repeats the same value across its
                    // window, which gives a distance of 0 and no restart.
                    if(dist > 30f)
                    {
                        previousTargetOffset = (int) currentOffset;
                        targetOffset = val;
                        ratio = 0f;
                    }
                }
                else
                {
                    // The very first target is taken at once, with no ease.
                    currentOffset = val;
                    targetOffset = val;
                }
            }

            if(targetOffset.HasValue)
            {
                int target = targetOffset.Value;

                if(previousTargetOffset.HasValue)
                {
                    // ratio climbs 0.007 per Update, so an ease takes about 143 updates.
                    ratio = Utility.StepTowards(ratio, 0.007f, 1f);
                    int previous = previousTargetOffset.Value;

                    currentOffset = Movements.Tween.ByFunction(previous, target, ratio, Movements.Tween.EaseOutSine);
                }
                else
                {
                    currentOffset = target;
                    targetOffset = target;
                }
            }
        }

        Option<int> GetTargetOffset(uint time)
        {
            // Before 2160 the floor is held at 400. After that, only times within 5 of a keyframe
            // give a target, and None keeps the last one. For example, 2157 returns 400 because
            // this test comes first, while 2162 returns -100.
            if(time < 2160)
            {
                return 400;
            }

            if(IsCloseTo(time, 2160))
            {
                return -100;
            }
            if(IsCloseTo(time, 2400))
            {
                return -60;
            }
            if(IsCloseTo(time, 2580))
            {
                return -200;
            }
            if(IsCloseTo(time, 2700))
            {
                return -60;
            }
            if(IsCloseTo(time, 2880))
            {
                return -660;
            }
            if(IsCloseTo(time, 3120))
            {
                return -60;
            }
            if(IsCloseTo(time, 3300))
            {
                return -440;
            }
            if(IsCloseTo(time, 3780))
            {
                return -160;
            }

            return Option<int>.None;
        }

        bool IsCloseTo(uint time, int target)
        {
            int diff = 5;
            // The window is inclusive: for a target of 2400 it matches 2395 through 2405.
            return time >= (target - diff) && time <= (target + diff);
        }
    }
}
