using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
    // More general version which allows you to create skip cutscene flags and make the player choose whether or not to skip.
    public class ShowSkipPromptEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string flag;

        public ShowSkipPromptEvent(EventQueue thisQueue, string flag) : base(thisQueue)
        {
            this.flag = flag;
        }

        public override void createEvent()
        {
            base.createEvent();
            // If this is a new skip cutscene flag, we just need a clean record of them entering the area.
            if (!GameInfo.ScreenManager.GameSession.CheckSkipFlag(flag))
            {
                GameInfo.ScreenManager.GameSession.AddSkipFlag(flag);
            }
            // If the player has already triggered the flag, they're allowed to skip.
            else
            {
                level.guiUpdater.ShowSkipCutscenePrompts();
                // The queue only allows skipping once this flag has been seen before.
                thisQueue.CanSkip = true;
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
