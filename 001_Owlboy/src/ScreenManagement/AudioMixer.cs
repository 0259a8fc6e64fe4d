/*
 * Keeps a per-caller table of sound volumes loaded from an ini file, plus a short list of recently
 * played sounds. SoundLookup stores configs in groups keyed by caller, with a group named "All"
 * serving as the fallback for any caller. AudioMixer.GetSound never returns nothing: when no entry
 * matches, it creates a default config and registers it under the caller, so SaveConfigFile later
 * writes that entry too. SoundConfig identity is the pair of caller and sound name, and volume is
 * not part of it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;
using GamedevUtility;
using Steamworks;
using Utility = GamedevUtility.Utility;
using Random = System.Random;

namespace Owlboy.ScreenManagement
{
    public class AudioMixer
    {
        /// <summary>
        /// The recent list never grows past this count; the oldest entry is dropped first.
        /// </summary>
        const int MaxCapacity = 30;
        readonly SoundLookup lookup;
        readonly List<SoundConfig> recentlyPlayedSounds;

        public AudioMixer()
        {
            this.recentlyPlayedSounds = new List<SoundConfig>();
            // The config file is read once, when the mixer is constructed.
            this.lookup = this.ReadConfigFile();
        }

        /// <summary>
        /// The first lookup uses the caller's flag. When that flag is false, a caller entry still
        /// at the default volume is skipped in favour of the "All" group. The second, exact lookup
        /// returns the caller's own entry even at the default volume. If neither finds a match, a
        /// new -24 config is stored under the caller, so later calls return that same object.
        /// </summary>
        public SoundConfig GetSound(string caller, string sound, bool getExactSound = false)
        {
            var maybeConfig = this.lookup.GetSound(caller, sound, getExactSound);
            if (maybeConfig.HasValue) return maybeConfig.Value;
            maybeConfig = this.lookup.GetSound(caller, sound, true);
            if (maybeConfig.HasValue) return maybeConfig.Value;
            
            var newSoundConfig = new SoundConfig(caller, sound);
            this.lookup.AddConfig(caller, newSoundConfig);
            return newSoundConfig;
        }

        public void AddSound(string caller, string soundName, float? volume = null)
        {
            // When the mixer option is off, nothing is recorded, and GetSound does not create any
            // new config.
            if (!GameInfo.Options.aaa_SoundMixerEnabled) return;
            var sound = this.GetSound(caller, soundName, getExactSound: true);

            Option<SoundConfig> duplicate = null;
            // A matching entry is taken out and the sound is appended again, so each caller and
            // sound pair appears once and moves to the newest end.
            for (int i = 0; i < recentlyPlayedSounds.Count; i++)
            {
                var config = recentlyPlayedSounds[i];
                if (config.soundName == soundName && config.soundName == soundName && config.caller == caller)
                {
                    duplicate = config;
                    break;
                }
            }
            
            if (duplicate.HasValue)
            {
                this.recentlyPlayedSounds.Remove(duplicate.Value);
                this.recentlyPlayedSounds.Add(sound);
            }
            else
            {
                this.recentlyPlayedSounds.Add(sound);
            }
            

            // Each call adds exactly one entry, so removing a single item brings the count back to
            // at most 30.
            if (this.recentlyPlayedSounds.Count > MaxCapacity) this.recentlyPlayedSounds.RemoveAt(0);
        }

        

        /// <summary>
        /// Yields the entries newest first, the reverse of the order they were added.
        /// </summary>
        public IEnumerable<SoundConfig> GetRecentSounds()
        {
            for (int i = recentlyPlayedSounds.Count - 1; i >= 0; i--)
            {
                yield return recentlyPlayedSounds[i];
            }
        }

        public void SaveConfigFile()
        {
            this.SaveTo(this.GetContentFilename());
        }

        /// <summary>
        /// Writes every config in the lookup in the form ReadConfigFile reads: the file version,
        /// then one caller-sound=volume line each.
        /// </summary>
        void SaveTo(string fileName)
        {
            // The volume is formatted with the invariant culture, so the decimal separator does
            // not depend on the machine's locale.
            var text = new StringBuilder("1\n");
            foreach (var config in this.lookup.GetSoundConfigs())
                text.Append(config.caller + "-" + config.soundName + "=" + config.volume.ToString(CultureInfo.InvariantCulture) + "\n");
            FileExt.WriteAllText(fileName, text.ToString());
        }

        SoundLookup ReadConfigFile()
        {
            var filePath = this.GetContentFilename();
            // A missing file gives an empty lookup, so every sound then starts at the default
            // volume.
            if (!ResExt.Exists(filePath)) return new SoundLookup();
            var lookup = new SoundLookup();
            using (var file = ResExt.OpenRead(filePath))
            using (StreamReader reader = new StreamReader(file))
            {
                // The first line is skipped whatever it holds.
                if (!reader.EndOfStream) reader.ReadLine(); //skip file version
                
                while(!reader.EndOfStream)
                {
                    var readLine = reader.ReadLine();
                    if (string.IsNullOrWhiteSpace(readLine)) continue;
                    // The caller is split off at the first dash and the volume at the first '='
                    // after it. For example, "Hero-jump-land=-12.5" gives caller "Hero", sound
                    // "jump-land" and volume "-12.5". A dash inside a caller name would therefore
                    // shift the split.
                    var dash = readLine.IndexOf('-');
                    var equalsSign = readLine.IndexOf('=', dash + 1);

                    var caller = readLine.Substring(0, dash);
                    var sound = readLine.Substring(dash + 1, equalsSign - dash - 1);
                    var volumeString = readLine.Substring(equalsSign + 1);
                    var volume = volumeString.AsFloat();
                    var soundConfig = new SoundConfig(caller, sound);
                    // Both fields start at the loaded value.
                    soundConfig.origVolume = volume;
                    soundConfig.volume = volume;
                    lookup.AddConfig(caller, soundConfig);
                }
            }

            return lookup;
        }

        string GetContentFilename()
        {
            return "Data\\SoundFNA\\soundConfig.ini";
        }

        class SoundLookup
        {
            readonly Dictionary<string, SoundGroup> groupLookupByCaller;

            public SoundLookup()
            {
                this.groupLookupByCaller = new Dictionary<string, SoundGroup>();
            }

            /// <summary>
            /// Searches the caller's group in order, and the first match by name wins. With
            /// getExactSound false, an entry whose volume is close to DefaultVolume does not count,
            /// and the search falls through to the "All" group, where any volume is accepted. With
            /// getExactSound true, there is no fallback to the "All" group.
            /// </summary>
            public Option<SoundConfig> GetSound(string caller, string soundName, bool getExactSound = false)
            {
                var maybeGroup = this.groupLookupByCaller.GetMaybe(caller);
                if (maybeGroup.HasValue)
                {
                    foreach (var config in maybeGroup.Value)
                    {
                        if (config.soundName == soundName)
                        {
                            if (getExactSound || !Utility.IsCloseTo(config.volume, SoundConfig.DefaultVolume))
                                return config;
                        }
                    }
                }

                if (getExactSound) return null;

                maybeGroup = this.groupLookupByCaller.GetMaybe("All");
                if (maybeGroup.HasValue)
                {
                    foreach (var config in maybeGroup.Value)
                    {
                        if (config.soundName == soundName)
                        {
                            return config;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Appends without checking for an existing entry with the same name; GetSound returns
            /// whichever match was added first.
            /// </summary>
            public void AddConfig(string caller, SoundConfig config)
            {
                var maybeGroup = this.groupLookupByCaller.GetMaybe(caller);

                if (maybeGroup.HasValue)
                {
                    var group = maybeGroup.Value;
                    group.Add(config);
                }
                else
                {
                    var newGroup = new SoundGroup();
                    newGroup.Add(config);
                    this.groupLookupByCaller[caller] = newGroup;
                }
            }

            /// <summary>
            /// Walks every group in dictionary order; this is the order SaveTo writes lines in.
            /// </summary>
            public IEnumerable<SoundConfig> GetSoundConfigs()
            {
                foreach (var soundGroup in groupLookupByCaller.Values)
                {
                    foreach (var sound in soundGroup)
                    {
                        yield return sound;
                    }
                }
            }

            class SoundGroup : List<SoundConfig>
            {
                public SoundGroup()
                {
                }
            }
        }
    }

    /// <summary>
    /// Equals and GetHashCode use only caller and soundName. That lets List.Remove in AddSound find
    /// an entry whatever its volume.
    /// </summary>
    public class SoundConfig
    {
        /// <summary>
        /// GetSound treats a volume close to this value as not set for the caller.
        /// </summary>
        public const float DefaultVolume = -24f;
        public readonly string caller;
        public readonly string soundName;
        public float volume;
        public float origVolume;
        public bool modified;
        readonly int hashCode;

        public SoundConfig(string caller, string soundName)
        {
            this.caller = caller;
            this.soundName = soundName;
            this.hashCode = GenerateHashCode(caller, soundName);
            this.volume = SoundConfig.DefaultVolume;
            this.origVolume = SoundConfig.DefaultVolume;
        }

        public override bool Equals(object other)
        {
            if (!(other is SoundConfig)) return false;
            var otherConfig = (SoundConfig) other;

            return this.caller.Equals(otherConfig.caller) && this.soundName.Equals(otherConfig.soundName);
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }

        /// <summary>
        /// Combines the two string hashes with the common 17/31 scheme; it is computed once, since
        /// both inputs are readonly.
        /// </summary>
        static int GenerateHashCode(string a, string b)
        {
            int hashcode = 17;
            hashcode = hashcode * 31 + a.GetHashCode();
            hashcode = hashcode * 31 + b.GetHashCode();
            return hashcode;
        }
    }
}
