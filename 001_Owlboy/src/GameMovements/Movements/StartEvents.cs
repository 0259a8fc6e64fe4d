/*
 * Runs queued EventQueue objects one after another. Each one is started with AddNextEvent(null,
 * null), and the next is not dequeued until the current one's isFinished is true. When the queue
 * is empty, or a null entry comes out, the parent sprite is destroyed. The queue is static and
 * each constructor replaces it, so every instance shares the newest one.
 */
#region

using System.Collections.Generic;
using Owlboy.GameEvents;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class StartEvents : SpriteAnimator
    {
        private static Queue<EventQueue> events;
        private bool eventFinished;
        private EventQueue currentEvent;

        public StartEvents(SpriteHandler spriteHandler, GameEventHandler eventHandler) : base(spriteHandler)
        {
            active = true;
            events = new Queue<EventQueue>();
            eventFinished = true;
        }

        public void AddEvent(EventQueue eq)
        {
            events.Enqueue(eq);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active)
            {
                if (eventFinished)
                {
                    // The assignment happens inside the condition. If a null entry is dequeued,
                    // currentEvent becomes null and the else branch destroys the parent.
                    if (events.Count > 0 && (currentEvent = events.Dequeue()) != null)
                        currentEvent.AddNextEvent(null, null);
                    else
                        parent.destroy();
                }

                if (currentEvent != null) eventFinished = currentEvent.isFinished;
            }
        }
    }
}
