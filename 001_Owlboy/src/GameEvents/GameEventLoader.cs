using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using GamedevUtility;
using System.Text;
using Owlboy.GameEvents.EventClasses;
using Owlboy.Localization;

namespace Owlboy.GameEvents
{
    /// <summary>
    /// Returns events from all event folders
    /// </summary>
    public class GameEventLoader
    {
        public Dictionary<string, EventQueue> _events;
        private GameEventHandler _eventHandler;
        private bool noTracking;

        private ContentManager _content;

        public string FolderName
        {
            get { return GameInfo.NorwegianLanguage ? @"Events_Norsk\" : @"Events\"; }
        }

        public GameEventLoader(ContentManager content, GameEventHandler eventHandler)
        {
            _eventHandler = eventHandler;
            _events = new Dictionary<string, EventQueue>();
            _content = content;
        }

        public ContentManager Content
        {
            set { _content = value; }
        }

        private static EventPack pack;
        public static void LoadPack()
        {
            pack = new EventPack();
        }

        public string GetEventText(string eventName)
        {
            var path = GameInfo.ContentPath + @"Events\" + eventName;
            if (!path.EndsWith(".lvl")) path += ".lvl";
            var normalizedPath = path.Replace('\\', '/').Replace("//", "/");

            if (normalizedPath.EndsWith(".lvl"))
            {
                normalizedPath = normalizedPath.Remove(normalizedPath.Length - ".lvl".Length);
                normalizedPath = normalizedPath.Substring("Data/Events/".Length);
            }

            var lines = pack.LoadEvent(normalizedPath);
            Localizer.Lang.TranslateEvent(normalizedPath, lines);

            var eventText = new StringBuilder();
            foreach (var line in lines)
            {
                eventText.Append(line);
                eventText.Append('\n');
            }
            return eventText.ToString();
        }

        public EventStringReader GetBakedEventReader(string eventName, params string[] variables)
        {
            string text = GetEventText(eventName);
            for (int i = 0; i < variables.Length; i++)
            {
                var variable = variables[i];
                text = text.Replace("argument" + i, variable);
            }

            return FromText(eventName, text);
        }

        public EventStringReader GetEventReader(string eventName)
        {
            string text = GetEventText(eventName);
            return FromText(eventName, text);
        }

        private EventStringReader FromText(string fileName, string text)
        {
            return new EventStringReader(fileName, text);
        }

        public EventQueue loadEvent(string eventName, string mapName)
        {
            var matched = _events.GetMaybe(eventName);
            if (!matched.HasValue)
            {
                var input = GetEventReader(eventName);

                var result = _eventHandler.EventCreator.ParseEvent(_eventHandler, input, eventName);
                _events.Add(eventName, result);
                matched = new Option<EventQueue>(result);
            }

            var queue = matched.Value;
            queue.EventHandler = _eventHandler;
            queue.Reset();
            return queue;
        }

        public EventQueue ReloadEvent(string eventName)
        {
            var path = eventName;

            var eventReader = GetEventReader(path);
            var queue = _eventHandler.EventCreator.ParseEvent(_eventHandler, eventReader, eventName);

            _events[eventName] = queue;
            queue.EventHandler = _eventHandler;
            queue.Reset();
            return queue;
        }
    }
}
