using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GamedevUtility;
using FontImpl = Owlboy.Font;

namespace Owlboy.GameEvents
{
    public class EventFinishedArgs : EventArgs
    {
    }

    public class EventDebuggerDisplay : Attribute
    {
    }

    public class GameEventDebugger : IGameEventListener
    {
        private readonly Queue<EventSignal> signals;

        public GameEventDebugger(SpriteHandler spriteHandler)
        {
            signals = new Queue<EventSignal>();
            DrawTime = 360;
            EventSignal.BackgroundTexture = TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle);
            EventSignal.Font = TextureHandler.GetFont("SpriteFont1", spriteHandler.GameScreen.LoadHandle);
        }

        public int DrawTime { get; set; }

        public void Update()
        {
            var targetY = 130;
            foreach (var s in signals)
            {
                s.TargetY = targetY;
                targetY += 20;
                s.Update();
            }

            while (signals.Count > 0 && signals.Peek().Dead)
            {
                signals.Dequeue();
            }
        }

        public void Draw(ScaledSpriteBatch spriteBatch)
        {
            foreach (var s in signals)
            {
                s.Draw(spriteBatch);
            }
        }

        public void AddMessage(string message)
        {
            signals.Enqueue(new EventSignal(this, message));
        }

        public void NewEventQueueEntered(string name)
        {
            signals.Enqueue(new EventSignal(this, "Started: " + name));
        }

        public void SignalEventAdded(GameEvent ge)
        {
            signals.Enqueue(new EventSignal(this, ge));
        }

        private class EventSignal
        {
            public static Microsoft.Xna.Framework.Graphics.Texture2D BackgroundTexture;
            public static FontImpl Font;
            protected string displaytext;
            protected int life;
            public int TargetY;
            private float y = -1;

            private static readonly Dictionary<Type, FieldInfo[]> VisibleFields =
                new Dictionary<Type, FieldInfo[]>();

            public EventSignal(GameEventDebugger debugger, string text)
            {
                displaytext = text;
                life = debugger.DrawTime;
            }

            public EventSignal(GameEventDebugger debugger, GameEvent @event)
            {
                displaytext = @event.GetEventName();

                var eventType = @event.GetType();
                if (!VisibleFields.TryGetValue(eventType, out var info))
                {
                    var eventFields = eventType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
                    info = eventFields.Where(Debuggable).ToArray();
                }

                if (displaytext.ToLowerInvariant().EndsWith("event")) displaytext = displaytext.Remove(displaytext.Length - "Event".Length);

                if (info.Length > 0)
                {
                    displaytext += ": ";
                    for (var i = 0; i < info.Length - 1; i++)
                    {
                        var field = info[i];
                        AddField(field, @event);
                        displaytext += ", ";
                    }
                    var lastField = info[info.Length - 1];
                    AddField(lastField, @event);
                }
                life = debugger.DrawTime;
            }

            private void AddField(FieldInfo field, GameEvent @event)
            {
                var fieldValue = field.GetValue(@event);
                if (fieldValue.GetType() == typeof(float))
                {
                    displaytext += fieldValue.ToString().Replace(",", ".");
                }
                else
                {
                    displaytext += fieldValue;
                }
            }

            private bool Debuggable(FieldInfo field)
            {
                return field.IsDefined(typeof(EventDebuggerDisplay), true);
            }

            public bool Dead
            {
                get { return life <= 0; }
            }

            public void Update()
            {
                if (y > 0)
                    y = Utility.EaseTowards(y, 0.1f, TargetY);
                else
                    y = TargetY + 40;

                life--;
            }

            public void Draw(ScaledSpriteBatch spriteBatch)
            {
                var textSize = Utility.AsPoint(Font.MeasureString(displaytext));
                var x = (int) (GameInfo.GameResolution.X + 30f - textSize.X);
                spriteBatch.DrawIgnoreScaleAndCamera(BackgroundTexture,
                    new Microsoft.Xna.Framework.Rectangle(x, (int) y, textSize.X, 16),
                    Microsoft.Xna.Framework.Color.FromNonPremultiplied(0, 0, 0, 100));
                spriteBatch.DrawStringIgnoreScale(Font, displaytext,
                    new Microsoft.Xna.Framework.Vector2(x + 2, y + 2),
                    Microsoft.Xna.Framework.Color.White);
            }
        }
    }
}
