/*
 * Scrolls tiled cloud sprites in a loop driven by one shared, ever-growing timer.
 * ScrollingSkyManager builds rows of ScrollingCloud tiles on one layer. Each update it sets every
 * tile's ratio to the fractional part of that tile's coefficient times the timer, then calls the
 * tile's Update, which places it along a straight path one sprite width long. When the ratio wraps
 * from near 1 back to 0 the tile jumps back, and the neighbouring tile, placed one width away,
 * covers the gap. ScrollCloudManagerD1 works the same way with flat ScrollingCloudHorizontal rows
 * and a fixed step, while the sky's speed eases toward a target that SetPerStepTarget can change.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class ScrollingSkyManager : SpriteAnimator
    {
        /// <summary>
        /// Every tile the manager drives. The tiles are not added to their sprites as animators
        /// here, so they move only when the loop in Update calls them.
        /// </summary>
        private List<ScrollingCloud> cloudList;
        /// <summary>
        /// Accumulates the per-step amounts and is never reset. Only (coefficient × timer) mod 1
        /// reaches the tiles, so its size matters only through that fraction.
        /// </summary>
        private float persistentTimer;
        /// <summary>
        /// Amount added to the timer each update while cloud scrolling is enabled. It is kept
        /// within 0.001–2 and eased toward perStepTarget, so speed changes are gradual.
        /// </summary>
        private float persistenTimerPerStep = 0.05f;
        private float perStepTarget = 0.05f;
        private DayNightCycleManager dayManager;

        public ScrollingSkyManager(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            cloudList = new List<ScrollingCloud>();

            // args[0] names the layer for every cloud sprite and must exist in the level; args[1]
            // (speed) and args[2] (extra Y offset) are optional.
            var layer = level.layerDictionary[args[0]];

            int offsetX = -350;
            int offsetY = -130;

            if (args.Length > 2)
                offsetY += Parse.AsInt(args[2]);

            // Replaces the 0.05 field defaults; args[1] may override both again at the end of the
            // constructor.
            persistenTimerPerStep = 0.03f;
            perStepTarget = 0.03f;

            // Back row: two tiles spaced 590 apart, flat (yCooef 0) and slowest (0.008). Larger
            // coefficients in later rows make those rows scroll faster.
            string texture = "Levels\\Skies\\sprCloudBack_590x189";

            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 10, offsetY + 220, layer), 0.0f, 0.008f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX - 580, offsetY + 220, layer), 0.0f, 0.008f));

            // Sloped rows move diagonally. A 387-wide tile with yCooef 0.1912 drops 387 × 0.1912 ≈
            // 74 pixels over its travel, so each further tile is placed one width left and 74
            // higher, chaining into one continuous slope.
            texture = "Levels\\Skies\\sprCloudSlopeBackLeft_387x309";

            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX - 48, offsetY + 160, layer), 0.1912f, 0.008f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture,
                offsetX - 387 - 48, offsetY + 160 - 74, layer), 0.1912f, 0.008f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture,
                offsetX - 387 * 2 - 48, offsetY + 160 - 148, layer), 0.1912f, 0.008f));

            // Mirror slope: a negative yCooef makes tiles rise as they move right, so this chain
            // steps up by 74 toward the right instead.
            texture = "Levels\\Skies\\sprCloudSlopeBackRight_387x309";

            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 32, offsetY + 160 + 74, layer), -0.1912f, 0.008f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 387 + 32, offsetY + 160, layer), -0.1912f, 0.008f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 387 * 2 + 32, offsetY + 160 - 74, layer), -0.1912f, 0.008f));

            texture = "Levels\\Skies\\sprCloudMiddle_590x172";

            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 64, offsetY + 230, layer), 0f, 0.009f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX - 590 + 64, offsetY + 230, layer), 0f, 0.009f));

            // Front slopes repeat the same diagonal chaining with a 73-pixel step and the faster
            // coefficient 0.01.
            texture = "Levels\\Skies\\sprCloudSlopeLeft_387x205";

            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX - 64, offsetY + 250, layer), 0.1912f, 0.01f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture,
                offsetX - 387 - 64, offsetY + 250 - 73, layer), 0.1912f, 0.01f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture,
                offsetX - 387 * 2 - 64, offsetY + 250 - 146, layer), 0.1912f, 0.01f));

            texture = "Levels\\Skies\\sprCloudSlopeRight_387x205";

            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 32, offsetY + 250 + 73, layer), -0.1912f, 0.01f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 387 + 32, offsetY + 250, layer), -0.1912f, 0.01f));
            cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 387 * 2 + 32, offsetY + 250 - 73, layer), -0.1912f, 0.01f));

            {
                // Top row of three tiles at the highest coefficient, 0.012. At the default step of
                // 0.03 the ratio grows by 0.012 × 0.03 = 0.00036 per update, so one full loop
                // takes about 2,778 updates.
                texture = "Levels\\Skies\\sprCloudTop_590x103";

                cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX + 590, offsetY + 280, layer), 0f, 0.012f));
                cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX, offsetY + 280, layer), 0f, 0.012f));
                cloudList.Add(new ScrollingCloud(level, TextureSprite.FromTextureName(level, texture, offsetX - 590, offsetY + 280, layer), 0f, 0.012f));

                // A white tile stretched to 1400 × 300 below the clouds. It is not in cloudList,
                // so it never scrolls.
                var clouds = TextureSprite.CreateSprite(level, "Levels\\Skies\\whiteTile", 32, 32, -700, offsetY + 360, layer, true);
                clouds.SetDestinationRectWidth(1400);
                clouds.SetDestinationRectHeight(300);
            }

            // Keeps the manager updating while off-screen, so the timer and the tile positions
            // stay in step.
            self.UpdateOffscreen = true;

            // Optional args[1] sets both the starting speed and its target, so no easing happens
            // at the start.
            if (args.Length > 1)
            {
                persistenTimerPerStep = Parse.AsFloat(args[1]);
                perStepTarget = persistenTimerPerStep;
            }
        }

        public override void LoadAdditionalContent()
        {
            // The lookup is skipped for levels without that npc, which leaves dayManager null.
            if (level.npcList.ContainsKey("DayNightCycleManager"))
            {
                dayManager = level.npcList["DayNightCycleManager"].MustGetAnimator<DayNightCycleManager>();
            }

            base.LoadAdditionalContent();
        }

        public void HideCloudsInsta()
        {
            // A step of 1 takes any alpha in the 0–1 range straight to 0 in one call, because
            // FadeOutClouds clamps the result.
            FadeOutClouds(1f);
        }

        private void FadeOutClouds(float fadePerStep)
        {
            if (cloudList.Count > 0)
                foreach (var c in cloudList)
                {
                    // Tiles already at 0 are skipped; the others drop by fadePerStep and are
                    // clamped back into 0–1.
                    if (c.self.Alpha > 0)
                    {
                        c.self.Alpha -= fadePerStep;
                        c.self.Alpha = c.self.Alpha.Clamp(0f, 1f);
                    }
                }
        }

        private void FadeInClouds(float fadePerStep)
        {
            foreach (var c in cloudList)
            {
                if (c.self.Alpha < 1f)
                {
                    c.self.Alpha += fadePerStep;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // With scrolling turned off in the graphics settings the timer freezes, but the loop
            // below still runs, so tiles hold their current positions.
            if (GraphicsInfo.ScrollingClouds)
            {
                // The current step is added first, then clamped, then moved by 0.001 toward
                // perStepTarget. A new target therefore takes effect over several updates: going
                // from 0.03 to 0.1 takes 70 updates.
                persistentTimer += persistenTimerPerStep;
                persistenTimerPerStep = persistenTimerPerStep.Clamp(0.001f, 2f);
                persistenTimerPerStep = persistenTimerPerStep.StepTowards(0.001f, perStepTarget);
            }

            foreach (var c in cloudList)
            {
                // All coefficients here are positive and the timer only grows, so the ratio stays
                // between 0 and just under 1. For example, coefficient 0.008 with timer 200 gives
                // 1.6 mod 1 = 0.6, which places the tile 60% along its path.
                c.ratio = ((c.ratioCooef * persistentTimer) % (1f));
                c.Update(c.self);
            }
        }

        /// <summary>
        /// Only the target changes here; while scrolling is on, the actual step reaches it at 0.001
        /// per update.
        /// </summary>
        public void SetPerStepTarget(float f)
        {
            perStepTarget = f;
        }
    }

    /// <summary>
    /// A tile that slides along a straight line from where it was created to one width further
    /// right, rising or falling by width × yCooef on the way.
    /// </summary>
    public class ScrollingCloud : SpriteAnimator
    {
        private Vector2 origPos;
        private Vector2 posEnd;

        /// <summary>
        /// Position along the path, with 0 at origPos and 1 at posEnd. The owning manager writes it
        /// before each Update call.
        /// </summary>
        public float ratio;
        /// <summary>
        /// How fast the ratio advances relative to the manager's timer.
        /// </summary>
        public float ratioCooef;

        public ScrollingCloud(Level level, TextureSprite self, float yCooef, float ratioCooef)
            : base(level, self)
        {
            // Both endpoints are fixed at construction, so any later move of the sprite is
            // overwritten on the next Update.
            origPos = new Vector2(self.X, self.Y);
            posEnd = new Vector2(self.X + self.Width, self.Y + self.Width * yCooef);
            this.ratioCooef = ratioCooef;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Linear interpolation: ratio 0.5 puts a 387-wide tile with yCooef 0.1912 at origPos
            // plus (193.5, about 37).
            var pos = Tween.ByFunction(origPos, posEnd, ratio, Tween.LinearTween);
            self.SetPosition(pos);
        }
    }

    /// <summary>
    /// Flat variant of ScrollingCloud that travels one width to the right with no vertical change.
    /// Callers set UpdateOffscreen themselves.
    /// </summary>
    public class ScrollingCloudHorizontal : SpriteAnimator
    {
        private Vector2 origPos;
        private Vector2 posEnd;

        public float ratio;
        public float ratioCooef;

        public ScrollingCloudHorizontal(Level level, TextureSprite self, float ratioCooef)
            : base(level, self)
        {
            origPos = new Vector2(self.X, self.Y);
            posEnd = new Vector2(self.X + self.Width, self.Y);
            this.ratioCooef = ratioCooef;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            var pos = Tween.ByFunction(origPos, posEnd, ratio, Tween.LinearTween);
            self.SetPosition(pos);
        }
    }

    /// <summary>
    /// Drives eight rows of four ScrollingCloudHorizontal tiles each, all on the layer named by
    /// args[0], at a constant speed.
    /// </summary>
    public class ScrollCloudManagerD1 : SpriteAnimator
    {
        private List<ScrollingCloudHorizontal> cloudList;
        private float persistentTimer;
        private float persistenTimerPerStep;

        public ScrollCloudManagerD1(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            // A fixed step with no target or easing; the clamp in Update never alters it.
            persistenTimerPerStep = 0.05f;

            cloudList = new List<ScrollingCloudHorizontal>();

            // Rotated rows start at x −300 and move from y 60 up to −50 as the coefficient rises.
            // Coefficient 0.025 gains 0.025 × 0.05 = 0.00125 ratio per update, which is one loop
            // every 800 updates.
            AddCloudsFlipped("Levels\\Dungeon1\\_ScrollClouds\\4", args[0],4, -300, 60, 0.01f);
            AddCloudsFlipped("Levels\\Dungeon1\\_ScrollClouds\\3", args[0],4, -300, 30, 0.015f);
            AddCloudsFlipped("Levels\\Dungeon1\\_ScrollClouds\\2", args[0],4, -300, 0, 0.02f);
            AddCloudsFlipped("Levels\\Dungeon1\\_ScrollClouds\\1", args[0],4, -300, -50, 0.025f);

            // Unrotated rows start further left, at x −650, and go down from y 60 to 200.
            AddClouds("Levels\\Dungeon1\\_ScrollClouds\\4", args[0], 4, -650, 60, 0.01f);
            AddClouds("Levels\\Dungeon1\\_ScrollClouds\\3", args[0],4, -650, 100, 0.015f);
            AddClouds("Levels\\Dungeon1\\_ScrollClouds\\2", args[0],4, -650, 140, 0.02f);
            AddClouds("Levels\\Dungeon1\\_ScrollClouds\\1", args[0],4, -650, 200, 0.025f);

            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            persistentTimer += persistenTimerPerStep;
            persistenTimerPerStep = persistenTimerPerStep.Clamp(0.001f, 2f);

            foreach (var c in cloudList)
            {
                // Same wrap as the sky manager: only the fractional part of coefficient × timer
                // positions each tile.
                c.ratio = ((c.ratioCooef * persistentTimer) % (1f));
                c.Update(c.self);
            }
        }

        /// <summary>
        /// Lays number tiles edge to edge starting at x, each offset by its own width. A row
        /// therefore spans number widths, and each tile slides across exactly one width.
        /// </summary>
        private void AddClouds(string texture, string layerName,int number, int x, int y, float moveRatio)
        {
            var layer = level.layerDictionary[layerName];
            for (int i = 0; i < number; ++i)
            {
                var cloud = TextureSprite.FromTextureName(level, texture, x, y, layer);
                cloud.UpdateOffscreen = true;
                cloud.X = x + cloud.Width * i;
                var animator = new ScrollingCloudHorizontal(level, cloud, moveRatio);
                cloudList.Add(animator);
            }
        }

        private void AddCloudsFlipped(string texture,string layerName, int number, int x, int y, float moveRatio)
        {
            var layer = level.layerDictionary[layerName];
            for (int i = 0; i < number; ++i)
            {
                var cloud = TextureSprite.FromTextureName(level, texture, x, y, layer);
                cloud.X = x + cloud.Width * i;
                // Rotated 180 degrees; otherwise placed the same way as in AddClouds.
                cloud.angle = 180.ToRadians();
                cloud.UpdateOffscreen = true;
                var animator = new ScrollingCloudHorizontal(level, cloud, moveRatio);
                cloudList.Add(animator);
            }
        }
    }
}
