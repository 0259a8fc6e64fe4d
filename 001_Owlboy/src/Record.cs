/*
 * Keeps the most recent timing samples for one sprite ID together with their running total.
 * Records are ordered by that total, with the largest first.
 */
using System;
using System.Collections.Generic;

namespace Owlboy
{
    public class Record : IComparable
    {
        public static int TickCounter;
        private const int MaxCount = 1000;

        private readonly string spriteID;
        private Queue<long> ticks;
        private int numRecorded;

        public long TotalTicks { get; private set; }
        public string ID { get { return spriteID; } }

        public Record(string spriteID)
        {
            this.spriteID = spriteID;
            ticks = new Queue<long>();
        }

        public void AddTick(long time)
        {
            // At MaxCount the oldest sample leaves before the new one enters, so TotalTicks is
            // always the sum of at most the last 1000 samples.
            if (ticks.Count == MaxCount)
            {
                var purged = ticks.Dequeue();
                TotalTicks -= purged;
                numRecorded--;
            }

            ticks.Enqueue(time);
            numRecorded++;
            TotalTicks += time;
        }

        public List<long> GetTicksList()
        {
            var results = new List<long>();
            // Example: 3 samples give 997 zeros followed by those samples, oldest first.
            for (var i = 0; i < MaxCount - numRecorded; i++)
            {
                results.Add(0);
            }

            results.AddRange(ticks);
            return results;
        }

        public int CompareTo(object obj)
        {
            var other = (Record)obj;
            // The arguments are swapped, which gives a descending order by TotalTicks.
            return other.TotalTicks.CompareTo(TotalTicks);
        }
    }
}
