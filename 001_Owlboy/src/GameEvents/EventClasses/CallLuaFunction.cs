/*
 * Runs a converted Lua script as a queued game event. On creation it hands the script, the queue's
 * event file name and the stored line to the handler's converted Lua runner, then raises onFinish
 * and destroys itself. The event therefore completes within createEvent.
 */
using System;
using System.Text;

namespace Owlboy.GameEvents.EventClasses
{
    public class CallLuaFunction : GameEvent
    {
        private readonly string eventName;
        private readonly int currentLine;
        private readonly int oldIncorrectLine;
        private readonly string script;
        /// <summary>
        /// These builders are static, so every CallLuaFunction instance shares them rather than
        /// each event holding its own.
        /// </summary>
        public static StringBuilder functions = new StringBuilder();
        public static StringBuilder conditions = new StringBuilder();
        public override event EventFinishedHandler onFinish;

        public CallLuaFunction(EventQueue thisQueue, EventStringReader re, string script, int currentLine, int oldIncorrectLine) : base(thisQueue)
        {
            eventName = thisQueue.EventFileName;
            this.currentLine = currentLine;
            this.oldIncorrectLine = oldIncorrectLine;
            this.script = script;
        }

        public override void createEvent()
        {
            base.createEvent();
            if (thisQueue.CallerSprite != null)
            {
                // Both overloads receive oldIncorrectLine as the line, not currentLine. The sprite
                // overload is chosen only when the queue has a caller sprite.
                thisQueue.EventHandler.convertedLuaEvents.RunConvertedLuaScript(thisQueue.CallerSprite, script, eventName, oldIncorrectLine);
            }
            else
            {
                thisQueue.EventHandler.convertedLuaEvents.RunConvertedLuaScript(script, eventName, oldIncorrectLine);
            }
            // onFinish is raised without a null check, so a handler must be attached before
            // createEvent runs.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
