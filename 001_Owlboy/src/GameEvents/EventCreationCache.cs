using System.Text.RegularExpressions;
using System.Collections.Generic;

using Owlboy.GameEvents.EventClasses;

using GamedevUtility;

using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents
{
    //unlike flag ranges, these regions dont care about overlaps
    //those should be thrown by flaghandler
    public class FlagRegion
    {
        public readonly FlagRange FlagRange;

        public readonly string FlagName; //unique in each flag handler

        private readonly string id; //to differentiate regions with same flag name

        public FlagRegion(string flagName, FlagRange flagRange)
        {
            this.FlagName = flagName;
            this.FlagRange = flagRange;
            // The unique id keeps labels distinct when two regions share a flag name and range.
            this.id = GameInfo.UniqueSpriteId;
        }

        public string ToLabel()
        {
            // A null range adds nothing to the label, so the label is the name followed by the id.
            return FlagName + ':' + FlagRange?.ToString() + id; //this is just for cache purposes
        }
    }

    public class EventCreationCache
    {
        public Level Level;

        //Regex
        public Regex PauseRegEx;
        public Regex LongPauseRegEx;
        public Regex NumRegEx;

        public EventQueue CurrentEventQueue;
        public string Name; //name of event queue csv
        public string CurrentEvent;

        public Stack<FlagRegion> RegionStack;

        public Option<Color> LoadScreenColor;

        private Option<SpeechBubbleConfigOverride> m_configOverride;

        public Option<SpeechBubbleConfigOverride> configOverride
        {
            get { return m_configOverride; }
            set { m_configOverride = value; }
        }

        ///<summary> Only caches data local to a single event. </summary>
        public EventCreationCache(Level level, string name)
        {
            this.Name = name;
            this.Level = level;

            // Matches a positive number in angle brackets, with leading zeros allowed, such as
            // <30> or <007>. A bare <0> does not match.
            PauseRegEx = new Regex("<0*[1-9][0-9]*>");
            LongPauseRegEx = new Regex("\\[0*[1-9][0-9]*\\]");
            // Matches the first positive integer in a string, so it can pull the count out of a
            // pause tag.
            NumRegEx = new Regex("0*[1-9][0-9]*");

            RegionStack = new Stack<FlagRegion>();
        }

        public SpeechBubbleConfig GetConfig()
        {
            SpeechBubbleConfig result;

            // Starts from the struct default each call, so an override never carries over from an
            // earlier config.
            result = default(SpeechBubbleConfig); //create a config with just speechbubble defaults

            if (configOverride.HasValue) result.Override(configOverride.Value);

            return result;
        }
    }
}
