using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using System.Collections.Generic;
using System.Linq;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements;
using Owlboy.GameEvents.EventClasses;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.SavedGames;


namespace Owlboy.GameEvents
{
    public class GameEventHandler
    {
        private readonly Dictionary<string, PlayingEvent> currentPlayingEvents;
        private readonly List<PlayingEvent> playingEventsToPlay;
        private readonly List<string> playingEventsToClear;
        private readonly GameEventCreator eventCreator;
        private readonly List<string> queuedEvents;

        private readonly FastClearList<EventQueue> eventsToSkip; //Used if skip button is pressed

        private readonly Level level;

        public EventClasses.ConvertedLuaEvents convertedLuaEvents;

        public PreviousSpeechBubble previousSpeechBubble;

        private int cumulativeEventsAdded;

        public GameEventHandler(GameEventCreator eventCreator)
        {
            this.eventCreator = eventCreator;
            this.level = eventCreator.Level;
            convertedLuaEvents = new ConvertedLuaEvents(this.level);
            this.currentPlayingEvents = new Dictionary<string, PlayingEvent>();
            this.playingEventsToPlay = new List<PlayingEvent>();
            this.playingEventsToClear = new List<string>();
            this.queuedEvents = new List<string>();
            this.eventsToSkip = new FastClearList<EventQueue>(2);
        }

        public GameEventCreator EventCreator
        {
            get { return eventCreator; }
        }

        public bool IsEventPlaying(string eventName)
        {
            return currentPlayingEvents.ContainsKey(eventName);
        }

        public void QueueEvent(string eventName)
        {
            cumulativeEventsAdded++;
            queuedEvents.Add(eventName);
        }

        public bool addEvent(GameEvent ge, string eventName, object source)
        {
            var isGameEvent = source is GameEvent;
            var isParallelStarter = source is IParallelEventStarter;

            var matched = currentPlayingEvents.GetMaybe(eventName);
            if (isGameEvent || !matched.HasValue)
            {
                SetSpecialFlags();
                PlayingEvent result;
                if (matched.HasValue)
                {
                    result = matched.Value;
                }
                else
                {
                    result = new PlayingEvent();
                    result.IsParallel = isParallelStarter;
                    currentPlayingEvents[eventName] = result;
                }
                result.CurrentEvents.Add(ge);
                ge.createEvent();
                return true;
            }

            return false;
        }

        public void clearEvents()
        {
            foreach (var entry in currentPlayingEvents.Values)
            {
                foreach (var ge in entry.CurrentEvents)
                {
                    ge.destroy();
                }

                entry.CurrentEvents.Clear();
            }
        }

        public bool isNotBlocked()
        {
            foreach (var entry in currentPlayingEvents.Values)
            {
                if (!entry.IsParallel)
                {
                    foreach (var ge in entry.CurrentEvents)
                    {
                        var belongsToBackground = ge.thisQueue.IsBackgroundEvent;
                        if (ge.Active && !belongsToBackground)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        public bool isEmpty()
        {
            foreach (var entry in currentPlayingEvents.Values)
            {
                foreach (var ge in entry.CurrentEvents)
                {
                    if (ge.Active)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public bool CanSkip(bool fromMenu)
        {
            if (playingEventsToPlay.Count <= 0) return false;
            if (playingEventsToPlay[0].CurrentEvents.Count <= 0) return false;

            foreach (var entry in playingEventsToPlay)
            {
                foreach (var ge in entry.CurrentEvents)
                {
                    var skip = ge.thisQueue.CanSkipNow(fromMenu);
                    if (!skip) return false;
                }
            }

            return true;
        }

        public void update(GameTime gameTime)
        {
            if (Input.State.SkipCutscene || level.SkipCurrentCutscene)
            {
                var fromMenu = level.SkipCurrentCutscene;
                if (CanSkip(fromMenu))
                {
                    foreach (var entry in playingEventsToPlay)
                    {
                        foreach (var ge in entry.CurrentEvents)
                        {
                            var queue = ge.thisQueue;
                            if (queue.CanSkipNow(fromMenu) && !this.eventsToSkip.Contains(queue))
                            {
                                this.eventsToSkip.Add(queue);
                            }
                        }
                    }
                }
            }

            if (this.eventsToSkip.Count > 0)
            {
                level.SkipCurrentCutscene = false;

                foreach (var e in this.eventsToSkip) e.SkippingNow = true;
                var step = 15 / 255.0f;

                level.MainGameFrame.SkipOverlayAlpha
                    = Utility.StepTowards(level.MainGameFrame.SkipOverlayAlpha, step, 1.0f);
                if (level.MainGameFrame.SkipOverlayAlpha >= 1.0f)
                {
                    foreach (var e in this.eventsToSkip)
                    {
                        if (!e.Skipped)
                        {
                            GameInfo.ScreenManager.SetFrameRate(60);
                            e.SkipEvent();
                            e.SkippingNow = false;
                        }
                    }

                    this.eventsToSkip.Clear();
                }
            }


            RemoveCompletedPlayingEvents();
            if (currentPlayingEvents.Count > 0 || queuedEvents.Count > 0)
            {
                SetSpecialFlags();
            }

            playingEventsToPlay.Clear();
            foreach (var entry in currentPlayingEvents.Values)
            {
                playingEventsToPlay.Add(entry);
            }

            foreach (var entry in playingEventsToPlay)
            {
                entry.Update(gameTime);
            }

            RemoveCompletedPlayingEvents();
            if (queuedEvents.Count > 0 && currentPlayingEvents.Count == 0)
            {
                level.availableEvents[queuedEvents[0]].AddNextEvent(null, null);
                queuedEvents.RemoveAt(0);
            }

            previousSpeechBubble.timeAgo++;
        }
        
        public void SetPreviousSpeechBubble(PreviousSpeechBubble bubble)
        {
            this.previousSpeechBubble = bubble;
        }

        private void SetSpecialFlags()
        {
            level.Flags["Flying"] = (level.heroMove.IsFlying) ? 1 : 0;
            level.Flags["CarryingGunner"] = (level.heroMove.IsCarryingGunner()) ? 1 : 0;
            level.Flags["CarryingGeddy"] = (level.gunnerList[0] == level.heroMove.CarryingSprite) ? 1 : 0;
            level.Flags["CarryingAlphonse"] = (level.gunnerList[1] == level.heroMove.CarryingSprite) ? 1 : 0;
            level.Flags["CarryingTwig"] = (level.gunnerList[2] == level.heroMove.CarryingSprite) ? 1 : 0;
        }

        public void RemoveCompletedPlayingEvents()
        {
            playingEventsToClear.Clear();
            foreach (var kvp in this.currentPlayingEvents)
            {
                if (kvp.Value.IsFinished)
                {
                    playingEventsToClear.Add(kvp.Key);
                }
            }

            foreach (var eventName in playingEventsToClear)
            {
                currentPlayingEvents.Remove(eventName);
            }
        }

        public PlayingEvent GetCurrentEvent()
        {
            return currentPlayingEvents.Count > 0 ? currentPlayingEvents.Values.First() : null;
        }
    }

    public class PlayingEvent
    {
        private readonly List<GameEvent> currentEvents;

        public PlayingEvent()
        {
            this.currentEvents = new List<GameEvent>();
        }

        public List<GameEvent> CurrentEvents
        {
            get { return currentEvents; }
        }

        public bool IsFinished
        {
            get { return CurrentEvents.Count <= 0; }
        }

        public bool IsParallel { get; set; }

        public void Update(GameTime gameTime)
        {
            var i = 0;
            while (i < currentEvents.Count)
            {
                var ge = currentEvents[i];
                ge.update(gameTime);
                if (ge.ShouldDelete)
                {
                    currentEvents.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }
    }

    public struct FlagToSet
    {
        public readonly string flag;
        public readonly int value;

        public FlagToSet(string flag, int value)
        {
            this.flag = flag;
            this.value = value;
        }

        public void SetFlag(Level level)
        {
            level.Flags[flag] = value;
        }
    }
}
