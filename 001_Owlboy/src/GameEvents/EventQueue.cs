using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameEvents.EventClasses;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.Screens;
using GamedevUtility;
using Microsoft.Xna.Framework.Content;


namespace Owlboy.GameEvents
{
    [System.Diagnostics.DebuggerDisplay("EventName: {EventFileName}")]
    public class EventQueue
    {
        private readonly Dictionary<string, Sprite> aliases; 
        public readonly Dictionary<string, object> Variables;

        private readonly Queue<FlagToSet> deferredFlags;
        private readonly List<GameEvent> gameEventList;
        private readonly string eventFileName;
        
        public bool HasShortVersion;
        public bool isFinished;

        public bool Skipped;
        public bool CanSkip;

        private GameEventHandler eventHandler;
        private TextureSprite currentSprite;

        //Kallaren till eventsen
        private Sprite caller;

        private Option<bool> hasSkip = Option<bool>.None;
        
        public bool SkippingNow;

        private int m_currentEventNumber;

        public EventQueue(Level level, GameEventHandler eventHandler, string eventFileName)
        {
            this.level = level;
            this.eventHandler = eventHandler;
            this.eventFileName = eventFileName;
            Variables = new Dictionary<string, object>();
            aliases = new Dictionary<string, Sprite>();
            gameEventList = new List<GameEvent>();
            deferredFlags = new Queue<FlagToSet>();
            isFinished = false;
            CurrentEventNumber = 0;
        }

        public Level level { get; set; }

        public bool HasSkip()
        {
            if (hasSkip.HasValue) return hasSkip.Value;
            var defaultLabel = ">> skip";
            for (var i = 0; i < gameEventList.Count; i++)
            {
                var e = gameEventList[i];
                var label = e as EventLabel;
                if (label != null && label.Label.ToLowerInvariant() == defaultLabel)
                {
                    hasSkip = new Option<bool>(true);
                    return true;
                }
            }

            hasSkip = new Option<bool>(false);
            return false;
        }

        public bool CanSkipNow(bool fromMenu)
        {
            if (HasSkip())
            {
                if (fromMenu || CanSkip)
                {
                    return !Skipped;
                }
            }

            return false;
        }

        public void SkipEvent()
        {
            Skipped = true;
            level.guiUpdater.HideSkipCutscenePrompts();
            JumpToLine(">> Skip");
        }

        public TextureSprite CurrentSprite
        {
            get { return currentSprite; }
            set { currentSprite = value; }
        }

        public string EventFileName
        {
            get { return eventFileName; }
        }

        public int CurrentEventNumber
        {
            get { return m_currentEventNumber; }
            set { m_currentEventNumber = value; }
        }

        public bool IsBackgroundEvent { get; set; }

        public int NumberOfEvents
        {
            get { return gameEventList.Count; }
        }

        public Sprite CallerSprite
        {
            get { return caller; }
            set { caller = value; }
        }

        public GameEventHandler EventHandler
        {
            get { return eventHandler; }
            set
            {
                if (value == eventHandler) return;
                eventHandler = value;

                foreach (var e in gameEventList)
                {
                    var ce = e as ChangeSpriteEvent;
                    if (ce != null)
                    {
                        if (ce.eventName != "")
                        {
                            if (!eventHandler.EventCreator.AvailableEvents.ContainsKey(ce.eventName))
                            {
                                eventHandler.EventCreator.AvailableEvents[ce.eventName]
                                    = level.gameEventLoader.loadEvent(ce.eventName, "");
                            }
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            eventHandler.RemoveCompletedPlayingEvents();
            CurrentEventNumber = 0;
            isFinished = false;
        }

        public void Enqueue(GameEvent e)
        {
            gameEventList.Add(e);
        }

        public GameEvent Dequeue()
        {
            if (CurrentEventNumber >= 0 && CurrentEventNumber < gameEventList.Count)
            {
                CurrentEventNumber++;
                return gameEventList[CurrentEventNumber - 1];
            }

            return null;
        }

        public bool HasLabel(string label)
        {
            return gameEventList.OfType<EventLabel>().Any(eventLabel => eventLabel.Label == label);
        }

        public void JumpToLine(string label)
        {
            if (label == "zzzend")
            {
                CurrentEventNumber = gameEventList.Count;
                return;
            }

            for (var i = 0; i < gameEventList.Count; i++)
            {
                var e = gameEventList[i];
                var l = e as EventLabel;
                if (l != null && l.Label == label)
                {
                    CurrentEventNumber = i;
                    return;
                }
            }

            throw new NullReferenceException("The label " + label
                + " does not exist. Perhaps your spelling is wrong, or you have forgotten to add the label.");
        }

        public void JumpToLine(string label, int currentLine)
        {
            var i = currentLine;
            EventLabel l;
            do
            {
                i++;
                if (i < gameEventList.Count)
                {
                    l = gameEventList[i] as EventLabel;
                }
                else
                    l = null;
                if (l != null && l.Label == label)
                    break;
            } while (i < gameEventList.Count);

            CurrentEventNumber = i;
        }

        public void JumpToEndOfScope(int currentLine)
        {
            var subIf = 0;
            var i = currentLine;
            EventLabel l;
            do
            {
                i++;
                if (i < gameEventList.Count)
                {
                    l = gameEventList[i] as EventLabel;
                }
                else
                    l = null;
                if (l != null)
                {
                    if (l.Label == "{")
                    {
                        subIf++;
                    }
                    else
                    {
                        if (subIf >= 0 && l.Label == "}") subIf--;
                    }
                }

                if (l != null)
                    if (l.Label == "}" && subIf == -1)
                        break;
            } while (i < gameEventList.Count);

            CurrentEventNumber = i;
        }

        public void Interrupt()
        {
            isFinished = true;
            gameEventList.Clear();
            eventHandler.clearEvents();
        }

        public void SetFlagOnEnd(string flag, int value)
        {
            var f = new FlagToSet(flag, value);
            deferredFlags.Enqueue(f);
        }

        public void AddNextEvent(object source, EventFinishedArgs e)
        {
            var checker = source as PlayerInRectangleChecker;
            if (checker != null && eventHandler.IsEventPlaying(checker.eventName))
            {
                return;
            }

            if (source is GameEvent ge) ge.Active = false;
            GameEvent e2 = null;

            var gi = GameInfo.ScreenManager.GameSession;
            var firstEvent = CurrentEventNumber == 0;
            var shortVersion = firstEvent && HasShortVersion && gi.IsEventPreviouslySeen(EventFileName);
            if (shortVersion)
            {
                JumpToLine("short version label");
            }

            if (CurrentEventNumber < gameEventList.Count && (e2 = Dequeue()) != null)
            {
                isFinished = false;
                if (eventHandler.EventCreator != null)
                {
                    if (!eventHandler.addEvent(e2, eventFileName, source))
                    {
                        CurrentEventNumber--;
                        return;
                    }
                }
            }
            else
            {
                isFinished = true;
                while (deferredFlags.Count != 0)
                {
                    deferredFlags.Dequeue().SetFlag(level);
                }

                if (HasShortVersion)
                {
                    gi.MarkEventSeen(EventFileName);
                }

                if (CurrentEventNumber >= gameEventList.Count || CurrentEventNumber < 0)
                {
                    eventHandler.RemoveCompletedPlayingEvents();
                    CurrentEventNumber = 0;
                }
            }
        }

        //User convenience methods
        public SortedList<string, Sprite> GetNpcList()
        {
            return eventHandler.EventCreator.NpcList;
        }

        public void AddAlias(string alias, string normalName)
        {
            var sprite = GetSprite(normalName);
            aliases[alias] = sprite;
        }

        public Sprite GetSprite(string spriteName)
        {
            if (spriteName == "this")
            {
                return caller;
            }

            if (spriteName == "HeroFocusPoint") return level.focusPointHero.self;

            if (spriteName == "hero")
            {
                return eventHandler.EventCreator.Hero;
            }

            if (spriteName == "gunner")
                return level.sprGunner;

            if (spriteName == "pilotedStatue")
            {
                var ps = level.heroMove.PilotedStatue;
                return ps.OrElse(null);
            }

            if (spriteName == "CameraMain")
                return level.CameraSprite;

            eventHandler.EventCreator.NpcList.TryGetValue(spriteName, out var s);
            if (s != null)
            {
                return s;
            }

            eventHandler.EventCreator.EnemList.TryGetValue(spriteName, out s);
            if (s != null)
            {
                return s;
            }

            level.storedSprites.TryGetValue(spriteName, out s);
            if (s != null)
            {
                return s;
            }

            aliases.TryGetValue(spriteName, out s);
            if (s != null)
            {
                return s;
            }

            throw new ArgumentException("No sprite by the name of " + spriteName + " from " + eventFileName
                + " exists in any lists. Have you added it to the NPC list?");
        }

        public Sprite GetDoor(string doorName)
        {
            return eventHandler.EventCreator.DoorList.ContainsKey(doorName)
                ? eventHandler.EventCreator.DoorList[doorName] : null;
        }

        public MainGameFrame GetGameFrame()
        {
            return level.MainGameFrame;
        }

        public SpriteList GetSpriteLayer(int index)
        {
            return level.listOfLayers[index];
        }

        public SpriteList GetBubbleLayer()
        {
            return level.speechBubbleLayer;
        }

        public SpriteHandler GetSpriteHandler()
        {
            return level.sprites;
        }

        public CameraMovement GetCamera()
        {
            return level.cam;
        }

        public Dictionary<string, EventQueue> GetAvailableEvents()
        {
            return level.availableEvents;
        }

        public ContentManager GetContentManager()
        {
            return GameInfo.ScreenManager.Content;
        }

        public List<Sprite> GetGuiSprites()
        {
            return eventHandler.EventCreator.GuiSprites;
        }

        /// <summary>
        /// Mostly used for voices, but might be useful for other stuff too if it becomes necessary
        /// </summary>
        public PreviousSpeechBubble PreviousSpeechBubble
        {
            get { return eventHandler.previousSpeechBubble; }
            set { eventHandler.previousSpeechBubble = value; }
        }
    }

    /// <summary>
    /// Mostly used for voices
    /// </summary>
    public struct PreviousSpeechBubble
    {
        public readonly string speaker;

        /// <summary>
        /// Frames since
        /// </summary>
        public int timeAgo;

        public PreviousSpeechBubble(ShowSpeechBubble speechBubbleEvent)
        {
            this.speaker = speechBubbleEvent.Speaker;
            this.timeAgo = 0;
        }
    }
}
