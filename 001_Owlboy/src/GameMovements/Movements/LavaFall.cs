/*
 * Animates a lava fall made of several stacked LavaFallPart sprites, found by a range of names,
 * that can pour in, flow and drain away. Hide and Show switch a three-state machine whose setter
 * resets offsets, heights and splash visibility on entry. Update then grows the parts 4 px a tick
 * while appearing, leaves them at full size while flowing, and slides them down while shortening
 * them when disappearing. Every state but Disappearing scrolls the parts' texture, and the fall
 * sprays pooled recoloured drops and hurts the hero on contact while appearing or flowing.
 * LavaSurfaceSplash sprites register with their named fall on load and fade out once a draining
 * fall's top passes below them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements {
    public class LavaFall : SpriteAnimator {

        /// <summary>
        /// Head and tail sprites that track the top and bottom of the fall while it grows or
        /// drains; they are transparent while flowing.
        /// </summary>
        private readonly TextureSprite topSplash;
        private readonly TextureSprite botSplash;
        private readonly List<LavaSurfaceSplash> surfaceSplashes; 
        /// <summary>
        /// Taken from the level's shared pools by name, so every fall draws from the same
        /// "lavadrops" pool.
        /// </summary>
        private readonly Pool<ReuseSprite> waterdrops;
        private readonly string[] names;

        private LavaFallPart[] lavaFallParts;
        /// <summary>
        /// Union of all parts at full size; Appearing stops growing at its height, and Flowing
        /// hurts the hero anywhere inside it.
        /// </summary>
        private Rectangle origBound;
        private int offsetY;
        /// <summary>
        /// Visible length measured down from the topmost part, spread across the parts by
        /// SetHeight.
        /// </summary>
        private int height;
        private int sourceOffset;
        private State m_state;

        /// <summary>
        /// The setter runs entry actions every time it is assigned. The starting Flowing state is
        /// only the enum default, so it never runs and the splashes keep the zero alpha set in the
        /// constructor.
        /// </summary>
        private State CurrentState {
            get { return m_state; }
            set {
                m_state = value;
                switch (m_state) {
                    // Height is not reset here, so draining starts from whatever height the fall
                    // had.
                    case State.Disappearing:
                        topSplash.Alpha = 1;
                        offsetY = 0;
                        SetOffset(0);
                        break;
                    case State.Appearing:
                        offsetY = 0;
                        topSplash.Alpha = 1;
                        botSplash.Alpha = 1;
                        height = 0;
                        SetHeight(height);
                        SetOffset(offsetY);
                        break;
                    case State.Flowing:
                        topSplash.Alpha = 0;
                        botSplash.Alpha = 0;
                        foreach (LavaSurfaceSplash surface in surfaceSplashes) {
                            surface.Show = true;
                        }
                        break;
                }
            }
        }

        private enum State {
            Flowing,
            Disappearing,
            Appearing
        }

        public LavaFall(Level level, TextureSprite self, Arguments args) : base(level, self) {
            string name = args.Get<string>("name");
            int min = args.Get<int>("min");
            int max = args.Get<int>("max");

            botSplash = TextureSprite.CreateSprite(level, @"Levels\Dungeon2\_Lava\lavaHead_101x58", 101, 58,self.X, self.Y, self.Layer, true);    
            topSplash = TextureSprite.CreateSprite(level, @"Levels\Dungeon2\_Lava\lavaTail_108x84", 108, 84, self.X, self.Y, self.Layer, true);
            topSplash.Alpha = 0;
            botSplash.Alpha = 0;
            topSplash.setOriginMiddle();
            botSplash.setOriginMiddle();
            // Part sprites are only named here; they are resolved in LoadAdditionalContent once
            // all sprites exist.
            names = Parse.GetNameRange(name, min, max);
            waterdrops = level.sharedPools.GetOrCreateNamedPool("lavadrops", 100, PremakeWaterdrop);
            surfaceSplashes = new List<LavaSurfaceSplash>();
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            // Each name must be in storedSprites with a LavaFallPart animator.
            lavaFallParts = names.Select(s => level.storedSprites[s].MustGetAnimator<LavaFallPart>()).ToArray();
            // Captured at load, before any Hide or Show can shrink the parts.
            origBound = GetBoundingRect();
        }

        public void RegisterSurfaceSplash(LavaSurfaceSplash splash) {
            surfaceSplashes.Add(splash);
        }

        public void Hide() {
            CurrentState = State.Disappearing;
        }

        public void Show() {
            CurrentState = State.Appearing;
        }

        public override void Update(Sprite parent) {
            base.Update(parent);

            if (CurrentState != State.Disappearing) {
                // Scrolls 4 px a tick and wraps from -256 to 0, a 64-tick cycle; it pauses while
                // draining.
                sourceOffset -= 4;
                if (sourceOffset <= -256) sourceOffset = 0;
            }

            switch (CurrentState) {
                case State.Appearing:
                    height += 4;
                    height = Utility.Max(height, origBound.Height);
                    SetHeight(height);
                    // Drops are sprayed around a rect shifted 30 px down from the growing fall.
                    var waterRect = GetBoundingRect()
                        .WithOffset(0, 30)
                        .WithInflate(-5, -5);
                    waterRect.Width = waterRect.Width.Min(0);
                    waterRect.Height = waterRect.Height.Min(0);
                    waterdrops.PlaceSeveral(waterRect, 2, self.Layer);

                    var rect = GetBoundingRect();
                    // Uses the current rect, so only the part that has already appeared hurts.
                    if (level.hero.CollidesWith(rect)) {
                        level.heroMove.HurtPlayer(20000, true);
                    }


                    PlaceSplashes(
                        rect
                            .WithInflate(0, 30)
                            .WithOffset(0, -30));
                    // Flowing begins on the tick height equals the full height.
                    if (height == origBound.Height) {
                        CurrentState = State.Flowing;
                    }

                    break;
                case State.Flowing:
                    var inflatedRect = GetBoundingRect()
                        .WithOffset(0, -50)
                        .WithInflate(-5, -5);
                    inflatedRect.Width = inflatedRect.Width.Min(0);
                    inflatedRect.Height = inflatedRect.Height.Min(0);
                    waterdrops.PlaceSeveral(inflatedRect, 2, self.Layer);

                    // Checks origBound, the whole fall at full size.
                    if (level.hero.CollidesWith(origBound))
                        level.heroMove.HurtPlayer(20000, true);
                    break;

                case State.Disappearing:
                    // Each tick the parts slide 4 px down and lose 4 px of height, e.g. after 10
                    // ticks offset 40 and height 40 less; nothing leaves this state except Show.
                    offsetY += 4;
                    height -= 4;
                    SetOffset(offsetY);
                    SetHeight(height);

                    var rect2 = GetBoundingRect();
                    var inflatedRect2 = rect2
                        .WithOffset(0, -20)
                        .WithInflate(-5, 10);
                    inflatedRect2.Width = inflatedRect2.Width.Min(0);
                    inflatedRect2.Height = inflatedRect2.Height.Min(0);
                    waterdrops.PlaceSeveral(inflatedRect2, 2, self.Layer);


                    PlaceSplashes(rect2);


                    // The first registered splash's Y is the surface line; once the fall's top is
                    // below it, every splash is hidden.
                    var splash = surfaceSplashes.GetMaybe(0);
                    if (splash.HasValue && rect2.Y > splash.Value.self.Y) {
                        foreach (var surface in surfaceSplashes) {
                            surface.Show = false;
                        }
                    }
                    break;
            }

            SetSourceOffset(sourceOffset);
        }

        /// <summary>
        /// Top sprite at the centre of the rect's top edge, bottom sprite at the centre of its
        /// bottom edge.
        /// </summary>
        private void PlaceSplashes(Rectangle boundRect) {
            topSplash.X = boundRect.Center.X;
            topSplash.Y = boundRect.Y;
            botSplash.X = boundRect.Center.X;
            botSplash.Y = boundRect.Bottom;
        }

        private void SetSourceOffset(int y) {
            foreach (LavaFallPart fall in lavaFallParts) {
                // Same source Y on every part keeps them scrolling in step.
                fall.self.SetSourceRectY(y);
            }
        }

        private void SetOffset(int offsetY) {
            foreach (LavaFallPart fall in lavaFallParts) {
                fall.SetOffsetY(offsetY);
            }
        }

        /// <summary>
        /// Example: parts at Y 100 and 164, both 64 tall, with height 80: the first shows min(64,
        /// 80) = 64, the second 80 − 64 = 16. Offsets shift every part equally, so the differences
        /// hold while draining.
        /// </summary>
        private void SetHeight(int height) {
            int topMostY = int.MaxValue;
            foreach (LavaFallPart fall in lavaFallParts) {
                topMostY = Math.Min(topMostY, fall.self.Y);
            }

            foreach (LavaFallPart fall in lavaFallParts) {
                TextureSprite s = fall.self;
                int origY = s.Y;
                int fullHeight = s.Height;
                int effectiveY = origY - topMostY;
                int timeHeight = height - effectiveY;
                int finalHeight = Math.Min(fullHeight, timeHeight);
                fall.SetHeight(finalHeight);
            }
        }

        /// <summary>
        /// Union of parts with positive height, or Rectangle.Empty when none is visible.
        /// </summary>
        private Rectangle GetBoundingRect() {
            bool atLeastOne = false;
            int top = int.MaxValue;
            int left = int.MaxValue;
            int right = int.MinValue;
            int bottom = int.MinValue;
            foreach (LavaFallPart fall in lavaFallParts) {
                Rectangle r = fall.self.RealDestRect;
                if (r.Height > 0) {
                    top = Math.Min(r.Top, top);
                    left = Math.Min(r.Left, left);
                    right = Math.Max(r.Right, right);
                    bottom = Math.Max(r.Bottom, bottom);
                    atLeastOne = true;
                }
            }
            if (!atLeastOne)
                return Rectangle.Empty;
            return new Rectangle(left, top, right-left, bottom-top);
        }

        #region Waterdrop

        private ColorSwap waterdropPalette;
        
        /// <summary>
        /// Factory for the drop pool; the palette is built once per LavaFall and gets an Index
        /// equal to its position in level.ColorSwaps.
        /// </summary>
        private ReuseSprite PremakeWaterdrop(Pool<ReuseSprite> pool) {
            var drop = new ReuseSprite(level, pool, @"Levels\Level2\water-splash", 19, 19);
            drop.SetScale(1.5f);
            if (waterdropPalette == null) {
                waterdropPalette = new ColorSwap("lavafallwaterdrop");
                var fromColors = new List<Color> {
                    new Color(188, 218, 241),
                    new Color(60, 89, 11),  
                };
                var toColors = new List<Color> {
                    new Color(255, 255, 0),
                    new Color(255, 128, 64),   
                };
                waterdropPalette.FromColors = fromColors;
                waterdropPalette.ToColors = toColors;
                waterdropPalette.Index = level.ColorSwaps.Count;
                level.ColorSwaps.Add(waterdropPalette);
            }

            drop.Recolor(waterdropPalette);
            drop.AddAnimator(new LavaSplash(level, drop));
            return drop;
        }

        #endregion
    }

    public class LavaFallPart : SpriteAnimator {

        /// <summary>
        /// Fixed at construction, so SetOffsetY sets an absolute shift rather than adding up.
        /// </summary>
        private readonly int origY;

        public LavaFallPart(Level level, TextureSprite self) : base(level, self) {
            self.TexRenderer.Repeat = true;
            origY = self.Y;
        }

        public void SetOffsetY(int y) {
            self.Y = origY + y;
        }

        public void SetHeight(int height) {
            // Source and destination get the same height, so the texture is cropped, not squashed.
            if (height < 0) height = 0;
            self.SetSourceRectHeight(height);
            self.SetDestinationRectHeight(height);
        }
    }

    /// <summary>
    /// Fades its sprite in or out at a lava surface, controlled by the fall named in its first
    /// argument.
    /// </summary>
    public class LavaSurfaceSplash : SpriteAnimator {

        private readonly string lavaFallName;

        public bool Show = true;

        public LavaSurfaceSplash(Level level, TextureSprite self, Arguments args) : base(level, self) {
            lavaFallName = args[0];
        }

        public override void LoadAdditionalContent() {
            base.LoadAdditionalContent();
            // The named fall must be in storedSprites by the time this runs.
            var fall = level.storedSprites[lavaFallName].MustGetAnimator<LavaFall>();
            fall.RegisterSurfaceSplash(this);
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            int mod = Show ? 1 : 0;
            // Alpha moves 0.1 per tick toward visible when Show is set and toward transparent
            // otherwise, so a full fade takes 10 ticks.
            self.Alpha = self.Alpha.StepTowards(0.1f, mod);
        }
    }
}
