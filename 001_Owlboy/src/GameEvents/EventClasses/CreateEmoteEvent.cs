/*
 * Lets the player answer yes or no through an EmoteSelector on the hero, then continues with the
 * chosen branch. Each branch is either a label in this queue, marked by the "lbl" prefix, or the
 * name of an event file to load and start. The event waits in update until the selector returns a
 * non-empty choice.
 */
using GamedevUtility;
using Owlboy.GameEvents;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.SpriteClasses;
using System;
using System.Linq;

namespace Owlboy.GameEvents.EventClasses
{
    public class CreateEmoteEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string eventYes;
        string eventNo;
        EmoteSelector selector;

        public CreateEmoteEvent(EventQueue thisQueue, string eventYes, string eventNo) : base(thisQueue)
        {
            this.eventYes = eventYes;
            this.eventNo = eventNo;
            // Event files are loaded in the constructor once per level, tracked by name in
            // loadedEvents; labels are never loaded.
            if(!eventYes.StartsWith("lbl") && !level.loadedEvents.Contains(eventYes))
            {
                level.loadedEvents.Add(eventYes);
                LevelCreator.LoadEvent(level, eventYes);
            }
            if (!eventNo.StartsWith("lbl") && !level.loadedEvents.Contains(eventNo))
            {
                level.loadedEvents.Add(eventNo);
                LevelCreator.LoadEvent(level, eventNo);
            }
        }

        public override void createEvent()
        {
            base.createEvent();
            selector = new EmoteSelector(level, level.hero, eventYes, eventNo);
            // When the event starts, any branch that is not a label is loaded again, this time
            // without checking loadedEvents.
            if (!eventYes.StartsWith("lbl"))
            {
                LevelCreator.LoadEvent(level, eventYes);
            }
            if (!eventNo.StartsWith("lbl"))
            {
                LevelCreator.LoadEvent(level, eventNo);
            }
            level.hero.AddAnimator(selector);
            level.cam.EnableCrosshairInCutscene = true;
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.update(gameTime);

            var result = selector.CheckSelect();
            if (result != "")
            {
                if(!result.StartsWith("lbl"))
                {
                    // For an event file, the current queue is first sent to the "zzzend" label,
                    // then the chosen event is chained on from this one.
                    thisQueue.JumpToLine("zzzend");
                    thisQueue.GetAvailableEvents()[result].AddNextEvent(this, new EventFinishedArgs());
                }
                else
                {
                    thisQueue.JumpToLine(result);
                }

                onFinish.Invoke(this, new EventFinishedArgs());
                destroy();
            }
        }
    }
}
