using GamedevUtility;
using Owlboy.SavedGames;
using Owlboy.Screens;


namespace Owlboy.GameEvents
{
    /// <summary>
    /// The base class for all GameEvents.
    /// All actions in events are contained within most are encapsulated here.
    /// Provides basic framework for event tasks. You must call the
    /// createEvent method in derived classes.
    /// </summary>
    public class GameEvent
    {
        public EventQueue thisQueue;

        private bool shouldDelete;

        public bool Active;

        public Level level
        {
            get { return thisQueue.level; }
        }
        
        public bool ShouldDelete { get { return shouldDelete; } }

        public GameEvent(EventQueue thisQueue)
        {
            this.thisQueue = thisQueue;
            shouldDelete = false;
        }

        public virtual event EventFinishedHandler onFinish;

        public virtual void createEvent()
        {
            Active = true;
            shouldDelete = false;
        }

        public virtual void update(Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        public virtual void destroy()
        {
            shouldDelete = true;
        }

        public string GetEventName()
        {
            return GetType().ToString().Replace("Owlboy.GameEvents.EventClasses.", "");
        }

        protected int EvaluatePosition(PositionExpression expr)
        {
            if (!string.IsNullOrEmpty(expr.SpriteID))
            {
                Sprite spr = thisQueue.GetSprite(expr.SpriteID);

                switch (expr.Axis)
                {
                    case Dimension.X:
                        return spr.X + expr.NumPart;
                    case Dimension.Y:
                        return spr.Y + expr.NumPart;
                    case Dimension.None:
                        string file = thisQueue.EventFileName;
                        int currentEvent = thisQueue.CurrentEventNumber;
                        throw new System.Exception("Invalid event input. No dimension found for relative position expression at event " 
                           + currentEvent + " in " + file +".");
                }

            }

            return expr.NumPart;
        }

        protected string readLineStripComments(System.IO.StringReader re)
        {
            string line = "//";
            while (line != null && line.Length >= 2 && line.Substring(0, 2).Equals("//"))
            {
                line = re.ReadLine();
            }

            return line;
        }
    }
}
