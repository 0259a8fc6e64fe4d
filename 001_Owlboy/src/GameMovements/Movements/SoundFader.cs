/*
 * Drives one sound cue from the hero's position inside a set of rectangles. The constructor reads
 * the cue name from the first argument. It pairs each defined rectangle after the first with a
 * direction, a minimum volume and a maximum volume taken from the remaining arguments; the first
 * rectangle is the outer region. On each Update while the hero is inside the outer region, every
 * fade rectangle the hero touches turns the hero's position along its direction into a 0..1 ratio,
 * which interpolates the volume and, if set, the pitch. The cue starts when the hero is in any
 * fade rectangle and stops when the hero is outside the outer region.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
    public class SoundFader : SpriteAnimator
    {
        enum Direction
        {
            Left,
            Right,
            Up,
            Down,
        }
        private readonly GameCue sound;
        private readonly Rectangle insideRect;
        private readonly FadeArea[] fadeAreas;
        /// <summary>
        /// This is the volume last sent to the cue; changes of 0.05 or less are not sent.
        /// </summary>
        private float lastVolume;
        /// <summary>
        /// Starts at -96, the same value that Stop restores and that FadeArea uses as its default
        /// minimum.
        /// </summary>
        private float volume = -96;


        public SoundFader(Level level, TextureSprite self, Arguments args) : base(level, self)
        {
            self.Visible = false;
            self.UpdateOffscreen = true;
            var soundName = args[0];
            sound = new GameCue(soundName);
            insideRect = self.definedRectangles[0];
            // Arguments after the cue name come in one triple per fade rectangle. For rectangles
            // [outer, A, B] the arguments are the name, then direction, min and max for A, then
            // the same for B: 7 in all.
            var argArrayUnpark = args.UnnamedArgs.Skip(1).ToArray();
            var rectArrayUnpark = self.definedRectangles.Skip(1).ToArray();
            if (argArrayUnpark.Length != rectArrayUnpark.Length * 3)
            {
                throw new ArgumentException($"You must have as many sounds, fade directions as fade rectangles. You currently have {argArrayUnpark.Length} sounds and directions and {rectArrayUnpark.Length} rectangles. ");
            }
            fadeAreas = new FadeArea[rectArrayUnpark.Length];
            if (argArrayUnpark.Length != rectArrayUnpark.Length * 3)
            {
                throw new ArgumentException($"For each rectangle (except the spanning rectangle, which is the first defined rectangle), the movementargs should have a Direction (Left, Right, Up, Bottom), a min and a max volume. Left,-96,4, for example");
            }
            for (int i = 0; i < rectArrayUnpark.Length; i++)
            {
                Rectangle rect = rectArrayUnpark[i];
                // This is the index of the triple for rectangle i; for i = 1 it reads entries 3, 4
                // and 5 of the shortened list.
                var x = i * 3;
                var directionStr = argArrayUnpark[x];
                var min = Parse.AsInt(argArrayUnpark[x + 1]);
                var max = Parse.AsInt(argArrayUnpark[x + 2]);
                Direction direction;
                // The parse ignores case, so "left" and "LEFT" both map to Left.
                bool success = Enum.TryParse(directionStr, true, out direction);
                if (!success)
                {
                    throw new ArgumentException("All arguments must be a direction: Left, Right, Up, or Down.");
                }
                fadeAreas[i] = new FadeArea(direction, rect);
                // Min and max are parsed as ints and widened to float here.
                SetMinMaxVol(i, min, max);
            }
        }

        /// <summary>
        /// FadeArea is a class, so setting fields through result changes the array element itself.
        /// The index must be below the number of fade rectangles.
        /// </summary>
        public void SetMinMaxVol(int index, float min, float max)
        {
            var result = fadeAreas[index];
            result.minVol = min;
            result.maxVol = max;
        }

        /// <summary>
        /// This also turns on pitch fading for that area; Update only touches pitch for areas where
        /// this has been called.
        /// </summary>
        public void SetMinMaxPitch(int index, float min, float max)
        {
            var result = fadeAreas[index];
            result.SetMinMaxPitch(min, max);
        }


        public void Stop()
        {
            sound.Stop();
            active = false;
            volume = -96;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }

            var anyWithin = false;

            // Fade rectangles are only checked while the hero is inside the outer rectangle.
            if (level.hero.CollidesWith(insideRect))
            {
                // When several fade rectangles contain the hero, each one sets volume in array
                // order, so the latest matching area decides the final value.
                foreach (var fadeArea in fadeAreas)
                {
                    var rect = fadeArea.fadeRect;
                    if (level.hero.CollidesWith(rect))
                    {
                        anyWithin = true;
                        var min = fadeArea.minVol;
                        var max = fadeArea.maxVol;
                        var ratio = 0f;
                        switch (fadeArea.fadeDirection)
                        {
                            case Direction.Up:
                                // For Up, the ratio is 1 at the top edge and 0 at the bottom. With
                                // Top 0, Bottom 200 and hero Y 50, the raw 0.25 becomes 0.75.
                                ratio = (level.hero.Y - rect.Top) / (float) (rect.Bottom - rect.Top);
                                ratio = Utility.Clamp(ratio, 0, 1);
                                ratio = 1 - ratio;
                                break;
                            // For Down, the ratio is 0 at the top edge and rises to 1 at the
                            // bottom.
                            case Direction.Down:
                                ratio = (level.hero.Y - rect.Top) / (float) (rect.Bottom - rect.Top);
                                ratio = Utility.Clamp(ratio, 0, 1);
                                break;
                            // For Left, the ratio is 0 at the left edge and rises to 1 at the
                            // right. With Left 100, Right 300 and hero X 250, the ratio is 0.75.
                            case Direction.Left:
                                ratio = (level.hero.X - rect.Left) / (float) (rect.Right - rect.Left);
                                ratio = Utility.Clamp(ratio, 0, 1);
                                break;
                            // Right is the reverse of Left: 1 at the left edge and 0 at the right.
                            case Direction.Right:
                                ratio = (level.hero.X - rect.Left) / (float) (rect.Right - rect.Left);
                                ratio = Utility.Clamp(ratio, 0, 1);
                                ratio = 1 - ratio;
                                break;
                        }

                        // The volume is linear between the area's limits; with min -96, max 4 and
                        // ratio 0.75 it comes to -21.
                        volume = min + (max - min) * ratio;
                        // Only changes larger than 0.05 reach the cue, and lastVolume tracks the
                        // value actually applied.
                        if ((volume - lastVolume).Abs() > 0.05f)
                        {
                            lastVolume = volume;
                            sound.SetVolume(volume);
                        }

                        if (fadeArea.fadePitch)
                        {
                            var minPitch = fadeArea.minPitch;
                            var maxPitch = fadeArea.maxPitch;
                            sound.SetPitch(minPitch + (maxPitch - minPitch) * ratio);
                        }
                    }
                }
            }

            // The cue starts at the volume last computed; while it is already playing, only the
            // SetVolume calls above apply.
            if (anyWithin && !sound.IsPlaying())
            {
                sound.Play(volume);
            }

            // Inside the outer rectangle but in no fade rectangle, the cue is neither started nor
            // stopped, so it keeps its current state and volume.
            if (!anyWithin &&!(level.hero.CollidesWith(insideRect)))
            {
                sound.Stop();
            }
        }

        /// <summary>
        /// Holds per-rectangle settings. The volume limits stay at -96 and 3 until SetMinMaxVol
        /// replaces them, and pitch fading stays off until SetMinMaxPitch is called.
        /// </summary>
        private class FadeArea
        {
            public readonly SoundFader.Direction fadeDirection;
            public readonly Rectangle fadeRect;
            public float minVol;
            public float maxVol;
            public bool fadePitch;
            public float minPitch;
            public float maxPitch;

            public FadeArea(SoundFader.Direction fadeDirection, Rectangle fadeRect)
            {
                this.fadeDirection = fadeDirection;
                this.fadeRect = fadeRect;
                minVol = -96;
                maxVol = 3;
            }

            public void SetMinMaxPitch(float min, float max)
            {
                fadePitch = true;
                minPitch = min;
                maxPitch = max;
            }
        }
    }
}
