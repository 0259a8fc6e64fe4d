namespace Owlboy.GameEvents.EventClasses
{
    // More general version which checks for a skip cutscene flag, rather than just a specific cutscene.
    public class CheckSkipFlagEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string flag;
        string label;

        public CheckSkipFlagEvent(EventQueue thisQueue, string flag, string label) : base(thisQueue)
        {
            this.flag = flag;
            this.label = label;
        }

        public override void createEvent()
        {
            base.createEvent();
            // If this is a new skip cutscene flag, we just need a clean record of them entering the area.
            if (!GameInfo.ScreenManager.GameSession.CheckSkipFlag(flag))
            {
                GameInfo.ScreenManager.GameSession.AddSkipFlag(flag);
            }
            // If the player has already triggered the flag, then we want to skip the cutscene.
            else
            {
                // The jump happens before onFinish, so the queue carries on from the label.
                thisQueue.JumpToLine(label);
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
