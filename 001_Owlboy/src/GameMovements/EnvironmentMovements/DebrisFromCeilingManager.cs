/*
 * Produces periodic falls of wood or metal debris from ceiling rectangles. The manager slices each
 * defined rectangle into strips up to 200 pixels wide, each a DebrisArea. On a repeating random
 * timer, it asks every strip inside the current room boundary to create a spawner, optionally
 * playing a rumble. A spawner is an invisible one-pixel sprite that shakes the camera when
 * created, then drops debris with gravity and fading for a fixed time before destroying itself.
 * DebrisArea also has its own timer, which places spawners in its lower half whenever its Update
 * runs.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class DebrisFromCeilingManager : SpriteAnimator
    {
        private List<DebrisArea> debrisAreas; //#noselfrefs
        private int fadeDelay;
        private int delay;
        private bool wood;
        private bool rumble;

        public DebrisFromCeilingManager(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            // Optional arguments default to wood debris, no fade delay, and rumble on.
            wood = args.GetMaybe<bool>("wood").OrElse(true);
            fadeDelay = args.GetMaybe<int>("fadeDelay").OrElse(0);
            rumble = args.GetMaybe<bool>("rumble").OrElse(true);
            active = true;
            // Keeps the burst timer running while the manager is offscreen.
            self.UpdateOffscreen = true;

            int debrisArea = 200;
            debrisAreas = new List<DebrisArea>();
            foreach (var rect in self.definedRectangles)
            {
                int area = debrisArea;
                int loc_x = rect.X;
                // Example, width 450: strips at offsets 0 and 200 are 200 wide, and the leftover
                // 50 becomes a third strip at 400. Width 400 gives two 200-wide strips, the second
                // from the leftover branch. Width 200 or less gives a single strip.
                while (area < rect.Width)
                {
                    // Each strip's top is the bottom edge of the defined rectangle, and it keeps
                    // that rectangle's height.
                    var debris = new DebrisArea(level, self, loc_x, rect.Y + rect.Height, debrisArea, rect.Height, wood, rumble);
                    debris.FadeDelay = fadeDelay;
                    area += debrisArea;
                    loc_x += debrisArea;
                    debrisAreas.Add(debris);
                }
                // After the loop, this is the leftover width past the last full slice.
                int area_remaining = rect.Width - (loc_x - rect.X);
                if (area_remaining > 0)
                {
                    var debris = new DebrisArea(level, self, loc_x, rect.Y + rect.Height, area_remaining, rect.Height, wood, rumble);
                    debris.FadeDelay = fadeDelay;
                    debrisAreas.Add(debris);
                }
            }
            // The first burst comes after 60 frames plus a random amount up to 120.
            delay = 60 + Utility.Randomize(120);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            if(delay > 0)
            {
                delay--;
                // Spawning happens only on the frame the delay reaches zero. The delay is then
                // rearmed, so bursts repeat for as long as the manager is active.
                if (delay == 0)
                {
                    // Tests against the room boundary rather than the view, so offscreen strips in
                    // the same room also get debris.
                    var camRect = level.cam.currentRoomsBoundary;
                    foreach (var area in debrisAreas)
                    {
                        if (camRect.Intersects(area.rect))
                        {
                            area.CreateDebrisSpawners();
                        }
                    }
                    
                    delay = 120 + Utility.Randomize(120);

                    if (rumble)
                    {
                        AudioManager.PlaySound("DebrisFromCeilingManagerRumble", "rumble1");
                    }
                }
            }
        }
    }

    public class DebrisArea: SpriteAnimator
    {
        /// <summary>
        /// The strip in world coordinates, read by the manager to test against the room boundary.
        /// </summary>
        public Rectangle rect;
        int spawnTimer;
        bool wood;
        bool rumble;

        public DebrisArea(Level level, TextureSprite self, int x, int y, int width, int height, bool wood, bool rumble): base(level, self)
        {
            this.rumble = rumble;
            this.wood = wood;
            rect = new Rectangle(x, y, width, height);
            spawnTimer = 120 + Utility.Randomize(80);
        }

        public int FadeDelay { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Decremented on every update, compared with exactly zero, then rearmed at 120 plus a
            // random amount up to 80.
            spawnTimer--;
            if(spawnTimer == 0)
            {
                //place a new sprite within this area and assign a spawner
                var height = rect.Height / 2;
                var loc_x = rect.X + Utility.Randomize(rect.Width);
                // Only the lower half of the strip is used: y starts at rect.Y plus half the
                // height.
                var loc_y = rect.Y + height + Utility.Randomize(height);
                // This 1x1 invisible sprite only carries the spawner; the spawner destroys it when
                // done.
                var s = TextureSprite.CreateSprite(level, "white", 1, 1, loc_x, loc_y, self.Layer);
                s.Visible = false;
                s.AddAnimator(new DebrisSpawner(level, s, 60, wood, rumble)
                {
                    FadeDelay = FadeDelay
                });
                spawnTimer = 120 + Utility.Randomize(80);
            }
        }

        /// <summary>
        /// Called by the manager. Unlike the timed path, it picks a point anywhere in the strip and
        /// a random start delay up to 60 frames, so spawners in one burst begin dropping at
        /// different times.
        /// </summary>
        public void CreateDebrisSpawners()
        {
            var loc_x = rect.X + Utility.Randomize(rect.Width);
            var loc_y = rect.Y + Utility.Randomize(rect.Height);
            var s = TextureSprite.CreateSprite(level, "white", 1, 1, loc_x, loc_y, self.Layer);
            s.Visible = false;
            s.AddAnimator(new DebrisSpawner(level, s, 60, wood, rumble)
            {
                StartDelay = Utility.Randomize(60),
                FadeDelay = FadeDelay
            });
        }
    }

    public class DebrisSpawner : SpriteAnimator
    {
        /// <summary>
        /// Frames to wait before the lifetime starts counting; Update decrements this to zero
        /// first.
        /// </summary>
        public int StartDelay { get; set; }
        public int FadeDelay { get; set; }

        /// <summary>
        /// Frames until the next piece, reset to 7 plus a random amount after each drop.
        /// </summary>
        int spawnDelay;
        /// <summary>
        /// Lifetime in frames after the start delay; DebrisArea passes 60.
        /// </summary>
        int delay;
        bool wood;

        readonly string[] woodTextures = new string[]
        {
            "wood_11x14",
            "wood_19x22"
        };

        readonly string[] metalTextures = new string[]
        {
            @"Metal\1",
            @"Metal\2",
            @"Metal\3",
            @"Metal\4"
        };

        public DebrisSpawner(Level level, TextureSprite self, int delay, bool wood, bool rumble) : base(level, self)
        {
            this.delay = delay;
            this.wood = wood;
            // The shake happens at construction, before any start delay, so the camera shakes as
            // soon as the burst is created.
            if(rumble)
            {
                ShakeScreen();
            }
            spawnDelay = 7 + Utility.Randomize(5);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (StartDelay == 0)
            {
                // A 60-frame lifetime with gaps of at least 7 frames gives at most 8 pieces per
                // spawner.
                delay--;
                spawnDelay--;
                if (spawnDelay == 0)
                {
                    spawnDelay = 7 + Utility.Randomize(5);
                    SpawnDebris();
                }
                if (delay == 0)
                {
                    // Destroys the carrier sprite, which ends this spawner.
                    self.destroy();
                }
            }
            else
            {
                StartDelay--;
            }
        }

        private void ShakeScreen()
        {
            level.cam.SetShakeAmount(1.5f, 0.05f);
        }

        private void SpawnDebris()
        {
            int x = self.X;
            int y = self.Y;

            var index = Utility.Randomize(2);

            // A single index picks the asset from whichever list matches the material.
            string asset = wood ? @"Destructables\Debris\" + woodTextures[index] : @"Destructables\Debris\" + metalTextures[index];
            var width = 0;
            var height = 0;
            // Wood sizes depend on the texture chosen; every metal piece is 13x17.
            if (wood)
            {
                switch(index)
                {
                    case 0:
                        width = 11;
                        height = 14;
                        break;
                    case 1:
                        width = 19;
                        height = 22;
                        break;
                }
            }
            else
            {
                width = 13;
                height = 17;
            }

            var s = TextureSprite.CreateSprite(level, asset, width, height, x, y, self.Layer);
            s.angle = Utility.Randomize(MathHelper.TwoPi);
            s.IsFlipped = GamedevUtility.Utility.Randomize(1f) < 0.5f;
            var g = MovementCreator.CreateGravityMovement(s, level);
            // Collisions are ignored, so pieces fall through floors until the fade destroys them.
            g.IgnoreCollisions = true;
            // Pieces fade by 0.02 per step after FadeDelay.
            var fade = new FadeOutAndDestroy(level, s, 0.02f, FadeDelay);
            s.AddAnimator(g);
            s.AddAnimator(fade);
        }
    }
}
