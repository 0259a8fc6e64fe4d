/*
 * Turns the hero's distance from a region into a volume for a sound shared by every area that uses
 * the same sound name. Each area joins one AudioDistanceAreaManager per sound, reusing an existing
 * one or creating it on a hidden sprite stored under the group name. Every Update clamps the hero
 * position into the rectangle the hero is in, or was last in, maps the distance within radius to a
 * target volume and steps the volume toward it. The manager plays a single cue at the loudest
 * RealVolume among its areas.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class AudioDistanceArea : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        public const float MinVolume = -96;

        AudioDistanceAreaManager manager;

        Rectangle boundryRect;

        string soundName;

        float targetVolume;
        /// <summary>
        /// Left at 0 unless args[1] is given, so by default the distance mapping is capped at 0;
        /// given values above 6 are capped at 6.
        /// </summary>
        float maxVolume;

        float volume = MinVolume;

        bool fadeSound;
        float radius = 512;

        readonly int origFrequencyTimer;
        int frequencyTimer;

        public float multiplier = 1;

        public AudioDistanceArea(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            self.UpdateOffscreen = true;
            self.Visible = false;
            self.Tint = Color.Black;
            soundName = args[0];

            if (args.Length > 1 && !string.IsNullOrEmpty(args[1]))
            {
                maxVolume = Parse.AsFloat(args[1]);
                if (maxVolume > 6)
                {
                    maxVolume = 6;
                }
            }

            if (args.Length > 2 && !string.IsNullOrEmpty(args[2]))
            {
                radius = Parse.AsFloat(args[2]);
            }

            if (args.Length > 3)
            {
                if (args[3].IsNotNull())
                {
                    frequencyTimer = Parse.AsInt(args[3]);
                    origFrequencyTimer = frequencyTimer;
                }
            }

            // Needs at least one defined rectangle; this is the fallback region until the hero
            // touches one.
            boundryRect = self.definedRectangles[0];

            multiplier = 1f;

            level.AddToInteractors(this);
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            AssignToManager(soundName);
            targetVolume = MinVolume;
        }

        void AssignToManager(string sound)
        {
            var groupName = "AudioDistanceAreaManager-" + sound;
            var managerMaybe = level.TryGetAnimator<AudioDistanceAreaManager>(groupName);
            if (managerMaybe.HasValue)
            {
                manager = managerMaybe.Value;
            }
            else
            {
                var managerSprite = new TextureSprite(_spriteHandler);
                managerSprite.spriteID = groupName;
                managerSprite.Layer = self.Layer;
                managerSprite.Visible = false;
                this.manager = new AudioDistanceAreaManager(level, managerSprite, sound);
                managerSprite.AddAnimator(this.manager);
                level.storedSprites[groupName] = manager.self;
            }

            manager.AddArea(this);
        }

        public void ChangeSound(string soundName)
        {
            this.soundName = soundName;
            // Leaving the old manager first stops it from counting this area's volume for the
            // previous sound.
            manager.RemoveArea(this);
            AssignToManager(soundName);
        }

        public virtual void SetMaxVolume(float maxVolume) { this.maxVolume = maxVolume; }

        public void StopSound()
        {
            // Once inactive, Update stops changing volume, so RealVolume stays -96 and the manager
            // stops the cue unless another area is louder.
            volume = MinVolume;
            active = false;
        }

        public void StopSoundAndDestroy()
        {
            volume = MinVolume;
            active = false;
            self.destroy();
        }

        public void FadeIn()
        {
            fadeSound = false;
        }

        public void FadeOut()
        {
            fadeSound = true;
        }

        /// <summary>
        /// Scales only the part above the minimum: volume -40 with multiplier 0.5 gives -96 + 56 *
        /// 0.5 = -68, and a multiplier of 0 keeps it at -96.
        /// </summary>
        public float RealVolume => MinVolume + (volume - MinVolume) * multiplier;

        public override void Update(Sprite parent)
        {
            if (active)
            {
                TextureSprite hero = level.hero;
                Vector2 heroVec = new Vector2(hero.X, hero.Y);
                // Starting at the hero and clamping into the rectangle gives the rectangle's point
                // nearest the hero, so the distance is 0 while the hero is inside.
                self.SetPosition(heroVec);

                foreach (var r in self.definedRectangles)
                {
                    if (hero.Intersects(r))
                        boundryRect = r;
                }

                self.X = Utility.Clamp(self.X, boundryRect.Left, boundryRect.Right);
                self.Y = Utility.Clamp(self.Y, boundryRect.Top, boundryRect.Bottom);

                var v = Vector2.Distance(new Vector2(self.X, self.Y), heroVec);

                if (v <= radius && !fadeSound)
                {
                    // Example: distance 128 with radius 512 gives normalized 0.75, a grey tint of
                    // 191 and a target of -96 + 0.75 * 102 = -19.5 before the maxVolume cap; at
                    // distance 0 the target reaches 6.
                    float normalized = 1.0f - (v / radius);
                    float t = (255 * normalized);

                    self.Tint = new Color((byte)t, (byte)t, (byte)t);

                    targetVolume = MinVolume + normalized * 102f;
                    targetVolume = Utility.Clamp(targetVolume, MinVolume, maxVolume);
                }
                else
                {
                    // Out of range or fading out, the target drains by 1 per frame instead of
                    // dropping straight to silence.
                    targetVolume--;
                    targetVolume = Utility.Clamp(targetVolume, MinVolume, maxVolume);

                    if (targetVolume <= MinVolume)
                    {
                        self.Tint = Color.Black;
                    }
                }

                volume = Utility.StepTowards(volume, 1, targetVolume);
            }

            base.Update(parent);
        }

        public void PlayAtVolume(float vol)
        {
            targetVolume = vol;
            volume = vol;
        }

    }
}
