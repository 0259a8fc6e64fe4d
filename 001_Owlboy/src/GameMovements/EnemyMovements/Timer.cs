/*
 * Holds independent countdowns. Each Update decrements every positive one and removes any that
 * reach zero, raising CounterReachedZero for that update only.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Timer : SpriteAnimator
    {
        private List<int> counters;

        public Timer(Level level) : base(level)
        {
            counters = new List<int>();
        }

        public void AddCounter(int delay)
        {
            counters.Add(delay);
        }

        public bool CounterReachedZero { get; private set; }

        public override void Update(Sprite parent)
        {
            if (!active) return;
            // Reset on every update. For example, AddCounter(2) gives 1, then 0 with the flag
            // true, then the flag is false on the third update.
            CounterReachedZero = false;
            for (int i = 0; i < counters.Count; i++)
            {
                var t = counters[i];
                if (t > 0)
                {
                    counters[i]--;
                    if (t - 1 == 0)
                    {
                        counters.RemoveAt(i);
                        // Steps back after RemoveAt so the element shifted into slot i is not
                        // skipped.
                        i--;
                        CounterReachedZero = true;
                    }
                }
            }
        }
    }
}
