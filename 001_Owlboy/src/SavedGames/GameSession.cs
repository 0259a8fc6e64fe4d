/*
 * Keeps three in-memory records for a play session: skip flags as a list without duplicates,
 * tooltips already shown, and how many times each event was marked seen. Lookups on missing keys
 * answer false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;

namespace Owlboy.SavedGames
{
    public class GameSession
    {
        private readonly Dictionary<string, int> eventsVisited;
        private readonly Dictionary<string, bool> tooltipsShown;
        private List<string> skipFlags;

        public GameSession()
        {
            this.skipFlags = new List<string>();
            this.eventsVisited = new Dictionary<string, int>();
            this.tooltipsShown = new Dictionary<string, bool>();
        }

        public void ClearSkipFlags()
        {
            skipFlags.Clear();
        }

        public void AddSkipFlag(string flag)
        {
            if (!skipFlags.Contains(flag))
            {
                skipFlags.Add(flag);
            }
        }

        public bool CheckSkipFlag(string flag)
        {
            return skipFlags.Contains(flag);
        }

        public bool TooltipPreviouslyShown(string tooltip)
        {
            return tooltipsShown.GetMaybe(tooltip).OrElse(false);
        }

        public void MarkTooltipSeen(string tooltip)
        {
            tooltipsShown[tooltip] = true;
        }

        public bool IsEventPreviouslySeen(string @event)
        {
            var opt = eventsVisited.GetMaybe(@event);
            // An event counts as seen once its counter reaches 1; a missing entry has no value and
            // stays unseen.
            opt = opt.SuchThat(val => val >= 1);
            return opt.HasValue;
        }

        public void MarkEventSeen(string @event)
        {
            var visited = eventsVisited.GetMaybe(@event);
            // A new event starts from 0, so the first call stores 1.
            var i = visited.OrElse(0);
            eventsVisited[@event] = i + 1;
        }
    }
}
