/*
 * Runs queued actions after a countdown of Update calls: a delay of 3 fires on the third Update,
 * while 0 or less fires on the next one.
 */
using System;
using System.Collections.Generic;

namespace Owlboy
{
    public class DelayManager
	{
		List<DelayedAction> actions;

		public DelayManager()
		{
			actions = new List<DelayedAction>();
		}

		public void AddAction(int delay, Action action)
		{
			actions.Add(new DelayedAction(delay, action));
		}

		public void Update()
		{
			for (int i = 0; i < actions.Count; i++)
			{
				var a = actions[i];
				a.delay--;
				if(a.delay <= 0)
				{
					// Removed before running and the index stepped back so the next entry is not
					// skipped; actions queued from inside an action are appended and start
					// counting in this same pass.
					actions.Remove(a);
					a.action();
					i--;
				}
			}
		}

        class DelayedAction
        {
            public readonly Action action;
            public int delay;

            public DelayedAction(int delay, Action action)
            {
                this.delay = delay;
                this.action = action;
            }
        }
    }
}
