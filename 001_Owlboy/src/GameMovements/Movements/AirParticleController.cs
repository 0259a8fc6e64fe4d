/*
 * Drives the floating air particles and the hero's permission to fly inside dense-air areas. The
 * constructor builds a fixed pool of 60 particle sprites: 40 on the main sprite layer and 20 on a
 * parallax layer, each with its own AirParticle animator. Each Update clears flightEnabled and
 * turns it back on if any IDenseAirArea collected in LoadAdditionalContent lets the hero fly.
 * Leaving all such areas ends flying and throws any carried object. Inside a large area the
 * controller ramps a ratio, flashes the screen on entry, scatters the particles once across the
 * camera view and shows them. Each AirParticle handles its own drift, fade and wrap-around.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using System.Linq;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class AirParticleController : SpriteAnimator
    {
        /// <summary>
        /// The fixed pool filled in the constructor; particles are repositioned and hidden, never
        /// added or removed.
        /// </summary>
        private readonly List<AirParticle> particles;
        /// <summary>
        /// Null until LoadAdditionalContent runs, and Update iterates it, so that call must come
        /// before the first Update.
        /// </summary>
        private List<IDenseAirArea> denseAirAreas;
        /// <summary>
        /// Set the first time a large area is entered. Later entries keep whatever positions the
        /// particles have drifted to.
        /// </summary>
        private bool particlesPositioned;
        /// <summary>
        /// Written at the end of each Update from that frame's hasFlyableArea. The next frame reads
        /// it to decide whether to change particle visibility.
        /// </summary>
        private bool flightEnabledLastStep;
        /// <summary>
        /// Stepped toward 1 in increments of 0.02 while in a large area and reset to 0 outside
        /// flyable areas. A value of 0 marks the first frame of entry, which triggers the screen
        /// flash.
        /// </summary>
        private float ratio;

        public AirParticleController(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            particles = new List<AirParticle>();
            
            // The 40 main-layer particles get a high zOrder of 10000 and the default 2x2 size.
            for (int i = 0; i < 40; i++)
            {
                SpriteList layer = level.spriteLayer;
                var tex = TextureSprite.CreateSprite(level, "spr_whitePixel_2x2", 2, 2, 0, 0, layer, true);
                tex.UpdateOffscreen = true;
                tex.zOrder = 10000;
                var particle = new AirParticle(level, tex, level.spriteLayer);
                tex.AddAnimator(particle);
                particles.Add(particle);
            }

            for (int i = 0; i < 20; i++)
            {
                // Looks up the parallax layer under any of three alternative key names in
                // layerDictionary.
                var paraLayer = Option.GetMaybe(level.layerDictionary, new[] { "parallax1Layer", "parallaxLayer1", "para1Layer" });
                var layer = paraLayer.Value;
                TextureSprite tex = TextureSprite.CreateSprite(level, "spr_whitePixel_2x2", 2, 2, 0, 0, layer, true);
                tex.UpdateOffscreen = true;
                // Parallax particles are drawn at 1x1, so they render smaller than the 2x2
                // main-layer particles.
                tex.DestinationRect = new Rectangle(0, 0, 1, 1);
                var particle = new AirParticle(level, tex, layer);
                tex.AddAnimator(particle);
                particles.Add(particle);
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            denseAirAreas = level.interactiveObjectList.OfType<IDenseAirArea>().ToList();
        }

        /// <summary>
        /// Left edge of an 800x600 view centred on the camera, scaled by the layer's scrolling
        /// coefficient so parallax layers get their own coordinates. For example, cam.x 1000 with
        /// coefficient 0.5 gives (1000 - 400) * 0.5 = 300.
        /// </summary>
        private float CamLeft(SpriteList layer) => (level.cam.x - CamWidth / 2) * layer.scrollingCoeff.X;

        private float CamTop(SpriteList layer) => (level.cam.y - CamHeight / 2) * layer.scrollingCoeff.Y;

        private float CamWidth => 800;

        private float CamHeight => 600;

        public override void Update(Sprite parent)
        {
            bool hasLargeArea = false;
            bool hasFlyableArea = false;
            // Cleared every frame and set again only while some area allows flight, so leaving
            // every area disables flight on that same frame.
            level.heroMove.flightEnabled = false;
            foreach (var area in denseAirAreas)
            {
                if (!area.CanFlyWithin(level.hero)) continue;
                hasFlyableArea = true;
                level.heroMove.flightEnabled = true;
                // Only large areas trigger the flash and the particles; a small flyable area still
                // enables flight.
                hasLargeArea |= area.IsLargeArea;
            }

            // A hero still flying after leaving every flyable area is forced out of flight, and
            // anything carried is thrown with Throw(false).
            if (!hasFlyableArea && level.heroMove.IsFlying)
            {
                level.heroMove.IsFlying = false;
                if (level.heroMove.isCarrying)
                    level.heroMove.Throw(false);
            }

            if (!hasFlyableArea)
            {
                ratio = 0;
                if (flightEnabledLastStep)
                {
                    foreach (AirParticle particle in particles)
                    {
                        particle.Visible = false;
                    }
                }
            } else if (hasLargeArea)
            {
                if (ratio == 0)
                {
                    level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.6f, 0.02f);
                }
                ratio = Utility.StepTowards(ratio, 0.02f, 1f);
                if (!particlesPositioned)
                {
                    for (int i = 0; i < particles.Count; i++)
                    {
                        AirParticle particle = particles[i];
                        AssignRandomPosition(ref particle);
                    }

                    particlesPositioned = true;
                }

                if (!flightEnabledLastStep)
                {
                    foreach (AirParticle particle in particles)
                    {
                        particle.Visible = true;
                    }
                }
            }

            flightEnabledLastStep = !hasFlyableArea;
        }

        private void AssignRandomPosition(ref AirParticle particle)
        {
            // Places the particle inside the view, inset by 10 pixels, using a random offset
            // bounded by the width or height minus 20. BasePos is set to the same point so
            // drifting starts from there.
            particle.self.X = (int) (CamLeft(particle.Layer) + 10 + Utility.Floor(Utility.Randomize(CamWidth - 20)));
            particle.self.Y = (int) (CamTop(particle.Layer) + 10 + Utility.Floor(Utility.Randomize(CamHeight - 20)));
            particle.BasePos = new Vector2(particle.self.X, particle.self.Y);
        }

        /// <summary>
        /// Per-particle animator. The particle rises 0.5 px per frame from BasePos and wobbles
        /// diagonally with a sine. It grows as its vertical offset nears 50 and fades in or out
        /// following Visible. When it leaves the layer's view by more than 10 pixels, it respawns
        /// at a random spot on the opposite side.
        /// </summary>
        private class AirParticle : SpriteAnimator
        {
            private Point lastCamPos;
            private float sinStep;
            private float amplitude;
            private float offset;
            private float stepOffset;
            private float fadeOffset;
            private float fadeStep;
            private bool fadedIn;
            public SpriteList Layer;
            public Vector2 BasePos;

            public AirParticle(Level level, TextureSprite self, SpriteList layer) : base(level, self)
            {
                Layer = layer;
                lastCamPos = new Point(level.hero.X, level.hero.Y);
                // Random per-particle increments keep the particles from wobbling and fading in
                // lockstep.
                stepOffset = Utility.Randomize(0.02f);
                fadeOffset = Utility.Randomize(0.03f);
                amplitude = 3;
                self.Alpha = 0.6f;
                self.SetScale(1.5f);
                self.UpdateOffscreen = true;
            }

            public float Amplitude
            {
                get => amplitude;
                set => amplitude = value;
            }

            public bool Visible { get; set; }

            private float CamLeft => (level.cam.x - CamWidth / 2) * Layer.scrollingCoeff.X;

            private float CamTop => (level.cam.y - CamHeight / 2) * Layer.scrollingCoeff.Y;

            private float CamWidth => 800;

            private float CamHeight => 600;

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                if (!active)
                    return;
                
                var cam = level.cam;
                Vector2 xyf = new Vector2(cam.x, cam.y);

                if (Visible)
                {
                    int origOffset = self.offsetY;
                    // While visible, the vertical offset is eased back toward 0 by a twentieth of
                    // its current value per step.
                    offset = Utility.StepTowards(offset, origOffset / 20f, 0f);
                    self.offsetY = (int) offset;

                    float scaleMax = 3.5f;
                    float scaleMin = 1.5f;
                    var minDist = Utility.Abs(self.offsetY - 50);
                    // Scale peaks at offsetY 50 and falls off linearly on either side: offsetY 25
                    // gives minDist 25, scaleRatio 0.5 and scale 1.5 + 2 * 0.5 = 2.5; offsetY 0
                    // gives the minimum of 1.5.
                    var scaleRatio = (50 - minDist) / 50f;
                    var targetScale = scaleMin + (scaleMax - scaleMin) * scaleRatio;
                    self.SetScale(targetScale);
            
                    if (fadedIn) {
                        // Once fully faded in, alpha oscillates around 0.6, driven by the same
                        // sinStep as the wobble.
                        FastSinWrapped(sinStep, out var pulse);
                        self.Alpha = 0.6f + pulse * 0.2f;
                    } else {
                        // Fades in by 0.01 per frame, about 60 frames from 0 up to 0.6.
                        self.Alpha += 0.01f;
                        if (self.Alpha >= 0.6f)
                            fadedIn = true;
                    }
                }
                else
                {
                    // While hidden, the offset steps toward 100 by 1 per frame and alpha falls by
                    // 0.01 per frame, so the particle sinks and fades out.
                    offset = Utility.StepTowards(offset, 1, 100);
                    self.offsetY = (int) offset;
                    fadedIn = false;
                    if (self.Alpha > 0)
                        self.Alpha -= 0.01f;
                }

                BasePos.Y -= 0.5f;
                FastSinWrapped(sinStep, out var sinResult);
                // The same sine value is added to X and Y, so the wobble runs along a diagonal.
                self.X = (int)(BasePos.X + sinResult * amplitude);
                self.Y = (int)(BasePos.Y + sinResult * amplitude);
                
                float left = CamLeft;
                float top = CamTop;
                float width = CamWidth;
                float height = CamHeight;

                // Leaving past the left edge respawns the particle near the right edge. diff is
                // the camera's horizontal move but never less than the view width. For example,
                // after a 5 px move diff is 800, so the new x falls anywhere from left to left +
                // 800.
                if (self.X < left - 10)
                {
                    float diff = xyf.X - lastCamPos.X;
                    diff = Utility.Max(Utility.Abs(diff), width);
                    BasePos.X = self.X = (int) (left + width  - Utility.Randomize(diff));
                    BasePos.Y = self.Y = (int) (top + Utility.Floor(Utility.Randomize(height)));
                }
                if (self.X > left + 10 + width)
                {
                    float diff = xyf.X - lastCamPos.X;
                    diff = Utility.Max(Utility.Abs(diff), width);
                    BasePos.X = self.X = (int) (left + Utility.Randomize(diff));
                    BasePos.Y = self.Y = (int) (top + Utility.Floor(Utility.Randomize(height)));
                }
                // The vertical cases mirror the horizontal ones: a particle leaving the top
                // reappears measured up from the bottom edge, and one leaving the bottom reappears
                // measured down from the top edge.
                if (self.Y < top - 10)
                {
                    float diff = xyf.Y - lastCamPos.Y;
                    diff = Utility.Max(Utility.Abs(diff), height);
                    BasePos.X = self.X = (int) (left + Utility.Floor(Utility.Randomize(width)));
                    BasePos.Y = self.Y = (int) (top + height - Utility.Randomize(diff));
                }
                if (self.Y > top + 10 + height)
                {
                    float diff = xyf.Y - lastCamPos.Y;
                    diff = Utility.Max(Utility.Abs(diff), height);
                    BasePos.X = self.X = (int) (left + Utility.Floor(Utility.Randomize(width)));
                    BasePos.Y = self.Y = (int) (top + Utility.Randomize(diff));
                }
                
                lastCamPos = new Point(Utility.Floor(xyf.X), Utility.Floor(xyf.Y));

                sinStep += 0.01f + stepOffset;
                fadeStep += 0.01f + fadeOffset;
                // Both phases are pulled back by 2π once they pass π, which keeps them around the
                // [-π, π] range fed to FastSinWrapped.
                if (fadeStep > MathHelper.Pi) fadeStep -= MathHelper.TwoPi;
                if (sinStep > MathHelper.Pi) sinStep -= MathHelper.TwoPi;
                lastCamPos = xyf.AsPoint();
            }
        }
    }
}
