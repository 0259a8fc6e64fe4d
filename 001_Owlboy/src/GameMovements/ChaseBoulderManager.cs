/*
 * Spawns falling boulders for a chase sequence. Each frame, while active and SpawnAbove is false,
 * it slides a safe x toward one of three lanes around the guardian. It also spawns a foreground
 * boulder at the camera bottom outside the gap around that safe x, and on a slower timer a scaled,
 * recolored background boulder on "para1Layer". The two palettes are looked up by id when the
 * manager is built. RemoveBoulderDanger ends the sequence: it destroys off-view boulders, moves
 * the rest to "aboveLayer" without collision, and clears active so Update stops spawning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements {
    public class ChaseBoulderManager : ChaseAnimator {
        public Vector2      MedianFallSpeed { get; set; }
        public int          SpawnDelay { get; set; }
        public bool         SpawnAbove { get; set; }
        /// <summary>
        /// This is the foreground pool's live set itself, so its contents change as boulders are
        /// placed and destroyed.
        /// </summary>
        public HashSet<ReuseSprite> Collidables => boulders.ActiveParticles;

        enum SpawnDirection { Left, Right, Either }

        readonly GuardianInChaseScene guardian;
        readonly Pool<ReuseSprite> boulders;
        readonly Pool<ReuseSprite> bgBoulders;
        readonly List<ReuseSprite> bouldersToDelete;
        readonly SpriteList backLayer;
        readonly SpriteList aboveLayer;
        readonly ColorSwap  boulderSwap;
        readonly ColorSwap  backSwap;
        readonly int        boulderSwapIndex;
        readonly int        backSwapIndex;
        float               targetSafeX;
        float               safeX;
        int                 moveSafeXDelay;
        int                 spawnTime;
        int                 bgSpawnTime;
        Option<float>       lastSpawnX;

        public ChaseBoulderManager(Level level, TextureSprite self, GuardianInChaseScene guardian) : base(level, self) {
            this.guardian       = guardian;
            backLayer           = level.layerDictionary["para1Layer"];
            aboveLayer          = level.layerDictionary["aboveLayer"];
            GetColorSwap("lavarockswap", out boulderSwap, out boulderSwapIndex);
            GetColorSwap("greenrockswap", out backSwap, out backSwapIndex);
            boulders            = new Pool<ReuseSprite>(300, PremakeBoulder);
            bgBoulders          = new Pool<ReuseSprite>(30, PremakeBackgroundBoulder);
            bouldersToDelete    = new List<ReuseSprite>();
            SpawnDelay          = 50;
            targetSafeX         = safeX = guardian.BasePosition.X;
        }

        /// <summary>
        /// Searches level.ColorSwaps in order and returns the first palette whose Id matches,
        /// together with its list index. If no palette matches, an exception names the missing id.
        /// </summary>
        void GetColorSwap(string id, out ColorSwap palette, out int index) {
            for (var i = 0; i < level.ColorSwaps.Count; i++) {
                var foundPalette = level.ColorSwaps[i];
                if (foundPalette.Id == id) {
                    palette = foundPalette;
                    index = i;
                    return;
                }
            }
            throw new Exception($"Couldn't find the palette named {id} in the map.");
        }

        public void RemoveBoulderDanger() {
            // After the first call has cleared active, later calls return here and do nothing.
            if (!active) 
                return;
            
            // Off-view boulders are gathered first and destroyed in a separate loop, so the
            // foreach over ActiveParticles never runs while destroy is being called.
            bouldersToDelete.Clear();
            foreach (var bould in boulders.ActiveParticles) {
                if (!bould.IsInsideView(level))
                    bouldersToDelete.Add(bould);
            }
            foreach (var bould in bouldersToDelete)
                bould.destroy();

            // Boulders still in view keep their animators but move to aboveLayer and can no longer
            // collide.
            foreach (var bould in boulders.ActiveParticles) {
                bould.self.Layer             = aboveLayer;
                bould.MustGetAnimator<ChaseBoulder>().CanCollide = false;
            }
            active = false;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active)
                return;

            // When SpawnAbove is set, this method neither moves the safe lane nor spawns anything.
            if (SpawnAbove)
                return;

            // A new lane target is picked after a wait of 50 frames plus a random amount up to 80.
            // safeX then moves toward that target by at most 5 px per frame.
            moveSafeXDelay -= 1;
            if (moveSafeXDelay <= 0) {
                moveSafeXDelay = 50 + Utility.Randomize(80);
                targetSafeX    = GetSafeX();
            }
            safeX = safeX.StepTowards(5f, targetSafeX);

            // The timers reload from SpawnDelay by integer division. With the default of 50, a
            // foreground boulder spawns every 10 frames and a background one every 25. A
            // SpawnDelay below 5 reloads spawnTime with 0, and the next decrement to -1 spawns
            // again, so a boulder comes every frame.
            spawnTime--;
            if (spawnTime <= 0) {
                var spawnPos = GetFairPosition();
                boulders.PlaceParticle(spawnPos, self.Layer);
                spawnTime = SpawnDelay / 5;
            }
            bgSpawnTime--;
            if (bgSpawnTime <= 0) {
                var spawnPos = GetSpawnPosition(backLayer);
                bgBoulders.PlaceParticle(spawnPos, backLayer);
                bgSpawnTime = SpawnDelay / 2;
            }
        }

        /// <summary>
        /// The lanes are guardianX - laneWidth, guardianX and guardianX + laneWidth, where
        /// guardianX is 20 px left of the guardian's base. A target near an outer lane moves to the
        /// middle, and a target near none of them also counts as lane 0 and goes to the middle.
        /// From the middle, a random 0 goes left, 1 goes right, and any other value stays in the
        /// middle.
        /// </summary>
        float GetSafeX() {
            var randomLane     = Utility.Randomize(2);
            var guardianOffsetX = -20;
            var guardianX      = guardian.BasePosition.X + guardianOffsetX;
            var laneWidth      = guardian.LaneWidth;

            var foundLane      = 0;
            if (Utility.IsCloseTo(targetSafeX, guardianX - laneWidth))
                foundLane      = 0;
            else if (Utility.IsCloseTo(targetSafeX, guardianX))
                foundLane      = 1;
            else if (Utility.IsCloseTo(targetSafeX, guardianX + laneWidth))
                foundLane      = 2;

            switch (foundLane) {
                case 0:
                case 2:
                    foundLane  = 1;
                    break;
                case 1:
                    switch (randomLane) {
                        case 0:
                            foundLane--;
                            break;
                        case 1:
                            foundLane++;
                            break;
                    }
                    break;
            }
            foundLane = Utility.Clamp(foundLane, 0, 2);

            var newLaneX       = 0f;
            switch (foundLane) {
                case 0:
                    newLaneX   = guardianX - laneWidth;
                    break;
                case 1:
                    newLaneX   = guardianX;
                    break;
                case 2:
                    newLaneX   = guardianX + laneWidth;
                    break;
            }
            return newLaneX;
        }

        /// <summary>
        /// Picks a spawn x at the camera bottom between bounds inset 100 px from each camera edge,
        /// skipping a gap of takenWidth centred on safeX. For example, with leftbound 100, safeX
        /// 600 and takenWidth 240, leftAttempt is 380. A randomX of 379 lands at 479. A randomX of
        /// 380 is pushed past the gap to 720, so the span from 480 to 720 stays clear.
        /// </summary>
        Vector2 GetFairPosition() {
            var one          = 1;
            var safeWidth    = 100;
            var leftbound    = level.cam.Left() + safeWidth;
            var rightbound   = level.cam.Right() - safeWidth;

            var posX         = 0f;
            var bottom       = chase.GetCamBot();
            var boundDiff    = rightbound - leftbound;
            var distSafeX    = Geometry.Distance(safeX, targetSafeX);
            // While safeX is still more than 1 px from its target, the gap doubles to 480 px.
            var laneCount    = distSafeX > one ? 2 : 1;
            var takenWidth   = 240 * laneCount;
            var availablePos = Utility.Min(boundDiff - takenWidth, one);
            var randomX      = Utility.Randomize(availablePos);
            var leftAttempt  = safeX - takenWidth / 2 - leftbound;

            if (randomX < leftAttempt)
                posX = leftbound + randomX;
            else {
                posX = leftbound + takenWidth + randomX;
            }
            return new Vector2(posX, bottom);
        }

        /// <summary>
        /// The bounds use the layer's scroll coefficients, so they are in that layer's coordinates,
        /// and rightbound here is really a width. With camera edges 0 and 1280, x falls between 100
        /// and 100 + 980. Boulders appear 128 px below the layer's camera bottom.
        /// </summary>
        Vector2 GetSpawnPosition(SpriteList spriteList) {
            var safeWidth    = 100;
            var scrollX      = spriteList.scrollingCoeff;
            var leftbound    = level.cam.Left(scrollX.X) + safeWidth;
            var rightbound   = level.cam.Right(scrollX.X) - leftbound - safeWidth * 2;
            var randomX      = leftbound + Utility.Randomize(rightbound);
            var bottom       = chase.GetCamBot(scrollX.Y) + 128f;
            return new Vector2(randomX, bottom);
        }

        /// <summary>
        /// A random StratoBoulder frame is chosen. Its index is passed to ChaseBoulder along with
        /// the guardian, and the lava palette is applied.
        /// </summary>
        ReuseSprite PremakeBoulder(Pool<ReuseSprite> pool) {
            var id = Utility.Randomize(Sprites.StratoBoulder.Count());
            var src = Sprites.StratoBoulder[id];
            var sprite = new ReuseSprite(level, pool, src);

            sprite.Recolor(boulderSwap);
            sprite.setOriginMiddle();
            sprite.AddAnimator(new ChaseBoulder(level, sprite, this, guardian, id) { MoveSpeedCoefficient = 1f });
            return sprite;
        }

        /// <summary>
        /// Background boulders are scaled to 0.7 and move at 0.8 speed. They get no guardian and an
        /// index of -1.
        /// </summary>
        ReuseSprite PremakeBackgroundBoulder(Pool<ReuseSprite> pool) {
            var src    = Sprites.FarBoulders.GetRandomItem();
            var sprite = new ReuseSprite(level, pool, src);

            sprite.Recolor(backSwap);
            sprite.setOriginMiddle();
            sprite.SetScale(0.7f);
            sprite.AddAnimator(new ChaseBoulder(level, sprite, this, null, -1) { MoveSpeedCoefficient = 0.8f });
            return sprite;
        }
    }
}
