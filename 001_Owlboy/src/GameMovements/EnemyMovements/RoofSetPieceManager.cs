/*
 * Spawns roof pieces from the top edge of the camera, with a vertical offset that follows cues
 * read from TimeInMusic on the level's GuardianChaseTimingManager. Each frame GetTargetOffset may
 * return a target. A large change starts an eased tween from the current offset, and SpriteOffset
 * applies the result to each piece spawned afterward. Some cues also reconfigure and schedule the
 * obstruction manager, fade the wind sound or make the guardian roar. Collision tests a rectangle
 * against a triangle hanging from each active piece.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class RoofSetPieceManager : SlopeSetPieceManager<HorSetPiece>
    {
        readonly GuardianChaseTimingManager timingManager;
        readonly ObstructionSetPieceManager obstructionManager;

        /// <summary>
        /// Offset the current tween started from. It stays None until the first target change after
        /// the initial target.
        /// </summary>
        Option<int> previousTargetOffset = Option<int>.None;
        Option<int> targetOffset = Option<int>.None;
        float currentOffset = 0;
        /// <summary>
        /// Tween progress from 0 to 1, stepped by 0.007 per frame.
        /// </summary>
        float ratio = 0;
        /// <summary>
        /// Index of the next cue in GetTargetOffset; each cue that fires increments it.
        /// </summary>
        int progress;

        public RoofSetPieceManager(Level level, TextureSprite self, ObstructionSetPieceManager obstructionManager, int distancePerSpawn, int numSimultaneous, string layerName, int zOrder)
            : base(level, self, distancePerSpawn, numSimultaneous, layerName, zOrder)
        {
            this.obstructionManager = obstructionManager;

            // level.vars must hold a GuardianChaseTimingManager, or this cast throws.
            timingManager = (GuardianChaseTimingManager)level.vars;

            foreach(var spriteList in sprites)
            {
                foreach(var sprite in spriteList)
                {
                    // Every pooled sprite gets the same collision definition before any of them is
                    // spawned.
                    sprite.SetCollisionDefinition(-256, 0, 512, 1024);
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            var time = timingManager.TimeInMusic;

            Option<int> newTarget = GetTargetOffset(time);

            if (newTarget.HasValue)
            {
                int target = newTarget.Value;

                if (targetOffset.HasValue)
                {
                    int oldTarget = targetOffset.Value;

                    float dist = Geometry.Distance(oldTarget, target);

                    // Targets within 30 of the current one are ignored, so the -400 returned every
                    // frame before time 2160 never restarts the tween, while the switch to -150
                    // (distance 250) does.
                    if(dist > 30)
                    {
                        //new target
                        previousTargetOffset = (int)currentOffset;
                        targetOffset = target;
                        ratio = 0;
                    }
                }
                else
                {
                    //first target
                    currentOffset = target;
                    targetOffset = target;
                }
            }
            
            if (targetOffset.HasValue)
            {
                int target = targetOffset.Value;

                if(previousTargetOffset.HasValue)
                {
                    // Ratio reaches 1 after 143 steps (1 / 0.007 is about 142.9), easing from the
                    // offset at the moment of the change to the new target.
                    ratio = ratio.StepTowards(0.007f);

                    int previous = previousTargetOffset.Value;

                    currentOffset = Movements.Tween.ByFunction(previous, target, ratio, Movements.Tween.EaseOutSine);
                }
                else
                {
                    //first target
                    currentOffset = target;
                    targetOffset = target;
                }
            }
        }

        public bool Collision(Rectangle rect)
        {
            foreach(var spr in activeSprites)
            {
                var destRect = spr.DestinationRect;
                // Triangle corners are the sprite's top-left, top-right and bottom-right, each
                // moved down 200, so only the half above that diagonal counts.
                var left_top = new Point(destRect.X, destRect.Y + 200);
                var right_top = new Point(destRect.Right, destRect.Top + 200);
                var right_bottom = new Point(destRect.Right, destRect.Bottom + 200);

                // Only the rectangle's top-left corner is tested.
                var testPoint = new Point(rect.X, rect.Top);

                if(Geometry.PointInTriangle(testPoint, left_top, right_top, right_bottom))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Collision(Sprite sprite)
        {
            return Collision(sprite.collisionRect);
        }

        protected override void GetFirstSpawnPosition(out int x, out int y)
        {
            // Replaces the default bottom edge: pieces start from the camera's top-left in this
            // layer's parallax.
            x = level.cam.Left(layer.scrollingCoeff.X);
            y = level.cam.Top(layer.scrollingCoeff.Y);
        }

        protected override void SpriteOffset(TextureSprite sprite, out int offsetX, out int offsetY)
        {
            offsetX = -sprite.DestinationRect.Width;
            // With currentOffset at -400 a piece is lifted by its own height plus 800; at 200 it
            // is lifted by its height plus 200.
            offsetY = -sprite.DestinationRect.Height - 400 + (int)currentOffset;
        }

        Option<int> GetTargetOffset(uint time)
        {
            var obs = obstructionManager;
            var gcm = (GuardianChaseTimingManager)level.vars;

            // Before the first cue the target is a fixed -400, and progress does not change.
            if(time < 2160)
            {
                return -400;
            }
            if (IsCloseTo(time, 2160, 0))
            {
                progress++;
                return -150;
            }
            if (IsCloseTo(time, 2400, 1))
            {
                progress++;
                return -200;
            }
            if (IsCloseTo(time, 2580, 2))
            {
                progress++;
                return 200;
            }
            if (IsCloseTo(time, 2700, 3))
            {
                progress++;
                return -200;
            }

            // Reconfigures the obstruction manager, then turns it on after 120 and off after 180,
            // an active window of 60 Delay steps.
            if(IsCloseTo(time, 2880, 4))
            {
                obs.XOffset = -400;
                obs.YOffset = -1250;
                obs.MaxDistanceFromBottom = 680;
                obs.MaxDistanceFromTop = 400;
                SetBottleneck(obs, delay: 120);
                DeactivateBottleneck(obs, delay: 180);
                progress++;
                return -280;
            }

            if(IsCloseTo(time, 3000, 5))
            {
                progress++;
                return -350;
            }

            if(IsCloseTo(time, 3120, 6))
            {
                gcm.windSound.FadeTo(0);
                obs.active = false;
                progress++;
                return -100;
            }

            if (IsCloseTo(time, 3300, 7))
            {
                obs.XOffset = -400;
                obs.YOffset = -1100;
                obs.MaxDistanceFromBottom = 450;
                obs.MaxDistanceFromTop = 600;
                gcm.windSound.FadeIn();
                SetBottleneck(obs, delay: 180);
                // On after 180 and off after 420, an active window of 240.
                DeactivateBottleneck(obs, delay: 180 + 240);
                progress++;
                return -50;
            }

            // Cue index 8 falls at 3780. After it progress is 9, every check fails, and the offset
            // stays at -300.
            if (IsCloseTo(time, 3020 + 760, 8))
            {
                gcm.windSound.FadeTo(0);
                obs.active = false;
                gcm.Guardian.Roar();
                progress++;
                return -300;
            }

            return Option<int>.None;
        }


        /// <summary>
        /// Always goes through Delay, even when the delay is zero.
        /// </summary>
        void DeactivateBottleneck(ObstructionSetPieceManager obs, int delay = 0)
        {
            Delay(delay, () =>
           {
               obs.active = false;
           });
        }

        void SetBottleneck(ObstructionSetPieceManager obs, int delay = 0)
        {
            var fun = new System.Action(() =>
            {
                obs.active = true;
            });

            // A zero delay applies in the same frame instead of being scheduled.
            if (delay == 0)
            {
                fun();
            }
            else
            {
                Delay(delay, fun);
            }
        }

        /// <summary>
        /// Returns true once for the cue whose index equals progress, while time is within ±10 of
        /// its target. The caller must then increment progress. A cue whose window was missed also
        /// fires late, because time is past the target and progress is still at or below the index.
        /// Cues below the current progress never fire. For example, with progress 3, a check for
        /// index 3 at time 2695 returns true.
        /// </summary>
        bool IsCloseTo(uint time, int target, int targetProgress)
        {
            if (progress > targetProgress)
                return false;

            if (time > target)
                return true;

            return ((target - 10) <= time && time <= (target + 10));
        }

    }
}
