/*
 * Stores named integer game flags for a save; reading an absent flag through the indexer gives -1.
 * SaveGameStructure enumerates it to write and clone flags, and fills it back through the indexer
 * and Add. A few helpers build counters on top of it: an abuse counter that can unlock an
 * achievement, and per-flag coin amounts.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.SavedGames
{
    public class GameFlags : IEnumerable<KeyValuePair<string, int>>
    {
        private readonly Dictionary<string, int> flags;

        public GameFlags()
        {
            flags = new Dictionary<string, int>();
        }

        public int this[string flagName]
        {
            get
            {
                // Reading never throws. A flag that was never set reads as -1, which only
                // ContainsKey can tell apart from a stored -1.
                return flags.GetMaybe(flagName).OrElse(-1);
            }
            set
            {
                flags[flagName] = value;
            }
        }
        public int GetCoinAmount(string flag)
        {
            // Unlike the indexer, an absent flag counts as 0 here.
            int value = flags.GetMaybe(flag).OrElse(0);
            return value;
        }

        public Option<int> GetMaybe(string flagName)
        {
            return flags.GetMaybe(flagName);
        }

        public void Add(string flagName, int value)
        {
            // Goes through the indexer, so a repeated name overwrites the old value instead of
            // throwing as Dictionary.Add would.
            this[flagName] = value;
        }

        public void AddGeddyAbuse()
        {
            // An absent counter reads -1, so the first call stores 0 and the second stores 1.
            int current = this["GeddyAbuse"];
            this["GeddyAbuse"] = current + 1;

            CheckGeddyAbuseAchievement();
        }

        public void CheckGeddyAbuseAchievement()
        {
            int current = this["GeddyAbuse"];
            // This is checked after every increment, so the unlock is requested again on each call
            // once the count is 250 or more.
            if (current >= 250)
            {
                if (GameInfo.CloudService != null)
                {
                    GameInfo.CloudService.UnlockAchievement(Achievements.Sadist);
                }
            }
        }

        public void PickUpCoin(string flagId, int value)
        {
            // Read through the indexer, so an absent flag enters the Min(0) step as -1.
            int amount = this[flagId];
            amount = amount.Min(0);
            amount += value;
            this[flagId] = amount;
        }

        public bool ContainsKey(string flagName)
        {
            return flags.ContainsKey(flagName);
        }

        public bool RemoveFlag(string flagName)
        {
            if (flags.ContainsKey(flagName) == true)
            {
                flags.Remove(flagName);
                return true;
            }
            return false;
        }

        public bool Remove(string flagName)
        {
            return RemoveFlag(flagName);
        }

        public void ClearFlags()
        {
            flags.Clear();
        }

        public void Clear()
        {
            ClearFlags();
        }

        public IEnumerator<KeyValuePair<string, int>> GetEnumerator()
        {
            return flags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// This is a method, not a property, so callers must write Count().
        /// </summary>
        public int Count()
        {
            return flags.Count;
        }
    }
}
