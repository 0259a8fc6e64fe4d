/*
 * Tints a set of level layers and plays a looping ambient sound depending on whether the sprite's
 * defined rectangles overlap the camera view, or the hero's collision box for hero-sensitive
 * subclasses. Each Update first ramps the sound volume up or down based on last frame's state. It
 * then re-tests the overlap to choose a tint target: the subclass's starting tint on entry and
 * white on exit. AdjustTint then moves the current tint toward that target by tintPerStep per
 * channel and pushes it to every tracked layer. Subclasses call SetAreaSound and CheckStartRect in
 * their constructors, so the cue and the original tint exist before the first Update.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class AreaEffectManager : SpriteAnimator
    {
        /// <summary>
        /// The layers named in the constructor plus the level's sprite layer, all given the same
        /// tint.
        /// </summary>
        protected List<SpriteList> tintLayerList;
        /// <summary>
        /// Current RGB tint held as floats and cast to byte when written to the layers.
        /// </summary>
        protected Vector3 tint;
        /// <summary>
        /// In-area tint recorded by CheckStartRect, used as the target whenever an area is entered.
        /// </summary>
        protected Vector3 origTint;
        /// <summary>
        /// The value AdjustTint moves tint toward each frame.
        /// </summary>
        protected Vector3 tintTarget;
        /// <summary>
        /// Largest change per channel per frame. At the default 0.8, the lava tint's blue channel
        /// needs 219 frames to fade from 255 to 80 ((255 - 80) / 0.8 = 218.75).
        /// </summary>
        protected float tintPerStep;
        /// <summary>
        /// Result of the last overlap test, which also selects the branch Update runs.
        /// </summary>
        protected bool isInside;
        protected string areaSoundName;
        protected GameCue areaSound;
        /// <summary>
        /// Working volume, moved 0.5 per frame and clamped between -96 and areaSoundMaxVolume.
        /// </summary>
        protected float areaSoundVolume = -48;
        protected float areaSoundMaxVolume;
        protected bool flickerTint;

        /// <summary>
        /// When true, areas are tested against the hero's collision rectangle; otherwise they are
        /// tested against the camera's view rectangle.
        /// </summary>
        protected bool heroSensitive;

        /// <summary>
        /// Each name must exist in level.layerDictionary, and each named layer starts white. The
        /// sprite layer is appended afterwards and keeps its own tint until the first TintLayers
        /// call.
        /// </summary>
        public AreaEffectManager(Level level, TextureSprite self, string[] layerNames) : base(level, self)
        {
            flickerTint = true;
            tintPerStep = 0.8f;
            tint = new Vector3(255, 255, 255);
            tintTarget = tint;
            tintLayerList = new List<SpriteList>();
            for (int i = 0; i < layerNames.Length; i++)
            {
                var layer = level.layerDictionary[layerNames[i]];
                layer.LayerTint = new Color((byte)tint.X, (byte)tint.Y, (byte)tint.Z);
                tintLayerList.Add(layer);
            }
            tintLayerList.Add(level.spriteLayer);
            self.UpdateOffscreen = true;
        }

        /// <summary>
        /// Update checks areaSoundName before starting the cue, so the cue is only played once this
        /// has been called.
        /// </summary>
        protected void SetAreaSound(string snd)
        {
            areaSoundName = snd;
            areaSound = new GameCue(areaSoundName);
        }

        /// <summary>
        /// If the hero already overlaps an area at load time, startTint is applied at once so the
        /// layers don't fade in from white. isInside stays false here; the first Update's outside
        /// branch finds the overlap and sets it.
        /// </summary>
        protected void CheckStartRect(Vector3 startTint)
        {
            origTint = startTint;
            foreach (var rect in self.definedRectangles)
            {
                if (rect.Intersects(level.hero.collisionRect))
                {
                    tint = startTint;
                    tintTarget = startTint;
                    TintLayers();
                    return;
                }
            }
        }

        /// <summary>
        /// Applies the tint instantly and makes it the target, so AdjustTint holds it until
        /// tintTarget changes. Leaving an area resets the target to white, and entering one resets
        /// it to origTint.
        /// </summary>
        public void SetTargetTint(int r, int g, int b)
        {
            tintTarget = new Vector3(r, g, b);
            tint = tintTarget;
            flickerTint = false;
            TintLayers();
        }

        public Vector3 GetTargetTint()
        {
            return tintTarget;
        }

        /// <summary>
        /// Only the target changes, so the new tint fades in at tintPerStep per frame.
        /// </summary>
        public void SetNewTargetTint(int r, int g, int b)
        {
            tintTarget = new Vector3(r, g, b);
            flickerTint = false;
        }

        public void SetOriginalTint()
        {
            tintTarget = origTint;
            flickerTint = true;
        }

        /// <summary>
        /// Removes the first rectangle whose top-left corner is (x, y), whatever its size, and does
        /// nothing if none matches. The break is required because iterating on after Remove would
        /// throw.
        /// </summary>
        public void RemoveEffectArea(int x, int y)
        {
            foreach (var rect in self.definedRectangles)
            {
                if (rect.X == x && rect.Y == y)
                {
                    self.definedRectangles.Remove(rect);
                    break;
                }
            }
        }

        /// <summary>
        /// Converts two corners to width and height: (10, 20, 50, 80) becomes a 40 by 60 rectangle
        /// at (10, 20). Corners given in reverse order produce negative sizes.
        /// </summary>
        public void AddEffectArea(int x, int y, int x2, int y2)
        {
            var rect = new Rectangle(x, y, x2 - x, y2 - y);
            self.definedRectangles.Add(rect);
        }

        /// <summary>
        /// The three-byte Color constructor gives every layer full alpha along with the tint.
        /// </summary>
        private void TintLayers()
        {
            foreach (var layer in tintLayerList)
            {
                layer.LayerTint = new Color((byte)tint.X, (byte)tint.Y, (byte)tint.Z);
            }
        }

        /// <summary>
        /// Steps each channel toward the target by at most tintPerStep. Layers are rewritten only
        /// when some channel moved, so a settled tint costs no layer writes.
        /// </summary>
        private void AdjustTint()
        {
            var previousTint = tint;
            tint.X = Utility.StepTowards(tint.X, tintPerStep, tintTarget.X);
            tint.Y = Utility.StepTowards(tint.Y, tintPerStep, tintTarget.Y);
            tint.Z = Utility.StepTowards(tint.Z, tintPerStep, tintTarget.Z);
            if (tint != previousTint)
            {
                TintLayers();
            }
        }

        private void AdjustTintWithKeys()
        {
            KeyboardState ks = Keyboard.GetState();
            if (ks.IsKeyDown(Keys.V))
            {
                if (ks.IsKeyDown(Keys.Add))
                {
                    tint.X++;
                }
                if (ks.IsKeyDown(Keys.Subtract))
                {
                    tint.X--;
                }
            }
            if (ks.IsKeyDown(Keys.B))
            {
                if (ks.IsKeyDown(Keys.Add))
                {
                    tint.Y++;
                }
                if (ks.IsKeyDown(Keys.Subtract))
                {
                    tint.Y--;
                }
            }
            if (ks.IsKeyDown(Keys.N))
            {
                if (ks.IsKeyDown(Keys.Add))
                {
                    tint.Z++;
                }
                if (ks.IsKeyDown(Keys.Subtract))
                {
                    tint.Z--;
                }
            }
            tint.X = Utility.Clamp(tint.X, 0, 255);
            tint.Y = Utility.Clamp(tint.Y, 0, 255);
            tint.Z = Utility.Clamp(tint.Z, 0, 255);

            foreach (var layer in tintLayerList)
            {
                layer.LayerTint = new Color((byte)tint.X, (byte)tint.Y, (byte)tint.Z);
            }
        }

        /// <summary>
        /// Nothing runs while inactive. The sound handling reads the previous frame's isInside, so
        /// the volume reacts one frame after the overlap test changes.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (!active)
            {
                return;
            }

            if (isInside)
            {
                // On its first playing frame the cue is forced to -96. After that it follows
                // areaSoundVolume, which climbs 0.5 per frame, e.g. from the initial -48 to the
                // lava cap of -32 in 32 frames.
                if (Utility.IsNotNull(areaSoundName))
                {
                    if (!areaSound.IsPlaying())
                    {
                        areaSound.Play();
                        areaSound.SetVolume(-96);
                    }
                    else
                    {
                        areaSoundVolume += 0.5f;
                        areaSoundVolume = Utility.Clamp(areaSoundVolume, -96, areaSoundMaxVolume);
                        areaSound.SetVolume(areaSoundVolume);
                    }
                }

                // The overlap is re-tested from scratch, and leaving every area sends the tint
                // back toward white.
                isInside = false;
                var bounds = heroSensitive ? level.hero.collisionRect : level.cam.GetViewRect();
                foreach (var rect in self.definedRectangles)
                {
                    if (rect.Intersects(bounds))
                    {
                        isInside = true;
                        break;
                    }
                }
                if (!isInside)
                {
                    tintTarget = new Vector3(255, 255, 255);
                }
            }
            else
            {
                // Outside, the volume drops 0.5 per frame and the cue stops at -48, e.g. 32 frames
                // down from -32. areaSoundVolume keeps that value for the next entry.
                if (areaSound.IsPlaying())
                {
                    areaSoundVolume -= 0.5f;
                    areaSoundVolume = Utility.Clamp(areaSoundVolume, -96, areaSoundMaxVolume);
                    areaSound.SetVolume(areaSoundVolume);
                    if (areaSoundVolume <= -48)
                    {
                        areaSound.Stop();
                    }
                }

                var bounds = heroSensitive ? level.hero.collisionRect : level.cam.GetViewRect();
                // There is no break here, so each overlapping area repeats the same assignments,
                // with the same result as a single overlap.
                foreach (var rect in self.definedRectangles)
                {
                    if (rect.Intersects(bounds))
                    {
                        isInside = true;
                        tintTarget = origTint;
                    }
                }
            }

            AdjustTint();
            base.Update(parent);
        }
    }

    /// <summary>
    /// Lava area: tested against the camera view, loop capped at -32, in-area tint (214, 100, 80),
    /// and registered with the level's interactors.
    /// </summary>
    public class LavaAreaEffectManager : AreaEffectManager
    {
        public LavaAreaEffectManager(Level level, TextureSprite self, string[] layerNames) : base(level, self, layerNames)
        {
            SetAreaSound("sndLavaLoop");
            areaSoundMaxVolume = -32;
            CheckStartRect(new Vector3(214, 100, 80));
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }

    /// <summary>
    /// Lava area whose DisableFadeOut option reapplies the original tint as the target every frame.
    /// </summary>
    public class FadingLavaAreaEffectManager : LavaAreaEffectManager
    {
        public bool DisableFadeOut { get; set; }
        private Sprite fadeCenter;
        private bool fading;

        public FadingLavaAreaEffectManager(Level level, TextureSprite self, string[] layerNames) : base(level, self, layerNames)
        {
            flickerTint = false;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // With fade-out disabled, the tint is reset to the original every frame, so it stays
            // on after the view leaves the area and tint changes made from outside last no more
            // than one frame.
            if (DisableFadeOut)
            {
                SetOriginalTint();
            }
            base.Update(parent);
        }
    }

    /// <summary>
    /// Cave water area: fades at 10 per channel per frame (red goes from 255 to 158 in 10 frames),
    /// plays cave ambience up to -32, and tests the hero's box rather than the camera view.
    /// </summary>
    public class AreaEffectWaterCavern : AreaEffectManager
    {
        public AreaEffectWaterCavern(Level level, TextureSprite self, string[] layerNames) : base(level, self, layerNames)
        {
            tintPerStep = 10.0f;
            areaSoundMaxVolume = -32;
            SetAreaSound("ambienceCave");
            CheckStartRect(new Vector3(158, 200, 255));
            // Set after CheckStartRect, which always tests the hero's box regardless of this flag.
            heroSensitive = true;
        }
    }
}
